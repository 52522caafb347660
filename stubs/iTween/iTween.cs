// Replacement for iTween: tweens a GameObject's position, scale, rotation, sprite colours or a plain value from a Hashtable of named arguments on the Unity stand-in's frames, and sends its callbacks as messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class iTween
{
    public enum EaseType { linear, easeInSine, easeInOutSine, easeInQuart, easeOutQuint, easeOutExpo }

    public enum LoopType { none, pingPong }

    public static class Defaults
    {
        /// <summary>The ease of a tween given no "easetype"; iTween's own default is easeOutExpo.</summary>
        public static EaseType easeType = EaseType.easeOutExpo;
    }

    static readonly List<iTween> running = new List<iTween>();

    readonly GameObject target;
    readonly string kind, name;
    readonly float time;
    readonly EaseType ease;
    readonly bool pingPong, ignoreTimeScale;
    readonly Hashtable args;
    /// <summary>Sets the tweened value at a fraction of the way; 0 and 1 give the start and end values exactly.</summary>
    readonly Action<float> apply;
    float elapsed;
    bool backwards, stopped;

    static iTween()
    {
        StandIn.Tweens += Tick;
        StandIn.Cleared += () => { running.Clear(); Defaults.easeType = EaseType.easeOutExpo; };
    }

    iTween(GameObject target, string kind, Hashtable args, Action<float> apply)
    {
        this.target = target; this.kind = kind; this.args = args; this.apply = apply;
        name = args["name"] as string;
        time = Number(args, "time", 1f);
        ease = kind.StartsWith("shake") ? EaseType.linear : args["easetype"] is EaseType e ? e : Defaults.easeType;
        pingPong = args["looptype"] is LoopType l && l == LoopType.pingPong;
        ignoreTimeScale = args["ignoretimescale"] is bool b && b;
    }

    /// <summary>Key, value, key, value... into a Hashtable of arguments.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    /// <summary>iTween readies its component on the object here; there is nothing to ready.</summary>
    public static void Init(GameObject target) { }

    public static void MoveTo(GameObject target, Vector3 position, float time) => MoveTo(target, Hash("position", position, "time", time));

    /// <summary>"position" (world, or local with "islocal").</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        var t = target.transform;
        bool local = args["islocal"] is bool b && b;
        Vector3 from = local ? t.localPosition : t.position, to = Vector(args["position"]);
        Launch(target, "move", args, x =>
        {
            Vector3 v = Lerp(from, to, x);
            if (local) t.localPosition = v; else t.position = v;
        });
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        var t = target.transform;
        Vector3 from = t.localScale, to = Vector(args["scale"]);
        Launch(target, "scale", args, x => t.localScale = Lerp(from, to, x));
    }

    /// <summary>Jumps to "scale" now and grows (or shrinks) back to the scale the object had.</summary>
    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        var t = target.transform;
        Vector3 from = Vector(args["scale"]), to = t.localScale;
        t.localScale = from;
        Launch(target, "scale", args, x => t.localScale = Lerp(from, to, x));
    }

    /// <summary>To the given world euler angles, each axis the short way round.</summary>
    public static void RotateTo(GameObject target, Vector3 rotation, float time)
    {
        var t = target.transform;
        Vector3 from = t.eulerAngles;
        Vector3 turn = new Vector3(DeltaAngle(from.x, rotation.x), DeltaAngle(from.y, rotation.y), DeltaAngle(from.z, rotation.z));
        Launch(target, "rotate", Hash("time", time), x => t.rotation = Quaternion.Euler(x == 1f ? rotation : from + turn * x));
    }

    public static void ColorTo(GameObject target, Color color, float time) => ColorTo(target, Hash("color", color, "time", time));

    /// <summary>"color" on the SpriteRenderers of the object and, unless "includechildren" is false, of its children.</summary>
    public static void ColorTo(GameObject target, Hashtable args)
    {
        var to = (Color)args["color"];
        Tint(target, args, false, (start, now, x) => new Color(Lerp(start.r, to.r, x), Lerp(start.g, to.g, x), Lerp(start.b, to.b, x), Lerp(start.a, to.a, x)));
    }

    public static void FadeTo(GameObject target, float alpha, float time) => FadeTo(target, Hash("alpha", alpha, "time", time));

    /// <summary>"alpha" of the SpriteRenderers' colours, as ColorTo; the colours themselves are left as they are.</summary>
    public static void FadeTo(GameObject target, Hashtable args)
    {
        float alpha = Number(args, "alpha", 0f);
        Tint(target, args, false, (start, now, x) => new Color(now.r, now.g, now.b, Lerp(start.a, alpha, x)));
    }

    /// <summary>Jumps to the alpha now and fades back to the alpha each renderer had.</summary>
    public static void FadeFrom(GameObject target, float alpha, float time) =>
        Tint(target, Hash("time", time), true, (start, now, x) => new Color(now.r, now.g, now.b, Lerp(alpha, start.a, x)));

    /// <summary>From "from" to "to", sending each step's value to the object's "onupdate" method.</summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        float from = Number(args, "from", 0f), to = Number(args, "to", 0f);
        var method = args["onupdate"] as string;
        Launch(target, "value", args, x =>
        {
            if (method != null) target.SendMessage(method, Lerp(from, to, x), SendMessageOptions.DontRequireReceiver);
        });
    }

    /// <summary>Shakes the world position by up to "x", "y", "z" at random each frame, less as the time runs out; ends where it started.</summary>
    public static void ShakePosition(GameObject target, Hashtable args)
    {
        var t = target.transform;
        Shake(target, "shakeposition", args, t.position, v => t.position = v);
    }

    /// <summary>As ShakePosition, on the local scale.</summary>
    public static void ShakeScale(GameObject target, Hashtable args)
    {
        var t = target.transform;
        Shake(target, "shakescale", args, t.localScale, v => t.localScale = v);
    }

    /// <summary>Stops every tween, without their callbacks.</summary>
    public static void Stop() => StopWhere(t => true);

    public static void Stop(GameObject target) => StopWhere(t => t.target == target);

    public static void StopByName(string name) => StopWhere(t => t.name == name);

    public static void StopByName(GameObject target, string name) => StopWhere(t => t.target == target && t.name == name);

    static void Tint(GameObject target, Hashtable args, bool from, Func<Color, Color, float, Color> color)
    {
        bool children = !(args["includechildren"] is bool b) || b;
        var renderers = children ? target.GetComponentsInChildren<SpriteRenderer>(true) : target.GetComponents<SpriteRenderer>();
        var starts = renderers.Select(r => r.color).ToArray();
        Action<float> apply = x =>
        {
            for (int i = 0; i < renderers.Length; i++)
                if (renderers[i] != null) renderers[i].color = color(starts[i], renderers[i].color, x);
        };
        if (from) apply(0f);
        Launch(target, "color", args, apply);
    }

    static void Shake(GameObject target, string kind, Hashtable args, Vector3 rest, Action<Vector3> set)
    {
        var amount = new Vector3(Number(args, "x", 0f), Number(args, "y", 0f), Number(args, "z", 0f));
        Launch(target, kind, args, x => set(x == 1f ? rest :
            rest + Vector3.Scale(amount, new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f))) * (1f - x)));
    }

    /// <summary>A new tween replaces the running one of the same kind on the same object, as in iTween; values run side by side.</summary>
    static void Launch(GameObject target, string kind, Hashtable args, Action<float> apply)
    {
        if (kind != "value") StopWhere(t => t.target == target && t.kind == kind);
        running.Add(new iTween(target, kind, args, apply));
    }

    static void StopWhere(Func<iTween, bool> match)
    {
        foreach (var t in running.Where(match).ToList())
        {
            t.stopped = true;
            running.Remove(t);
        }
    }

    /// <summary>Each tween is a component of its object in iTween: it waits while the object is inactive and goes with it when destroyed.</summary>
    static void Tick()
    {
        foreach (var t in running.ToList())
        {
            if (t.stopped) continue;
            if (t.target == null) StopWhere(o => o == t);
            else if (t.target.activeInHierarchy) t.Advance(t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
        }
    }

    /// <summary>Lands exactly on the end (or, going back in a ping-pong, the start) and then sends "oncomplete" to "oncompletetarget" (or the object).</summary>
    void Advance(float deltaTime)
    {
        elapsed += deltaTime;
        float p = time > 0f ? Math.Min(elapsed / time, 1f) : 1f, x = backwards ? 1f - p : p;
        apply(x >= 1f ? 1f : x <= 0f ? 0f : Eased(x));
        if (p < 1f || stopped) return;
        if (pingPong) { elapsed -= time; backwards = !backwards; return; }
        StopWhere(o => o == this);
        var method = args["oncomplete"] as string;
        var receiver = args["oncompletetarget"] as GameObject ?? target;
        if (method != null && receiver != null) receiver.SendMessage(method, null, SendMessageOptions.DontRequireReceiver);
    }

    float Eased(float x)
    {
        switch (ease)
        {
            case EaseType.linear: return x;
            case EaseType.easeInSine: return 1f - Mathf.Cos(x * Mathf.PI / 2f);
            case EaseType.easeInOutSine: return (1f - Mathf.Cos(x * Mathf.PI)) / 2f;
            case EaseType.easeInQuart: return x * x * x * x;
            case EaseType.easeOutQuint: return 1f - Mathf.Pow(1f - x, 5f);
            default: return 1f - Mathf.Pow(2f, -10f * x);
        }
    }

    static float Number(Hashtable args, string key, float otherwise) => args[key] == null ? otherwise : Convert.ToSingle(args[key]);

    /// <summary>A Vector3, or a Vector2 taken as one.</summary>
    static Vector3 Vector(object value) => value is Vector2 v ? (Vector3)v : (Vector3)value;

    static float Lerp(float a, float b, float x) => x == 1f ? b : a + (b - a) * x;
    static Vector3 Lerp(Vector3 a, Vector3 b, float x) => new Vector3(Lerp(a.x, b.x, x), Lerp(a.y, b.y, x), Lerp(a.z, b.z, x));

    static float DeltaAngle(float from, float to)
    {
        float d = (to - from) % 360f;
        return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
    }
}
