// Stand-in for Daikon Forge GUI's tween components: a tween moves its bound member from StartValue to EndValue over Length with the frames, lands on EndValue, then raises TweenCompleted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>Something that plays over the frames and then completes: the tweens, tween groups and sprite animations.</summary>
public class dfTweenPlayableBase : MonoBehaviour
{
    /// <summary>Seconds from start to end, after <see cref="Delay"/> seconds (Inspector values).</summary>
    public float Length = 1f;
    public float Delay;

    /// <summary>Inspector-style binding of TweenCompleted: on completion this method (no arguments) is also called on this component.</summary>
    public Component CompletedTarget;
    public string CompletedMethod;

    protected bool playing;
    float elapsed;
    int playFrame = -1;

    /// <summary>Playing and started before this frame (a play's time runs from the frame after Play).</summary>
    protected bool Running => playing && Time.frameCount != playFrame;

    public bool IsPlaying => playing;

    /// <summary>Raised when the play reaches its end (not on Stop). Not copied by Instantiate.</summary>
    public event Action TweenCompleted { add => dfEvents.Add(this, nameof(TweenCompleted), value); remove => dfEvents.Remove(this, nameof(TweenCompleted), value); }

    /// <summary>Starts (or restarts) from the start; the time runs from the next frame.</summary>
    public virtual void Play()
    {
        playing = true;
        elapsed = -Delay;
        playFrame = Time.frameCount;
        if (Delay <= 0f) Apply(0f);
    }

    /// <summary>Stops where it is, without completing.</summary>
    public virtual void Stop() => playing = false;

    /// <summary>Puts the value at fraction <paramref name="t"/> (0..1) of the way.</summary>
    protected virtual void Apply(float t) { }

    protected virtual void Tick()
    {
        if (!Running) return;
        elapsed += Time.deltaTime;
        if (elapsed < 0f) return;
        float t = Length > 0f ? Mathf.Clamp01(elapsed / Length) : 1f;
        Apply(t);
        if (t >= 1f) Complete();
    }

    void Update() => Tick();

    protected void Complete()
    {
        playing = false;
        dfEvents.Raise(this, nameof(TweenCompleted), CompletedTarget, CompletedMethod);
    }
}

/// <summary>A tween of one value: writes it to the member <see cref="TargetMember"/> (property or field) of <see cref="TargetComponent"/>, by default the control on the same object.</summary>
public abstract class dfTweenComponent<T> : dfTweenPlayableBase
{
    public T StartValue;
    public T EndValue;

    /// <summary>The binding an Inspector would set: a component and the name of the member to move.</summary>
    public Component TargetComponent;
    public string TargetMember;

    protected abstract T Lerp(T from, T to, float t);

    protected override void Apply(float t)
    {
        if (string.IsNullOrEmpty(TargetMember)) return;
        var target = TargetComponent != null ? TargetComponent : GetComponent<dfControl>();
        if (target == null) return;
        object value = t >= 1f ? EndValue : Lerp(StartValue, EndValue, t);
        const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        var type = target.GetType();
        var property = type.GetProperty(TargetMember, any);
        if (property != null) { property.SetValue(target, Convert(value, property.PropertyType)); return; }
        var field = type.GetField(TargetMember, any) ?? throw new MissingMemberException(type.Name, TargetMember);
        field.SetValue(target, Convert(value, field.FieldType));
    }

    static object Convert(object value, Type to)
    {
        if (to.IsInstanceOfType(value)) return value;
        switch (value)
        {
            case Vector3 v when to == typeof(Vector2): return (Vector2)v;
            case Vector2 v when to == typeof(Vector3): return (Vector3)v;
            default: return System.Convert.ChangeType(value, to);
        }
    }
}

public class dfTweenFloat : dfTweenComponent<float>
{
    protected override float Lerp(float from, float to, float t) => from + (to - from) * t;
}

public class dfTweenVector2 : dfTweenComponent<Vector2>
{
    protected override Vector2 Lerp(Vector2 from, Vector2 to, float t) => from + (to - from) * t;
}

public class dfTweenVector3 : dfTweenComponent<Vector3>
{
    protected override Vector3 Lerp(Vector3 from, Vector3 to, float t) => from + (to - from) * t;
}

/// <summary>Plays its tweens together; completes when none of them is playing any more.</summary>
public class dfTweenGroup : dfTweenPlayableBase
{
    public List<dfTweenPlayableBase> Tweens = new List<dfTweenPlayableBase>();

    public override void Play()
    {
        base.Play();
        foreach (var tween in Tweens.Where(t => t != null)) tween.Play();
    }

    public override void Stop()
    {
        base.Stop();
        foreach (var tween in Tweens.Where(t => t != null)) tween.Stop();
    }

    protected override void Tick()
    {
        if (Running && !Tweens.Any(t => t != null && t.IsPlaying)) Complete();
    }
}

/// <summary>A sprite animation: plays over Length and completes; it flips no frames (nothing is drawn).</summary>
public class dfSpriteAnimation : dfTweenPlayableBase { }
