/*
 * Exercises the menu and HUD scripts in a built-up scene: localized labels, tweened buttons and
 * panels, the rate prompt, the main-menu intro, menu camera pans and logo animation, off-screen
 * pointers and the gold pickup label. Each test class derives from Scene, creates GameObjects with
 * Add or new GameObject, wires the script's public fields by hand, then advances simulated time
 * with StandIn.Step or StandIn.Run before asserting. Where a test changes AppOptions or subscribes
 * to a GameEvents event, a finally block sets it back so later tests start from the same static
 * state.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTextTests : Scene
{
    [Fact]
    public void LabelsComeFromTheDictAndFollowTheLanguage()
    {
        // The labels are expected to hold their English text after a single 0.02 second step, so
        // the dictionary object, tagged "Dict", is created before that step.
        new GameObject("Dictionary") { tag = "Dict" }.AddComponent<DialogContainer>();
        var events = Add<GameEvents>("Scripts2", "Scripts2");
        var menu = Add<MainMenuStrings>("Menu");
        menu.selectLabel = Add<dfLabel>(); menu.knightLabel = Add<dfLabel>(); menu.chooseLabel = Add<dfLabel>();
        menu.chooseLabel2 = Add<dfLabel>(); menu.controlsLabel = Add<dfLabel>(); menu.skillsLabel = Add<dfLabel>();

        StandIn.Step(0.02f);
        // selectLabel and chooseLabel2 both expect "Select Body", so two fields resolve to the
        // same entry.
        Assert.Equal("Select Body", menu.selectLabel.Text);
        Assert.Equal("Select Body", menu.chooseLabel2.Text);
        Assert.Equal("Knight", menu.knightLabel.Text);
        Assert.Equal("Skills", menu.skillsLabel.Text);

        // The Japanese dictionary is tab-separated text with only keys 1860 and 1870; the knight
        // label has no entry there and is expected to end up null.
        Resources.Register("Dialog/japanese", new TextAsset("1860\tJ1860\n1870\tJ1870"));
        AppOptions.gLanguage = gameLanguage.japanese;
        // The language is static and shared, so finally restores English even if ChangedLanguage
        // throws.
        try { events.ChangedLanguage(); }
        finally { AppOptions.gLanguage = gameLanguage.english; }
        Assert.Equal("J1860", menu.selectLabel.Text);
        Assert.Equal("J1870", menu.controlsLabel.Text);
        Assert.Null(menu.knightLabel.Text);
    }
}

public class ButtonAndPanelTests : Scene
{
    [Fact]
    public void MainMenuButtonsSlideInFromWhereTheyLeave()
    {
        var buttons = Add<GenericButtonPositions>();
        buttons.btnBack = Add<dfButton>("Back");
        buttons.btnContinue = Add<dfButton>("Continue");
        buttons.btnBack.Position = new Vector3(10, 100, 0);
        buttons.btnBack.Size = new Vector2(60, 40);
        buttons.btnContinue.Position = new Vector3(300, 100, 0);
        buttons.btnContinue.Size = new Vector2(60, 40);
        // Each button gets separate 0.5 second in and out tweens on Position;
        // GenericButtonPositions is expected to fill their start and end values within the first
        // 0.1 seconds.
        buttons.btnBackTweenIn = Tween(buttons.btnBack); buttons.btnBackTweenOut = Tween(buttons.btnBack);
        buttons.btnContTweenIn = Tween(buttons.btnContinue); buttons.btnContTweenOut = Tween(buttons.btnContinue);
        StandIn.Run(0.1f);
        // Worked example: both buttons sit at y 100; Back's out tween ends at y 180, 80 further,
        // and Continue's in tween starts at y 20, 80 the other way.
        Assert.Equal(new Vector3(10, 180, 0), buttons.btnBackTweenOut.EndValue);
        Assert.Equal(new Vector3(300, 20, 0), buttons.btnContTweenIn.StartValue);

        // SetUpMainMenuButtons puts Back at its off position at once, and the 0.6 second run
        // covers the 0.5 second tween back to y 100.
        buttons.SetUpMainMenuButtons();
        Assert.Equal(new Vector3(10, 180, 0), buttons.btnBack.Position);
        StandIn.Run(0.6f);
        Assert.Equal(new Vector3(10, 100, 0), buttons.btnBack.Position);

        // ContButtonIn and ContButtonOut each get 0.6 seconds, a little over one tween length,
        // before the position is checked.
        buttons.ContButtonIn();
        StandIn.Run(0.6f);
        Assert.Equal(new Vector3(300, 100, 0), buttons.btnContinue.Position);
        buttons.ContButtonOut();
        StandIn.Run(0.6f);
        Assert.Equal(new Vector3(300, 20, 0), buttons.btnContinue.Position);
    }

    /// <summary>
    /// Builds a 0.5 second Vector3 tween driving the button's Position; its start and end values
    /// are left for GenericButtonPositions to set.
    /// </summary>
    static dfTweenVector3 Tween(dfButton target)
    {
        var tween = target.gameObject.AddComponent<dfTweenVector3>();
        tween.TargetComponent = target;
        tween.TargetMember = "Position";
        tween.Length = 0.5f;
        return tween;
    }

    [Fact]
    public void TopPanelCoversTheScreen()
    {
        var manager = Add<dfGUIManager>("UI Root");
        var go = new GameObject("Top");
        // Unity defers Awake and OnEnable of components on an inactive object, so manager and
        // thisPanel are assigned before either runs; the size is checked right after activation,
        // with no frame step.
        go.SetActive(false);
        var top = go.AddComponent<TopLevelUIPanel>();
        top.manager = manager;
        top.thisPanel = go.AddComponent<dfPanel>();
        go.SetActive(true);
        Assert.Equal(new Vector2(Screen.width, Screen.height), top.thisPanel.Size);
    }
}

public class RatePromptTests : Scene
{
    /// <summary>
    /// xUnit makes a new test class instance per test, so the constructor rebuilds this prompt each
    /// time.
    /// </summary>
    TextboxEvents prompt;

    public RatePromptTests()
    {
        var go = new GameObject("RatePrompt");
        go.SetActive(false);
        prompt = go.AddComponent<TextboxEvents>();
        // Reflection fills each public Component-typed field of TextboxEvents with a new component
        // of that exact type on its own GameObject; ScoreCalculator is skipped because it is set
        // up below with its final buttons.
        foreach (var f in typeof(TextboxEvents).GetFields())
            if (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(ScoreCalculator))
                f.SetValue(prompt, new GameObject(f.Name).AddComponent(f.FieldType));
        prompt.sc = Add<ScoreCalculator>("Scripts");
        // One hidden final button lets the Yes test check that answering the prompt shows it
        // again.
        prompt.sc.finalButtons = new[] { Add<dfButton>("Again") };
        prompt.sc.finalButtons[0].IsVisible = false;
        // rateIn and rateOut each get a 0.5 second tween of mainSprite's Opacity so both groups
        // have something to play and finish.
        foreach (var group in new[] { prompt.rateIn, prompt.rateOut })
        {
            var slide = group.gameObject.AddComponent<dfTweenFloat>();
            slide.TargetComponent = prompt.mainSprite;
            slide.TargetMember = "Opacity";
            slide.Length = 0.5f;
            group.Tweens.Add(slide);
        }
        // When rateOut completes it calls OnRateOutDone on the prompt; the Yes test expects
        // mainSprite hidden once that tween has had 0.6 seconds.
        prompt.rateOut.CompletedTarget = prompt;
        prompt.rateOut.CompletedMethod = "OnRateOutDone";
        go.SetActive(true);
        StandIn.Step(0.02f);
    }

    [Fact]
    public void PromptSlidesInWithThePlayersPortraitAndYesOpensTheStore()
    {
        // With bGlobalIsMale false the female portrait is expected; finally puts the flag back to
        // true.
        AppOptions.bGlobalIsMale = false;
        try { prompt.BringInRateApp(); StandIn.Run(1.1f); }
        finally { AppOptions.bGlobalIsMale = true; }
        Assert.True(prompt.mainSprite.IsVisible);
        Assert.True(prompt.femaleSprite.IsVisible);
        Assert.False(prompt.maleSprite.IsVisible);
        Assert.True(prompt.rateIn.IsPlaying);

        // Yes opens the store page built from Application.identifier, stores AppRated, shows the
        // final button and starts rateOut, leaving mainSprite visible until that tween ends.
        prompt.OnYesButtonClick();
        Assert.Equal("http://play.google.com/store/apps/details?id=" + Application.identifier, Application.openedURL);
        Assert.True(SPrefs.GetBool("AppRated"));
        Assert.True(prompt.sc.finalButtons[0].IsVisible);
        Assert.True(prompt.mainSprite.IsVisible);
        StandIn.Run(0.6f);
        Assert.False(prompt.mainSprite.IsVisible);
    }

    [Fact]
    public void FeedbackOpensAMailWithAnEscapedSubject()
    {
        // The feedback path opens a mailto URL, shows the thanks sprite and, unlike Yes, leaves
        // AppRated false.
        prompt.OnSubmitClick();
        Assert.StartsWith("mailto:feedback@evbevio.co?subject=", Application.openedURL);
        // Any space in the subject must be escaped, so the whole URL is checked for raw spaces.
        Assert.DoesNotContain(" ", Application.openedURL);
        Assert.True(prompt.thanksSprite.IsVisible);
        Assert.False(SPrefs.GetBool("AppRated"));
    }
}

public class MainMenuIntroTests : Scene
{
    [Fact]
    public void IntroPlacesTheCameraShowsTheKnightAndHidesTheHud()
    {
        var camera = Add<FollowCamera>("Main Camera", "MainCamera");
        camera.transform.position = new Vector3(5, 5, -10);
        var menu = Add<MainMenuScript>("MainMenu");
        menu.mainCamera = camera.transform;
        menu.character = new GameObject("Knight").transform;
        menu.character.gameObject.SetActive(false);
        menu.HUD = Add<dfSprite>("HUD");
        menu.mainMenuRoot = Add<dfSprite>("MenuRoot");
        menu.events = menu.gameObject.AddComponent<GameEvents>();
        // gender stays -1 unless genderChanged fires, which tells the two intro paths apart; the
        // handler is removed in finally because the event is static.
        int gender = -1;
        System.Action<int> onGender = g => gender = g;
        GameEvents.genderChanged += onGender;
        try
        {
            // The normal intro stops tracking, moves the camera from (5, 5, -10) to (0, 0, -10)
            // keeping its z, activates the knight, sets HUD opacity to 0 and shows the menu root
            // without raising genderChanged.
            menu.MenuIntro();
            Assert.False(camera.tracking);
            Assert.Equal(new Vector3(0, 0, -10), camera.transform.position);
            Assert.True(menu.character.gameObject.activeSelf);
            Assert.Equal(0f, menu.HUD.Opacity);
            Assert.True(menu.mainMenuRoot.IsVisible);
            Assert.Equal(-1, gender);

            // With skipMainMenuStatic set, the intro is expected to raise genderChanged with 1 and
            // hide the menu root.
            AppOptions.skipMainMenuStatic = true;
            menu.MenuIntro();
        }
        finally { AppOptions.skipMainMenuStatic = false; GameEvents.genderChanged -= onGender; }
        Assert.Equal(1, gender);
        Assert.False(menu.mainMenuRoot.IsVisible);
    }
}

public class MenuCameraAndLogoTests : Scene
{
    MenuCameraPosition pans;
    Transform camera;

    /// <summary>
    /// Builds the tagged scene the menu camera works in: a Player, a MainCamera bounded to -10..10,
    /// a GameField whose teleportArea spans -5..5 on both axes, and four areas Area1 to Area4 with
    /// matching playlists.
    /// </summary>
    public MenuCameraAndLogoTests()
    {
        new GameObject("Player") { tag = "Player" };
        var follow = Add<FollowCamera>("Main Camera", "MainCamera");
        follow.gameObject.AddComponent<Camera>();
        follow.tracking = false;
        follow.xMin = -10; follow.xMax = 10; follow.yMin = -10; follow.yMax = 10;
        camera = follow.transform;
        Add<WizardTeleportArea>("GameField", "GameField").teleportArea = new Rect(-5, -5, 10, 10);
        var levels = Add<TileFadeOut>("Scripts2", "Scripts2");
        levels.environments = new GameObject[4];
        for (int i = 0; i < 4; i++) levels.environments[i] = new GameObject("Area" + (i + 1));
        levels.environPlaylists = new[] { "Forest", "Town", "Dungeon", "Throne" };
        // currentEnviron is static, so it is reset to 0 for each test.
        TileFadeOut.currentEnviron = 0;
        pans = Add<MenuCameraPosition>("MenuCamera");
        pans.cameraCover = Add<dfSprite>("Cover");
        // The two camera points, (-4, 3, -10) and (4, -3, -10), are the possible pan ends.
        pans.cameraPoints = new[] { new GameObject("P1").transform, new GameObject("P2").transform };
        pans.cameraPoints[0].position = new Vector3(-4, 3, -10);
        pans.cameraPoints[1].position = new Vector3(4, -3, -10);
        StandIn.Step(0.02f);
    }

    [Fact]
    public void CameraPansToACameraPointInTenSecondsAndStopsCleanly()
    {
        // One step after StartMCP the camera is expected inside the teleport area, x and y both
        // within -5..5.
        pans.StartMCP();
        StandIn.Step(0.02f);
        Vector3 start = camera.position;
        Assert.InRange(start.x, -5f, 5f);
        Assert.InRange(start.y, -5f, 5f);
        // At 5 seconds the pan is under way, at neither its start nor a camera point; by 10.1
        // seconds it has reached one point, so a pan lasts ten seconds.
        StandIn.Run(5f);
        Assert.NotEqual(start, camera.position);
        Assert.DoesNotContain(camera.position, new[] { pans.cameraPoints[0].position, pans.cameraPoints[1].position });
        StandIn.Run(5.1f);
        Assert.Contains(camera.position, new[] { pans.cameraPoints[0].position, pans.cameraPoints[1].position });

        // After Stop, 30 more seconds change nothing: the intro flag is off, the area stays 0 and
        // the cover rests at 0.75 opacity.
        pans.Stop();
        StandIn.Run(30f);
        Assert.False(pans.bCameraIntro);
        Assert.Equal(0, TileFadeOut.currentEnviron);
        Assert.Equal(0.75f, pans.cameraCover.Opacity);
    }

    [Fact]
    public void LaterPansChangeTheAreaBehindTheCover()
    {
        pans.StartMCP();
        // Sixty seconds spans several pans; for area n only environments[n - 1] is active and
        // environPlaylists[n - 1] plays, e.g. area 3 gives Area3 and "Dungeon".
        StandIn.Run(60f);
        int area = TileFadeOut.currentEnviron;
        Assert.InRange(area, 1, 4);
        var levels = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<TileFadeOut>();
        for (int i = 0; i < 4; i++) Assert.Equal(i == area - 1, levels.environments[i].activeSelf);
        Assert.Equal(levels.environPlaylists[area - 1], DarkTonic.MasterAudio.MasterAudio.currentPlaylist);
    }

    [Fact]
    public void EachPanStartsFromANewRandomPoint()
    {
        // camPos is private, so reflection reads it; 14 seconds passes one ten second pan, after
        // which a different start point is expected.
        var camPos = typeof(MenuCameraPosition).GetField("camPos", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        pans.StartMCP();
        var first = camPos.GetValue(pans);
        StandIn.Run(14f);
        Assert.NotEqual(first, camPos.GetValue(pans));
    }

    [Fact]
    public void LogoGrowsInAndGetsItsScaleBackOnReset()
    {
        var logo = Add<dfSprite>("Logo");
        logo.IsVisible = false;
        // Scale 0.2 is the value GameReset must restore after the tween has grown the logo to one.
        logo.transform.localScale = new Vector3(0.2f, 0.2f, 1);
        var helper = logo.gameObject.AddComponent<LogoInTweenHelper>();
        // TweenIn(0.5) shows the logo at once; 0.6 seconds covers the growth.
        helper.TweenIn(0.5f);
        Assert.True(logo.IsVisible);
        StandIn.Run(0.6f);
        Assert.Equal(Vector3.one, logo.transform.localScale);
        Add<GameEvents>().GameReset();
        Assert.Equal(new Vector3(0.2f, 0.2f, 1), logo.transform.localScale);
    }

    [Fact]
    public void LogoListensForTheGameStartOnlyWhileEnabled()
    {
        var spin = Add<RotateTween>("Logo");
        // gameStart is a private static delegate; Handlers counts invocation list entries whose
        // target is this RotateTween, and gives 0 when the field is null.
        var gameStart = typeof(GameEvents).GetField("gameStart", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        int Handlers() => ((System.Delegate)gameStart.GetValue(null))?.GetInvocationList().Count(h => h.Target == (object)spin) ?? 0;
        // Toggling the object checks that the subscription follows its active state without
        // duplicating: none while inactive, exactly one after.
        spin.gameObject.SetActive(false);
        Assert.Equal(0, Handlers());
        spin.gameObject.SetActive(true);
        Assert.Equal(1, Handlers());
        // GameStart(1) reaches the logo through that handler and locks its rotation.
        Add<GameEvents>().GameStart(1);
        Assert.True(spin.lockRotation);
    }

    [Fact]
    public void LogoSpinsPopsInMovesAndFades()
    {
        var parent = new GameObject("LogoRoot");
        var spin = new GameObject("Logo").AddComponent<RotateTween>();
        spin.transform.parent = parent.transform;
        spin.transform.localPosition = new Vector3(2, 1, 0);
        spin.parent = parent;
        spin.logoBackground = Add<dfSprite>("Background");
        spin.whiteCover = Add<dfSprite>("White");
        spin.whiteIn = spin.whiteCover.gameObject.AddComponent<dfTweenFloat>();
        spin.whiteIn.TargetMember = "Opacity"; spin.whiteIn.StartValue = 0; spin.whiteIn.EndValue = 1; spin.whiteIn.Length = 0.5f;
        // With constantRotSpeed 2 the logo is expected at 20 degrees z after one second of free
        // spin.
        spin.constantRotSpeed = 2;
        spin.delayTime = 0.5f; spin.rotationTime = 1f;
        StandIn.Run(1f);
        Assert.Equal(20f, spin.transform.localEulerAngles.z, 0);

        // StartMenu keeps the background hidden for delayTime 0.5; at 0.55 it shows while the
        // parent's scale is still animating, reaching one a second later.
        spin.StartMenu();
        Assert.False(spin.logoBackground.IsVisible);
        StandIn.Run(0.55f);
        Assert.True(spin.logoBackground.IsVisible);
        Assert.NotEqual(Vector3.one, parent.transform.localScale);
        StandIn.Run(1f);
        Assert.Equal(Vector3.one, parent.transform.localScale);

        // MainMoveOut locks rotation and brings the logo to the parent's origin at zero z rotation
        // within 0.5 seconds; MainMoveIn returns it to (2, 1, 0), unlocks rotation and sets
        // tweenDone.
        spin.MainMoveOut();
        StandIn.Run(0.5f);
        Assert.True(spin.lockRotation);
        Assert.Equal(Vector3.zero, spin.transform.localPosition);
        Assert.Equal(0f, spin.transform.localEulerAngles.z, 1);
        spin.MainMoveIn();
        StandIn.Run(0.6f);
        Assert.Equal(new Vector3(2, 1, 0), spin.transform.localPosition);
        Assert.False(spin.lockRotation);
        Assert.True(spin.tweenDone);

        // GrowAndFadeOut shows the white cover and plays whiteIn, taking opacity from 0 to 1 over
        // 0.5 seconds.
        spin.GrowAndFadeOut();
        Assert.True(spin.whiteCover.IsVisible);
        StandIn.Run(0.6f);
        Assert.Equal(1f, spin.whiteCover.Opacity);
    }
}

public class PointerTests : Scene
{
    UIIndicatorCop cop;
    GameObject pointerPrefab;

    public PointerTests()
    {
        cop = Add<UIIndicatorCop>("Scripts2", "Scripts2");
        // The SpriteRenderer is what the cop's hide and show toggle, and CompassPointer holds the
        // pointer's target.
        pointerPrefab = Prefab("Pointer", typeof(SpriteRenderer), typeof(CompassPointer));
        pointerPrefab.tag = "Compass";
    }

    /// <summary>
    /// Builds a tagged enemy with a 2D collider, the argument the area's trigger exit message
    /// takes.
    /// </summary>
    static GameObject Enemy(string name, Vector3 at)
    {
        var enemy = new GameObject(name) { tag = "Enemy" };
        enemy.transform.position = at;
        enemy.AddComponent<CircleCollider2D>();
        return enemy;
    }

    [Fact]
    public void AnEnemyLeavingThePlayAreaGetsOnePointerUntilItComesBack()
    {
        var player = new GameObject("Player") { tag = "Player" };
        var area = Add<UIIndicatorArea>("IndicatorArea");
        area.coll = area.gameObject.AddComponent<BoxCollider2D>();
        area.manager = Add<dfGUIManager>("UI Root");
        area.tallestSpriteTop = Add<dfSprite>(); area.tallestSpriteTop.Height = 100;
        area.tallestSpriteBottom = Add<dfSprite>(); area.tallestSpriteBottom.Height = 80;
        area.pointerPrefab = pointerPrefab.transform;
        area.player = player.transform;
        Screen.width = 1920; Screen.height = 1080;
        StandIn.Step(0.02f);
        // Worked example: a 1920 by 1080 screen with sprite heights 100 and 80 gives a collider of
        // 1536/200 = 7.68 by 770/200 = 3.85.
        Assert.Equal(new Vector2(1536 / 200f, 770 / 200f), area.coll.size);

        var enemy = Enemy("Slime", new Vector3(8, 0, 0));
        // A second exit for the same enemy must not spawn another pointer; the pool count stays at
        // 1.
        area.SendMessage("OnTriggerExit2D", enemy.GetComponent<Collider2D>());
        area.SendMessage("OnTriggerExit2D", enemy.GetComponent<Collider2D>());
        Assert.Equal(1, PoolBoss.PrefabSpawnedCount(pointerPrefab.transform));
        Assert.Same(player.transform, area.pointer.parent);
        Assert.Same(enemy.transform, area.pointer.GetComponent<CompassPointer>().target);
        Assert.Single(cop.indicatorList);
        StandIn.Step(0.02f);
        // The enemy at (8, 0) lies along +x from the player, so after a step the pointer's z angle
        // is 0.
        Assert.Equal(0f, area.pointer.eulerAngles.z, 1);

        // Unregistering one of two enemies takes away its own pointer, not the last one spawned.
        var other = Enemy("Knight", new Vector3(-8, 0, 0));
        area.SendMessage("OnTriggerExit2D", other.GetComponent<Collider2D>());
        area.UnregisterPointer(enemy.transform);
        Assert.Same(other.transform, player.GetComponentInChildren<CompassPointer>().target);
        area.UnregisterPointer(other.transform);
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(pointerPrefab.transform));
    }

    [Fact]
    public void AnUnseenObjectShowsAPointerWithinTheSharedLimitUntilItIsNear()
    {
        var cameraRoot = new GameObject("CameraRoot") { tag = "CameraRoot" };
        // maxIndicators 1 caps pointers across every UIindicator: the second unseen spawn gets
        // none and count stays 1.
        cop.maxIndicators = 1;
        var enemyPrefab = Prefab("Knight", typeof(Renderer), typeof(UIindicator));
        enemyPrefab.tag = "Enemy";
        enemyPrefab.GetComponent<Renderer>().isVisible = false;
        enemyPrefab.GetComponent<UIindicator>().pointerPrefab = pointerPrefab.transform;

        var first = PoolBoss.SpawnInPool(enemyPrefab.transform, new Vector3(6, 0, 0), Quaternion.identity).GetComponent<UIindicator>();
        var second = PoolBoss.SpawnInPool(enemyPrefab.transform, new Vector3(-6, 0, 0), Quaternion.identity).GetComponent<UIindicator>();
        Assert.Equal(1, cop.count);
        Assert.Same(cameraRoot.transform, first.pointer.parent);
        Assert.Null(second.pointer);

        // Brought near at (1, 0) and made visible, the first enemy hides its pointer and frees its
        // slot.
        first.transform.position = new Vector3(1, 0, 0);
        first.SendMessage("OnBecameVisible");
        Assert.Equal(0, cop.count);
        Assert.False(first.pointer.gameObject.activeSelf);

        // The second enemy takes the freed slot; despawning releases it, and an invisible message
        // on the despawned object must not count again.
        second.SendMessage("OnBecameInvisible");
        Assert.Equal(1, cop.count);
        PoolBoss.Despawn(second.transform);
        Assert.Equal(0, cop.count);
        second.SendMessage("OnBecameInvisible");
        Assert.Equal(0, cop.count);

        // Despawned while its distance check ran, then respawned unseen and come near: its pointer goes.
        first.transform.position = new Vector3(6, 0, 0);
        first.SendMessage("OnBecameVisible");
        PoolBoss.Despawn(first.transform);
        StandIn.Step(0.02f);
        // Assert.Same checks the pool handed back the same instance, so its state from before the
        // despawn carries into the respawn.
        Assert.Same(first, PoolBoss.SpawnInPool(enemyPrefab.transform, new Vector3(6, 0, 0), Quaternion.identity).GetComponent<UIindicator>());
        Assert.Equal(1, cop.count);
        first.transform.position = new Vector3(1, 0, 0);
        first.SendMessage("OnBecameVisible");
        Assert.Equal(0, cop.count);
    }

    [Fact]
    public void AnUnseenEnemysPointerStandsBesideTheCameraAndPointsAtItAsTheCameraMoves()
    {
        var cameraRoot = new GameObject("CameraRoot") { tag = "CameraRoot" }.transform;
        var enemyPrefab = Prefab("Knight", typeof(Renderer), typeof(UIindicator));
        enemyPrefab.GetComponent<Renderer>().isVisible = false;
        enemyPrefab.GetComponent<UIindicator>().pointerPrefab = pointerPrefab.transform;
        // distance 1.5 places each pointer 1.5 units from the camera root toward its enemy.
        enemyPrefab.GetComponent<UIindicator>().distance = 1.5f;
        // Each tuple is enemy position, expected pointer position and z angle; the enemy at (0,
        // -8) is straight down, so its pointer sits at (0, -1.5) at 270.
        var sides = new[] { (new Vector3(12, 0), new Vector3(1.5f, 0), 0f), (new Vector3(0, -8), new Vector3(0, -1.5f), 270f),
            (new Vector3(-9, 0), new Vector3(-1.5f, 0), 180f), (new Vector3(0, 7), new Vector3(0, 1.5f), 90f) };
        var pointers = sides.Select(s => PoolBoss.SpawnInPool(enemyPrefab.transform, s.Item1, Quaternion.identity).GetComponent<UIindicator>().pointer).ToArray();
        StandIn.Step(0.02f);
        for (int i = 0; i < sides.Length; i++)
        {
            Assert.Equal(sides[i].Item2, pointers[i].position);
            Assert.Equal(sides[i].Item3, pointers[i].eulerAngles.z, 1);
        }

        // With the camera root at (12, 5), the enemy at (12, 0) is straight below, so its pointer
        // moves to (12, 3.5) and turns to 270.
        cameraRoot.position = new Vector3(12, 5, 0);
        StandIn.Step(0.02f);
        Assert.Equal(new Vector3(12, 3.5f), pointers[0].position);
        Assert.Equal(270f, pointers[0].eulerAngles.z, 1);
    }

    [Fact]
    public void TheCopHidesShowsAndDespawnsAllPointersTogether()
    {
        cop.storeIndicator = Add<dfSprite>("StoreIndicator");
        var a = PoolBoss.SpawnInPool(pointerPrefab.transform, Vector3.zero, Quaternion.identity);
        var b = PoolBoss.SpawnInPool(pointerPrefab.transform, Vector3.zero, Quaternion.identity);

        // DisablePointers turns off each spawned pointer's renderer and hides storeIndicator; a
        // pointer spawned while disabled starts off too.
        cop.DisablePointers();
        Assert.False(a.GetComponent<SpriteRenderer>().enabled);
        Assert.False(cop.storeIndicator.IsVisible);
        var c = PoolBoss.SpawnInPool(pointerPrefab.transform, Vector3.zero, Quaternion.identity);
        Assert.False(c.GetComponent<SpriteRenderer>().enabled);
        PoolBoss.Despawn(c);
        // EnablePointers turns renderers back on, and c, despawned meanwhile, returns from the
        // pool enabled.
        cop.EnablePointers();
        Assert.True(b.GetComponent<SpriteRenderer>().enabled);
        Assert.True(cop.storeIndicator.IsVisible);
        Assert.Same(c, PoolBoss.SpawnInPool(pointerPrefab.transform, Vector3.zero, Quaternion.identity));
        Assert.True(c.GetComponent<SpriteRenderer>().enabled);

        // DespawnPointers returns every pointer to the pool and leaves count at 10; GameReset
        // brings count back to 0.
        cop.DespawnPointers();
        Assert.Equal(10, cop.count);
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(pointerPrefab.transform));
        cop.gameObject.AddComponent<GameEvents>().GameReset();
        Assert.Equal(0, cop.count);
    }
}

public class GoldLabelTests : Scene
{
    [Fact]
    public void TheGoldLabelShowsWhereThePickupIsOnScreen()
    {
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);
        var manager = Add<dfGUIManager>("UI Root");
        // The label prefab pairs a dfLabel with a tween group; after one step a hidden label sits
        // under the GUI manager.
        var labelPrefab = Prefab("GoldLabel", typeof(dfLabel), typeof(dfTweenGroup));
        var coin = Add<UIinstantiateGold>("Coin");
        coin.damageInd = labelPrefab;
        coin.offset = new Vector3(0, 1, 0);
        coin.transform.position = new Vector3(2, 0, 0);
        StandIn.Step(0.02f);
        var label = manager.GetComponentInChildren<dfLabel>();
        Assert.False(label.IsVisible);

        // After OnPickup and a step, the label shows at the screen point of coin position plus
        // offset, (2, 1, 0), with y measured from the top as Screen.height - screen.y, and hit is
        // false.
        coin.SendMessage("OnPickup");
        StandIn.Step(0.02f);
        Vector3 screen = camera.WorldToScreenPoint(new Vector3(2, 1, 0));
        Assert.True(label.IsVisible);
        Assert.Equal(new Vector3(screen.x, Screen.height - screen.y, 0), label.RelativePosition);
        Assert.False(coin.hit);
    }
}
