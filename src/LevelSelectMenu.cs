/*
 * Drives a level-select menu with four worlds: forest, town, dungeon and throne. LevelSelectIn
 * waits, shows the menu and picks the world saved under DefaultLevel, falling back to forest. Each
 * Button* method first clears the previous world through SwitchMenuState, then fades in its own
 * backdrop, spawns a pooled monster, marks its button as pressed and types the localized world
 * name. The shared levelNum (0–3) records the choice, and CommitChanges turns it into the saved
 * preference and the spawner's settings. The contButton flag ensures the continue button's
 * in-tween is played only once for each entry into the menu.
 */
using UnityEngine;
using System.Collections;
using MEC;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using DG.Tweening;


public class LevelSelectMenu : MonoBehaviour {
    /// <summary>
    /// Seconds LevelSelectInCoro waits before showing the menu.
    /// </summary>
    public float waitTime = .5f;
    /// <summary>
    /// Vertical distance the button root slides when the menu opens; the slide out on leaving uses
    /// four times this value.
    /// </summary>
    public float offset;

    public backState bState;
    public AbilityMenu abilityMenu;
    public bool inMenu;
    public dfTweenVector3 menuIn;
    public dfTweenVector3 menuOut;
    public dfLabel levelLabel;
    public dfLabel scrollSelectLabel;
    public dfLabel scrollLevelLabel;
    public dfSprite rootSprite;
    public dfSprite buttonRootSprite;
    /// <summary>
    /// Chosen world: 0 forest, 1 town, 2 dungeon, 3 throne; CommitChanges saves it as 1–4.
    /// </summary>
    int levelNum;

    FastString forestLvl;
    FastString townLvl;
    FastString dungeonLvl;
    FastString throneLvl;
    FastString selectStr;
    FastString levelStr;


    public dfSprite backForest;
    public dfSprite backDungeon;
    public dfSprite backTown;
    public dfSprite backThrone;

    public dfSprite btnForestPress;
    public dfSprite btnTownPress;
    public dfSprite btnDungeonPress;
    public dfSprite btnThronePress;

    public dfButton btnForest;
    public dfButton btnTown;
    public dfButton btnDungeon;
    public dfButton btnThrone;

    /// <summary>
    /// Cleared on each menu entry and set by whichever path first plays contButtonIn.
    /// </summary>
    bool contButton;
    public dfTweenVector3 contButtonIn;
    public dfTweenVector3 contButtonOut;

    public int forestNum;
    public int townNum;
    public int dungeonNum;
    public int throneNum;

    public Transform forestSpawn;
    public Transform townSpawn;
    public Transform dungeonSpawn;
    public Transform throneSpawn;
    public Transform forestMonster;
    public Transform townMonster;
    public Transform dungeonMonster;
    public Transform throneMonster;
    /// <summary>
    /// Last pooled monster spawned for each world, checked for null and for being active before it
    /// is killed.
    /// </summary>
    Transform spawnedForest;
    Transform spawnedTown;
    Transform spawnedDungeon;
    Transform spawnedThrone;

    /// <summary>
    /// Both positions are captured in Start, before the root is pushed down off screen.
    /// </summary>
    Vector3 rootSpritePos;
    Vector3 buttonRootBasePos;

    EnemySpawner spawner;
    MainMenuSounds sounds;


    void Start() {
        rootSpritePos = rootSprite.Position;
        buttonRootBasePos = buttonRootSprite.Position;
        sounds = GameObject.FindGameObjectWithTag("MMRoot").GetComponent<MainMenuSounds>();
        spawner = GameObject.FindGameObjectWithTag("Spawner").GetComponent<EnemySpawner>();
        
        GetStrings();

        backForest.IsVisible = false;
        backTown.IsVisible = false;
        backDungeon.IsVisible = false;
        backThrone.IsVisible = false;

        btnDungeonPress.IsVisible = false;
        btnForestPress.IsVisible = false;
        btnTownPress.IsVisible = false;
        btnThronePress.IsVisible = false;

        rootSprite.IsVisible = false;
        rootSprite.IsInteractive = false;
        // Hides the root a full screen height below its place until LevelSelectInCoro restores
        // rootSpritePos.
        rootSprite.Position = rootSprite.Position - new Vector3(0, Screen.height, 0);


    }

    /// <summary>
    /// Runs from Start and again on every changedLanguage event, rebuilding all six strings from
    /// numeric dictionary keys. A missing key makes TryGetValue set the shared retrievedText field
    /// to null.
    /// </summary>
    void GetStrings() {
        textStrings = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;
        forestLvl = new FastString(32);
        townLvl = new FastString(32);
        dungeonLvl = new FastString(32);
        throneLvl = new FastString(32);
        selectStr = new FastString(32);
        levelStr = new FastString(32);

        textStrings.TryGetValue(2821, out retrievedText);
        DLog.Log("retrievedtext levelselectmenu: " + retrievedText);
        forestLvl.Set(retrievedText);
        textStrings.TryGetValue(2831, out retrievedText);
        townLvl.Set(retrievedText);
        textStrings.TryGetValue(2841, out retrievedText);
        dungeonLvl.Set(retrievedText);
        textStrings.TryGetValue(2851, out retrievedText);
        throneLvl.Set(retrievedText);
        textStrings.TryGetValue(1860, out retrievedText);
        selectStr.Set(retrievedText);
        textStrings.TryGetValue(3341, out retrievedText);
        levelStr.Set(retrievedText);
    }

    float textScale;
    float origTextScale;
    dfLabel lastLabel;
    Dictionary<int, string> textStrings;
    string retrievedText;
    public void LevelSelectIn() {
        Timing.RunCoroutine(LevelSelectInCoro());
    }
    /// <summary>
    /// Clears EnemySpawner.okToEngage while the menu is open; LevelSelectOut sets it back to true.
    /// </summary>
    IEnumerator<float> LevelSelectInCoro() {
        yield return Timing.WaitForSeconds(waitTime);
        if (abilityMenu.UICharIntro.activeSelf) {
            abilityMenu.UICharIntro.SetActive(false);
        }

        abilityMenu.DisableRendering();
        scrollLevelLabel.IsVisible = true;
        scrollSelectLabel.IsVisible = true;

        scrollSelectLabel.Text = selectStr.ToString();
        scrollLevelLabel.Text = levelStr.ToString();


        abilityMenu.scrollBarIn.Play();
        inMenu = true;
        EnemySpawner.okToEngage = false;
        // Forest is set as the current world before the choice is made, so the first Button* call
        // fades the forest backdrop and damages any active forest monster.
        bState = backState.forest;

        contButton = false;
        DLog.Log("Moving mode menu");
        rootSprite.IsVisible = true;
        rootSprite.IsInteractive = true;
        rootSprite.Opacity = 1;
        rootSprite.Position = rootSpritePos;

        // A saved value outside 1–4 matches no case, so no world is selected: bState stays forest
        // and levelNum keeps its old value.
        if (SPrefs.HasKey("DefaultLevel")) {

            switch (SPrefs.GetInt("DefaultLevel")) {
            case 1:
                ButtonForest();
                break;
            case 2:
                ButtonTown();
                break;
            case 3:
                ButtonDungeon();
                break;
            case 4:
                ButtonThrone();
                break;
            }

        } else {
            MenuState.UpdateMenuState(ActiveMenu.LevelSelect, null);
            ButtonForest();

        }

        // LsmInDone shows the continue button only when no selection call has shown it already.
        // The forest backdrop fades in only when the forest is the world chosen.
        DOTween.To(() => backForest.Opacity, x => backForest.Opacity = x, bState == backState.forest ? 1 : 0, .5f).OnComplete(LsmInDone);
        // Because of From(), the button root jumps to offset above its current y and slides back;
        // for example, with offset 50 it moves from y+50 to y.
        DOTween.To(() => buttonRootSprite.Position, x => buttonRootSprite.Position = x, new Vector3(buttonRootSprite.Position.x, buttonRootSprite.Position.y + offset, buttonRootSprite.Position.z), .5f).From(); 

    }

    /// <summary>
    /// Runs when the backdrop fade completes, and plays the continue tween only if no selection
    /// call has already done so.
    /// </summary>
    void LsmInDone() {
        if (!contButton) {
            contButtonIn.Play();
            contButton = true;
        }
        if (AppOptions.enableBotStat) {
            DLog.Log("trying to call bot was incremented");
            GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>().BotWasIncremented(ActiveMenu.LevelSelect);
        }
    }

    /// <summary>
    /// Spawns the forest monster without calling SwitchMenuState, and gives focus to the forest
    /// button when controls is 1.
    /// </summary>
    void SpawnInitialSlime() {
        if (AppOptions.controls == 1) {
            MenuState.UpdateMenuState(ActiveMenu.LevelSelect, null);
            btnForest.Focus();
        }

        spawnedForest = PoolBoss.SpawnInPool(forestMonster, forestSpawn.position, Quaternion.identity);
        if (!contButton) {
            contButtonIn.Play();
            contButton = true;
        }
    }

    public void ClearMenuRendering() {
        DLog.Log("Clearing level select");
        rootSprite.IsVisible = false;
        rootSprite.IsInteractive = false;
        // Puts the root back at its open position but hides it and blocks its input, unlike Start,
        // which also shifts it off screen.
        rootSprite.Position = rootSpritePos;


    }

    /// <summary>
    /// Reads bState to know which world to clear, so every caller must run it before assigning the
    /// new bState. It fades that world's backdrop out over 0.3 s and ends that world's monster; the
    /// forest monster takes 5 damage instead of calling a die state.
    /// </summary>
    void SwitchMenuState() {
        switch (bState) {
        case backState.dungeon:
            DOTween.To(() => backDungeon.Opacity, x => backDungeon.Opacity = x, 0, .3f);
            if (spawnedDungeon != null && spawnedDungeon.gameObject.activeSelf) {
                spawnedDungeon.GetComponent<GargoyleDieState>().Die();
            }
            break;
        case backState.forest:
            DOTween.To(() => backForest.Opacity, x => backForest.Opacity = x, 0, .3f);
            if (spawnedForest != null && spawnedForest.gameObject.activeSelf) {
                spawnedForest.GetComponent<HealthScript>().Damage(5);
            }
            break;
        case backState.throne:
            DOTween.To(() => backThrone.Opacity, x => backThrone.Opacity = x, 0, .3f);
            if (spawnedThrone != null && spawnedThrone.gameObject.activeSelf) {
                spawnedThrone.GetComponent<TeleportingWizardDieState>().Die();
            }
            break;
        case backState.town:
            DOTween.To(() => backTown.Opacity, x => backTown.Opacity = x, 0, .3f);
            if (spawnedTown != null && spawnedTown.gameObject.activeSelf) {
                spawnedTown.GetComponent<KnightDieState>().Die();
            }
            break;
        }
    }

    /// <summary>
    /// Ends the active monster of every world, whatever bState is.
    /// </summary>
    public void KillAllLevelMonsters() {
        if (spawnedDungeon != null && spawnedDungeon.gameObject.activeSelf) {
            spawnedDungeon.GetComponent<GargoyleDieState>().Die();
        }
        if (spawnedForest != null && spawnedForest.gameObject.activeSelf) {
            spawnedForest.GetComponent<HealthScript>().Damage(5);
        }
        if (spawnedThrone != null && spawnedThrone.gameObject.activeSelf) {
            spawnedThrone.GetComponent<TeleportingWizardDieState>().Die();
        }
        if (spawnedTown != null && spawnedTown.gameObject.activeSelf) {
            spawnedTown.GetComponent<KnightDieState>().Die();
        }
    }

    /// <summary>
    /// Clears the current world and all monsters, hides the continue button and lets enemies engage
    /// again. The button root slides to its base y plus offset × 4 (200 when offset is 50), and
    /// MenuOutTweenDone then snaps it back and hides the root.
    /// </summary>
    public void LevelSelectOut() {
        SwitchMenuState();
        KillAllLevelMonsters();
        inMenu = false;
        contButtonOut.Play();
        EnemySpawner.okToEngage = true;
        DOTween.To(() => backForest.Opacity, x => backForest.Opacity = x, 0, .5f);
        DOTween.To(() => buttonRootSprite.Position, x => buttonRootSprite.Position = x, new Vector3(buttonRootBasePos.x, buttonRootBasePos.y + offset * 4, buttonRootBasePos.z), .5f).OnComplete(MenuOutTweenDone);
        
    }
    /// <summary>
    /// Opacity is set to 0 before the fade so that the backdrop always fades in from transparent.
    /// </summary>
    public void ButtonForest() {
        SwitchMenuState();
        bState = backState.forest;
        backForest.IsVisible = true;
        backForest.Opacity = 0;
        DOTween.To(() => backForest.Opacity, x => backForest.Opacity = x, 1, .3f);
        spawnedForest = PoolBoss.SpawnInPool(forestMonster, forestSpawn.position, Quaternion.identity);
        LockDownSelection(btnForest, btnForestPress);
        DLog.Log("FOrest hit");
        MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
        levelNum = 0;

        // Stops the running Typewriter, which runs on this instance ID's layer, so two level names
        // never type into the label at once.
        Timing.KillCoroutines(gameObject.GetInstanceID());

        // Tagging the coroutine with the instance ID lets the next selection's KillCoroutines call
        // stop it.
        Timing.RunCoroutine(Typewriter(forestLvl), gameObject.GetInstanceID());
        // When controls is 1, focus goes to the pressed sprite because LockDownSelection hides and
        // disables the forest button itself.
        if (AppOptions.controls == 1) {
            btnForestPress.Focus();


        }

        DLog.Log("Cont button: " + contButton);
        // Only the first selection after entering the menu plays the continue tween.
        if (!contButton) {
            contButtonIn.Play();
            contButton = true;
        }
    }

    /// <summary>
    /// Follows the same steps as ButtonForest, with levelNum 1 and the town assets.
    /// </summary>
    public void ButtonTown() {
        SwitchMenuState();
        bState = backState.town;
        backTown.IsVisible = true;
        backTown.Opacity = 0;
        DOTween.To(() => backTown.Opacity, x => backTown.Opacity = x, 1, .3f);
        spawnedTown = PoolBoss.SpawnInPool(townMonster, townSpawn.position, Quaternion.identity);
        LockDownSelection(btnTown, btnTownPress);
        MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
        levelNum = 1;

        Timing.KillCoroutines(gameObject.GetInstanceID());

        Timing.RunCoroutine(Typewriter(townLvl), gameObject.GetInstanceID());
        if (AppOptions.controls == 1) {
            btnTownPress.Focus();
            DLog.Log("Active control: " + dfGUIManager.ActiveControl.name);

        }

        if (!contButton) {
            contButtonIn.Play();
            contButton = true;
        }

    }

    /// <summary>
    /// Follows the same steps as ButtonForest, with levelNum 2 and the dungeon assets.
    /// </summary>
    public void ButtonDungeon() {
        SwitchMenuState();
        bState = backState.dungeon;
        backDungeon.IsVisible = true;
        backDungeon.Opacity = 0;
        spawnedDungeon = PoolBoss.SpawnInPool(dungeonMonster, dungeonSpawn.position, Quaternion.identity);
        DOTween.To(() => backDungeon.Opacity, x => backDungeon.Opacity = x, 1, .3f);
        LockDownSelection(btnDungeon, btnDungeonPress);
        MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
        levelNum = 2;

        Timing.KillCoroutines(gameObject.GetInstanceID());

        Timing.RunCoroutine(Typewriter(dungeonLvl), gameObject.GetInstanceID());
        if (AppOptions.controls == 1) {
            btnDungeonPress.Focus();

        }
        if (!contButton) {
            contButtonIn.Play();
            contButton = true;
        }

    }

    /// <summary>
    /// Follows the same steps as ButtonForest, with levelNum 3 and the throne assets.
    /// </summary>
    public void ButtonThrone() {
        SwitchMenuState();
        bState = backState.throne;
        backThrone.IsVisible = true;
        backThrone.Opacity = 0;
        spawnedThrone = PoolBoss.SpawnInPool(throneMonster, throneSpawn.position, Quaternion.identity);
        DOTween.To(() => backThrone.Opacity, x => backThrone.Opacity = x, 1, .3f);
        LockDownSelection(btnThrone, btnThronePress);
        MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
        levelNum = 3;

        Timing.KillCoroutines(gameObject.GetInstanceID());

        Timing.RunCoroutine(Typewriter(throneLvl), gameObject.GetInstanceID());

        if (AppOptions.controls == 1) {
            btnThronePress.Focus();

        }
        if (!contButton) {
            contButtonIn.Play();
            contButton = true;
        }

    }

    /// <summary>
    /// Shows the forest as pressed, hiding and disabling its button without touching the other
    /// three worlds.
    /// </summary>
    public void MenuInTweenDone() {
        btnForestPress.IsVisible = true;
        btnForest.IsVisible = false;
        btnForest.IsInteractive = false;
    }

    public void MenuOutTweenDone() {
        buttonRootSprite.Position = buttonRootBasePos;
        rootSprite.IsVisible = false;
        rootSprite.IsInteractive = false;
    }

    /// <summary>
    /// Maps levelNum 0–3 to DefaultLevel 1–4, which LevelSelectInCoro reads on the next entry.
    /// Town, dungeon and throne also set TutorialSkip; forest leaves it unchanged.
    /// </summary>
    public void CommitChanges() {
        DLog.Log("Committing level changes", Color.cyan);
        switch (levelNum) {
        case 0:

            SPrefs.SetInt("DefaultLevel", 1);
            spawner.levelNumber = forestNum;
            spawner.worldToStartWith = 1;
            break;
        case 1:
            SPrefs.SetInt("DefaultLevel", 2);
            spawner.levelNumber = townNum;
            spawner.worldToStartWith = 2;
            AppOptions.TutorialSkip = true;
            break;
        case 2:
            SPrefs.SetInt("DefaultLevel", 3);
            spawner.levelNumber = dungeonNum;
            spawner.worldToStartWith = 3;
            AppOptions.TutorialSkip = true;
            break;
        case 3:
            SPrefs.SetInt("DefaultLevel", 4);
            spawner.levelNumber = throneNum;
            spawner.worldToStartWith = 4;
            AppOptions.TutorialSkip = true;
            break;
        }
    }

    //Fit the level string into the df label by scaling its text down when it is too large

    public IEnumerator<float> TestScale(string text, dfLabel dialog) {
        // On the first call, or for a different label, the label's current scale becomes the base;
        // otherwise the base is restored so that earlier shrinking does not build up.
        if (origTextScale == 0 || dialog != lastLabel) {
            origTextScale = dialog.TextScale;
            lastLabel = dialog;
        } else {
            dialog.TextScale = origTextScale;
        }

        // The label stays hidden while the text is measured and rescaled.
        dialog.IsVisible = false;

        dialog.Text = text;

        using (var renderer = dialog.obtainRenderer(false)) {
            Vector2 textSize = renderer.MeasureString(text).RoundToInt();
            Vector2 adjusted = new Vector2(textSize.x, textSize.y);
            float fitScaleFactor = 0f;
            // When both width and height overflow, the smaller of the two ratios is kept, so the
            // text fits both.
            if (adjusted.x > dialog.Size.x) {
                // For example, text 250 wide in a 200-wide label gives a factor of 0.8.
                fitScaleFactor = (dialog.Size.x / adjusted.x);
            }
            // A height ratio replaces the width ratio only when the height overflows and its ratio
            // is smaller.
            if (adjusted.y > dialog.Size.y && (fitScaleFactor == 0 || dialog.Size.y / adjusted.y < fitScaleFactor)) {
                fitScaleFactor = (dialog.Size.y / adjusted.y);
            }
            if (fitScaleFactor != 0) {
                // Snaps the result to a whole rendered font size: font 30 at scale 1 with factor
                // 0.77 gives floor(23.1) = 23, so the factor becomes 23/30 ≈ 0.767.
                int intRender = Mathf.FloorToInt((dialog.Font.FontSize * dialog.TextScale) * fitScaleFactor);
                fitScaleFactor = intRender / (dialog.Font.FontSize * dialog.TextScale);
                dialog.TextScale = dialog.TextScale * fitScaleFactor;
            }
        }

        textScale = dialog.TextScale;

        // The text is cleared for Typewriter to fill, and the scale mode is switched off before
        // the computed scale is applied again.
        dialog.Text = string.Empty;
        dialog.TextScaleMode = dfTextScaleMode.None;

        dialog.IsVisible = true;

        dialog.TextScale = textScale;
        yield return Timing.WaitForOneFrame;


    }

    /// <summary>
    /// Waits for TestScale to fit the full name, then shows it one letter at a time, every 0.01 s.
    /// </summary>
    IEnumerator<float> Typewriter(FastString text) {
        FastString holderLabel = new FastString(32);
        holderLabel.Set(string.Empty);



        CoroutineHandle handle = Timing.RunCoroutine(TestScale(text.ToString(), levelLabel));
        yield return Timing.WaitUntilDone(handle);

        levelLabel.Text = string.Empty;
        foreach (char letter in text.ToString()) {
            holderLabel.Append(letter.ToString());
            levelLabel.Text = holderLabel.ToString();
            yield return Timing.WaitForSeconds(.01f);

        }
        yield return Timing.WaitForOneFrame;

    }

    /// <summary>
    /// Hides every pressed sprite and then shows only the chosen one. All four buttons are enabled
    /// again except the selected one, which is hidden and disabled so the current world can't be
    /// chosen twice.
    /// </summary>
    void LockDownSelection(dfButton btn, dfSprite sprite) {
        btnForestPress.IsVisible = false;
        btnDungeonPress.IsVisible = false;
        btnTownPress.IsVisible = false;
        btnThronePress.IsVisible = false;

        sprite.IsVisible = true;

        btnForest.IsVisible = true;
        btnTown.IsVisible = true;
        btnDungeon.IsVisible = true;
        btnThrone.IsVisible = true;

        btnForest.IsInteractive = true;
        btnTown.IsInteractive = true;
        btnDungeon.IsInteractive = true;
        btnThrone.IsInteractive = true;

        btn.IsVisible = false;
        btn.IsInteractive = false;
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps a disabled menu from reloading its
    /// strings.
    /// </summary>
    void OnEnable() {
        GameEvents.changedLanguage += GetStrings;
    }
    void OnDisable() {
        GameEvents.changedLanguage -= GetStrings;
    }
}
