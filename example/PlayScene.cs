// The play scene's host part: the objects the play scripts look up (player with its sword, game
// field, managers, the spawner with a small campaign of levels), wired as the Inspector would, then
// frames run with the contacts and animation events Unity would deliver. The testing bot drives the
// player; everything else is the game's own code.
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using InControl;
using UnityEngine;

/// <summary>
/// Builds the play scene in code. Obj creates every top-level object inactive and records it in
/// `scene`. All of them then wake in one pass with the player last, followed by the ability menu.
/// One frame runs before StartGame, then a 60-second loop at 60 frames a second does three things
/// each frame: Deliver reports overlaps as Unity physics would, the quest window and store close
/// button are clicked as a player would, and a frame is stepped. Afterwards the results are printed
/// and the shared lists are cleared so a later run starts empty.
/// </summary>
static class PlayScene
{
    /// <summary>
    /// Top-level objects in creation order; the wake pass walks this list, so creation order is
    /// wake order.
    /// </summary>
    static readonly List<GameObject> scene = new List<GameObject>();
    /// <summary>
    /// Pairs (self, other) that overlap now; while a pair is in the set its contact is not reported
    /// again.
    /// </summary>
    static readonly HashSet<(GameObject, GameObject)> touching = new HashSet<(GameObject, GameObject)>();

    public static void Run()
    {
        Console.WriteLine("== Play");
        AppOptions.controls = 3;
        AppOptions.enableBotStat = true;
        // A later game of the session: the first one's tutorial was left by its exit, which sets TutorialSkip.
        AppOptions.TutorialSkip = true;
        var spin = new Sprite[16];
        // Sixteen frames are registered under this resource path, so a load of the path yields
        // spin0 to spin15.
        for (int i = 0; i < 16; i++) spin[i] = new Sprite("spin" + i);
        Resources.Register("Characters/char_knight01_spin", spin);

        var camera = Obj("Main Camera", "MainCamera");
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        var follow = camera.AddComponent<FollowCamera>();
        follow.xMin = -9; follow.xMax = 9; follow.yMin = -6; follow.yMax = 6;
        // The bullet-time component and its Animator live on the camera; the mayhem guide gets
        // this instance below.
        var bt = camera.AddComponent<BulletTime>();
        bt.anim = camera.AddComponent<Animator>();
        Obj("Dictionary", "Dict").AddComponent<DialogContainer>();
        Obj("Playlists", "PLC").AddComponent<PlaylistController>();
        Obj("GameField", "GameField").AddComponent<WizardTeleportArea>().teleportArea = new Rect(-8, -5, 16, 10);
        var ui = Obj("UI Root", "UIManager").AddComponent<dfGUIManager>();
        var inControl = Obj("InControl", "InControl");
        inControl.AddComponent<TouchManager>();
        // Pad is child 0 and Stick child 1; the GetChild(1) further down relies on this creation
        // order.
        Child("Pad", inControl); Child("Stick", inControl);
        Obj("Tutorial", "Tutorial").AddComponent<Tutorial>();

        var scripts2 = Obj("Scripts2", "Scripts2");
        var events = scripts2.AddComponent<GameEvents>();
        var gm = scripts2.AddComponent<GameplayManager>();
        scripts2.AddComponent<UIIndicatorCop>();
        var tiles = scripts2.AddComponent<TileFadeOut>();
        tiles.environments = new[] { Obj("Forest"), Obj("Town"), Obj("Dungeon"), Obj("Throne") };
        tiles.environPlaylists = new[] { "Forest Playlist", "Town Playlist", "Dungeon Playlist", "Throne Playlist" };
        var score = scripts2.AddComponent<ScoreCalculator>();
        score.finalScoreLabel = Control<dfLabel>(ui, "FinalScore");
        score.finalButtons = new[] { Control<dfButton>(ui, "PlayAgain") };
        scripts2.AddComponent<SpawnCop>();
        var qcl = scripts2.AddComponent<QuestCompletionListener>();
        // A second GameEvents sits on the Scripts object, but the managers are given the Scripts2
        // instance.
        var scripts = Obj("Scripts", "Scripts");
        scripts.AddComponent<GameEvents>();
        var stats = scripts.AddComponent<GameStats>();
        var store = Obj("StoreUI", "StoreUI").AddComponent<StoreScript>();
        store.events = events;
        store.storePanel = Control<dfPanel>(ui, "StorePanel");
        store.deathOfferPanel = Control<dfPanel>(ui, "DeathOffer");
        var storeClose = Control<dfButton>(ui, "StoreClose");
        // The loop presses this button with DoClick, which invokes CloseStore on the store.
        storeClose.ClickTarget = store; storeClose.ClickMethod = "CloseStore";
        // Both store panels start hidden.
        store.storePanel.IsVisible = store.deathOfferPanel.IsVisible = false;
        var hud = Obj("HUD").AddComponent<HUDIntro>();
        hud.hudRoot = Control<dfPanel>(ui, "HudRoot");
        hud.topRight = Control<dfPanel>(ui, "TopRight");
        hud.hudRoot.IsVisible = false;
        gm.events = events; gm.hudIntro = hud; gm.storeScript = store; gm.stats = stats; gm.tileFade = tiles;
        gm.projHitEffect = Prefab("ProjectileHit").transform;
        gm.invulnHitEffect = Prefab("InvulnerableHit").transform;
        gm.shadow = Obj("PlayerShadow");
        gm.shadow.AddComponent<SpriteRenderer>();
        // Child index 1 is Stick, created second under InControl.
        gm.stick = inControl.transform.GetChild(1).gameObject;

        // The spawner object holds the campaign and the endless spawner, sharing the spawn points.
        var spawnerObj = Obj("Spawner", "Spawner");
        var spawner = spawnerObj.AddComponent<EnemySpawner>();
        spawner.levelChange = tiles;
        spawner.levelLabel = spawnerObj.AddComponent<LevelLabel>();
        spawner.levelLabel.label = Control<dfLabel>(ui, "LevelLabel");
        // All four areas share one array of four points at the corners x ±6, y ±3, inside the
        // teleport rect (-8..8, -5..5).
        spawner.forestSpawners = spawner.townSpawners = spawner.dungeonSpawners = spawner.throneSpawners =
            Points(new Vector3(-6, 3), new Vector3(6, 3), new Vector3(-6, -3), new Vector3(6, -3));
        // These lists are the very same array instance as the area points, so editing one edits
        // all.
        spawner.ghostSpawners = spawner.bossMinSpawners = spawner.safetySpawns = spawner.forestSpawners;
        // Every area's store walk starts at (-7, 3) and ends at (7, 3).
        spawner.forestStoreStarts = spawner.townStoreStarts = spawner.dungeonStoreStarts = spawner.throneStoreStarts = Points(new Vector3(-7, 3));
        spawner.forestStoreEnds = spawner.townStoreEnds = spawner.dungeonStoreEnds = spawner.throneStoreEnds = Points(new Vector3(7, 3));
        var endless = spawnerObj.AddComponent<EndlessSpawner>();
        endless.spawner = spawner;
        endless.stats = stats;
        endless.am = spawnerObj.AddComponent<AchievementManager>();
        endless.EndlessData = ScriptableObject.CreateInstance<EndlessData>();
        var slime = SlimePrefab();
        var keeper = KeeperPrefab();
        // Each tuple is (prefab, count, delay, gap). Only level 2 flags a store, and it is also
        // the one that includes the keeper.
        spawner.levels = new List<SpawnLevel>
        {
            Level(1, false, (slime, 3, 0.5f, 1f)),
            Level(2, true, (slime, 2, 0f, 2f), (keeper, 1, 1f, 0f)),
            Level(3, false, (slime, 4, 0f, 1f)),
        };

        // The player and its sword, a child tagged Weapon.
        var player = Obj("Player", "Player");
        player.transform.position = new Vector3(0, 0, -2);
        player.AddComponent<Rigidbody2D>().drag = 2;
        player.AddComponent<CircleCollider2D>().radius = 0.4f;
        player.AddComponent<SpriteRenderer>();
        var pc = player.AddComponent<PlayerControl>();
        var hs = player.AddComponent<HealthScript>();
        // The three health maxima and HealthMod's maxHealth are all 6 and should agree.
        hs.hp = hs.maxHP = hs.baseMaxHP = 6;
        hs.isEnemy = false;
        var hm = player.AddComponent<HealthMod>();
        hm.maxHealth = 6;
        player.AddComponent<TestingBot>();
        var sword = Child("Sword", player);
        // Deliver finds the sword by this Weapon tag and the player by its Player tag.
        sword.tag = "Weapon";
        sword.transform.localPosition = new Vector3(0, 1.5f, 0);
        sword.AddComponent<SpriteRenderer>();
        // With this box, Radius returns the half-diagonal, √(0.4² + 1.2²) / 2 ≈ 0.63.
        sword.AddComponent<BoxCollider2D>().size = new Vector2(0.4f, 1.2f);
        var ws = sword.AddComponent<WeaponStats>();
        ws.minDamage = 1; ws.maxDamage = 2; ws.radius = 1.5f; ws.reachOffset = 2.5f; ws.defaultSpin = 360;
        ws.hitEffect = Prefab("SwordHit").transform;
        Child("FXAttach", sword);
        var rs = sword.AddComponent<RotateSword>();
        rs.ws = ws;
        rs.rotating = true;
        rs.blockSprite = Child("Hands", sword).AddComponent<SpriteRenderer>();
        rs.sprites = new Sprite[16];
        // Sixteen poses times four sets gives 64 sprites. Each one goes by reflection into the
        // RotateSword field named pose plus set, for example "upright" + "S" into uprightS.
        // GetField returns null when no such public field exists, and SetValue then throws. Only
        // the plain set fills rs.sprites, in pose order from 0 (up) to 15 (downlefthalf).
        var poses = new[] { "up", "upright", "right", "downright", "down", "downleft", "left", "upleft", "downrighthalf", "rightdownhalf", "rightuphalf", "uprighthalf", "uplefthalf", "leftuphalf", "leftdownhalf", "downlefthalf" };
        for (int i = 0; i < poses.Length; i++)
            foreach (var set in new[] { "", "S", "I", "IF" })
            {
                var sprite = new Sprite(poses[i] + set);
                typeof(RotateSword).GetField(poses[i] + set).SetValue(rs, sprite);
                if (set == "") rs.sprites[i] = sprite;
            }

        // The mayhem guide carries the player during mayhem; its rays bounce off the walls on layer 8.
        var guide = Obj("MayhemGuide");
        var mayhem = guide.AddComponent<MayhemTest>();
        mayhem.cir2d = guide.AddComponent<CircleCollider2D>();
        mayhem.bt = bt; mayhem.mayhemGuide = guide; mayhem.parent = mayhem.ObjectToMove = guide.transform; mayhem.playerHealth = hs;
        // 1 << 8 is 256, the bit for layer 8, which matches the layer given to the walls below.
        mayhem.mask = 1 << 8;
        mayhem.speed = 12; mayhem.zoomLevel = 4; mayhem.zoomTimeIn = mayhem.zoomTimeOut = 0.3f; mayhem.twistLevel = 10;
        mayhem.mayhemParticles = Obj("MayhemFX"); mayhem.mayhemInitialFX = Obj("MayhemStartFX");
        mayhem.maleParticles = Obj("MaleFX"); mayhem.femaleParticles = Obj("FemaleFX");
        mayhem.maleInitial = Obj("MaleStartFX"); mayhem.femaleInitial = Obj("FemaleStartFX");
        // Walls stand at y ±5.5 (18 wide, 1 high) and x ±8.5 (1 wide, 12 high), just outside the
        // teleport rect.
        foreach (var (at, size) in new[] { (new Vector3(0, 5.5f), new Vector2(18, 1)), (new Vector3(0, -5.5f), new Vector2(18, 1)), (new Vector3(8.5f, 0), new Vector2(1, 12)), (new Vector3(-8.5f, 0), new Vector2(1, 12)) })
        {
            var wall = Obj("Wall");
            wall.layer = 8;
            wall.transform.position = at;
            wall.AddComponent<BoxCollider2D>().size = size;
        }

        var inv = Obj("Inventory", "Inventory").AddComponent<InventoryManager>();
        inv.inventoryItem1 = Control<dfSprite>(ui, "Slot1"); inv.inventoryItem2 = Control<dfSprite>(ui, "Slot2");
        inv.button1 = Control<dfButton>(ui, "ItemButton1"); inv.button2 = Control<dfButton>(ui, "ItemButton2");
        inv.potionFX = Prefab("PotionFX").transform;
        var pum = Obj("PowerUps").AddComponent<PowerUpManager>();
        // The weapons array holds only the sword.
        pum.qcl = qcl; pum.mayhem = mayhem; pum.player = player; pum.hscript = hs; pum.inventory = inv; pum.weapons = new[] { sword };
        pum.healFX = Prefab("HealFX").transform;
        pum.resNotification = Control<dfLabel>(ui, "ResNotice");
        // The inventory and the power-up manager hold references to each other.
        inv.pum = pum;
        var ability = Obj("AbilityButton").AddComponent<SpecialAbilityUI>();
        ability.pc = pc;
        ability.abilityButton = Control<dfSprite>(ui, "AbilityIcon");
        pc.specialUI = ability; pc.rs = rs; pc.cameraScript = follow; pc.mainCollider = player.GetComponent<CircleCollider2D>();

        var ph = player.AddComponent<PlayerHealth>();
        ph.hscript = hs; ph.healthMod = hm; ph.anim = player.AddComponent<Animator>(); ph.hud = hud;
        ph.gifRecorder = player.AddComponent<Moments.Recorder>();
        ph.shadow = gm.shadow.transform; ph.shadowSR = gm.shadow.GetComponent<SpriteRenderer>();
        ph.sr = player.GetComponent<SpriteRenderer>();
        ph.deathFX = Prefab("DeathFX").transform; ph.resurrectFX = Prefab("ResurrectFX").transform; ph.bombTrigger = Prefab("BombTrigger").transform;
        ph.deathsplosion = Child("Deathsplosion", player);
        ph.deathsplosion.AddComponent<SpriteRenderer>();
        ph.resDeathSplosion = Child("ResDeathsplosion", player);
        ph.resDeathSplosion.AddComponent<SpriteRenderer>(); ph.resDeathSplosion.AddComponent<Animator>();
        // Both explosion children start turned off.
        ph.deathsplosion.SetActive(false); ph.resDeathSplosion.SetActive(false);
        ph.auic = Obj("UIControl").AddComponent<ActiveUIControl>();
        ph.auic.scorePanel = Obj("ScorePanel");
        ph.unlockMan = Obj("Unlocks").AddComponent<UnlockManager>();
        ph.unlockMan.qcl = qcl;
        ph.unlockMan.questStartBackground = Control<dfSprite>(ui, "QuestWindow");
        ph.unlockMan.tapToDismissLabel = Control<dfLabel>(ui, "TapToDismiss");
        var quests = ph.unlockMan.questStartBackground;
        // A click on the quest window calls Dismiss on the unlock manager.
        quests.ClickTarget = ph.unlockMan; quests.ClickMethod = "Dismiss";

        // The ability menu, whose presentation opens the game: the quest window, then the character's drop-in on its shadow.
        var menuObj = new GameObject("AbilityMenu");
        menuObj.SetActive(false); // it wakes after the player, whom it looks up
        var menu = MenuWorld.PlayMenu(menuObj, ph.unlockMan);
        menu.doTweenTime = 0.5f;
        gm.abilityMenu = menu;
        // Eight heart sprites fill hearts[0] to hearts[7].
        for (int i = 0; i < 8; i++) ph.hearts[i] = Control<dfSprite>(ui, "Heart" + i);
        inv.ph = ph;

        // Breakable urns about the field.
        foreach (var at in new[] { new Vector3(-3, -2, -1), new Vector3(3, 2, -1) })
        {
            // The Breakable tag is what makes Deliver test urns against the player and the sword.
            var urn = Obj("Urn", "Breakable");
            urn.transform.position = at;
            urn.AddComponent<SpriteRenderer>().sprite = new Sprite("urn");
            urn.AddComponent<BoxCollider2D>();
            var b = urn.AddComponent<BreakableScript>();
            b.health = 3;
            b.damageSprite = new Sprite("urnCracked");
            b.ds = urn.AddComponent<DeathSpawn>();
            b.ds.drops = new[] { Prefab("Coin").transform };
            b.hitFX = b.breakableFX = b.spawnFX = Prefab("UrnFX").transform;
            // A broken urn respawns after somewhere between 4 and 8 seconds.
            b.randomRespawnTimeMin = 4; b.randomRespawnTimeMax = 8;
        }

        // The scene loads: every object wakes in order, the player last, and the game starts.
        foreach (var go in scene.Where(g => g != player)) go.SetActive(true);
        player.SetActive(true);
        // The menu wakes after the player.
        menuObj.SetActive(true);
        int kills = 0, broken = 0;
        // Static event counters; they count every kill and break reported while the loop runs.
        GameEvents.monsterKilled += (id, t) => kills++;
        GameEvents.objBroken += (id, p) => broken++;
        // StartGame is called only after one frame has been stepped.
        StandIn.Step(1f / 60f);
        gm.StartGame();

        bool storeOpened = false, storeClosed = false, questsUp = false;
        float storeOpenFor = 0;
        // Steps of 1/60 up to 60 give about 3600 frames; float accumulation can add or drop one.
        for (float t = 0; t < 60f; t += 1f / 60f)
        {
            Deliver();
            // The player taps the quest window away once it is up, and closes the store a second after it opened.
            if (!questsUp && quests.IsVisible) { questsUp = true; quests.DoClick(); }
            // Because && short-circuits, storeOpenFor grows only while the store is open. It
            // passes 1 after about 61 frames, then the button is clicked and the counter resets.
            if (StoreScript.storeActive && (storeOpenFor += 1f / 60f) > 1f) { storeClose.DoClick(); storeClosed = true; storeOpenFor = 0; }
            StandIn.Step(1f / 60f);
            // Checked after each step, so a store that opened and closed between prints still
            // counts as opened.
            storeOpened |= StoreScript.storeActive;
        }

        Console.WriteLine("After {0:F0} s of play ({1} frames):", Time.realtimeSinceStartup, Time.frameCount);
        Console.WriteLine("  level {0} of {1}, area {2}, music {3}", EnemySpawner.currentLevelNumber, spawner.levels.Count, TileFadeOut.currentEnviron, MasterAudio.currentPlaylist);
        // PrefabSpawnedCount with the slime template counts the slime copies still spawned.
        Console.WriteLine("  slimes killed: {0}, still out: {1}; urns broken: {2}", kills, PoolBoss.PrefabSpawnedCount(slime.transform), broken);
        Console.WriteLine("  player hp {0}/{1}, dead: {2}; score {3}; store opened: {4}, closed with its button: {5}, open now: {6}", hs.hp, hs.maxHP, hs.dead, score.score, storeOpened, storeClosed, StoreScript.storeActive);
        // The drop-in counts as done only if the character sits exactly at the shadow's position
        // plus gameShadowOffset.
        Console.WriteLine("  game start: quest window up {0}, tapped away {1}; the character dropped in on its shadow {2}, the UI player off {3}", questsUp, !quests.IsVisible,
            menu.gameCharIntro.transform.position == gm.shadow.transform.position + menu.gameShadowOffset, !menu.UIPlayer.gameObject.activeSelf);
        Console.WriteLine("  sword at {0:F0} degrees, player pose {1}, clock {2:F0} s", rs.heading, ph.sr.sprite?.name, stats.timer);
        // Clearing all three collections lets a later run rebuild the scene from nothing.
        StandIn.Clear();
        scene.Clear();
        touching.Clear();
    }

    /// <summary>
    /// What Unity's physics reports: a contact when two colliders start to overlap. The sword and the
    /// player touch enemies and urns (a collision, told to both), the player enters store circles (a trigger).
    /// </summary>
    static void Deliver()
    {
        // Only objects active in the hierarchy with an enabled Collider2D count; the first
        // Player-tagged and the first Weapon-tagged among them become the player and the sword.
        var live = StandIn.Objects.Where(g => g.activeInHierarchy && g.GetComponent<Collider2D>() != null && g.GetComponent<Collider2D>().enabled).ToList();
        var player = live.FirstOrDefault(g => g.tag == "Player");
        var sword = live.FirstOrDefault(g => g.tag == "Weapon");
        foreach (var other in live.Where(g => g.tag == "Enemy" || g.tag == "Breakable" || g.tag == "Store"))
            foreach (var self in new[] { player, sword })
            {
                if (self == null) continue;
                // A contact is when centre distance is below the summed radii. Player and slime
                // touch within 0.4 + 0.4 = 0.8, the sword and a slime within about 0.63 + 0.4 =
                // 1.03, and the player and the keeper's circle within 0.4 + 2 = 2.4.
                bool now = Vector2.Distance(self.transform.position, other.transform.position) < Radius(self) + Radius(other);
                // HashSet.Add returns false for a pair already present, so each overlap is
                // reported once, at its start.
                if (now && touching.Add((self, other)))
                {
                    // Store circles report a trigger to the keeper for the player only. A sword
                    // overlap is still recorded but sends nothing, and continue skips the
                    // collision.
                    if (other.tag == "Store") { if (self == player) other.SendMessage("OnTriggerEnter2D", player.GetComponent<Collider2D>()); continue; }
                    // The touched object always hears of the contact; the player also gets its own
                    // collision, while the sword is never told.
                    other.SendMessage("OnCollisionEnter2D", new Collision2D(other, self));
                    if (self == player) player.SendMessage("OnCollisionEnter2D", new Collision2D(player, other));
                }
                else if (!now) touching.Remove((self, other));
            }
        // The slime's wind-up clip ends with its AnimDone event.
        foreach (var slime in live.Select(g => g.GetComponent<SlimeAI>()).Where(s => s != null && s.anim.IsTriggerSet("JumpPrep")))
        {
            // The trigger is reset before AnimDone is sent, so the same wind-up is answered once,
            // in the Deliver call that first sees it.
            slime.anim.ResetTrigger("JumpPrep");
            slime.SendMessage("AnimDone");
        }
    }

    static float Radius(GameObject go)
    {
        var c = go.GetComponent<Collider2D>();
        // Non-circle colliders are cast to BoxCollider2D and sized by half their diagonal; any
        // other collider type throws.
        return c is CircleCollider2D circle ? circle.radius : ((BoxCollider2D)c).size.magnitude / 2f;
    }

    /// <summary>
    /// Every level gets kill-all, a 1-second first delay and changeLevelAfter set to the store
    /// flag. The per-entry lists are built in tuple order, so level 2 becomes enemyList [slime,
    /// keeper], maxEnemies [2, 1], enemyDelayTimes [0, 1], interSpawnDelays [2, 0], isStoreGuy
    /// [false, true]. Ghost and close-spawn flags are always false.
    /// </summary>
    static SpawnLevel Level(int number, bool store, params (GameObject prefab, int count, float delay, float gap)[] entries)
    {
        var level = ScriptableObject.CreateInstance<SpawnLevel>();
        level.levelNumber = number;
        level.requireKillAll = true;
        level.initialWaveDelay = 1;
        level.changeLevelAfter = store;
        level.enemyList = entries.Select(e => e.prefab).ToList();
        level.maxEnemies = entries.Select(e => e.count).ToList();
        level.enemyDelayTimes = entries.Select(e => e.delay).ToList();
        level.interSpawnDelays = entries.Select(e => e.gap).ToList();
        level.isStoreGuy = entries.Select(e => e.prefab.tag == "Store").ToList();
        level.isGhost = entries.Select(e => false).ToList();
        level.closeSpawns = entries.Select(e => false).ToList();
        return level;
    }

    static GameObject SlimePrefab()
    {
        // The Enemy tag lets Deliver test spawned slimes; the template itself stays inactive and
        // never collides.
        var slime = Prefab("Slime", "Enemy");
        slime.AddComponent<Rigidbody2D>();
        slime.AddComponent<CircleCollider2D>().radius = 0.4f;
        var ai = slime.AddComponent<SlimeAI>();
        var hs = slime.AddComponent<HealthScript>();
        hs.hp = hs.maxHP = 2;
        ai.sr = slime.AddComponent<SpriteRenderer>();
        ai.anim = slime.AddComponent<Animator>();
        ai.sounds = slime.AddComponent<EnemySounds>();
        ai.damageScript = slime.AddComponent<Damage>();
        ai.ds = slime.AddComponent<DeathSpawn>();
        ai.ds.drops = new[] { Prefab("Coin").transform };
        ai.ds.dropChance = 50;
        slime.AddComponent<HitByAbility>();
        slime.AddComponent<NameHolder>();
        ai.redScript = slime.AddComponent<FlashRed>();
        ai.shadow = Child("SlimeShadow", slime);
        ai.paletteTexs = new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
        ai.offsets = new[] { Vector3.right, Vector3.left };
        ai.spawnFX = Prefab("SlimeSpawnFX");
        ai.deathFX1 = ai.deathFX2 = ai.deathFX3 = Prefab("SlimeDeathFX").transform;
        ai.hitFXpixel1 = ai.hitFXpixel2 = ai.hitFXpixel3 = Prefab("SlimeHitFX").transform;
        return slime;
    }

    static GameObject KeeperPrefab()
    {
        // The keeper's Store tag also sets its isStoreGuy entry in Level.
        var keeper = Prefab("OldMan", "Store");
        keeper.AddComponent<Rigidbody2D>();
        var circle = keeper.AddComponent<CircleCollider2D>();
        circle.radius = 2f;
        // The 2-unit trigger circle is both the store's contact range in Deliver and the collider
        // handed to storeTrigger.
        circle.isTrigger = true;
        var oms = keeper.AddComponent<OldManStore>();
        oms.targetMod = keeper.AddComponent<TargetMod>();
        oms.aiPath = keeper.AddComponent<AIPathing>();
        oms.aiPath.speed = 1f;
        oms.pathFindMod = keeper.AddComponent<PathFindMod>();
        oms.aicontrol = keeper.AddComponent<AIController>();
        oms.anim = keeper.AddComponent<Animator>();
        oms.spawnFX = Prefab("StoreFX");
        var indicator = Prefab("StoreIndicator");
        indicator.AddComponent<dfSprite>(); indicator.AddComponent<dfTweenFloat>(); indicator.AddComponent<dfFollowObject>();
        oms.indicatorPrefab = indicator.transform;
        var trigger = keeper.AddComponent<storeTrigger>();
        trigger.trigger = circle;
        trigger.oms = oms;
        return keeper;
    }

    /// <summary>
    /// Top-level objects start inactive and are listed for the wake pass.
    /// </summary>
    static GameObject Obj(string name, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        go.SetActive(false);
        scene.Add(go);
        return go;
    }

    /// <summary>
    /// Children are not listed; they sit at the parent's origin and are active only while the
    /// parent is.
    /// </summary>
    static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    /// <summary>
    /// Templates start inactive and are not listed, so the wake pass never wakes them.
    /// </summary>
    static GameObject Prefab(string name, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// A new transform for each position; these points are not listed either.
    /// </summary>
    static Transform[] Points(params Vector3[] at) => at.Select(p => { var t = new GameObject("SpawnPoint").transform; t.position = p; return t; }).ToArray();

    /// <summary>
    /// A named child of the UI root carrying control T.
    /// </summary>
    static T Control<T>(dfGUIManager ui, string name) where T : dfControl
    {
        var go = new GameObject(name);
        go.transform.parent = ui.transform;
        return go.AddComponent<T>();
    }
}
