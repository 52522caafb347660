// Stand-in for Daikon Forge GUI's manager and controls: they keep their properties, draw nothing, and raise their events when the caller fires them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The GUI root: screen size, screen-to-GUI conversion (GUI y grows downward) and prefab spawning.</summary>
public class dfGUIManager : MonoBehaviour
{
    /// <summary>The control that took focus last (set by <see cref="dfControl.Focus"/>).</summary>
    public static dfControl ActiveControl { get; internal set; }

    static dfGUIManager() { StandIn.Cleared += () => ActiveControl = null; }

    public static void RefreshAll() { }

    public Vector2 GetScreenSize() => new Vector2(Screen.width, Screen.height);

    public Vector2 ScreenToGui(Vector2 screenPosition) => new Vector2(screenPosition.x, Screen.height - screenPosition.y);

    /// <summary>Instantiates the prefab under this manager and returns its control.</summary>
    public dfControl AddPrefab(GameObject prefab)
    {
        var copy = Instantiate(prefab, transform);
        return copy.GetComponent<dfControl>();
    }
}

/// <summary>Base of all controls. RelativePosition is from the parent's top-left, y down; Position is the same point with y up.</summary>
public class dfControl : MonoBehaviour
{
    public bool IsVisible = true;
    public bool IsEnabled = true;
    public bool IsInteractive = true;
    public bool CanFocus;
    public float Opacity = 1f;
    public int ZOrder;
    public Vector3 RelativePosition;
    public Vector2 Size;

    /// <summary>Inspector-style binding of Click: <see cref="DoClick"/> also calls this method (no arguments) on this component.</summary>
    public Component ClickTarget;
    public string ClickMethod;

    public Vector3 Position
    {
        get => new Vector3(RelativePosition.x, -RelativePosition.y, RelativePosition.z);
        set => RelativePosition = new Vector3(value.x, -value.y, value.z);
    }
    public float Width { get => Size.x; set => Size = new Vector2(value, Size.y); }
    public float Height { get => Size.y; set => Size = new Vector2(Size.x, value); }

    /// <summary>Raised by <see cref="DoClick"/>. Not copied by Instantiate (like an unserialized C# event in Unity).</summary>
    public event Action Click { add => dfEvents.Add(this, nameof(Click), value); remove => dfEvents.Remove(this, nameof(Click), value); }

    /// <summary>The host's (or a test's) click on this control: raises Click and calls the bound method, only on a control a user could press.</summary>
    public void DoClick()
    {
        if (gameObject.activeInHierarchy && IsVisible && IsInteractive && IsEnabled) dfEvents.Raise(this, nameof(Click), ClickTarget, ClickMethod);
    }

    public void Focus() => dfGUIManager.ActiveControl = this;
    public void Invalidate() { }
}

public class dfPanel : dfControl { }

public class dfSprite : dfControl
{
    public string SpriteName;
}

public class dfSlicedSprite : dfSprite { }

public class dfButton : dfControl
{
    public enum ButtonState { Default, Disabled }

    public ButtonState State;
    public string Text;
    public string BackgroundSprite;
    public string FocusSprite;
    public string PressedSprite;
}

public enum dfTextScaleMode { None }

/// <summary>A font: only its pixel size matters here.</summary>
public class dfFontBase
{
    public int FontSize = 16;
}

/// <summary>Measures text with a fixed metric: each character 0.5 × FontSize × TextScale wide, each line FontSize × TextScale tall.</summary>
public class dfFontRendererBase : IDisposable
{
    readonly float size;
    internal dfFontRendererBase(dfLabel label) { size = (label.Font?.FontSize ?? 0) * label.TextScale; }

    public Vector2 MeasureString(string text)
    {
        var lines = (text ?? "").Split('\n');
        int longest = 0;
        foreach (var line in lines) longest = Math.Max(longest, line.Length);
        return new Vector2(longest * size * 0.5f, lines.Length * size);
    }

    public void Dispose() { }
}

public class dfLabel : dfControl
{
    public string Text = "";
    public dfFontBase Font = new dfFontBase();
    public float TextScale = 1f;
    public float TextScaleOverride = 1f;
    public dfTextScaleMode TextScaleMode;
    public TextAlignment TextAlignment;

    public dfFontRendererBase obtainRenderer(bool unused = false) => new dfFontRendererBase(this);
    public void CheckFonts() { }
    public void PerformLayout() { }
}

/// <summary>Keeps its control over a scene object: each LateUpdate the control's RelativePosition becomes the GUI point of <see cref="attach"/> as the main camera sees it.</summary>
public class dfFollowObject : MonoBehaviour
{
    public GameObject attach;

    void LateUpdate()
    {
        var control = GetComponent<dfControl>();
        var manager = GetComponentInParent<dfGUIManager>();
        var camera = Camera.main;
        if (attach == null || control == null || manager == null || camera == null) return;
        control.RelativePosition = manager.ScreenToGui(camera.WorldToScreenPoint(attach.transform.position));
    }
}

public static class dfVectorExtensions
{
    public static Vector2 RoundToInt(this Vector2 v) => new Vector2(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
}

/// <summary>The events of controls and tweens, kept per instance outside its fields so Instantiate does not copy them.</summary>
static class dfEvents
{
    static readonly ConditionalWeakTable<object, Dictionary<string, Action>> table = new ConditionalWeakTable<object, Dictionary<string, Action>>();

    internal static void Add(object owner, string name, Action handler)
    {
        var events = table.GetOrCreateValue(owner);
        events.TryGetValue(name, out var current);
        events[name] = current + handler;
    }

    internal static void Remove(object owner, string name, Action handler)
    {
        if (table.TryGetValue(owner, out var events) && events.TryGetValue(name, out var current)) events[name] = current - handler;
    }

    /// <summary>Raises the event, then calls the Inspector-style bound method (no arguments) if one is set.</summary>
    internal static void Raise(object owner, string name, Component target, string method)
    {
        if (table.TryGetValue(owner, out var events) && events.TryGetValue(name, out var handler)) handler?.Invoke();
        if (target != null && !string.IsNullOrEmpty(method)) StandIn.Call(target, method, null, true);
    }
}
