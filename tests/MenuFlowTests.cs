/*
 * Drives the menus and a few gameplay objects through a MenuWorld, checking the static AppOptions,
 * the SPrefs store and which widgets show after each handler call or button click. Each test
 * builds a new MenuWorld, sets any SPrefs keys, Input values or DKUnityIAP flags it depends on,
 * and then calls handlers in the order a player would. MenuWorld.Until is mostly wrapped in
 * Assert.True, so a condition that never comes about within its wait fails the test. StandIn.Run
 * and StandIn.Step move timed behaviour forward between checks. The control numbers asserted
 * throughout are 1 for joystick, 2 for tilt and 3 for the pad, as the press handlers show.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MenuFlowTests : Scene
{
    [Fact]
    public void CharacterSelectTakesTheBodyAndMovesOnToControls()
    {
        var w = new MenuWorld();
        // The default body is male. A chosen body shows as a sprite and the other as a button, so
        // at the start the male sprite and the female button are visible.
        w.chars.BringInCharSelect();
        Assert.True(MenuWorld.Until(() => AppOptions.bGenderSet));
        Assert.True(AppOptions.bGlobalIsMale && w.chars.femaleButton.IsVisible && w.chars.maleSprite.IsVisible);

        // Choosing female clears the static flag and saves 1 under DefaultGender.
        w.chars.OnButtonFemaleHit();
        Assert.False(AppOptions.bGlobalIsMale);
        Assert.Equal(1, SPrefs.GetInt("DefaultGender"));

        // With no joystick name set in this test, the controls screen opens on the pad sprite
        // rather than the joystick sprite.
        w.chars.OnContButtonHit();
        Assert.True(MenuWorld.Until(() => w.mm.mmState == mainMenuState.controls && w.chars.vpadSprite.IsVisible && !w.chars.joystickSprite.IsVisible));
        // Going back to gender keeps the female choice, which now shows as the sprite while male
        // becomes the button.
        w.chars.OnBackButtonHit();
        Assert.True(MenuWorld.Until(() => w.mm.mmState == mainMenuState.gender && w.chars.femaleSprite.IsVisible && w.chars.maleButton.IsVisible));
    }

    [Fact]
    public void ControlsTakeJoystickTiltWithCalibrationOrPadAndFollowTheController()
    {
        var w = new MenuWorld();
        // The gender step is marked done before the controls menu is opened directly.
        AppOptions.bGenderSet = true;
        w.chars.ControlMenuIn();
        Assert.True(MenuWorld.Until(() => AppOptions.controlsSet));
        // With no controller attached, controls default to the pad (3) and the joystick shows only
        // as its disabled sprite.
        Assert.Equal(3, AppOptions.controls);
        Assert.True(w.chars.joyDisabledSprite.IsVisible && !w.chars.joystickButton.IsVisible);

        w.chars.OnTiltPress();
        Assert.Equal(2, AppOptions.controls);
        // With tilt chosen, continue opens the calibration panel instead of moving on.
        w.chars.OnContButtonHit();
        Assert.True(w.chars.calibPanel.IsVisible);
        // Calibration reads Input.acceleration, and its x component of 0.6 is expected back as
        // xCalibration to three decimal places.
        Input.acceleration = new Vector3(0.6f, 0.8f, 0f);
        w.chars.StartCalibrate();
        Assert.True(MenuWorld.Until(() => w.chars.returnButton.IsVisible));
        Assert.Equal(0.6f, PlayerControl.xCalibration, 3);
        w.chars.ReturnButton();
        // The return button leads to the ability step, leaves calibrated set and hides the panel.
        Assert.True(MenuWorld.Until(() => w.mm.mmState == mainMenuState.ability));
        Assert.True(w.chars.calibrated && !w.chars.calibPanel.IsVisible);

        // A non-empty joystick name counts as a connected controller here. It switches controls to
        // joystick (1) and disables the pad button.
        Input.joystickNames = new[] { "Pad" };
        w.chars.ControllerConnected();
        Assert.Equal(1, AppOptions.controls);
        Assert.Equal(dfButton.ButtonState.Disabled, w.chars.vpadButton.State);
        // An empty name marks the controller as gone. Controls return to tilt (2), the choice held
        // before it came, and the pad button is usable again while the joystick button is not.
        Input.joystickNames = new[] { "" };
        w.chars.ControllerDisconnected();
        Assert.True(w.chars.vpadButton.IsInteractive && !w.chars.joystickButton.IsInteractive);
        Assert.Equal(2, AppOptions.controls);

        var menu = w.chars.gameObject.AddComponent<NewControlMenu>();
        // Fill returns the component it is given, so mainScript can be set on it in the same
        // statement.
        MenuWorld.Fill(menu).mainScript = w.mm;
        // The new menu gets one 0.02 step before its methods are called, as in the other
        // NewControlMenu test.
        StandIn.Step(0.02f);
        menu.ControlMenuIn2();
        Assert.True(menu.labelTilt.IsVisible && menu.tiltSprite.IsVisible);
        // In this menu tilt still sets AppOptions.controls to 2 but is saved as DefaultControls 1,
        // so the saved and in-memory numbers differ.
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
    public void ReopenedControlsKeepTheLastChoiceAndASavedJoystickFallsBackToThePadWhenTheControllerLeaves()
    {
        var w = new MenuWorld();
        AppOptions.bGenderSet = true;
        // The controller is present before the menu opens, so the joystick can be chosen.
        Input.joystickNames = new[] { "Pad" };
        w.chars.ControlMenuIn();
        Assert.True(MenuWorld.Until(() => AppOptions.controlsSet));
        // Reopen leaves to gender and comes back, then checks that only the last choice shows as a
        // sprite: the joystick sprite when joystick is true, the pad sprite otherwise.
        void Reopen(bool joystick)
        {
            w.chars.OnBackButtonHit();
            Assert.True(MenuWorld.Until(() => w.mm.mmState == mainMenuState.gender && w.chars.maleSprite.IsVisible && w.chars.femaleButton.IsVisible));
            w.chars.OnContButtonHit();
            Assert.True(MenuWorld.Until(() => w.mm.mmState == mainMenuState.controls && w.chars.joystickSprite.IsVisible == joystick && w.chars.vpadSprite.IsVisible != joystick));
        }
        w.chars.OnJoystickPress();
        Reopen(true);
        Assert.Equal(1, AppOptions.controls);
        w.chars.OnVpadPress();
        Reopen(false);
        Assert.Equal(3, AppOptions.controls);

        // Joystick chosen, then the controller removed: controls drop to the pad (3), the pad
        // sprite shows and the joystick button stops responding.
        w.chars.OnJoystickPress();
        Input.joystickNames = new[] { "" };
        w.chars.ControllerDisconnected();
        Assert.Equal(3, AppOptions.controls);
        Assert.True(w.chars.vpadSprite.IsVisible && !w.chars.joystickButton.IsInteractive);
    }

    [Fact]
    public void TheControlMenuGoesBackToThePadWhenTheControllerLeaves()
    {
        var w = new MenuWorld();
        // No mainScript is set here; only the connect and disconnect handlers are exercised.
        var menu = MenuWorld.Fill(w.chars.gameObject.AddComponent<NewControlMenu>());
        StandIn.Step(0.02f);
        // The pad is chosen first, so it is the choice the disconnect at the end must restore.
        menu.OnVpadPress();
        Input.joystickNames = new[] { "Pad" };
        menu.ControllerConnected();
        Assert.Equal(1, AppOptions.controls);
        Input.joystickNames = new[] { "" };
        menu.ControllerDisconnected();
        Assert.Equal(3, AppOptions.controls);
        Assert.True(menu.vpadSprite.IsVisible && !menu.joystickSprite.IsVisible && !menu.joystickButton.IsInteractive);
    }

    [Fact]
    public void ModeLoadsTheSavedModeAndTakesCampaignOrEndless()
    {
        // Both keys are saved before the world is built, so the mode menu finds them when it
        // opens.
        SPrefs.SetInt("DefaultMode", 2);
        SPrefs.SetInt("EndlessUnlock", 1);
        var w = new MenuWorld();
        // The main menu's intro runs by itself, its camera panning, until play brings in the mode menu.
        Vector3 at = Camera.main.transform.position;
        StandIn.Run(2f);
        // After two seconds the intro flag is on, the character is active, the HUD is fully
        // transparent and the camera has left its starting spot.
        Assert.True(w.pans.bCameraIntro && w.mm.character.gameObject.activeSelf && w.mm.HUD.Opacity == 0);
        Assert.NotEqual(at, Camera.main.transform.position);
        // Opening mode select turns the camera intro off.
        w.mode.ModeSelectIn();
        Assert.False(w.pans.bCameraIntro);
        // The position read after these ten seconds is the reference for the final check.
        StandIn.Run(10f);
        at = Camera.main.transform.position;
        Assert.True(MenuWorld.Until(() => AppOptions.modeSet));
        // Saved mode 2 maps to AppOptions.mode 1 (endless), shown as its sprite with the endless
        // button hidden. The theory below covers saved 1 to mode 2 and saved 3 to mode 3.
        Assert.Equal(1, AppOptions.mode);
        Assert.True(w.mode.btnEndSprite.IsVisible && !w.mode.btnEndless.IsVisible);

        // Campaign sets mode 2 and saves 1, and endless sets mode 1 and saves 2, so for these two
        // modes the saved and in-memory numbers are swapped.
        w.mode.CampaignPressed();
        Assert.Equal(2, AppOptions.mode);
        Assert.False(AppOptions.endless);
        Assert.Equal(1, SPrefs.GetInt("DefaultMode"));
        w.mode.EndlessPressed();
        Assert.Equal(1, AppOptions.mode);
        Assert.True(AppOptions.endless);
        Assert.Equal(2, SPrefs.GetInt("DefaultMode"));

        // Continue from mode goes to gender. Ten more seconds must leave the camera exactly where
        // it settled, so leaving the mode menu does not move it.
        w.chars.OnContButtonHit();
        Assert.True(MenuWorld.Until(() => w.mm.mmState == mainMenuState.gender && AppOptions.bGenderSet));
        StandIn.Run(10f);
        Assert.Equal(at, Camera.main.transform.position);
    }

    [Fact]
    public void AbilitiesShowTheUnlockedOnesDemonstrateEachAndStartTheGame()
    {
        // Only the shot is unlocked, so block and teleport show their disabled sprites.
        SPrefs.SetInt("ShotUnlock", 1);
        var w = new MenuWorld();
        // The state is put at ability before BringInAbilities, where the menus would leave it.
        w.mm.mmState = mainMenuState.ability;
        w.ability.BringInAbilities();
        // The default is Bolt, with playerSpecial 2, and its demo is seen through bolts spawning
        // from the pool.
        Assert.True(MenuWorld.Until(() => w.ability.skillNameLabel.Text == "Bolt" && w.ability.teleportDisabled.IsVisible));
        Assert.Equal(2, AppOptions.playerSpecial);
        Assert.True(w.ability.shotButton.IsVisible && w.ability.boltSprite.IsVisible);
        Assert.True(w.ability.blockDisabled.IsVisible && !w.ability.blockButton.IsVisible && !w.ability.teleportButton.IsVisible);
        Assert.True(MenuWorld.Until(() => PoolBoss.PrefabSpawnedCount(w.ability.boltPrefab) > 0));

        // A locked ability's hidden button can't be pressed; an unlocked one's can.
        w.ability.blockButton.DoClick();
        Assert.Equal(2, AppOptions.playerSpecial);
        // The shot saves DefaultAbility 3, and its demo spawns shots.
        w.ability.shotButton.DoClick();
        Assert.Equal(3, SPrefs.GetInt("DefaultAbility"));
        Assert.True(MenuWorld.Until(() => PoolBoss.PrefabSpawnedCount(w.ability.shotPrefab) > 0));
        // Each demo is checked by its own effect: block sets the sword's hijackBlockButton, dash
        // and teleport bring the UI player to abilityTarget3, and bomb spawns its prefab.
        w.ability.OnBlockHit();
        Assert.True(MenuWorld.Until(() => w.ability.sword.hijackBlockButton));
        w.ability.OnDashHit();
        Assert.True(MenuWorld.Until(() => w.uiPlayer.position == w.ability.abilityTarget3.position));
        w.ability.OnBombHit();
        Assert.True(MenuWorld.Until(() => PoolBoss.PrefabSpawnedCount(w.ability.bombPrefab) > 0));
        // OnTeleportHit is called directly rather than through the hidden teleport button, and it
        // leaves playerSpecial at 6.
        w.ability.OnTeleportHit();
        Assert.True(MenuWorld.Until(() => PoolBoss.PrefabSpawnedCount(w.ability.teleportFX) > 0 && w.uiPlayer.position == w.ability.abilityTarget3.position));
        Assert.Equal(6, AppOptions.playerSpecial);

        // With no premium set in this test, continue starts the game and mmState stays at ability.
        // The level-select tests set premium and reach mainMenuState.level instead.
        w.chars.OnContButtonHit();
        Assert.True(w.gm.startingGame);
        Assert.Equal(mainMenuState.ability, w.mm.mmState);
    }

    [Fact]
    public void AnotherAbilityChosenAfterTheUnlockPanelStopsTheDemoThatCameBackWithIt()
    {
        SPrefs.SetInt("ShotUnlock", 1);
        var w = new MenuWorld();
        var a = w.ability;
        // The disabled block button and the unlock panel's exit are pointed at the ability menu's
        // DisabledBlock and DismissUnlock by name, so DoClick reaches those methods.
        a.blockDisabled.ClickTarget = a.unlockExitBtn.ClickTarget = a;
        a.blockDisabled.ClickMethod = "DisabledBlock"; a.unlockExitBtn.ClickMethod = "DismissUnlock";
        w.mm.mmState = mainMenuState.ability;
        a.BringInAbilities();
        Assert.True(MenuWorld.Until(() => a.contButton && a.blockDisabled.IsVisible));
        // Clicking the locked block opens the unlock panel. The bolt count is taken before the
        // panel is dismissed.
        a.blockDisabled.DoClick();
        Assert.True(a.unlockSprite.IsVisible);
        int bolts = PoolBoss.PrefabSpawnedCount(a.boltPrefab);
        // Dismissing brings the bolt demo back, which shows as new bolts spawning.
        a.unlockExitBtn.DoClick();
        Assert.True(MenuWorld.Until(() => PoolBoss.PrefabSpawnedCount(a.boltPrefab) > bolts));
        // Once the shot is chosen, the bolt count is read again and must not grow, even as shots
        // spawn.
        a.shotButton.DoClick();
        bolts = PoolBoss.PrefabSpawnedCount(a.boltPrefab);
        Assert.True(MenuWorld.Until(() => PoolBoss.PrefabSpawnedCount(a.shotPrefab) > 0));
        // An always-false condition makes this Until a plain five-second wait, and its result is
        // ignored.
        MenuWorld.Until(() => false, 5f);
        Assert.Equal(bolts, PoolBoss.PrefabSpawnedCount(a.boltPrefab));
    }

    [Fact]
    public void AnAbilityAQuestUnlockedShowsItsOwnSpriteWhenChosenInTheNextGamesMenu()
    {
        var w = new MenuWorld();
        var a = w.ability;
        // The enabled and locked sprite names are set to distinct strings so the last assertion
        // can tell which one is shown.
        a.shotEnStr = "Shot"; a.shotDisStr = "ShotLocked";
        AppOptions.endless = AppOptions.TutorialSkip = true;
        w.mm.mmState = mainMenuState.ability;
        a.BringInAbilities();
        Assert.True(MenuWorld.Until(() => a.contButton && a.shotDisabled.IsVisible));
        w.chars.OnContButtonHit();
        Assert.True(MenuWorld.Until(() => w.unlocks.questStartBackground.IsVisible));
        w.unlocks.questStartBackground.DoClick();
        // Play is under way once inGame is set and four enemies are counted.
        Assert.True(MenuWorld.Until(() => GameplayManager.inGame && w.endless.enemyNumbers == 4));
        var bike = StandIn.Objects.First(g => g.activeInHierarchy && g.GetComponent<BikeAI>() != null);
        // At 1 hp, one bike collision ends the player's run, which brings up the results window
        // and then the score screen.
        w.ph.hscript.hp = 1;
        w.ph.SendMessage("OnCollisionEnter2D", new Collision2D(w.ph.gameObject, bike));
        Assert.True(MenuWorld.Until(() => w.unlocks.questStartBackground.IsVisible, 20f));
        w.unlocks.questStartBackground.DoClick();
        Assert.True(MenuWorld.Until(() => w.score.finalButtons[1].IsVisible));
        // The final button leads back to the menus. The second visit to abilities must offer the
        // shot as a button, unlocked during the run.
        w.score.finalButtons[1].DoClick();

        w.mm.mmState = mainMenuState.ability;
        a.BringInAbilities();
        Assert.True(MenuWorld.Until(() => a.contButton && a.shotButton.IsVisible));
        a.shotButton.DoClick();
        Assert.True(a.shotSprite.IsVisible);
        // The shown sprite uses the enabled name "Shot", not "ShotLocked".
        Assert.Equal("Shot", a.shotSprite.SpriteName);
    }

    [Fact]
    public void AFinalButtonResetsTheGameAndTheMainMenuComesBackForANextGameAtLevelOneWithNoScore()
    {
        var w = new MenuWorld();
        AppOptions.endless = AppOptions.TutorialSkip = true;
        // With enemiesToKill at 3, killing three bikes is expected to move the level number to 2.
        w.endless.enemiesToKill = 3;
        void Play()
        {
            w.mm.mmState = mainMenuState.ability;
            w.ability.BringInAbilities();
            Assert.True(MenuWorld.Until(() => w.ability.contButton));
            w.chars.OnContButtonHit();
            Assert.True(MenuWorld.Until(() => w.unlocks.questStartBackground.IsVisible));
            w.unlocks.questStartBackground.DoClick();
            Assert.True(MenuWorld.Until(() => GameplayManager.inGame && w.endless.enemyNumbers == 4));
        }
        Play();
        // Active bikes are gathered once: the first three are killed, and the fourth is used later
        // to end the player's run.
        var bikes = StandIn.Objects.Select(g => g.GetComponent<BikeAI>()).Where(b => b != null && b.gameObject.activeInHierarchy).ToList();
        foreach (var bike in bikes.Take(3))
            for (int i = 0; i < 3; i++) { Hit(bike, -bike.direction); StandIn.Run(0.2f); }
        Assert.True(MenuWorld.Until(() => w.endless.levelNumber == 2 && w.score.score == 60));

        // The player's end: the results, then the score screen; a final button leads back to the main menu.
        w.ph.hscript.hp = 1;
        w.ph.SendMessage("OnCollisionEnter2D", new Collision2D(w.ph.gameObject, bikes[3].gameObject));
        Assert.True(MenuWorld.Until(() => w.unlocks.questStartBackground.IsVisible, 20f));
        w.unlocks.questStartBackground.DoClick();
        Assert.True(MenuWorld.Until(() => w.score.finalButtons[1].IsVisible));
        // The final score label shows 60 as text.
        Assert.Equal("60", w.score.finalScoreLabel.Text);
        w.score.finalButtons[1].DoClick();
        // The final button clears the in-game, death and store flags and hides the score screen.
        // It also puts the main menu back with the camera intro running and leaves no level-0
        // enemies spawned from the pool.
        Assert.False(GameplayManager.inGame || PlayerHealth.playerIsDead || StoreScript.storeActive || w.score.finalButtons[0].IsVisible || w.score.finalScoreLabel.IsVisible);
        Assert.True(w.mm.mainMenuRoot.IsVisible && w.pans.bCameraIntro && !w.chars.mainMenu.logo.lockRotation);
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(w.endless.EndlessData.enemyLvl0.transform));

        // The second run must start fresh: level 1, score 0 and 6 hp.
        Play();
        Assert.Equal(1, w.endless.levelNumber);
        Assert.Equal(0, w.score.score);
        Assert.Equal(6, w.ph.hscript.hp);
        // The sword thrown away at the death is back, orbiting the player: a bike set beside the player, its back to the sword, is hit.
        var sword = GameObject.FindGameObjectWithTag("Weapon");
        var next = StandIn.Objects.First(g => g.activeInHierarchy && g.GetComponent<BikeAI>() != null).GetComponent<BikeAI>();
        // The bike is placed 1.5 units from the player toward the sword, plus half a unit along
        // the bike's own direction.
        next.transform.position = w.ph.transform.position + (sword.transform.position - w.ph.transform.position).normalized * 1.5f + next.direction * 0.5f;
        // The same set is passed to MenuFlow.Contacts with the sword on every poll. The bike must
        // fall below 3 hp within 0.2 seconds.
        var touching = new System.Collections.Generic.HashSet<GameObject>();
        Assert.True(MenuWorld.Until(() => { MenuFlow.Contacts(sword, touching); return next.healthscript.hp < 3; }, 0.2f));
    }

    [Fact]
    public void LevelSelectWithPremiumPicksTheWorldAndStartsThere()
    {
        // HighestLevelEndless 4 is the number expected later on highestLevelLabel.
        SPrefs.SetInt("HighestLevelEndless", 4);
        var w = new MenuWorld();
        // The shadow is moved off the origin so the intro character's landing spot can be matched
        // to (1, -2, 0).
        w.gm.shadow.transform.position = new Vector3(1, -2, 0);
        // With premium set, continue from abilities opens level select instead of starting the
        // game.
        DKUnityIAP.hasPremium = true;
        // dungeonNum 9 is expected to come through as the spawner's starting level number.
        w.level.dungeonNum = 9;
        w.mm.mmState = mainMenuState.ability;
        w.ability.BringInAbilities();
        Assert.True(MenuWorld.Until(() => w.ability.teleportButton.IsVisible));
        w.chars.OnContButtonHit();
        Assert.True(MenuWorld.Until(() => w.level.inMenu));
        Assert.Equal(mainMenuState.level, w.mm.mmState);
        Assert.False(w.gm.startingGame);
        // The slime named Slime is alive while the forest is shown, and picking the dungeon kills
        // it.
        var slime = GameObject.Find("Slime").GetComponent<HealthScript>();
        Assert.True(w.level.backForest.IsVisible && w.level.btnForestPress.IsVisible && !slime.dead);

        w.level.ButtonDungeon();
        Assert.True(slime.dead);
        Assert.True(w.level.backDungeon.IsVisible && !w.level.btnDungeon.IsVisible);
        // Continue now starts the game with the tutorial skipped, in world 3 at level 9, and saves
        // DefaultLevel 3.
        w.chars.OnContButtonHit();
        Assert.True(w.gm.startingGame && AppOptions.TutorialSkip);
        Assert.Equal(9, w.spawner.levelNumber);
        Assert.Equal(3, w.spawner.worldToStartWith);
        Assert.Equal(3, SPrefs.GetInt("DefaultLevel"));
        var gargoyle = GameObject.Find("Gargoyle");
        StandIn.Run(1.1f);
        Assert.False(gargoyle.activeSelf);

        // Past the tutorial, the game opens with the quest window; tapped away, the character drops in on its shadow
        // and the highest level reached shows.
        Assert.False(Tutorial.inTutorial);
        Assert.True(w.unlocks.questStartBackground.IsVisible && w.uiPlayer.gameObject.activeSelf);
        w.unlocks.questStartBackground.DoClick();
        // 0.6 seconds after the tap, the window and the UI player are gone, the Intro trigger is
        // set, and the intro character sits on the shadow's position.
        StandIn.Run(0.6f);
        Assert.False(w.unlocks.questStartBackground.IsVisible || w.uiPlayer.gameObject.activeSelf);
        Assert.True(w.ability.gameCharAnim.IsTriggerSet("Intro") && w.gm.highestLevelLabel.IsVisible);
        Assert.Equal("4", w.gm.highestLevelLabel.Text);
        Assert.Equal(w.gm.shadow.transform.position, w.ability.gameCharIntro.transform.position);
    }

    [Fact]
    public void LevelSelectReopenedOnASavedWorldShowsOnlyThatWorldsBackdrop()
    {
        // DefaultLevel 3 is the value saved when the dungeon is picked in the previous test.
        SPrefs.SetInt("DefaultLevel", 3);
        var w = new MenuWorld();
        DKUnityIAP.hasPremium = true;
        w.mm.mmState = mainMenuState.ability;
        w.ability.BringInAbilities();
        Assert.True(MenuWorld.Until(() => w.ability.teleportButton.IsVisible));
        w.chars.OnContButtonHit();
        Assert.True(MenuWorld.Until(() => w.level.inMenu));
        // The forest is pressed and the menu is left by back. On reopening, after 0.6 seconds only
        // the dungeon backdrop is opaque.
        w.level.ButtonForest();
        w.chars.OnBackButtonHit();
        Assert.True(MenuWorld.Until(() => !w.level.inMenu && w.ability.teleportButton.IsVisible));
        w.chars.OnContButtonHit();
        Assert.True(MenuWorld.Until(() => w.level.inMenu));
        StandIn.Run(0.6f);
        Assert.Equal(1f, w.level.backDungeon.Opacity);
        Assert.Equal(0f, w.level.backForest.Opacity);
    }

    /// <summary>
    /// Places the object tagged Weapon at the target's position plus from and sends the target a
    /// collision with it, so from is the side the blow comes from. Passing -direction strikes a
    /// bike from behind.
    /// </summary>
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
        // GameEvents is added so the monsterKilled subscription below has events to receive.
        new GameObject("Scripts").AddComponent<GameEvents>();
        var player = GameObject.Find("Character");
        // The player is three units right of the bike, which is spawned at the origin.
        player.transform.position = new Vector3(3, 0, 0);
        var bike = PoolBoss.SpawnInPool(MenuWorld.Bike().transform, Vector3.zero, Quaternion.identity).GetComponent<BikeAI>();
        StandIn.Run(0.3f);
        // After 0.3 seconds the bike faces direction 2 and charges along x at speed 6 toward the
        // player.
        Assert.Equal(2, bike.anim.GetInteger("Direction"));
        Assert.Equal(new Vector2(6, 0), bike.GetComponent<Rigidbody2D>().velocity);
        // Later it moves along a nonzero travelDir at speed 4.
        StandIn.Run(2.2f);
        Assert.NotEqual(Vector3.zero, bike.travelDir);
        Assert.Equal(bike.travelDir * 4f, (Vector3)bike.GetComponent<Rigidbody2D>().velocity);

        var crate = new GameObject("Crate") { tag = "Breakable" };
        crate.AddComponent<SpriteRenderer>();
        // A breakable crate with health 10 is built by hand, and a single trigger contact from the
        // bike breaks it outright.
        var bs = MenuWorld.Fill(crate.AddComponent<BreakableScript>());
        bs.health = 10;
        bs.ds = crate.AddComponent<DeathSpawn>();
        crate.AddComponent<CircleCollider2D>();
        StandIn.Step(0.02f);
        bike.SendMessage("OnTriggerEnter2D", crate.GetComponent<Collider2D>());
        Assert.True(bs.death);

        // monsterKilled is a static event, so the counter is removed in finally to keep it from
        // counting in other tests.
        int kills = 0;
        Action<int, Transform> killed = (id, t) => kills++;
        GameEvents.monsterKilled += killed;
        try
        {
            // A blow from the front (from equals direction) leaves hp at 3. A blow from behind
            // drops it to 2 and tints the material away from white.
            Hit(bike, bike.direction);
            StandIn.Run(0.2f);
            Assert.Equal(3, bike.healthscript.hp);
            Hit(bike, -bike.direction);
            StandIn.Run(0.2f);
            Assert.Equal(2, bike.healthscript.hp);
            Assert.NotEqual(Color.white, bike.GetComponent<Renderer>().material.color);
            // After two more rear blows the bike is dead but still active, and it goes inactive
            // within another 0.6 seconds, with exactly one kill event.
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
    public void BikeKilledRightAfterBumpingABreakableChargesAgainInItsNextLife()
    {
        new MenuWorld();
        new GameObject("Scripts").AddComponent<GameEvents>();
        GameObject.Find("Character").transform.position = new Vector3(3, 0, 0);
        var prefab = MenuWorld.Bike().transform;
        var bike = PoolBoss.SpawnInPool(prefab, Vector3.zero, Quaternion.identity).GetComponent<BikeAI>();
        StandIn.Run(0.1f);
        var crate = new GameObject("Crate") { tag = "Breakable" };
        crate.AddComponent<CircleCollider2D>();
        // The crate bump comes first, then three blows from above 0.12 seconds apart kill the
        // bike.
        bike.SendMessage("OnCollisionEnter2D", new Collision2D(bike.gameObject, crate));
        for (int i = 0; i < 3; i++) { StandIn.Run(0.12f); Hit(bike, Vector3.up); }
        StandIn.Run(1.2f);
        Assert.False(bike.gameObject.activeSelf);

        // The pool hands back the same BikeAI, and 0.3 seconds later it charges along x at 6
        // again.
        Assert.Same(bike, PoolBoss.SpawnInPool(prefab, Vector3.zero, Quaternion.identity).GetComponent<BikeAI>());
        StandIn.Run(0.3f);
        Assert.Equal(new Vector2(6, 0), bike.GetComponent<Rigidbody2D>().velocity);
    }

    [Fact]
    public void TutorialSlimeJumpsToItsPointTakesASwordHitAndGoesBackToItsPool()
    {
        var w = new MenuWorld();
        // Spawned at (-3,0,0) with a jump point of (1,2,0), the slime stays put until AnimDone.
        var slime = PoolBoss.SpawnInPool(MenuWorld.Slime().transform, new Vector3(-3, 0, 0), Quaternion.identity).GetComponent<CinemaSlime>();
        slime.initialJumpPos = new Vector3(1, 2, 0);
        StandIn.Run(0.1f);
        Assert.Equal(new Vector3(-3, 0, 0), slime.transform.position);
        // After AnimDone it is above y = 2 at 0.5 seconds, so it travels in an arc. At 1 second it
        // is on the point at full scale.
        slime.SendMessage("AnimDone");
        StandIn.Run(0.5f);
        Assert.True(slime.transform.position.y > 2f);
        StandIn.Run(0.5f);
        Assert.Equal(new Vector3(1, 2, 0), slime.transform.position);
        Assert.Equal(Vector3.one, slime.transform.localScale);

        // One blow from above kills it, sets hitWeapon and moves the tutorial to step 1. It leaves
        // the scene within a second.
        Hit(slime, Vector3.up);
        StandIn.Run(0.1f);
        Assert.True(slime.healthscript.dead && slime.hitWeapon);
        Assert.Equal(1, w.gm.tutScript.tutorialAdvance);
        StandIn.Run(1f);
        Assert.False(slime.gameObject.activeSelf);
    }

    [Fact]
    public void ASlimeShrunkInTheLevelSelectComesBackFullSizeAndJumpsStraightUp()
    {
        var w = new MenuWorld();
        var prefab = MenuWorld.Slime().transform;
        // While level select is open, a spawned slime is scaled to 0.65 on x.
        w.level.LevelSelectIn();
        Assert.True(MenuWorld.Until(() => w.level.inMenu));
        var slime = PoolBoss.SpawnInPool(prefab, new Vector3(-3, 0, 0), Quaternion.identity).GetComponent<CinemaSlime>();
        StandIn.Run(0.1f);
        Assert.Equal(0.65f, slime.transform.localScale.x, 2);
        Hit(slime, Vector3.up);
        StandIn.Run(1.2f);
        Assert.False(slime.gameObject.activeSelf);

        // After leaving the menu, the pool gives the same slime back. With a jump point straight
        // above its spawn, it must reach (-3,2,0) within 3 seconds at full scale.
        w.level.LevelSelectOut();
        Assert.Same(slime, PoolBoss.SpawnInPool(prefab, new Vector3(-3, 0, 0), Quaternion.identity).GetComponent<CinemaSlime>());
        slime.initialJumpPos = new Vector3(-3, 2, 0);
        Assert.True(MenuWorld.Until(() => slime.transform.position == new Vector3(-3, 2, 0), 3f));
        Assert.Equal(Vector3.one, slime.transform.localScale);
    }

    /// <summary>A shot from the pool aimed at the enemy from where it lands on it, and the contact Unity reports.</summary>
    static Transform ShotInto(PlayerShotMoveScript prefab, Component enemy, Vector3 from)
    {
        // shotTarget is set to the enemy before spawning so the shot is aimed at it. The trigger
        // message is then sent at once.
        PlayerControl.shotTarget = enemy.transform.position;
        var shot = PoolBoss.SpawnInPool(prefab.transform, enemy.transform.position + from, Quaternion.identity);
        shot.SendMessage("OnTriggerEnter2D", enemy.GetComponent<Collider2D>());
        return shot;
    }

    [Fact]
    public void ShotFliesFromItsPoolToThePlayersTargetHitsTheEnemyItReachesAndGoesBack()
    {
        var w = new MenuWorld();
        var prefab = MenuWorld.Shot("Shot", "Projectile");
        // Aiming at (3,4,0) from the origin gives a velocity of (3,4), so after 0.2 seconds the
        // shot is at about (0.6, 0.8).
        PlayerControl.shotTarget = new Vector3(3, 4, 0);
        var shot = PoolBoss.SpawnInPool(prefab.transform, Vector3.zero, Quaternion.identity);
        StandIn.Run(0.2f);
        Assert.Equal(new Vector2(3, 4), shot.GetComponent<Rigidbody2D>().velocity);
        Assert.Equal(0.8f, shot.position.y, 1);
        Assert.Equal(0.6f, shot.position.x, 1);
        Assert.True(PoolBoss.PrefabSpawnedCount(prefab.spawnFX) > 0);
        // Within 5 seconds the shot is back in its pool, inactive.
        StandIn.Run(5f);
        Assert.False(shot.gameObject.activeSelf);

        // A bike charging right takes a shot that lands behind it, not one in front.
        GameObject.Find("Character").transform.position = new Vector3(3, 0, 0);
        var bike = PoolBoss.SpawnInPool(MenuWorld.Bike().transform, Vector3.zero, Quaternion.identity).GetComponent<BikeAI>();
        // A knight with AttackableMod is assembled with a collider, HitByAbility, a HealthMod of
        // max 3, AILogic and an Animator, then spawned at (0,3,0).
        var knight = MenuWorld.Prefab<AttackableMod>("Knight");
        foreach (var t in new[] { typeof(CircleCollider2D), typeof(HitByAbility), typeof(HealthMod), typeof(AILogic) }) knight.gameObject.AddComponent(t);
        knight.healthMod = knight.GetComponent<HealthMod>(); knight.healthMod.maxHealth = 3;
        knight.logic = knight.GetComponent<AILogic>(); knight.anim = knight.gameObject.AddComponent<Animator>();
        knight = PoolBoss.SpawnInPool(knight.transform, new Vector3(0, 3, 0), Quaternion.identity).GetComponent<AttackableMod>();
        StandIn.Step(0.02f);
        // The pool returns the same shot object. With the bike charging right, a shot landing from
        // +x (in front) leaves it at 3 hp, while one from -x (behind) takes it to 2. No shot stays
        // spawned afterwards.
        Assert.Same(shot, ShotInto(prefab, bike, new Vector3(0.4f, 0, 0)));
        StandIn.Step(0.02f);
        Assert.Equal(3, bike.healthscript.hp);
        ShotInto(prefab, bike, new Vector3(-0.4f, 0, 0));
        StandIn.Step(0.02f);
        Assert.Equal(2, bike.healthscript.hp);
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(prefab.transform));

        // An enemy with an AttackableMod takes the projectile hit; the shot, back in its pool, flies its full time again.
        StandIn.Run(1f);
        // A shot from below takes the knight from 3 to 2 health, sets its Hit trigger and returns
        // the shot to the pool.
        ShotInto(prefab, knight, new Vector3(0, -0.4f, 0));
        Assert.Equal(2f, knight.healthMod.currentHealth);
        Assert.True(knight.anim.IsTriggerSet("Hit"));
        Assert.False(shot.gameObject.activeSelf);
        PoolBoss.SpawnInPool(prefab.transform, Vector3.zero, Quaternion.identity);
        // 4.5 seconds is less than the 5 seconds within which the first flight ended.
        StandIn.Run(4.5f);
        Assert.True(shot.gameObject.activeSelf);
    }

    [Fact]
    public void CoinDoublerIsOfferedOnAVerifiedNetworkOnlyAndStaysOffUntilBought()
    {
        var w = new MenuWorld();
        Assert.False(CoinDoublerScript.engaged);
        // Offline, 30 calls never offer the doubler. Once the network is verified, 300 calls must
        // give between 70 and 130 offers, a range centred on 100.
        Assert.DoesNotContain(true, Enumerable.Range(0, 30).Select(i => w.cds.OfferSingleDoubler()));
        InternetReachabilityVerifier.Instance.status = InternetReachabilityVerifier.Status.NetVerified;
        Assert.InRange(Enumerable.Range(0, 300).Count(i => w.cds.OfferSingleDoubler()), 70, 130);

        // randChance 1 makes the offer appear when the results window is tapped, replacing it.
        w.cds.randChance = 1f;
        w.unlocks.BringInResults();
        w.unlocks.questStartBackground.DoClick();
        Assert.True(w.cds.offerBackground.IsVisible && w.cds.offerVisible);
        Assert.Equal(ActiveMenu.CoinDouble, MenuState.mState);
        Assert.False(w.unlocks.questStartBackground.IsVisible || w.ph.questResultsOver);
        // OfferOut marks the quest results over. After 1.1 seconds the offer is hidden and the
        // doubler is still not engaged.
        w.cds.OfferOut();
        Assert.True(w.ph.questResultsOver);
        StandIn.Run(1.1f);
        Assert.False(w.cds.offerBackground.IsVisible || CoinDoublerScript.engaged);

        // Buying engages the doubler and stops further offers, and a game reset leaves it engaged.
        w.cds.Purchased();
        Assert.True(DKUnityIAP.hasCoinDoubler && CoinDoublerScript.engaged);
        Assert.False(w.cds.OfferSingleDoubler());
        w.events.GameReset();
        Assert.True(CoinDoublerScript.engaged);
    }

    /// <summary>
    /// Saved 1 gives mode 2 with the advanced sprite hidden. Saved 3 gives mode 3 with it shown.
    /// </summary>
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
        // questArray[6].questLevel is set to 1 before the menu opens, and pressing endless then
        // opens the unlock panel.
        w.unlocks.questArray[6].questLevel = 1;
        w.mode.ModeSelectIn();
        Assert.True(MenuWorld.Until(() => w.mode.btnEndless.IsVisible));
        // Endless is not chosen and no mode is saved. The campaign button stops responding and the
        // price label reads 250.
        w.mode.EndlessPressed();
        Assert.Equal(ActiveMenu.ModeUnlock, MenuState.mState);
        Assert.False(AppOptions.endless);
        Assert.Equal(0, SPrefs.GetInt("DefaultMode"));
        Assert.True(w.unlocks.buyingEndlessMode && !w.mode.btnCampaign.IsInteractive);
        Assert.Equal("250", w.unlocks.unlockLabel2.Text);
        StandIn.Run(1.1f);
        Assert.True(w.mode.unlockRoot.IsVisible);
        // PurchaseOut returns the state to Mode and makes campaign pressable again.
        w.mode.PurchaseOut();
        Assert.Equal(ActiveMenu.Mode, MenuState.mState);
        Assert.True(w.mode.btnCampaign.IsInteractive);
    }

    [Fact]
    public void QuestResultsUnlockOnlyTheRewardsWhoseGoalsAreReachedAndPremiumNeedsBuying()
    {
        SPrefs.SetInt("BlockUnlock", 1);
        var w = new MenuWorld();
        Quest[] q = w.unlocks.questArray;
        // Quest 1 needs two of item 0, quest 2 needs level 3, quest 3 needs a score of 100, and
        // quests 4 to 6 need one kill each.
        q[1].type = questType.item; q[1].itemIndex = 0; q[1].itemGoal = 2;
        q[2].type = questType.level; q[2].levelGoal = 3;
        q[3].type = questType.score; q[3].scoreGoal = 100;
        q[4].killGoal = q[5].killGoal = q[6].killGoal = 1;
        // Two item-0 pickups, level 2 and a score of 60 unlock only entries 0 and 1 on the first
        // results.
        w.unlocks.qcl.TrackItemCount(0); w.unlocks.qcl.TrackItemCount(0);
        EnemySpawner.currentLevelNumber = 2;
        w.events.ScoreChanged(60);
        w.unlocks.BringInResults();
        Assert.Equal(new[] { true, true, false, false, false, false, false }, w.unlocks.localUnlocks);
        Assert.Equal(1, SPrefs.GetInt("ShotUnlock"));
        // ShotUnlock is saved as 1, and only the first quest label is shown.
        Assert.True(w.unlocks.questLabels[0].IsVisible && !w.unlocks.questLabels[1].IsVisible);

        w.unlocks.questStartBackground.DoClick();
        Assert.True(w.ph.questResultsOver && !w.unlocks.questStartBackground.IsVisible);
        // ScoreChanged(40) on top of 60 reaches the 100 goal, and level 3 is now current, so
        // entries 2 and 3 are added.
        w.events.ScoreChanged(40);
        EnemySpawner.currentLevelNumber = 3;
        w.unlocks.BringInResults();
        Assert.Equal(new[] { true, true, true, true, false, false, false }, w.unlocks.localUnlocks);

        // Without premium, RewardPremium leaves entry 4 locked. With premium it saves TeleUnlock
        // as 1.
        w.unlocks.RewardPremium();
        Assert.False(w.unlocks.localUnlocks[4]);
        DKUnityIAP.hasPremium = true;
        w.unlocks.RewardPremium();
        Assert.Equal(1, SPrefs.GetInt("TeleUnlock"));
    }
}
