using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The main menu scene's menus as the start builds them: the objects they look up, each menu wired as the
/// Inspector would (a plain control, tween or asset for every one it names, empty lists and texts), the shared scroll
/// bar tweens handing on to the character menu and its handlers called as the buttons would.</summary>
public class MenuWorld
{
    public GameEvents events; public GameplayManager gm; public MainMenuScript mm; public CharSelectMenu chars; public ModeMenu mode;
    public AbilityMenu ability; public LevelSelectMenu level; public UnlockManager unlocks; public CoinDoublerScript cds;
    public EnemySpawner spawner; public Transform uiPlayer;
    static readonly string[] Keys = { "BlockUnlock", "ShotUnlock", "DashUnlock", "BombUnlock", "TeleUnlock", "AdvancedUnlock", "EndlessUnlock" };

    public static T Fill<T>(T c) where T : Component
    {
        foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var v = f.GetValue(c);
            if (v != null && !(v is UnityEngine.Object o && o == null)) continue;
            var t = f.FieldType;
            if (typeof(dfControl).IsAssignableFrom(t) || typeof(dfTweenPlayableBase).IsAssignableFrom(t)) f.SetValue(c, new GameObject(f.Name).AddComponent(t));
            else if (t == typeof(Transform)) f.SetValue(c, StandIn.Prefab(new GameObject(f.Name)).transform);
            else if (t == typeof(GameObject)) f.SetValue(c, new GameObject(f.Name));
            else if (t == typeof(string)) f.SetValue(c, "");
            else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
        }
        return c;
    }

    Transform holder;

    T Add<T>(string name, string tag = "Untagged") where T : Component
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.parent = holder;
        return Fill(go.AddComponent<T>());
    }

    static Transform At(float x, float y) { var t = new GameObject("Point").transform; t.position = new Vector3(x, y, 0); return t; }

    /// <summary>A pooled prefab holding the given component, filled.</summary>
    public static T Prefab<T>(string name, string tag = "Enemy") where T : Component
    {
        var go = StandIn.Prefab(new GameObject(name) { tag = tag });
        go.AddComponent<SpriteRenderer>();
        return Fill(go.AddComponent<T>());
    }

    /// <summary>The shot's pooled prefab, flying at its target.</summary>
    public static PlayerShotMoveScript Shot(string name, string tag)
    {
        var s = Prefab<PlayerShotMoveScript>(name, tag);
        s.gameObject.AddComponent<Rigidbody2D>();
        s.target = new GameObject("ShotTarget").transform;
        return s;
    }

    /// <summary>The tutorial slime's pooled prefab: a body that jumps, a shadow child, one hit point.</summary>
    public static CinemaSlime Slime()
    {
        var s = Prefab<CinemaSlime>("CinemaSlime");
        var go = s.gameObject;
        s.anim = go.AddComponent<Animator>(); s.sr = go.GetComponent<SpriteRenderer>(); s.sounds = go.AddComponent<EnemySounds>();
        s.healthscript = go.AddComponent<HealthScript>(); s.healthscript.maxHP = 1;
        s.damageScript = go.AddComponent<Damage>(); s.ds = go.AddComponent<DeathSpawn>(); s.cir2d = go.AddComponent<CircleCollider2D>();
        s.shadow = new GameObject("Shadow");
        s.shadow.transform.parent = go.transform;
        s.shadow.AddComponent<SpriteRenderer>();
        return s;
    }

    /// <summary>The bike's pooled prefab: a shielded rider with three hit points, its breaker circle and shadow.</summary>
    public static BikeAI Bike(string name = "Bike")
    {
        var b = Prefab<BikeAI>(name);
        var go = b.gameObject;
        b.anim = go.AddComponent<Animator>(); b.sr = go.GetComponent<SpriteRenderer>(); b.sounds = go.AddComponent<EnemySounds>();
        b.healthscript = go.AddComponent<HealthScript>(); b.healthscript.maxHP = 3;
        b.dmgScript = go.AddComponent<Damage>(); b.ds = go.AddComponent<DeathSpawn>(); b.redScript = go.AddComponent<FlashRed>();
        go.AddComponent<CircleCollider2D>(); go.AddComponent<Rigidbody2D>(); go.AddComponent<HitByAbility>();
        var breaker = new GameObject("Breaker");
        breaker.transform.parent = go.transform;
        b.breaker = breaker.AddComponent<CircleCollider2D>();
        b.shadow = new GameObject("Shadow").transform;
        b.shadow.parent = go.transform;
        return b;
    }

    public MenuWorld()
    {
        AppOptions.controls = 3; AppOptions.controlsSet = AppOptions.bGenderSet = AppOptions.modeSet = AppOptions.bAbilitySet = false;
        AppOptions.mode = 0; AppOptions.playerSpecial = 0; AppOptions.endless = AppOptions.enableBotStat = AppOptions.TutorialSkip = false;
        AppOptions.bGlobalIsMale = true;
        LogoRotateTweens.bGoingBack = LogoRotateTweens.bGoingForward = false;
        GameplayManager.inGame = false; EnemySpawner.okToEngage = true; EnemySpawner.currentLevelNumber = 0;
        MenuState.UpdateMenuState(ActiveMenu.Character);

        new GameObject("Dictionary") { tag = "Dict" }.AddComponent<DialogContainer>();
        var sounds = Add<MainMenuSounds>("MMRoot", "MMRoot");
        Add<dfGUIManager>("UI Root", "UIManager");
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        new GameObject("GameField") { tag = "GameField" }.AddComponent<WizardTeleportArea>().teleportArea = new Rect(-8, -5, 16, 10);
        Fill(new GameObject("Sword") { tag = "Weapon" }.AddComponent<WeaponStats>()).gameObject.AddComponent<CircleCollider2D>();
        var input = new GameObject("InControl") { tag = "InControl" }.AddComponent<InControl.TouchManager>().transform;
        new GameObject("Touch").transform.parent = input; new GameObject("Stick").transform.parent = input;
        Fill(new GameObject("Character") { tag = "Player" }.AddComponent<PlayerControl>()).gameObject.AddComponent<Rigidbody2D>();
        spawner = Add<EnemySpawner>("Spawner", "Spawner");
        new GameObject("GoldStore") { tag = "GoldStore" }.AddComponent<GoldStoreScript>().gameObject.AddComponent<dfPanel>().IsVisible = false;

        var menus = new GameObject("Menus");
        menus.SetActive(false);
        holder = menus.transform;
        var scripts = new GameObject("Scripts2") { tag = "Scripts2" };
        scripts.transform.parent = holder;
        events = scripts.AddComponent<GameEvents>();
        gm = Fill(scripts.AddComponent<GameplayManager>());
        mm = Add<MainMenuScript>("MainMenu");
        var logo = Add<LogoRotateTweens>("Logo");
        gm.events = mm.events = logo.events = events;
        gm.hudIntro = Add<HUDIntro>("HUD"); gm.storeScript = Add<StoreScript>("Store"); gm.storeScript.events = events;
        gm.tutScript = Add<Tutorial>("Tutorial"); gm.stats = Add<GameStats>("Stats"); gm.tileFade = Add<TileFadeOut>("Tiles");
        logo.logo = Add<RotateTween>("LogoSpin");
        var buttons = Add<GenericButtonPositions>("Buttons");
        chars = Add<CharSelectMenu>("CharSelect");
        mode = Add<ModeMenu>("ModeSelect");
        level = Add<LevelSelectMenu>("LevelSelect");
        unlocks = Add<UnlockManager>("Unlocks");
        cds = Add<CoinDoublerScript>("CoinDoubler");
        var abilityGroup = new GameObject("AbilityGroup");
        abilityGroup.transform.parent = holder;
        ability = abilityGroup.AddComponent<AbilityMenu>();

        var scrollIn = Add<dfTweenVector3>("ScrollIn"); scrollIn.CompletedTarget = chars; scrollIn.CompletedMethod = "BringInCharSelectPart2";
        var scrollOut = Add<dfTweenVector3>("ScrollOut"); scrollOut.CompletedTarget = chars; scrollOut.CompletedMethod = "CharSelectOutPart2";
        var cover = StandIn.Prefab(new GameObject("FullCover"));
        cover.AddComponent<dfSprite>(); cover.AddComponent<dfTweenFloat>(); cover.AddComponent<dfTweenFloat>();

        chars.mainScript = chars.mmScript = mm; chars.charSelect = chars; chars.abilityMenu = ability; chars.modeMenu = mode;
        chars.lsm = level; chars.menuButtons = buttons; chars.events = events; chars.manager = gm; chars.mainMenu = logo;
        chars.abilityUI = Add<SpecialAbilityUI>("AbilityButton");
        chars.scrollBarIn = scrollIn; chars.scrollBarOut = scrollOut; chars.fullCover = cover.transform;
        chars.femaleSpriteGO = chars.femaleSprite.gameObject; chars.maleSpriteGO = chars.maleSprite.gameObject;

        mode.mmScript = mm; mode.mmSounds = sounds;
        mode.store = gm.storeScript; mode.hud = gm.hudIntro; mode.mainMenu = logo; mode.charMenu = chars; mode.unlockMan = unlocks;
        mode.menuButtons = buttons; mode.scrollbarIn = scrollIn; mode.scrollBarOut = scrollOut;

        level.abilityMenu = ability;
        level.forestMonster = Prefab<HealthScript>("Slime").transform;
        level.dungeonMonster = Prefab<GargoyleDieState>("Gargoyle").transform;

        unlocks.rewardStorageKeys = Keys;
        unlocks.questArray = Keys.Select((k, i) => new GameObject("Quest" + i).AddComponent<Quest>()).ToArray();
        unlocks.skipPrices = new[] { 100, 250, 500 };
        unlocks.store = gm.storeScript; unlocks.abilityMenu = ability; unlocks.qcl = scripts.AddComponent<QuestCompletionListener>();
        unlocks.questStartBackground.ClickTarget = unlocks; unlocks.questStartBackground.ClickMethod = "Dismiss";
        unlocks.questLabels = new[] { Add<dfLabel>("Quest1"), Add<dfLabel>("Quest2") };

        cds.unlockMan = unlocks;
        cds.adMan = new GameObject("Ads").AddComponent<AdManager>();

        uiPlayer = new GameObject("UIPlayer") { tag = "UIPlayer" }.AddComponent<SpriteRenderer>().transform;
        var block = new GameObject("BlockSprite").AddComponent<SpriteRenderer>();
        block.transform.parent = uiPlayer;
        var rs = Fill(new GameObject("UISword").AddComponent<RotateSword>());
        rs.transform.parent = uiPlayer; rs.gameObject.AddComponent<SpriteRenderer>();
        rs.ws = rs.gameObject.AddComponent<WeaponStats>(); rs.blockSprite = block;
        ability.UIPlayer = uiPlayer; ability.uibt = uiPlayer.gameObject.AddComponent<UIBlockTrigger>();
        ability.sword = ability.mainSword = rs; ability.uiCharBlockSprite = block;
        ability.UICharIntro = new GameObject("UICharIntro");
        ability.dr = ability.UICharIntro.AddComponent<SpriteRenderer>().gameObject.AddComponent<DisableRendering>();
        ability.charAnim = ability.UICharIntro.AddComponent<Animator>();
        ability.reskinScript = ability.UICharIntro.AddComponent<PlayerSpriteSwap>();
        ability.gameCharIntro = new GameObject("GameCharIntro");
        ability.gameDr = ability.gameCharIntro.AddComponent<DisableRendering>();
        ability.gameCharAnim = ability.gameCharIntro.AddComponent<Animator>();
        ability.gameReskin = ability.gameCharIntro.AddComponent<PlayerSpriteSwap>();
        ability.introShadow = new GameObject("Shadow").AddComponent<SpriteRenderer>().transform;
        ability.demoStart = At(0, 0); ability.initialPlacement = At(0, -3);
        ability.abilityTarget1 = At(-2, 0); ability.abilityTarget2 = At(-2, 1); ability.abilityTarget3 = At(2, 1);
        ability.uiSpawns = new[] { At(-3, 3), At(3, 3) }; ability.uiSpawnTargets = new[] { At(-1, 2), At(1, 2) };
        ability.horizTargets = new[] { At(-4, 0) };
        ability.unlockMan = unlocks; ability.controlsMenu = chars; ability.mmScript = mm; ability.store = gm.storeScript;
        ability.hud = gm.hudIntro; ability.cds = cds;
        ability.fullCoverScript = Add<FullScreenFaderUI>("FullCoverFader");
        ability.scrollBarIn = scrollIn; ability.scrollBarOut = scrollOut;
        ability.spawnedList = new System.Collections.Generic.List<Transform>();
        ability.uiSlime = Slime().transform;
        ability.uiDarkNut = Bike("DarkNut").transform; ability.uiDarkNut.GetComponent<BikeAI>().introNut = true;
        ability.uiDumbNut = Bike("DumbNut").transform; ability.uiDumbNut.GetComponent<BikeAI>().dumbNut = true;
        ability.shotPrefab = Shot("UIShot", "IntroObject").transform;
        At(-2, 1).name = "DemoPlacement2"; At(2, 1).name = "DemoPlacement3";
        Fill(ability);
        menus.SetActive(true);
        StandIn.Step(0.02f);
    }

    /// <summary>The player's health (for the quest results' hand-over), with the objects it looks up.</summary>
    public PlayerHealth Health()
    {
        new GameObject("PLC") { tag = "PLC" }.AddComponent<DarkTonic.MasterAudio.PlaylistController>();
        new GameObject("Scripts") { tag = "Scripts" }.AddComponent<GameStats>();
        Fill(new GameObject("StoreUI") { tag = "StoreUI" }.AddComponent<StoreScript>());
        new GameObject("Inventory") { tag = "Inventory" }.AddComponent<InventoryManager>().enabled = false;
        var ph = GameObject.Find("Character").AddComponent<PlayerHealth>();
        ph.enabled = false;
        return ph;
    }

    /// <summary>Runs frames until the condition holds (at most the given seconds).</summary>
    public static bool Until(Func<bool> done, float seconds = 10f)
    {
        for (float t = 0; t < seconds && !done(); t += 1f / 60f) StandIn.Step(1f / 60f);
        return done();
    }
}

public class MenuFlowTests : Scene
{
    [Fact]
    public void CharacterSelectTakesTheBodyAndMovesOnToControls()
    {
        var w = new MenuWorld();
        w.chars.BringInCharSelect();
        Assert.True(MenuWorld.Until(() => AppOptions.bGenderSet));
        Assert.True(AppOptions.bGlobalIsMale && w.chars.femaleButton.IsVisible && w.chars.maleSprite.IsVisible);

        w.chars.OnButtonFemaleHit();
        Assert.False(AppOptions.bGlobalIsMale);
        Assert.Equal(1, SPrefs.GetInt("DefaultGender"));

        w.chars.OnContButtonHit();
        Assert.True(MenuWorld.Until(() => w.mm.mmState == mainMenuState.controls && w.chars.vpadSprite.IsVisible && !w.chars.joystickSprite.IsVisible));
        w.chars.OnBackButtonHit();
        Assert.True(MenuWorld.Until(() => w.mm.mmState == mainMenuState.gender && w.chars.femaleSprite.IsVisible && w.chars.maleButton.IsVisible));
    }

    [Fact]
    public void ControlsTakeJoystickTiltWithCalibrationOrPadAndFollowTheController()
    {
        var w = new MenuWorld();
        AppOptions.bGenderSet = true;
        w.chars.ControlMenuIn();
        Assert.True(MenuWorld.Until(() => AppOptions.controlsSet));
        Assert.Equal(3, AppOptions.controls);
        Assert.True(w.chars.joyDisabledSprite.IsVisible && !w.chars.joystickButton.IsVisible);

        w.chars.OnTiltPress();
        Assert.Equal(2, AppOptions.controls);
        w.chars.OnContButtonHit();
        Assert.True(w.chars.calibPanel.IsVisible);
        Input.acceleration = new Vector3(0.6f, 0.8f, 0f);
        w.chars.StartCalibrate();
        Assert.True(MenuWorld.Until(() => w.chars.returnButton.IsVisible));
        Assert.Equal(0.6f, PlayerControl.xCalibration, 3);
        w.chars.ReturnButton();
        Assert.True(MenuWorld.Until(() => w.mm.mmState == mainMenuState.ability));
        Assert.True(w.chars.calibrated && !w.chars.calibPanel.IsVisible);

        Input.joystickNames = new[] { "Pad" };
        w.chars.ControllerConnected();
        Assert.Equal(1, AppOptions.controls);
        Assert.Equal(dfButton.ButtonState.Disabled, w.chars.vpadButton.State);
        Input.joystickNames = new[] { "" };
        w.chars.ControllerDisconnected();
        Assert.True(w.chars.vpadButton.IsInteractive && !w.chars.joystickButton.IsInteractive);

        var menu = w.chars.gameObject.AddComponent<NewControlMenu>();
        MenuWorld.Fill(menu).mainScript = w.mm;
        StandIn.Step(0.02f);
        menu.ControlMenuIn2();
        Assert.True(menu.labelVpad.IsVisible && menu.vpadSprite.IsVisible);
        menu.OnTiltPress();
        Assert.Equal(2, AppOptions.controls);
        Assert.Equal(1, SPrefs.GetInt("DefaultControls"));
        menu.ControllerConnected();
        Assert.Equal(1, AppOptions.controls);
        Assert.False(menu.tiltButton.IsInteractive);
        menu.ControllerDisconnected();
        Assert.True(menu.tiltButton.IsInteractive && !menu.joystickButton.IsInteractive);
    }

    [Fact]
    public void ModeLoadsTheSavedModeAndTakesCampaignOrEndless()
    {
        SPrefs.SetInt("DefaultMode", 2);
        SPrefs.SetInt("EndlessUnlock", 1);
        var w = new MenuWorld();
        w.mode.ModeSelectIn();
        Assert.True(MenuWorld.Until(() => AppOptions.modeSet));
        Assert.Equal(1, AppOptions.mode);
        Assert.True(w.mode.btnEndSprite.IsVisible && !w.mode.btnEndless.IsVisible);

        w.mode.CampaignPressed();
        Assert.Equal(2, AppOptions.mode);
        Assert.False(AppOptions.endless);
        Assert.Equal(1, SPrefs.GetInt("DefaultMode"));
        w.mode.EndlessPressed();
        Assert.Equal(1, AppOptions.mode);
        Assert.True(AppOptions.endless);
        Assert.Equal(2, SPrefs.GetInt("DefaultMode"));

        w.chars.OnContButtonHit();
        Assert.True(MenuWorld.Until(() => w.mm.mmState == mainMenuState.gender && AppOptions.bGenderSet));
    }

    [Fact]
    public void AbilitiesShowTheUnlockedOnesDemonstrateEachAndStartTheGame()
    {
        SPrefs.SetInt("ShotUnlock", 1);
        var w = new MenuWorld();
        w.mm.mmState = mainMenuState.ability;
        w.ability.BringInAbilities();
        Assert.True(MenuWorld.Until(() => w.ability.skillNameLabel.Text == "Bolt" && w.ability.teleportDisabled.IsVisible));
        Assert.Equal(2, AppOptions.playerSpecial);
        Assert.True(w.ability.shotButton.IsVisible && w.ability.boltSprite.IsVisible);
        Assert.True(w.ability.blockDisabled.IsVisible && !w.ability.blockButton.IsVisible && !w.ability.teleportButton.IsVisible);
        Assert.True(MenuWorld.Until(() => PoolBoss.PrefabSpawnedCount(w.ability.boltPrefab) > 0));

        w.ability.OnShotHit();
        Assert.Equal(3, SPrefs.GetInt("DefaultAbility"));
        Assert.True(MenuWorld.Until(() => PoolBoss.PrefabSpawnedCount(w.ability.shotPrefab) > 0));
        w.ability.OnBlockHit();
        Assert.True(MenuWorld.Until(() => w.ability.sword.hijackBlockButton));
        w.ability.OnDashHit();
        Assert.True(MenuWorld.Until(() => w.uiPlayer.position == w.ability.abilityTarget3.position));
        w.ability.OnBombHit();
        Assert.True(MenuWorld.Until(() => PoolBoss.PrefabSpawnedCount(w.ability.bombPrefab) > 0));
        w.ability.OnTeleportHit();
        Assert.True(MenuWorld.Until(() => PoolBoss.PrefabSpawnedCount(w.ability.teleportFX) > 0 && w.uiPlayer.position == w.ability.abilityTarget3.position));
        Assert.Equal(6, AppOptions.playerSpecial);

        w.chars.OnContButtonHit();
        Assert.True(w.gm.startingGame);
        Assert.Equal(mainMenuState.ability, w.mm.mmState);
    }

    [Fact]
    public void LevelSelectWithPremiumPicksTheWorldAndStartsThere()
    {
        var w = new MenuWorld();
        DKUnityIAP.hasPremium = true;
        w.level.dungeonNum = 9;
        w.mm.mmState = mainMenuState.ability;
        w.ability.BringInAbilities();
        Assert.True(MenuWorld.Until(() => w.ability.teleportButton.IsVisible));
        w.chars.OnContButtonHit();
        Assert.True(MenuWorld.Until(() => w.level.inMenu));
        Assert.Equal(mainMenuState.level, w.mm.mmState);
        Assert.False(w.gm.startingGame);
        var slime = GameObject.Find("Slime").GetComponent<HealthScript>();
        Assert.True(w.level.backForest.IsVisible && w.level.btnForestPress.IsVisible && !slime.dead);

        w.level.ButtonDungeon();
        Assert.True(slime.dead);
        Assert.True(w.level.backDungeon.IsVisible && !w.level.btnDungeon.IsVisible);
        w.chars.OnContButtonHit();
        Assert.True(w.gm.startingGame && AppOptions.TutorialSkip);
        Assert.Equal(9, w.spawner.levelNumber);
        Assert.Equal(3, w.spawner.worldToStartWith);
        Assert.Equal(3, SPrefs.GetInt("DefaultLevel"));
        var gargoyle = GameObject.Find("Gargoyle");
        StandIn.Run(1.1f);
        Assert.False(gargoyle.activeSelf);
    }

    static void Hit(Component target, Vector3 from)
    {
        var sword = GameObject.FindGameObjectWithTag("Weapon");
        sword.transform.position = target.transform.position + from;
        target.SendMessage("OnCollisionEnter2D", new Collision2D(target.gameObject, sword));
    }

    [Fact]
    public void BikeChargesWhatItSeesBreaksFreeFlashesWhenHitAndDies()
    {
        var w = new MenuWorld();
        new GameObject("Scripts").AddComponent<GameEvents>();
        var player = GameObject.Find("Character");
        player.transform.position = new Vector3(3, 0, 0);
        player.layer = 16;
        player.AddComponent<CircleCollider2D>();
        var bike = PoolBoss.SpawnInPool(MenuWorld.Bike().transform, Vector3.zero, Quaternion.identity).GetComponent<BikeAI>();
        StandIn.Run(0.3f);
        Assert.Equal(2, bike.anim.GetInteger("Direction"));
        Assert.Equal(new Vector2(6, 0), bike.GetComponent<Rigidbody2D>().velocity);
        StandIn.Run(2.2f);
        Assert.NotEqual(Vector3.zero, bike.travelDir);
        Assert.Equal(bike.travelDir * 4f, (Vector3)bike.GetComponent<Rigidbody2D>().velocity);

        var crate = new GameObject("Crate") { tag = "Breakable" };
        crate.AddComponent<SpriteRenderer>();
        var bs = MenuWorld.Fill(crate.AddComponent<BreakableScript>());
        bs.health = 10;
        bs.ds = crate.AddComponent<DeathSpawn>();
        crate.AddComponent<CircleCollider2D>();
        StandIn.Step(0.02f);
        bike.SendMessage("OnTriggerEnter2D", crate.GetComponent<Collider2D>());
        Assert.True(bs.death);

        int kills = 0;
        Action<int, Transform> killed = (id, t) => kills++;
        GameEvents.monsterKilled += killed;
        try
        {
            Hit(bike, bike.direction);
            StandIn.Run(0.2f);
            Assert.Equal(3, bike.healthscript.hp);
            Hit(bike, -bike.direction);
            StandIn.Run(0.2f);
            Assert.Equal(2, bike.healthscript.hp);
            Assert.NotEqual(Color.white, bike.GetComponent<Renderer>().material.color);
            Hit(bike, -bike.direction);
            StandIn.Run(0.2f);
            Hit(bike, -bike.direction);
            StandIn.Run(0.5f);
            Assert.True(bike.healthscript.dead && bike.gameObject.activeSelf);
            StandIn.Run(0.6f);
            Assert.False(bike.gameObject.activeSelf);
            Assert.Equal(1, kills);
        }
        finally { GameEvents.monsterKilled -= killed; }
    }

    [Fact]
    public void TutorialSlimeJumpsToItsPointTakesASwordHitAndGoesBackToItsPool()
    {
        var w = new MenuWorld();
        var slime = PoolBoss.SpawnInPool(MenuWorld.Slime().transform, new Vector3(-3, 0, 0), Quaternion.identity).GetComponent<CinemaSlime>();
        slime.initialJumpPos = new Vector3(1, 2, 0);
        StandIn.Run(0.1f);
        Assert.Equal(new Vector3(-3, 0, 0), slime.transform.position);
        slime.SendMessage("AnimDone");
        StandIn.Run(0.5f);
        Assert.True(slime.transform.position.y > 2f);
        StandIn.Run(0.5f);
        Assert.Equal(new Vector3(1, 2, 0), slime.transform.position);
        Assert.Equal(Vector3.one, slime.transform.localScale);

        Hit(slime, Vector3.up);
        StandIn.Run(0.1f);
        Assert.True(slime.healthscript.dead && slime.hitWeapon);
        Assert.Equal(1, w.gm.tutScript.tutorialAdvance);
        StandIn.Run(1f);
        Assert.False(slime.gameObject.activeSelf);
    }

    [Fact]
    public void ShotFliesFromItsPoolToThePlayersTarget()
    {
        var w = new MenuWorld();
        var prefab = MenuWorld.Shot("Shot", "Projectile");
        PlayerControl.shotTarget = new Vector3(3, 4, 0);
        var shot = PoolBoss.SpawnInPool(prefab.transform, Vector3.zero, Quaternion.identity);
        StandIn.Run(0.2f);
        Assert.Equal(new Vector2(3, 4), shot.GetComponent<Rigidbody2D>().velocity);
        Assert.Equal(0.8f, shot.position.y, 1);
        Assert.Equal(0.6f, shot.position.x, 1);
        Assert.True(PoolBoss.PrefabSpawnedCount(prefab.spawnFX) > 0);
        StandIn.Run(5f);
        Assert.False(shot.gameObject.activeSelf);
    }

    [Fact]
    public void CoinDoublerIsOfferedOnAVerifiedNetworkOnlyAndStaysOffUntilBought()
    {
        var w = new MenuWorld();
        var ph = w.Health();
        Assert.False(CoinDoublerScript.engaged);
        Assert.DoesNotContain(true, Enumerable.Range(0, 30).Select(i => w.cds.OfferSingleDoubler()));
        InternetReachabilityVerifier.Instance.status = InternetReachabilityVerifier.Status.NetVerified;
        Assert.InRange(Enumerable.Range(0, 300).Count(i => w.cds.OfferSingleDoubler()), 70, 130);

        w.cds.randChance = 1f;
        w.unlocks.BringInResults();
        w.unlocks.questStartBackground.DoClick();
        Assert.True(w.cds.offerBackground.IsVisible && w.cds.offerVisible);
        Assert.Equal(ActiveMenu.CoinDouble, MenuState.mState);
        Assert.False(w.unlocks.questStartBackground.IsVisible || ph.questResultsOver);
        w.cds.OfferOut();
        Assert.True(ph.questResultsOver);
        StandIn.Run(1.1f);
        Assert.False(w.cds.offerBackground.IsVisible || CoinDoublerScript.engaged);

        w.cds.Purchased();
        Assert.True(DKUnityIAP.hasCoinDoubler && CoinDoublerScript.engaged);
        Assert.False(w.cds.OfferSingleDoubler());
        w.events.GameReset();
        Assert.True(CoinDoublerScript.engaged);
    }

    [Theory]
    [InlineData(1, 2, false)]
    [InlineData(3, 3, true)]
    public void ModeMenuMapsTheSavedModeToAppOptions(int saved, int mode, bool advancedShown)
    {
        SPrefs.SetInt("DefaultMode", saved);
        var w = new MenuWorld();
        w.mode.ModeSelectIn();
        Assert.True(MenuWorld.Until(() => AppOptions.modeSet));
        Assert.Equal(mode, AppOptions.mode);
        Assert.Equal(advancedShown, w.mode.btnAdvanSprite.IsVisible);
    }

    [Fact]
    public void ALockedModeOpensTheUnlockPanelAndKeepsTheChoice()
    {
        var w = new MenuWorld();
        w.unlocks.questArray[6].questLevel = 1;
        w.mode.ModeSelectIn();
        Assert.True(MenuWorld.Until(() => w.mode.btnEndless.IsVisible));
        w.mode.EndlessPressed();
        Assert.Equal(ActiveMenu.ModeUnlock, MenuState.mState);
        Assert.False(AppOptions.endless);
        Assert.Equal(0, SPrefs.GetInt("DefaultMode"));
        Assert.True(w.unlocks.buyingEndlessMode && !w.mode.btnCampaign.IsInteractive);
        Assert.Equal("250", w.unlocks.unlockLabel2.Text);
        StandIn.Run(1.1f);
        Assert.True(w.mode.unlockRoot.IsVisible);
        w.mode.PurchaseOut();
        Assert.Equal(ActiveMenu.Mode, MenuState.mState);
        Assert.True(w.mode.btnCampaign.IsInteractive);
    }

    [Fact]
    public void QuestResultsUnlockOnlyTheRewardsWhoseGoalsAreReachedAndPremiumNeedsBuying()
    {
        SPrefs.SetInt("BlockUnlock", 1);
        var w = new MenuWorld();
        var ph = w.Health();
        Quest[] q = w.unlocks.questArray;
        q[1].type = questType.item; q[1].itemIndex = 0; q[1].itemGoal = 2;
        q[2].type = questType.level; q[2].levelGoal = 3;
        q[3].type = questType.score; q[3].scoreGoal = 100;
        q[4].killGoal = q[5].killGoal = q[6].killGoal = 1;
        w.unlocks.qcl.TrackItemCount(0); w.unlocks.qcl.TrackItemCount(0);
        EnemySpawner.currentLevelNumber = 2;
        w.events.ScoreChanged(60);
        w.unlocks.BringInResults();
        Assert.Equal(new[] { true, true, false, false, false, false, false }, w.unlocks.localUnlocks);
        Assert.Equal(1, SPrefs.GetInt("ShotUnlock"));
        Assert.True(w.unlocks.questLabels[0].IsVisible && !w.unlocks.questLabels[1].IsVisible);

        w.unlocks.questStartBackground.DoClick();
        Assert.True(ph.questResultsOver && !w.unlocks.questStartBackground.IsVisible);
        w.events.ScoreChanged(40);
        EnemySpawner.currentLevelNumber = 3;
        w.unlocks.BringInResults();
        Assert.Equal(new[] { true, true, true, true, false, false, false }, w.unlocks.localUnlocks);

        w.unlocks.RewardPremium();
        Assert.False(w.unlocks.localUnlocks[4]);
        DKUnityIAP.hasPremium = true;
        w.unlocks.RewardPremium();
        Assert.Equal(1, SPrefs.GetInt("TeleUnlock"));
    }
}
