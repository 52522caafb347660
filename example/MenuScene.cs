// The main menu scene's host part: the objects the menu scripts look up, wired as the Inspector
// would, then frames run while the menu's own intro plays.
using System;
using UnityEngine;

/// <summary>
/// Builds the main menu in code, gives each menu script the references it reads, and runs frames so
/// the menu's intro can play. It then prints what the intro left behind and clears every object.
/// The tagged objects (Player, Dict, Scripts2, GameField, MainCamera) exist so scripts can find
/// them by tag. Control and Point make UI controls parented under the UI root and camera waypoints
/// at a fixed depth.
/// </summary>
static class MenuScene
{
    public static void Run()
    {
        Console.WriteLine("== Main menu");
        // Nothing is added to the player object; it only has to be findable by its Player tag.
        new GameObject("Player") { tag = "Player" };
        new GameObject("Dictionary") { tag = "Dict" }.AddComponent<DialogContainer>();
        var scripts = new GameObject("Scripts2") { tag = "Scripts2" };
        var events = scripts.AddComponent<GameEvents>();
        scripts.AddComponent<UIIndicatorCop>();
        var areas = scripts.AddComponent<TileFadeOut>();
        // Areas and playlists are listed in matching order, so index 2 pairs Dungeon with "Dungeon
        // Playlist"; keep both arrays the same length and order.
        areas.environments = new[] { new GameObject("Forest"), new GameObject("Town"), new GameObject("Dungeon"), new GameObject("Throne") };
        areas.environPlaylists = new[] { "Forest Playlist", "Town Playlist", "Dungeon Playlist", "Throne Playlist" };
        // A Rect takes x, y, width and height, so this area spans x from -8 to 8 and y from -5 to
        // 5.
        new GameObject("GameField") { tag = "GameField" }.AddComponent<WizardTeleportArea>().teleportArea = new Rect(-8, -5, 16, 10);

        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        var follow = camera.AddComponent<FollowCamera>();
        // The follow bounds reach x -9..9 and y -6..6, one unit past the game field on each side.
        follow.xMin = -9; follow.xMax = 9; follow.yMin = -6; follow.yMax = 6;

        var ui = new GameObject("UI Root").AddComponent<dfGUIManager>();
        var menu = new GameObject("MainMenu").AddComponent<MainMenuScript>();
        menu.events = events;
        menu.mainCamera = camera.transform;
        menu.character = new GameObject("Knight").transform;
        // The knight starts inactive; the printout's "knight shown" tells whether the intro turned
        // it on.
        menu.character.gameObject.SetActive(false);
        menu.HUD = Control<dfSprite>(ui, "HUD");
        menu.mainMenuRoot = Control<dfSprite>(ui, "MenuRoot");
        var strings = menu.gameObject.AddComponent<MainMenuStrings>();
        strings.selectLabel = Control<dfLabel>(ui, "Select");
        strings.knightLabel = Control<dfLabel>(ui, "Knight");
        strings.chooseLabel = Control<dfLabel>(ui, "Choose");
        strings.chooseLabel2 = Control<dfLabel>(ui, "Choose2");
        strings.controlsLabel = Control<dfLabel>(ui, "Controls");
        strings.skillsLabel = Control<dfLabel>(ui, "Skills");
        var pans = menu.gameObject.AddComponent<MenuCameraPosition>();
        pans.cameraCover = Control<dfSprite>(ui, "CameraCover");
        // There are three pan points, each placed at z -10 by Point.
        pans.cameraPoints = new[] { Point(-6, 3), Point(6, -3), Point(0, 4) };
        var logo = new GameObject("Logo").AddComponent<LogoRotateTweens>();
        logo.events = events; logo.mmScript = menu; logo.menuCamera = pans; logo.mainMenuRoot = menu.mainMenuRoot;
        logo.logo = new GameObject("LogoSpin").AddComponent<RotateTween>();
        logo.logo.parent = new GameObject("LogoRoot");
        // LogoSpin sits under LogoRoot, so the printout can read the root's scale as growth and
        // the child's z rotation as spin separately.
        logo.logo.transform.parent = logo.logo.parent.transform;
        logo.logo.logoBackground = Control<dfSprite>(ui, "LogoBackground");
        logo.logo.constantRotSpeed = 2; logo.logo.delayTime = 0.5f; logo.logo.rotationTime = 1f;

        // Runs frames over 30 seconds, enough for the intro's tweens, pans and logo spin to
        // advance.
        StandIn.Run(30f);

        Console.WriteLine("  labels: {0} / {1} / {2} / {3}", strings.selectLabel.Text, strings.knightLabel.Text, strings.controlsLabel.Text, strings.skillsLabel.Text);
        Console.WriteLine("  camera at {0}, area {1}, music {2}", camera.transform.position, TileFadeOut.currentEnviron, DarkTonic.MasterAudio.MasterAudio.currentPlaylist);
        Console.WriteLine("  intro: knight shown {0}, HUD opacity {1}, camera pans running {2}, logo grown to {3}, spinning at {4:F0} degrees",
            menu.character.gameObject.activeSelf, menu.HUD.Opacity, pans.bCameraIntro, logo.logo.parent.transform.localScale, logo.logo.transform.localEulerAngles.z);
        // The clear comes after the printout so the values are read while the objects still exist.
        StandIn.Clear();
    }

    /// <summary>
    /// Creates a named object under the UI root and returns the control of type T added to it.
    /// </summary>
    static T Control<T>(dfGUIManager ui, string name) where T : dfControl
    {
        var go = new GameObject(name);
        go.transform.parent = ui.transform;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Each point gets its own transform at depth -10, the same z the other scenes give the camera.
    /// </summary>
    static Transform Point(float x, float y)
    {
        var point = new GameObject("CameraPoint").transform;
        point.position = new Vector3(x, y, -10);
        return point;
    }
}
