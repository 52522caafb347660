// The menu flow's host part: the main menu scene's menus built as the Inspector would wire them, then
// driven from the main menu through mode, character, controls and ability to play by calling the
// button handlers as the UI would, through a game to the player's death, its results and score
// screen, and from a final button back to the main menu for a second game; everything in between
// is the game's own code.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Every wait in Run goes through MenuWorld.Until, and its boolean result is never checked: a wait
/// that runs out of time simply lets the next step run against whatever state exists. Each stage's
/// outcome goes into said and is printed at the end.
/// </summary>
static class MenuFlow
{
    /// <summary>
    /// Each button handler is called only after an Until has seen the state that handler expects.
    /// Examples are the mode menu's endless button becoming visible, or mmState reaching the next
    /// stage with its AppOptions flag set. Pressing a button before its menu has arrived would test
    /// a different path.
    /// </summary>
    public static void Run()
    {
        Console.WriteLine("== Menu flow");
        // The tutorial keeper's lines, which the game ships no text for, come from the scene.
        Resources.Register("Dialog/english", new TextAsset(Resources.Load<TextAsset>("Dialog/english").text + "8130\t(hello)\n8090\t(this is the store)\n8095\t(its wares)\n8100\t(goodbye)\n"));
        // The constructor builds and wires the whole scene, activates the menus and steps one
        // frame of 0.02 s.
        var w = new MenuWorld();
        var said = new System.Collections.Generic.List<string>();
        // The condition never holds, so this just runs the full time in 1/60 s steps. Five seconds
        // gives about 300 frames for the main menu's intro to play before anything is pressed.
        MenuWorld.Until(() => false, 5f);
        said.Add(string.Format("main menu: its intro runs (camera pans {0}, the camera at {1}, the knight shown {2})", w.pans.bCameraIntro, Camera.main.transform.position, w.mm.character.gameObject.activeSelf));

        // The main menu's play button brings in the mode menu; with no saved mode it offers campaign.
        w.mode.ModeSelectIn();
        // This is read right after ModeSelectIn, before any further frame, so it shows what
        // pressing play did to bCameraIntro at once.
        said.Add("play: the camera pans " + (w.pans.bCameraIntro ? "go on" : "stop"));
        // The endless button becoming visible is taken as the sign that the mode menu has finished
        // coming in.
        MenuWorld.Until(() => w.mode.btnEndless.IsVisible);
        w.mode.CampaignPressed();
        said.Add(string.Format("mode: campaign (AppOptions.mode {0}, endless {1}, saved DefaultMode {2})", AppOptions.mode, AppOptions.endless, SPrefs.GetInt("DefaultMode")));
        // The continue button on the character menu moves the flow on from whichever stage mmState
        // is at. Every later stage is advanced the same way.
        w.chars.OnContButtonHit();

        // The wait needs both the menu state and the flag, so it passes only when the gender stage
        // is current and set up.
        MenuWorld.Until(() => w.mm.mmState == mainMenuState.gender && AppOptions.bGenderSet);
        w.chars.OnButtonFemaleHit();
        // Half a second of frames lets the choice take effect before the saved DefaultGender is
        // read back.
        StandIn.Run(0.5f);
        said.Add(string.Format("character: {0} (saved DefaultGender {1})", AppOptions.bGlobalIsMale ? "male" : "female", SPrefs.GetInt("DefaultGender")));
        w.chars.OnContButtonHit();

        MenuWorld.Until(() => w.mm.mmState == mainMenuState.controls && AppOptions.controlsSet);
        w.chars.OnTiltPress();
        w.chars.OnContButtonHit();
        // The accelerometer is set before StartCalibrate, so the calibration reads this tilt. The
        // x and y calibration reported below come from it.
        Input.acceleration = new Vector3(0.1f, -0.6f, -0.8f);
        w.chars.StartCalibrate();
        // The return button appearing is taken as the end of calibration.
        MenuWorld.Until(() => w.chars.returnButton.IsVisible);
        w.chars.ReturnButton();
        said.Add(string.Format("controls: tilt (AppOptions.controls {0}), calibrated at x {1:F2}, y {2:F2}", AppOptions.controls, PlayerControl.xCalibration, PlayerControl.yCalibration));

        // The contButton check is Unity's object-to-bool test, so it is false until the ability
        // menu's continue button exists.
        MenuWorld.Until(() => w.mm.mmState == mainMenuState.ability && w.ability.contButton);
        // Four more seconds let the ability demo run, so its bolts and slimes are out when the
        // report is taken.
        MenuWorld.Until(() => false, 4f);
        var a = w.ability;
        // Each pair is a quest-locked ability's name and its lock overlay. An ability counts as
        // still locked when that overlay is visible.
        var locked = new[] { ("block", a.blockDisabled), ("shot", a.shotDisabled), ("bomb", a.bombDisabled), ("dash", a.dashDisabled), ("teleport", a.teleportDisabled) };
        said.Add(string.Format("ability: {0} (playerSpecial {1}), its demo fired {2} bolt(s); still locked by their quests: {3}", a.skillNameLabel.Text, AppOptions.playerSpecial,
            PoolBoss.PrefabSpawnedCount(a.boltPrefab), string.Join(", ", locked.Where(l => l.Item2.IsVisible).Select(l => l.Item1))));
        // These are the active objects carrying CinemaSlime, which are the demo's slimes.
        // ClipEvents in Until is what lets them finish each jump prep.
        said.Add("ability demo: its tutorial slimes jump from their spawn points; now at " + string.Join(", ", StandIn.Objects.Where(g => g.activeInHierarchy && g.GetComponent<CinemaSlime>() != null).Select(g => g.transform.position)));
        w.chars.OnContButtonHit();
        // mmState is checked right after the continue press, so it shows whether the flow stopped
        // at level select or went straight on.
        said.Add("level select: " + (w.mm.mmState == mainMenuState.level ? "shown" : "not offered (it comes with premium, which is not owned)"));

        // The wait runs half a second past the GameplayManager's own startDelay, so the game has
        // begun before inGame and the HUD are read.
        StandIn.Run(w.gm.startDelay + 0.5f);
        said.Add(string.Format("play: game started {0}, world {1}, the HUD {2}", GameplayManager.inGame, w.spawner.worldToStartWith, w.gm.hudIntro.hudRoot.IsVisible ? "in" : "out"));
        // The first game of the session starts in the tutorial: the player taps the quest window away, hears the keeper out
        // and presses the tutorial's exit.
        var tut = w.gm.tutScript;
        // The keeper is looked up only once the game has started, because he comes out of his pool
        // only then.
        var keeper = UnityEngine.Object.FindObjectOfType<IntroOldManStore>();
        said.Add(string.Format("tutorial: on {0}, its buttons {1}; the quest window {2}; the keeper out at {3}, his marker {4}", Tutorial.inTutorial,
            tut.exitButton.IsVisible ? "shown" : "hidden", w.unlocks.questStartBackground.IsVisible ? "up" : "not up", keeper.transform.position,
            w.gm.GetComponent<UIIndicatorCop>().storeIndicator.IsVisible ? "shown" : "hidden"));
        // The quest window's ClickMethod is Dismiss, wired in the MenuWorld constructor, so this
        // click dismisses it the way a tap would.
        w.unlocks.questStartBackground.DoClick();
        var lines = new System.Collections.Generic.List<string>();
        // The poll reads the speech bubble, tutorialObjs[3], each frame. It records its text only
        // while okToProceed holds and only when the text differs from the last line kept, so a
        // line shown for many frames is kept once. The wait ends when the keeper's object goes
        // inactive, or after 20 s.
        MenuWorld.Until(() =>
        {
            var bubble = w.gm.tutorialObjs[3];
            var text = bubble.gameObject.activeSelf ? bubble.GetComponentInChildren<dfLabel>().Text : null;
            if (tut.okToProceed && !string.IsNullOrEmpty(text) && text != lines.LastOrDefault()) lines.Add(text);
            return !keeper.gameObject.activeSelf;
        }, 20f);
        // The exit button is pressed only after the keeper has gone.
        tut.exitButton.DoClick();
        said.Add(string.Format("  the keeper said {0} and {1}; after the exit: tutorial on {2}, later games skip it {3}, its buttons {4}",
            string.Join(", ", lines), keeper.gameObject.activeSelf ? "stayed out" : "went back to his pool", Tutorial.inTutorial, AppOptions.TutorialSkip, tut.exitButton.IsVisible ? "shown" : "hidden"));

        // The first level's bikes charge the player and Unity reports each touch, until the player dies. The results
        // are dismissed, a final button is pressed, and a second game is played from the menus that came back.
        var touching = new System.Collections.Generic.HashSet<GameObject>();
        // Contacts runs every frame so the bikes' touches reach the player. The wait ends on the
        // static death flag, or after 120 s.
        MenuWorld.Until(() => { Contacts(w.ph.gameObject, touching); return PlayerHealth.playerIsDead; }, 120f);
        said.Add(string.Format("death: {0} bikes out at level {1}, the player is hit down to hp {2} and dies after {3:F0} s", PoolBoss.PrefabSpawnedCount(w.endless.EndlessData.enemyLvl0.transform),
            EnemySpawner.currentLevelNumber, w.ph.hscript.hp, w.gm.stats.timer));
        // After death the same quest window comes back as the results, so the code waits for it to
        // show again and dismisses it the same way.
        MenuWorld.Until(() => w.unlocks.questStartBackground.IsVisible, 20f);
        w.unlocks.questStartBackground.DoClick();
        // A reward counts as unlocked when its SPrefs key holds 1. The keys are the seven set as
        // rewardStorageKeys.
        said.Add("results: dismissed; the quests done unlocked " + string.Join(", ", w.unlocks.rewardStorageKeys.Where(k => SPrefs.GetInt(k) == 1)));
        // finalButtons[0] is PlayAgain, added first in IntroAndGame. Its visibility marks the
        // score screen's buttons as up.
        MenuWorld.Until(() => w.score.finalButtons[0].IsVisible);
        said.Add(string.Format("score screen: final score {0}, the final buttons up", w.score.finalScoreLabel.Text));
        // finalButtons[1] is the Menu button. Both buttons call FinalButtonHit, which gets the
        // clicked button.
        w.score.finalButtons[1].DoClick();
        said.Add(string.Format("final button: game on {0}, score screen up {1}, store open {2}; the main menu back (its root shown {3}, camera pans {4})",
            GameplayManager.inGame, w.score.finalButtons[0].IsVisible, StoreScript.storeActive, w.mm.mainMenuRoot.IsVisible, w.pans.bCameraIntro));

        // The second game presses continue at every stage without choosing anything, so it keeps
        // the gender and tilt controls saved in the first pass. Only the mode changes, to endless.
        w.mode.ModeSelectIn();
        MenuWorld.Until(() => w.mode.btnEndless.IsVisible);
        w.mode.EndlessPressed();
        w.chars.OnContButtonHit();
        MenuWorld.Until(() => w.mm.mmState == mainMenuState.gender && AppOptions.bGenderSet);
        w.chars.OnContButtonHit();
        MenuWorld.Until(() => w.mm.mmState == mainMenuState.controls && AppOptions.controlsSet);
        w.chars.OnContButtonHit();
        MenuWorld.Until(() => w.mm.mmState == mainMenuState.ability && w.ability.contButton);
        w.chars.OnContButtonHit();
        MenuWorld.Until(() => GameplayManager.inGame);
        // Three seconds into the endless game gives its spawner time to send bikes before the
        // counts are read.
        MenuWorld.Until(() => false, 3f);
        said.Add(string.Format("second game: endless {0}, level {1}, score {2}, player hp {3}, bikes out {4}, camera pans {5}", AppOptions.endless, w.endless.levelNumber, w.score.score,
            w.ph.hscript.hp, PoolBoss.PrefabSpawnedCount(w.endless.EndlessData.enemyLvl0.transform), w.pans.bCameraIntro));
        // After the scene's build the only object tagged Weapon is the sword reparented under the
        // player in IntroAndGame.
        var sword = GameObject.FindGameObjectWithTag("Weapon").transform;
        // Offsets are taken relative to the player, so the player's own movement does not count as
        // the sword's turn.
        Vector3 before = sword.position - w.ph.transform.position;
        MenuWorld.Until(() => false, 0.5f);
        Vector3 after = sword.position - w.ph.transform.position;
        // Vector3.Angle gives the unsigned angle between the two offsets, 0 to 180. A turn beyond
        // half a circle in 0.5 s would read smaller.
        said.Add(string.Format("  its sword: {0} from the player, under it {1}, {2:F0} degrees further around it after 0.5 s", after, sword.parent == w.ph.transform, Vector3.Angle(before, after)));
        foreach (var line in said) Console.WriteLine("  " + line);
        // StandIn.Clear is called once the report is printed.
        StandIn.Clear();
    }

    /// <summary>What Unity's physics reports: a collision, told to both, when an enemy starts to touch the player or its sword.</summary>
    internal static void Contacts(GameObject body, System.Collections.Generic.HashSet<GameObject> touching)
    {
        // The filtered enemies are copied with ToList first, so handlers called below can spawn,
        // pool or disable objects without changing the sequence being walked.
        foreach (var enemy in StandIn.Objects.Where(g => g.activeInHierarchy && g.tag == "Enemy" && g.GetComponent<Collider2D>() != null).ToList())
        {
            // Contact means within 1 unit while the body's collider is enabled. For example, a
            // bike 0.8 away touches, and one at exactly 1.0 does not. Leaving the set lets a later
            // approach count as a new contact.
            if (Vector2.Distance(enemy.transform.position, body.transform.position) >= 1f || !body.GetComponent<Collider2D>().enabled) touching.Remove(enemy);
            else if (touching.Add(enemy))
            {
                // HashSet.Add returns false for an enemy already touching, so each contact sends
                // one enter to each side and no more. Each side is given a Collision2D built with
                // itself first and the other second.
                enemy.SendMessage("OnCollisionEnter2D", new Collision2D(enemy, body));
                body.SendMessage("OnCollisionEnter2D", new Collision2D(body, enemy));
            }
        }
    }
}

/// <summary>The main menu scene's menus as the start builds them: the objects they look up, each menu wired as the
/// Inspector would (a plain control, tween or asset for every one it names, empty lists and texts), the shared scroll
/// bar tweens handing on to the character menu and its handlers called as the buttons would.</summary>
class MenuWorld
{
    /// <summary>
    /// The fields are public so MenuFlow.Run can reach each menu and the gameplay objects directly
    /// once the constructor returns.
    /// </summary>
    public GameEvents events; public GameplayManager gm; public MainMenuScript mm; public CharSelectMenu chars; public ModeMenu mode;
    public AbilityMenu ability; public LevelSelectMenu level; public UnlockManager unlocks; public CoinDoublerScript cds;
    public EnemySpawner spawner; public Transform uiPlayer;
    public MenuCameraPosition pans; public EndlessSpawner endless; public PlayerHealth ph; public ScoreCalculator score;
    /// <summary>
    /// There are seven reward keys. They serve as the UnlockManager's rewardStorageKeys and also
    /// set how many quests are made, one per key.
    /// </summary>
    static readonly string[] Keys = { "BlockUnlock", "ShotUnlock", "DashUnlock", "BombUnlock", "TeleUnlock", "AdvancedUnlock", "EndlessUnlock" };

    /// <summary>
    /// Fill reflects over the component's public instance fields and gives a value to each one
    /// still unset. A dfControl or tween field gets a new object carrying that type. A Transform
    /// gets a pooled prefab, a GameObject a bare object, a string "", and an array a zero-length
    /// array. Any other type is left as it is. New objects are created at the root, not under the
    /// component.
    /// </summary>
    public static T Fill<T>(T c) where T : Component
    {
        foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var v = f.GetValue(c);
            // A destroyed Unity object is not a C# null, but it compares equal to null through
            // UnityEngine.Object's operator. It is therefore replaced like an unset field, not
            // kept.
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

    /// <summary>
    /// holder is the parent used by Add. It is set to the Menus object partway through the
    /// constructor. Components added before that point sit at the scene root; those added after sit
    /// under Menus.
    /// </summary>
    Transform holder;

    T Add<T>(string name, string tag = "Untagged") where T : Component
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.parent = holder;
        // Fill runs right after AddComponent, so every field an Add caller later assigns overrides
        // the filler object Fill put there.
        return Fill(go.AddComponent<T>());
    }

    /// <summary>
    /// At makes an unparented point at z 0. Several spawn and target points share the same
    /// coordinates but are separate objects.
    /// </summary>
    static Transform At(float x, float y) { var t = new GameObject("Point").transform; t.position = new Vector3(x, y, 0); return t; }

    /// <summary>A pooled prefab holding the given component, filled.</summary>
    public static T Prefab<T>(string name, string tag = "Enemy") where T : Component
    {
        // Pooled enemy-side prefabs default to the Enemy tag. Callers pass another tag for UI or
        // untagged prefabs.
        var go = StandIn.Prefab(new GameObject(name) { tag = tag });
        go.AddComponent<SpriteRenderer>();
        return Fill(go.AddComponent<T>());
    }

    /// <summary>The shot's pooled prefab, flying at its target.</summary>
    public static PlayerShotMoveScript Shot(string name, string tag)
    {
        // The shot gets a Rigidbody2D and its own target transform, so it has something to fly at
        // before any code aims it.
        var s = Prefab<PlayerShotMoveScript>(name, tag);
        s.gameObject.AddComponent<Rigidbody2D>();
        s.target = new GameObject("ShotTarget").transform;
        return s;
    }

    /// <summary>The tutorial slime's pooled prefab: a body that jumps, a shadow child, one hit point.</summary>
    public static CinemaSlime Slime()
    {
        // CinemaSlime is filled first, and its named parts are then replaced by components on the
        // same object. One hit point means a single hit ends it.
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
        // Bikes get three hit points, both physics parts and a HitByAbility. The child breaker
        // circle is separate from the body's CircleCollider2D.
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

    /// <summary>
    /// AppOptions, EnemySpawner, GameplayManager and the menu state are static, so a new MenuWorld
    /// resets them. Without that, a second build would start with the first run's choices.
    /// </summary>
    public MenuWorld()
    {
        AppOptions.controls = 3; AppOptions.controlsSet = AppOptions.bGenderSet = AppOptions.modeSet = AppOptions.bAbilitySet = false;
        AppOptions.mode = 0; AppOptions.playerSpecial = 0; AppOptions.endless = AppOptions.enableBotStat = AppOptions.TutorialSkip = false;
        AppOptions.bGlobalIsMale = true;
        LogoRotateTweens.bGoingBack = LogoRotateTweens.bGoingForward = false;
        GameplayManager.inGame = false; EnemySpawner.okToEngage = true; EnemySpawner.currentLevelNumber = 0;
        MenuState.UpdateMenuState(ActiveMenu.Character);

        // These scene objects are made before the menus, each with the tag the game's code looks
        // them up by.
        new GameObject("Dictionary") { tag = "Dict" }.AddComponent<DialogContainer>();
        // Like the next few Adds, this one runs while holder is still unset, so these objects are
        // at the root and active at once.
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

        // Unity does not call Awake or OnEnable on components of an inactive object until it
        // becomes active. Building the menus under an inactive parent lets every field be wired
        // before any menu code runs.
        var menus = new GameObject("Menus");
        menus.SetActive(false);
        holder = menus.transform;
        var scripts = new GameObject("Scripts2") { tag = "Scripts2" };
        scripts.transform.parent = holder;
        events = scripts.AddComponent<GameEvents>();
        // GameplayManager is added to the Scripts2 object by hand, not by Add, so it is filled
        // here explicitly.
        gm = Fill(scripts.AddComponent<GameplayManager>());
        mm = Add<MainMenuScript>("MainMenu");
        var logo = Add<LogoRotateTweens>("Logo");
        // The game manager, the main menu and the logo share one GameEvents component.
        gm.events = mm.events = logo.events = events;
        gm.hudIntro = Add<HUDIntro>("HUD"); gm.storeScript = Add<StoreScript>("Store"); gm.storeScript.events = events;
        gm.tutScript = Add<Tutorial>("Tutorial", "Tutorial"); gm.stats = Add<GameStats>("Stats");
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

        // The two scroll-bar tweens are shared by the mode, character and ability menus. When each
        // completes, it calls its named continuation on the character menu.
        var scrollIn = Add<dfTweenVector3>("ScrollIn"); scrollIn.CompletedTarget = chars; scrollIn.CompletedMethod = "BringInCharSelectPart2";
        var scrollOut = Add<dfTweenVector3>("ScrollOut"); scrollOut.CompletedTarget = chars; scrollOut.CompletedMethod = "CharSelectOutPart2";
        // The full cover is a pooled prefab carrying a sprite and two float tweens.
        var cover = StandIn.Prefab(new GameObject("FullCover"));
        cover.AddComponent<dfSprite>(); cover.AddComponent<dfTweenFloat>(); cover.AddComponent<dfTweenFloat>();

        // The character menu is wired to itself as charSelect, and to the main menu under two
        // fields.
        chars.mainScript = chars.mmScript = mm; chars.charSelect = chars; chars.abilityMenu = ability; chars.modeMenu = mode;
        chars.lsm = level; chars.menuButtons = buttons; chars.events = events; chars.manager = gm; chars.mainMenu = logo;
        chars.abilityUI = Add<SpecialAbilityUI>("AbilityButton");
        chars.scrollBarIn = scrollIn; chars.scrollBarOut = scrollOut; chars.fullCover = cover.transform;
        // femaleSprite and maleSprite are read here after Add has filled the sprite fields.
        chars.femaleSpriteGO = chars.femaleSprite.gameObject; chars.maleSpriteGO = chars.maleSprite.gameObject;

        mode.mmScript = mm; mode.mmSounds = sounds;
        mode.store = gm.storeScript; mode.hud = gm.hudIntro; mode.mainMenu = logo; mode.charMenu = chars; mode.unlockMan = unlocks;
        mode.menuButtons = buttons; mode.scrollbarIn = scrollIn; mode.scrollBarOut = scrollOut;

        level.abilityMenu = ability;
        // The level select menu's monster prefabs are pooled and tagged Enemy through Prefab.
        level.forestMonster = Prefab<HealthScript>("Slime").transform;
        level.dungeonMonster = Prefab<GargoyleDieState>("Gargoyle").transform;

        unlocks.rewardStorageKeys = Keys;
        // One Quest object is made for each of the seven keys.
        unlocks.questArray = Keys.Select((k, i) => new GameObject("Quest" + i).AddComponent<Quest>()).ToArray();
        unlocks.skipPrices = new[] { 100, 250, 500 };
        unlocks.store = gm.storeScript; unlocks.abilityMenu = ability; unlocks.qcl = scripts.AddComponent<QuestCompletionListener>();
        // The quest window sends its click to UnlockManager.Dismiss. MenuFlow's DoClick calls
        // depend on this.
        unlocks.questStartBackground.ClickTarget = unlocks; unlocks.questStartBackground.ClickMethod = "Dismiss";
        // The quest labels are given two labels in place of the empty array Fill left.
        unlocks.questLabels = new[] { Add<dfLabel>("Quest1"), Add<dfLabel>("Quest2") };

        cds.unlockMan = unlocks;
        cds.adMan = new GameObject("Ads").AddComponent<AdManager>();

        // The UI player is a separate figure from the gameplay Player. It carries its own block
        // sprite and a filled RotateSword as children.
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
        // The demo's start, targets, spawns and their targets are plain points made by At.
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
        // The two bikes are told apart only by the introNut and dumbNut flags set on their BikeAI.
        ability.uiDarkNut = Bike("DarkNut").transform; ability.uiDarkNut.GetComponent<BikeAI>().introNut = true;
        ability.uiDumbNut = Bike("DumbNut").transform; ability.uiDumbNut.GetComponent<BikeAI>().dumbNut = true;
        ability.shotPrefab = Shot("UIShot", "IntroObject").transform;
        // These two named points are kept by no field, and their names are the only handle on
        // them.
        At(-2, 1).name = "DemoPlacement2"; At(2, 1).name = "DemoPlacement3";
        // AbilityMenu was added directly rather than through Add, so it is filled here, after its
        // manual wiring. The button loop needs Fill to have run first, since Fill supplies any
        // button left unset.
        Fill(ability);
        foreach (var (button, method) in new[] { (ability.blockButton, "OnBlockHit"), (ability.boltButton, "OnBoltHit"), (ability.shotButton, "OnShotHit"),
            (ability.bombButton, "OnBombHit"), (ability.dashButton, "OnDashHit"), (ability.teleportButton, "OnTeleportHit") })
        { button.ClickTarget = ability; button.ClickMethod = method; }
        // A game's start: the ability menu's presentation, the shadow the character drops on, the tutorial's buttons
        // (hidden until it runs) and its keeper, who comes out at the store's spawn point.
        gm.abilityMenu = ability; gm.shadow.AddComponent<SpriteRenderer>(); scripts.AddComponent<UIIndicatorCop>();
        // The keeper comes out at (0, 6) and heads for (0, 2).
        gm.storeSpawnPos = At(0, 6); gm.storeTargetPos = At(0, 2); gm.tutScript.introStorePrefab = IntroKeeper();
        // The tutorial's two buttons are wired to their handlers and hidden until the tutorial
        // shows them.
        foreach (var (button, method) in new[] { (gm.tutScript.abilityButton, "OnAbilityBtnHit"), (gm.tutScript.exitButton, "OnExitBtnHit") })
        { button.ClickTarget = gm.tutScript; button.ClickMethod = method; button.IsVisible = false; }
        // Activating Menus now wakes every menu component, with all its fields already set.
        menus.SetActive(true);
        // IntroAndGame runs after activation, so the objects it Adds go under an already active
        // Menus.
        IntroAndGame(scripts);
        // One 0.02 s step follows the build.
        StandIn.Step(0.02f);
    }

    /// <summary>The tutorial's keeper's pooled prefab: a body that paths, his store circle, his marker and speech bubble.</summary>
    public static Transform IntroKeeper()
    {
        // The keeper's prefab is pooled and tagged Store. A trigger circle on it holds a
        // storeTrigger pointing back at him.
        var go = StandIn.Prefab(new GameObject("IntroMan") { tag = "Store" });
        go.AddComponent<Rigidbody2D>();
        var k = go.AddComponent<IntroOldManStore>();
        // The AIPathing speed is 2.
        k.targetMod = go.AddComponent<TargetMod>(); go.AddComponent<AIPathing>().speed = 2; k.pathFindMod = go.AddComponent<PathFindMod>();
        k.aicontrol = go.AddComponent<AIController>(); k.anim = go.AddComponent<Animator>();
        var st = go.AddComponent<storeTrigger>();
        st.trigger = go.AddComponent<CircleCollider2D>(); st.trigger.isTrigger = true; st.ioms = k;
        k.indicatorPrefab = Marker("Indicator"); k.speechBubble = Marker("SpeechBubble");
        // The speech bubble's label is a child. Reading it with GetComponentInChildren finds it
        // under the bubble.
        new GameObject("Text").AddComponent<dfLabel>().transform.SetParent(k.speechBubble, false);
        return go.transform;
    }

    /// <summary>A play scene's ability menu (on an inactive object, which wakes with the scene), for the presentation that
    /// opens each game: the quest window, then the character's drop-in on its shadow. Filled, with the intro character's parts.</summary>
    public static AbilityMenu PlayMenu(GameObject at, UnlockManager unlocks)
    {
        // PlayMenu makes its own tagged sound and gold store objects, since a play scene's ability
        // menu looks them up by tag.
        new GameObject("MMRoot") { tag = "MMRoot" }.AddComponent<MainMenuSounds>();
        new GameObject("GoldStore") { tag = "GoldStore" }.AddComponent<GoldStoreScript>();
        var menu = Fill(at.AddComponent<AbilityMenu>());
        // The menu and the unlock manager are linked both ways.
        menu.unlockMan = unlocks; unlocks.abilityMenu = menu;
        menu.gameDr = menu.gameCharIntro.AddComponent<DisableRendering>();
        menu.gameCharAnim = menu.gameCharIntro.AddComponent<Animator>();
        menu.gameReskin = menu.gameCharIntro.AddComponent<PlayerSpriteSwap>();
        menu.introShadow = new GameObject("IntroShadow").AddComponent<SpriteRenderer>().transform;
        var uiSword = new GameObject("UISword");
        // The UI sword starts inactive, so its RotateSword does not run in a play scene.
        uiSword.SetActive(false);
        menu.sword = menu.mainSword = uiSword.AddComponent<RotateSword>();
        return menu;
    }

    /// <summary>A UI prefab that flashes and follows its keeper.</summary>
    static Transform Marker(string name)
    {
        // A marker is a pooled UI prefab: a sprite, a float tween and a dfFollowObject.
        var go = StandIn.Prefab(new GameObject(name));
        go.AddComponent<dfSprite>(); go.AddComponent<dfTweenFloat>(); go.AddComponent<dfFollowObject>();
        return go.transform;
    }

    /// <summary>What the main menu's intro and a game use, wired as the Inspector would: the camera the intro places and
    /// pans, the knight it shows, the areas; both spawners, the campaign's first level sending six bikes from the spawn
    /// point nearest the player; the field's walls; the player's health and sword, the death offer, the results and the
    /// score screen with its final buttons.</summary>
    void IntroAndGame(GameObject scripts)
    {
        var follow = Camera.main.gameObject.AddComponent<FollowCamera>();
        // The follow camera's bounds are x from -9 to 9 and y from -6 to 6.
        follow.xMin = -9; follow.xMax = 9; follow.yMin = -6; follow.yMax = 6;
        mm.mainCamera = follow.transform; mm.character = new GameObject("Knight").transform;
        pans = Fill(mm.gameObject.AddComponent<MenuCameraPosition>());
        pans.cameraPoints = new[] { At(-6, 3), At(6, -3), At(0, 4) };
        // Each camera point is moved to z -10. Without this the panned camera would sit at z 0
        // with the scene.
        foreach (var point in pans.cameraPoints) point.position += new Vector3(0, 0, -10);
        chars.mainMenu.mmScript = mm; chars.mainMenu.menuCamera = pans; chars.mainMenu.mainMenuRoot = chars.mainMenuRoot = mm.mainMenuRoot;
        gm.tileFade = Fill(scripts.AddComponent<TileFadeOut>());

        var bike = Bike().gameObject;
        // The four corner points are one array shared by all four area spawner lists. The next
        // line reuses the same array for ghosts, boss minions and safety spawns.
        spawner.forestSpawners = spawner.townSpawners = spawner.dungeonSpawners = spawner.throneSpawners = new[] { At(-6, 3), At(6, 3), At(-6, -3), At(6, -3) };
        spawner.ghostSpawners = spawner.bossMinSpawners = spawner.safetySpawns = spawner.forestSpawners;
        spawner.levelLabel = Fill(spawner.gameObject.AddComponent<LevelLabel>()); spawner.levelChange = gm.tileFade;
        spawner.spawnTester = Prefab<PlayerSpawnTester>("SpawnTester", "Untagged").transform;
        var level = ScriptableObject.CreateInstance<SpawnLevel>();
        level.levelNumber = 1; level.requireKillAll = true; level.initialWaveDelay = 1;
        // The single level sends one enemy type, the bike, up to six of them. The first comes
        // after 0 s and the rest 1 s apart, after a 1 s initial wave delay. With requireKillAll
        // all six must die to clear it.
        level.enemyList = new() { bike }; level.maxEnemies = new() { 6 }; level.enemyDelayTimes = new() { 0f }; level.interSpawnDelays = new() { 1f };
        level.isGhost = new() { false }; level.closeSpawns = new() { true }; level.isStoreGuy = new() { false };
        spawner.levels.Add(level);
        endless = Fill(spawner.gameObject.AddComponent<EndlessSpawner>());
        endless.spawner = spawner; endless.stats = gm.stats; endless.am = spawner.gameObject.AddComponent<AchievementManager>(); endless.startPos = spawner.forestSpawners;
        endless.EndlessData = ScriptableObject.CreateInstance<EndlessData>();
        // Endless mode uses the same bike as its level-0 enemy. Its max and total enemy arrays are
        // one shared array holding 20.
        endless.EndlessData.enemyLvl0 = bike; endless.EndlessData.fullEnemyList.Add(bike);
        endless.EndlessData.maxEnemies = endless.EndlessData.totalEnemies = new[] { 20 };

        new GameObject("PLC") { tag = "PLC" }.AddComponent<DarkTonic.MasterAudio.PlaylistController>();
        Fill(new GameObject("Inventory") { tag = "Inventory" }.AddComponent<InventoryManager>());
        scripts.AddComponent<SpawnCop>();
        gm.stats.gameObject.tag = "Scripts"; gm.storeScript.gameObject.tag = "StoreUI";
        score = Fill(scripts.AddComponent<ScoreCalculator>());
        // The order matters to MenuFlow: PlayAgain is index 0 and Menu is index 1.
        score.finalButtons = new[] { Add<dfButton>("PlayAgain"), Add<dfButton>("Menu") };
        foreach (var button in score.finalButtons) { button.IsVisible = false; button.ClickTarget = score; button.ClickMethod = "FinalButtonHit"; }
        // The score label and the quest window start hidden. MenuFlow waits on the quest window
        // becoming visible again after death.
        score.finalScoreLabel.IsVisible = unlocks.questStartBackground.IsVisible = false;

        // The walls are top and bottom at y ±5.5, 18 wide, and left and right at x ±8.5, 12 tall.
        // Together they enclose the field inside the camera's bounds.
        foreach (var (x, y, width, height) in new[] { (0f, 5.5f, 18f, 1f), (0f, -5.5f, 18f, 1f), (8.5f, 0f, 1f, 12f), (-8.5f, 0f, 1f, 12f) })
            At(x, y).gameObject.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        var player = GameObject.FindGameObjectWithTag("Player");
        player.layer = 16;
        player.AddComponent<SpriteRenderer>(); player.AddComponent<CircleCollider2D>();
        var hs = player.AddComponent<HealthScript>();
        // The player starts at 6 hp, with 6 as both current and base maximum. isEnemy false marks
        // it as the player's health.
        hs.hp = hs.maxHP = hs.baseMaxHP = 6; hs.isEnemy = false;
        var sword = GameObject.FindGameObjectWithTag("Weapon");
        // The scene's Weapon object moves under the player at local (0, 1.5, 0), which matches the
        // 1.5 radius set below.
        sword.transform.parent = player.transform; sword.transform.localPosition = new Vector3(0, 1.5f, 0);
        sword.AddComponent<SpriteRenderer>();
        var rs = Fill(sword.AddComponent<RotateSword>());
        rs.ws = sword.GetComponent<WeaponStats>(); rs.blockSprite = new GameObject("Hands").AddComponent<SpriteRenderer>();
        // rotating is set on, with a default spin of 180 on WeaponStats.
        rs.rotating = true; rs.ws.radius = 1.5f; rs.ws.defaultSpin = 180;
        rs.blockSprite.transform.parent = sword.transform;
        ph = Fill(player.AddComponent<PlayerHealth>());
        ph.hscript = hs; ph.healthMod = player.AddComponent<HealthMod>(); ph.anim = player.AddComponent<Animator>();
        ph.sr = player.GetComponent<SpriteRenderer>(); ph.hud = gm.hudIntro; ph.unlockMan = unlocks; ph.gifRecorder = player.AddComponent<Moments.Recorder>();
        // ActiveUIControl is made by Add, which already fills it. The outer Fill finds nothing new
        // to set.
        ph.auic = Fill(Add<ActiveUIControl>("UIControl"));
        ph.shadow = gm.shadow.transform; ph.shadowSR = gm.shadow.GetComponent<SpriteRenderer>();
        ph.deathsplosion.AddComponent<SpriteRenderer>();
        ph.resDeathSplosion.AddComponent<SpriteRenderer>(); ph.resDeathSplosion.AddComponent<Animator>();
        // The hearts array comes from Fill when unset. At zero length this loop adds no hearts.
        for (int i = 0; i < ph.hearts.Length; i++) ph.hearts[i] = Add<dfSprite>("Heart" + i);
    }

    /// <summary>Runs frames until the condition holds (at most the given seconds).</summary>
    public static bool Until(Func<bool> done, float seconds = 10f)
    {
        // Each pass first raises the slimes' clip events and then steps 1/60 s. The default 10 s
        // allows about 600 frames. The condition is tested once more afterwards, so a caller sees
        // false only on timeout.
        for (float t = 0; t < seconds && !done(); t += 1f / 60f) { ClipEvents(); StandIn.Step(1f / 60f); }
        return done();
    }

    /// <summary>Unity's clip events: the tutorial slime's JumpPrep clip ends with AnimDone.</summary>
    static void ClipEvents()
    {
        // Only active slimes whose JumpPrep trigger is set get the event. The list is copied
        // before any SendMessage runs.
        foreach (var slime in StandIn.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<CinemaSlime>()).Where(s => s != null && s.anim.IsTriggerSet("JumpPrep")).ToList())
        {
            // The trigger is reset before AnimDone is sent, so the same jump prep does not fire
            // again on the next frame.
            slime.anim.ResetTrigger("JumpPrep");
            slime.SendMessage("AnimDone");
        }
    }
}

