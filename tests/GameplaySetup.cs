/*
 * Rebuilds the play scene for tests and provides helpers that drive it. The constructor first
 * clears the static flags and registers the knight spin sheets. It then creates each root object
 * inactive through Obj, which records it in made, and adds and wires components by hand so that
 * every reference exists before anything runs. Start wakes the recorded roots in order, then the
 * player and then the ability menu, and takes one StandIn step. Static helpers build inactive
 * prefab templates, deliver collision messages, answer the slime's JumpPrep animation trigger and
 * advance time in 1/60 s frames, while tests reach the scene through the public fields.
 */
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using InControl;
using UnityEngine;

/// <summary>The play scene as the start builds it: each object made inactive, wired as the Inspector would, then all woken in order.</summary>
public class PlayWorld
{
    /// <summary>
    /// Handles to the wired objects and components, all assigned by the constructor, so tests can
    /// reach them without lookups.
    /// </summary>
    public GameObject player, sword, mayhemGuide;
    public PlayerControl pc; public PlayerHealth ph; public HealthScript hs; public RotateSword rs; public WeaponStats ws;
    public InventoryManager inv; public PowerUpManager pum; public MayhemTest mayhem; public BulletTime bt;
    public GameplayManager gm; public GameEvents events; public StoreScript store; public ScoreCalculator score;
    public EnemySpawner spawner; public EndlessSpawner endless; public QuestCompletionListener qcl;
    /// <summary>
    /// Root objects made by Obj, in creation order. Children made with a parent and objects made by
    /// Prefab are not listed here, so Start never activates them directly.
    /// </summary>
    public readonly List<GameObject> made = new List<GameObject>();

    /// <summary>
    /// Static fields keep their values from one test to the next, so each world begins by restoring
    /// a past-tutorial game: nobody dead, paused, in a store or in mayhem, no bullet time, both
    /// spawners free to engage, control scheme 3, mode 2, and no leftover touch direction, bot
    /// target or tilt calibration.
    /// </summary>
    public static void ResetStatics()
    {
        PlayerHealth.playerIsDead = PlayerHealth.waitingForIAP = PlayerHealth.IAPres = PlayerHealth.healthChange = false;
        PlayerControl.blockButton = PlayerControl.isDashing = false;
        PowerUpManager.isInvulnerable = MayhemTest.inMayhem = MayhemTest.btDone = MayhemTest.starting = BulletTime.engageBT = false;
        StoreScript.storeActive = GameplayManager.inGame = Tutorial.inTutorial = pauseButton.isPaused = false;
        EnemySpawner.okToEngage = EndlessSpawner.okToEngage = true;
        AppOptions.controls = 3; AppOptions.playerSpecial = 0; AppOptions.isGodMode = AppOptions.demoMode = AppOptions.endless = AppOptions.enableBotStat = false;
        AppOptions.bGlobalIsMale = true; AppOptions.mode = 2; AppOptions.TutorialSkip = true; // a later game, past the tutorial
        // A direction held by an earlier test would otherwise keep pushing the player in the next
        // one.
        TouchManager.Device.Direction.X = TouchManager.Device.Direction.Y = 0;
        TestingBot.enemyTarget = null;
        PlayerControl.xCalibration = PlayerControl.yCalibration = 0;
    }

    /// <summary>
    /// With no parent, the object is made inactive and added to made, so it waits for Start. With a
    /// parent it is only attached and stays active itself, so it wakes together with its root.
    /// </summary>
    public GameObject Obj(string name, string tag = "Untagged", Transform parent = null)
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.parent = parent;
        if (parent == null) { go.SetActive(false); made.Add(go); }
        return go;
    }

    /// <summary>
    /// A template object that is never added to made, so Start leaves it inactive.
    /// </summary>
    public static GameObject Prefab(string name, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// The new object is active and not recorded in made.
    /// </summary>
    public static T Ui<T>(string name) where T : dfControl => new GameObject(name).AddComponent<T>();

    /// <summary>
    /// Builds the scene in dependency order: each object is created before any field that refers to
    /// it is set. Nothing runs during construction because every root stays inactive until Start.
    /// </summary>
    public PlayWorld()
    {
        ResetStatics();
        // Both sheet paths get the same sixteen sprites, named spin0 to spin15, so either knight
        // loads a full spin sheet.
        var sprites = new Sprite[16];
        for (int i = 0; i < 16; i++) sprites[i] = new Sprite("spin" + i);
        Resources.Register("Characters/char_knight01_spin", sprites);
        Resources.Register("Characters/char_knight02_spin", sprites);

        // The MainCamera tag makes it Camera.main. The Animator on the camera is the one bt.anim
        // refers to.
        var camera = Obj("Main Camera", "MainCamera");
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<FollowCamera>();
        bt = camera.AddComponent<BulletTime>();
        bt.anim = camera.AddComponent<Animator>();

        Obj("Dictionary", "Dict").AddComponent<DialogContainer>();
        Obj("Playlists", "PLC").AddComponent<PlaylistController>();
        // The rectangle spans x from -8 to 8 and y from -5 to 5, the same box that MayhemTests
        // checks the waypoints against.
        Obj("GameField", "GameField").AddComponent<WizardTeleportArea>().teleportArea = new Rect(-8, -5, 16, 10);
        Obj("UI Root", "UIManager").AddComponent<dfGUIManager>();
        var inControl = Obj("InControl", "InControl");
        inControl.AddComponent<TouchManager>();
        // Pad is attached first, so it is child 0 and Stick is child 1; gm.stick below depends on
        // that order.
        Obj("Pad", "Untagged", inControl.transform);
        Obj("Stick", "Untagged", inControl.transform);
        Obj("Tutorial", "Tutorial").AddComponent<Tutorial>();

        var scripts2 = Obj("Scripts2", "Scripts2");
        events = scripts2.AddComponent<GameEvents>();
        gm = scripts2.AddComponent<GameplayManager>();
        scripts2.AddComponent<UIIndicatorCop>();
        var tiles = scripts2.AddComponent<TileFadeOut>();
        // Each environment sits at the same index as its playlist name. Every Obj call here makes
        // another recorded root.
        tiles.environments = new[] { Obj("Forest"), Obj("Town"), Obj("Dungeon"), Obj("Throne") };
        tiles.environPlaylists = new[] { "Forest", "Town", "Dungeon", "Throne" };
        tiles.fadeTime = 0.2f;
        score = scripts2.AddComponent<ScoreCalculator>();
        score.finalScoreLabel = Ui<dfLabel>("FinalScore");
        score.finalButtons = new[] { Ui<dfButton>("Again") };
        scripts2.AddComponent<SpawnCop>();
        qcl = scripts2.AddComponent<QuestCompletionListener>();
        var stats = Obj("Scripts", "Scripts").AddComponent<GameStats>();
        // This second GameEvents is on the Scripts object. The events field and gm.events both
        // point to the one on Scripts2.
        stats.gameObject.AddComponent<GameEvents>();
        store = Obj("StoreUI", "StoreUI").AddComponent<StoreScript>();
        store.storePanel = Ui<dfPanel>("StorePanel");
        store.deathOfferPanel = Ui<dfPanel>("DeathOffer");
        store.deathOfferTime = 2f;
        // These panels and labels start hidden, so any later visibility a test sees was set by the
        // game code.
        store.storePanel.IsVisible = store.deathOfferPanel.IsVisible = false;
        score.finalScoreLabel.IsVisible = score.finalButtons[0].IsVisible = false;
        var hud = Obj("HUD").AddComponent<HUDIntro>();
        hud.hudRoot = Ui<dfPanel>("HudRoot");
        hud.topRight = Ui<dfPanel>("TopRight");
        gm.events = events; gm.hudIntro = hud; gm.storeScript = store; gm.stats = stats; gm.tileFade = tiles;
        // One HitFX prefab is used for both hit effects.
        gm.projHitEffect = gm.invulnHitEffect = Prefab("HitFX").transform;
        gm.shadow = Obj("Shadow");
        gm.shadow.AddComponent<SpriteRenderer>();
        gm.stick = inControl.transform.GetChild(1).gameObject;
        gm.startDelay = 0.1f;

        // The spawner object holds both spawners, as the scene does.
        var spawnerObj = Obj("Spawner", "Spawner");
        // Both spawners live on one object, and EndlessSpawner receives the EnemySpawner through
        // its spawner field.
        spawner = spawnerObj.AddComponent<EnemySpawner>();
        spawner.levelChange = tiles;
        spawner.levelLabel = spawnerObj.AddComponent<LevelLabel>();
        spawner.levelLabel.label = Ui<dfLabel>("LevelLabel");
        // A single array of four corner points at (±6, ±3) is shared by all four areas. The next
        // line reuses it for ghost, boss-minion and safety spawns.
        spawner.forestSpawners = spawner.townSpawners = spawner.dungeonSpawners = spawner.throneSpawners = Points(new Vector3(-6, 3), new Vector3(6, 3), new Vector3(-6, -3), new Vector3(6, -3));
        spawner.ghostSpawners = spawner.bossMinSpawners = spawner.safetySpawns = spawner.forestSpawners;
        // Keepers start at the top (0, 6) and walk to the bottom (0, -6). StoreTests spawns one at
        // (0, 6) and targets forestStoreEnds[0].
        spawner.forestStoreStarts = spawner.townStoreStarts = spawner.dungeonStoreStarts = spawner.throneStoreStarts = Points(new Vector3(0, 6));
        spawner.forestStoreEnds = spawner.townStoreEnds = spawner.dungeonStoreEnds = spawner.throneStoreEnds = Points(new Vector3(0, -6));
        spawner.spawnTester = Prefab("SpawnTester").transform;
        spawner.spawnTester.gameObject.AddComponent<PlayerSpawnTester>();
        endless = spawnerObj.AddComponent<EndlessSpawner>();
        endless.spawner = spawner;
        endless.stats = stats;
        endless.am = spawnerObj.AddComponent<AchievementManager>();
        // Endless start positions are the same corner array as the campaign spawners.
        endless.startPos = spawner.forestSpawners;
        endless.EndlessData = ScriptableObject.CreateInstance<EndlessData>();
        endless.closeSpawnDistance = endless.midSpawnDistance = 100;

        // The player, its sword (a child, tagged Weapon) and the mayhem guide that carries it.
        player = Obj("Player", "Player");
        player.transform.position = new Vector3(0, 0, -2);
        foreach (var t in new[] { typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(SpriteRenderer) }) player.AddComponent(t);
        pc = player.AddComponent<PlayerControl>();
        hs = player.AddComponent<HealthScript>();
        // HealthScript and HealthMod both start at 6, and the health tests expect both to drop to
        // 5 after one hit.
        hs.hp = hs.maxHP = hs.baseMaxHP = 6;
        hs.isEnemy = false;
        var hm = player.AddComponent<HealthMod>();
        hm.maxHealth = 6;
        player.AddComponent<AnimTrigger>().anim = player.AddComponent<Animator>();

        sword = Obj("Sword", "Weapon", player.transform);
        // A local offset of 1.5 matches ws.radius; the sword test expects the sword to orbit 1.5
        // from the player.
        sword.transform.localPosition = new Vector3(0, 1.5f, 0);
        sword.AddComponent<SpriteRenderer>();
        sword.AddComponent<BoxCollider2D>();
        ws = sword.AddComponent<WeaponStats>();
        // Damage is fixed at 1, because min and max are equal. Tests that need a two-hit kill
        // raise both values to 2.
        ws.minDamage = 1; ws.maxDamage = 1; ws.radius = 1.5f; ws.reachOffset = 2.5f; ws.defaultSpin = 300; ws.stunDuration = 0.5f;
        ws.hitEffect = Prefab("SwordHit").transform;
        Obj("FXAttach", "Untagged", sword.transform);
        rs = sword.AddComponent<RotateSword>();
        rs.ws = ws; rs.rotating = true; rs.radiusSpeed = 0.5f;
        rs.blockSprite = Obj("Hands", "Untagged", sword.transform).AddComponent<SpriteRenderer>();
        // The sixteen slots are filled by SetPoses, in the same order as the named pose fields.
        rs.sprites = new Sprite[16];
        SetPoses(rs);

        mayhemGuide = Obj("MayhemGuide");
        mayhem = mayhemGuide.AddComponent<MayhemTest>();
        mayhem.cir2d = mayhemGuide.AddComponent<CircleCollider2D>();
        // The guide moves itself: parent and ObjectToMove are both its own transform.
        mayhem.bt = bt; mayhem.mayhemGuide = mayhemGuide; mayhem.parent = mayhem.ObjectToMove = mayhemGuide.transform;
        // 1 << 8 is 256, the mask for layer 8 only, which is the layer that Wall puts walls on.
        mayhem.playerHealth = hs; mayhem.mask = 1 << 8;
        mayhem.speed = 12; mayhem.zoomLevel = 4; mayhem.zoomTimeIn = 0.3f; mayhem.zoomTimeOut = 0.3f; mayhem.twistLevel = 10;
        // All six mayhem effect fields share one recorded object.
        mayhem.mayhemParticles = mayhem.mayhemInitialFX = mayhem.maleParticles = mayhem.femaleParticles = mayhem.maleInitial = mayhem.femaleInitial = Obj("MayhemFX");
        // The walls the mayhem bounce rays hit, on layer 8.
        Wall(new Vector3(0, 5.5f), new Vector2(18, 1)); Wall(new Vector3(0, -5.5f), new Vector2(18, 1));
        // Each wall is 1 unit thick, so the inner faces are at y ±5 and x ±8. This matches the
        // teleport area, and a player held to the right ends up between x 6 and 8.
        Wall(new Vector3(8.5f, 0), new Vector2(1, 12)); Wall(new Vector3(-8.5f, 0), new Vector2(1, 12));

        inv = Obj("Inventory", "Inventory").AddComponent<InventoryManager>();
        inv.inventoryItem1 = Ui<dfSprite>("Slot1"); inv.inventoryItem2 = Ui<dfSprite>("Slot2");
        inv.button1 = Ui<dfButton>("Item1"); inv.button2 = Ui<dfButton>("Item2");
        inv.potionFX = inv.resurrectFX = Prefab("PotionFX").transform;

        pum = Obj("PowerUps").AddComponent<PowerUpManager>();
        pum.qcl = qcl; pum.mayhem = mayhem; pum.player = player; pum.hscript = hs; pum.inventory = inv;
        pum.weapons = new[] { sword };
        pum.spinFX = pum.reachFX = pum.invulnFX = Prefab("PotionEffect");
        // The heal effect is the transform of the same PotionEffect prefab used by the other three
        // effects.
        pum.healFX = pum.spinFX.transform;
        pum.resNotification = Ui<dfLabel>("ResNote");
        pum.resFlash = pum.resNotification.gameObject.AddComponent<dfTweenFloat>();
        pum.soundInvulnLoop = "Invulnerable Loop";
        // inv.pum can only be set once pum exists, and inv.ph is set at the end for the same
        // reason.
        inv.pum = pum;

        var ability = Obj("AbilityButton").AddComponent<SpecialAbilityUI>();
        ability.pc = pc; ability.abilityButton = Ui<dfSprite>("AbilityIcon");
        pc.specialUI = ability; pc.rs = rs;

        // PlayerHealth is the last component added to the player, after every object it refers to
        // has been created.
        ph = player.AddComponent<PlayerHealth>();
        ph.hscript = hs; ph.healthMod = hm; ph.anim = player.GetComponent<Animator>();
        ph.hud = hud; ph.gifRecorder = player.AddComponent<Moments.Recorder>();
        ph.shadow = gm.shadow.transform; ph.shadowSR = gm.shadow.GetComponent<SpriteRenderer>();
        ph.sr = player.GetComponent<SpriteRenderer>();
        ph.deathFX = ph.resurrectFX = ph.bombTrigger = Prefab("DeathFX").transform;
        ph.deathsplosion = Obj("Deathsplosion", "Untagged", player.transform);
        ph.deathsplosion.AddComponent<SpriteRenderer>();
        ph.resDeathSplosion = Obj("ResDeathsplosion", "Untagged", player.transform);
        ph.resDeathSplosion.AddComponent<SpriteRenderer>(); ph.resDeathSplosion.AddComponent<Animator>();
        ph.auic = Obj("UIControl").AddComponent<ActiveUIControl>();
        ph.auic.scorePanel = Obj("ScorePanel");
        ph.unlockMan = Obj("Unlocks").AddComponent<UnlockManager>();
        ph.unlockMan.qcl = qcl; ph.unlockMan.questStartBackground = Ui<dfSprite>("QuestWindow"); ph.unlockMan.tapToDismissLabel = Ui<dfLabel>("TapToDismiss");
        ph.resWaitTime = 0.1f; ph.startPoint = Obj("StartPoint").transform;
        // Filling by index requires ph.hearts to already hold at least eight slots. The health
        // tests expect three hearts shown at 6 hp and four at 8.
        for (int i = 0; i < 8; i++) ph.hearts[i] = Ui<dfSprite>("Heart" + i);
        // The ability menu, whose presentation opens each game; it wakes after the player, whom it looks up.
        var menu = new GameObject("AbilityMenu");
        // The menu is not recorded in made. It stays inactive until Start has woken the player.
        menu.SetActive(false);
        gm.abilityMenu = MenuWorld.PlayMenu(menu, ph.unlockMan);
        inv.ph = ph;
    }

    /// <summary>Wakes every object in the order made, as a loaded scene does.</summary>
    public PlayWorld Start()
    {
        // The player is skipped in the loop so that it wakes after every other root.
        foreach (var go in made) if (go != player) go.SetActive(true);
        player.SetActive(true);
        gm.abilityMenu.gameObject.SetActive(true);
        // One 0.02 s step runs before the world is returned. Returning the world allows chaining,
        // as in new PlayWorld().Start().
        StandIn.Step(0.02f);
        return this;
    }

    /// <summary>
    /// Each point is its own recorded root, placed at the matching entry of at.
    /// </summary>
    Transform[] Points(params Vector3[] at)
    {
        var points = new Transform[at.Length];
        for (int i = 0; i < at.Length; i++) { points[i] = Obj("Point").transform; points[i].position = at[i]; }
        return points;
    }

    void Wall(Vector3 at, Vector2 size)
    {
        var wall = Obj("Wall");
        // Layer 8 is the only layer in mayhem.mask, so the bounce rays hit only these walls.
        wall.layer = 8;
        wall.transform.position = at;
        wall.AddComponent<BoxCollider2D>().size = size;
    }

    /// <summary>
    /// Uses reflection to set each pose field named in names to a sprite of the same name, and
    /// stores that sprite at the same index of rs.sprites. For example, index 2 gets "right" in
    /// both places. GetField returns null for a name with no public field, so each name must match
    /// a field exactly.
    /// </summary>
    static void SetPoses(RotateSword rs)
    {
        var names = new[] { "up", "upright", "right", "downright", "down", "downleft", "left", "upleft", "downrighthalf", "rightdownhalf", "rightuphalf", "uprighthalf", "uplefthalf", "leftuphalf", "leftdownhalf", "downlefthalf" };
        for (int i = 0; i < names.Length; i++) typeof(RotateSword).GetField(names[i]).SetValue(rs, rs.sprites[i] = new Sprite(names[i]));
    }

    /// <summary>A slime prefab with what its Inspector holds.</summary>
    public static GameObject SlimePrefab()
    {
        // The prefab's hp is 2: two hits at the sword's default damage of 1, or a single
        // Damage(2), kill it.
        var slime = Prefab("Slime", "Enemy");
        foreach (var t in new[] { typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(HitByAbility) }) slime.AddComponent(t);
        var ai = slime.AddComponent<SlimeAI>();
        var hs = slime.AddComponent<HealthScript>();
        hs.hp = hs.maxHP = 2;
        ai.sr = slime.AddComponent<SpriteRenderer>();
        ai.anim = slime.AddComponent<Animator>();
        ai.sounds = slime.AddComponent<EnemySounds>();
        ai.damageScript = slime.AddComponent<Damage>();
        ai.ds = slime.AddComponent<DeathSpawn>();
        // There is one drop, so the tests expect exactly one Coin spawn per death.
        ai.ds.drops = new[] { Prefab("Coin").transform };
        ai.redScript = slime.AddComponent<FlashRed>();
        ai.shadow = new GameObject("SlimeShadow");
        ai.shadow.transform.parent = slime.transform;
        ai.paletteTexs = new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
        ai.offsets = new[] { Vector3.right };
        ai.spawnFX = Prefab("SlimeSpawnFX");
        ai.deathFX1 = ai.deathFX2 = ai.deathFX3 = Prefab("SlimeDeathFX").transform;
        ai.hitFXpixel1 = ai.hitFXpixel2 = ai.hitFXpixel3 = Prefab("SlimeHitFX").transform;
        ai.waitTime = 0.2f;
        return slime;
    }

    /// <summary>Unity's animation events the slime's clips raise: the jump wind-up ends with AnimDone.</summary>
    public static void AnimationEvents()
    {
        // Matches are copied with ToList before the loop, so StandIn.Objects is not walked while
        // the AnimDone handlers run. Each trigger is reset before the message is sent, so the same
        // wind-up does not send AnimDone twice.
        foreach (var slime in StandIn.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<SlimeAI>()).Where(s => s != null).ToList())
            if (slime.anim.IsTriggerSet("JumpPrep")) { slime.anim.ResetTrigger("JumpPrep"); slime.SendMessage("AnimDone"); }
    }

    /// <summary>A contact as Unity's physics reports it, told to <paramref name="self"/>.</summary>
    public static void Touch(GameObject self, GameObject other) => self.SendMessage("OnCollisionEnter2D", new Collision2D(self, other));

    /// <summary>
    /// Raises the animation events before every 1/60 s step, about seconds × 60 frames in all.
    /// Because t accumulates in float, a run may take one extra frame.
    /// </summary>
    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 1f / 60f) { AnimationEvents(); StandIn.Step(1f / 60f); }
    }
}
