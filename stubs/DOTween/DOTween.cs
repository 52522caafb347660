// Replacement for DOTween (DG.Tweening): tweens that move their values with the Unity stand-in's frames, ease them, land exactly on the end value and then call OnComplete.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>The eases the game names; Unset is DOTween's default ease, out-quad.</summary>
    public enum Ease { Unset, Linear, OutCubic, InOutCubic, OutElastic }

    public enum PathType { CatmullRom }

    /// <summary>Ignore: the path moves the target and leaves its orientation alone.</summary>
    public enum PathMode { Ignore }

    public static class DOTween
    {
        internal static readonly List<Tweener> tweens = new List<Tweener>();

        static DOTween()
        {
            StandIn.Tweens += Tick;
            StandIn.Cleared += () => tweens.Clear();
        }

        /// <summary>Tweens run on scaled time, after LateUpdate; one whose target was destroyed is dropped.</summary>
        static void Tick()
        {
            foreach (var t in tweens.ToList())
            {
                if (!t.active) continue;
                if (t.TargetDestroyed) t.Stop();
                else try { t.Advance(Time.deltaTime); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            new ValueTweener<float>(getter, setter, endValue, duration, (a, b, x) => a + (b - a) * x);

        public static Tweener To(Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration) =>
            new ValueTweener<Vector2>(getter, setter, endValue, duration, (a, b, x) => a + (b - a) * x);

        public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) =>
            new ValueTweener<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b);

        /// <summary>Kills the tweens with this id or target, without completing them unless asked.</summary>
        public static void Kill(object targetOrId, bool complete = false)
        {
            foreach (var t in Find(targetOrId))
            {
                if (complete) t.Finish();
                t.Stop();
            }
        }

        /// <summary>Sends the tweens with this id or target to their end and calls their OnComplete.</summary>
        public static void Complete(object targetOrId)
        {
            foreach (var t in Find(targetOrId)) t.Finish();
        }

        public static void KillAll()
        {
            foreach (var t in tweens.ToList()) t.Stop();
        }

        /// <summary>Kills every tween; there are no pools to destroy.</summary>
        public static void Clear(bool destroy = false) => KillAll();

        static List<Tweener> Find(object targetOrId) =>
            tweens.Where(t => t.active && (Equals(t.id, targetOrId) || t.target is object && ReferenceEquals(t.target, targetOrId))).ToList();
    }

    /// <summary>A tween of one value from its start (read when it first runs) to its end value.</summary>
    public abstract class Tweener
    {
        internal object id;
        internal UnityEngine.Object target;
        internal bool active = true, started;
        internal Ease ease;
        readonly float duration;
        float elapsed, amplitude = 1.70158f, period;
        Action onComplete;

        internal Tweener(float duration)
        {
            this.duration = duration;
            DOTween.tweens.Add(this);
        }

        public Tweener SetId(object id) { this.id = id; return this; }
        public Tweener SetEase(Ease ease) { this.ease = ease; return this; }
        public Tweener SetEase(Ease ease, float amplitude, float period)
        {
            this.ease = ease; this.amplitude = amplitude; this.period = period;
            return this;
        }
        public Tweener OnComplete(Action action) { onComplete = action; return this; }
        /// <summary>Pooling only: nothing is recycled here.</summary>
        public Tweener SetRecyclable(bool recyclable) => this;

        /// <summary>Turns the tween around: the target jumps now to the given value (added to its current one if relative) and tweens back to where it was.</summary>
        public Tweener From(bool isRelative = false)
        {
            started = true;
            MakeFrom(isRelative);
            return this;
        }

        internal bool TargetDestroyed => target is object && target == null;

        internal void Advance(float deltaTime)
        {
            if (!started) { started = true; Startup(); }
            elapsed += deltaTime;
            if (elapsed >= duration) Finish();
            else Apply(Eased(elapsed / duration));
        }

        /// <summary>Lands exactly on the end value, ends the tween and calls OnComplete.</summary>
        internal void Finish()
        {
            if (!active) return;
            if (TargetDestroyed) { Stop(); return; }
            if (!started) { started = true; Startup(); }
            Land();
            Stop();
            onComplete?.Invoke();
        }

        internal void Stop()
        {
            active = false;
            DOTween.tweens.Remove(this);
        }

        internal abstract void Startup();
        internal abstract void Apply(float fraction);
        internal abstract void Land();
        internal abstract void MakeFrom(bool isRelative);

        float Eased(float x)
        {
            switch (ease)
            {
                case Ease.Linear: return x;
                case Ease.OutCubic: x -= 1; return x * x * x + 1;
                case Ease.InOutCubic: if (x < 0.5f) return 4 * x * x * x; x -= 1; return 4 * x * x * x + 1;
                case Ease.OutElastic:
                    if (x <= 0) return 0;
                    float p = period > 0 ? period : 0.3f, a = amplitude, s;
                    if (a < 1) { a = 1; s = p / 4; }
                    else s = p / (2 * Mathf.PI) * (float)Math.Asin(1 / a);
                    return a * Mathf.Pow(2, -10 * x) * Mathf.Sin((x - s) * 2 * Mathf.PI / p) + 1;
                default: return x * (2 - x);
            }
        }
    }

    sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> add;
        T start, end;
        /// <summary>Set by shakes: the tween ends where it started.</summary>
        internal bool endAtStart;

        internal ValueTweener(Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add = null) : base(duration)
        {
            this.getter = getter; this.setter = setter; this.end = end; this.lerp = lerp; this.add = add;
        }

        internal override void Startup()
        {
            start = getter();
            if (endAtStart) end = start;
        }

        internal override void Apply(float fraction) => setter(lerp(start, end, fraction));
        internal override void Land() => setter(end);

        internal override void MakeFrom(bool isRelative)
        {
            T now = getter();
            start = isRelative ? add(now, end) : end;
            end = now;
            setter(start);
        }
    }

    /// <summary>DOTween's shortcuts on Transform.</summary>
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) =>
            Vector(t, () => t.position, v => t.position = v, endValue, duration);

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) =>
            Vector(t, () => t.localPosition, v => t.localPosition = v, endValue, duration);

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            Vector(t, () => t.localScale, v => t.localScale = v, endValue, duration);

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(new Vector3(endValue, endValue, endValue), duration);

        /// <summary>To the given world euler angles, each axis the short way round.</summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) =>
            Vector(t, () => t.eulerAngles, v => t.rotation = Quaternion.Euler(v), endValue, duration,
                (a, b, x) => a + new Vector3(DeltaAngle(a.x, b.x), DeltaAngle(a.y, b.y), DeltaAngle(a.z, b.z)) * x);

        public static Tweener DOShakePosition(this Transform t, float duration, float strength, int vibrato, float randomness) =>
            t.DOShakePosition(duration, new Vector3(strength, strength, 0), vibrato, randomness);

        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato, float randomness, bool snapping = false, bool fadeOut = true) =>
            Shake(t, () => t.position, v => t.position = v, duration, strength, vibrato, randomness, snapping, fadeOut);

        public static Tweener DOShakeScale(this Transform t, float duration, float strength) =>
            Shake(t, () => t.localScale, v => t.localScale = v, duration, new Vector3(strength, strength, 0), 10, 90, false, true);

        /// <summary>To the end position in <paramref name="numJumps"/> arcs that rise <paramref name="jumpPower"/> above the straight line.</summary>
        public static Tweener DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping) =>
            Vector(t, () => t.position, v => t.position = v, endValue, duration, (a, b, x) =>
            {
                float p = x * numJumps % 1f;
                return Snap(Vector3.LerpUnclamped(a, b, x) + Vector3.up * (jumpPower * 4f * p * (1f - p)), snapping);
            });

        /// <summary>Along a Catmull-Rom curve from the current local position through the points, at an even speed
        /// (each stretch measured in <paramref name="resolution"/> steps); the gizmo colour is the editor's and draws nothing.</summary>
        public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution, Color? gizmoColor = null)
        {
            Vector3[] line = null;
            float[] length = null;
            return Vector(t, () => t.localPosition, v => t.localPosition = v, path[path.Length - 1], duration, (a, b, x) =>
            {
                if (line == null) CatmullRom(a, path, Math.Max(1, resolution), out line, out length);
                float d = Mathf.Clamp01(x) * length[length.Length - 1];
                int i = 1;
                while (i < line.Length - 1 && length[i] < d) i++;
                float span = length[i] - length[i - 1];
                return Vector3.LerpUnclamped(line[i - 1], line[i], span > 0 ? (d - length[i - 1]) / span : 1f);
            });
        }

        static Tweener Vector(Transform t, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, Func<Vector3, Vector3, float, Vector3> lerp = null) =>
            new ValueTweener<Vector3>(getter, setter, endValue, duration, lerp ?? Vector3.LerpUnclamped, (a, b) => a + b) { target = t };

        /// <summary>About <paramref name="vibrato"/> swings a second, each turned from the last by half a turn give or take
        /// half of <paramref name="randomness"/> degrees, shrinking to nothing if <paramref name="fadeOut"/>; ends where it started.</summary>
        static Tweener Shake(Transform t, Func<Vector3> getter, Action<Vector3> setter, float duration, Vector3 strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            int n = Math.Max(2, Mathf.RoundToInt(vibrato * duration));
            var offsets = new Vector3[n + 1];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 1; i < n; i++)
            {
                angle += 180f + UnityEngine.Random.Range(-randomness, randomness) / 2f;
                float size = fadeOut ? 1f - (float)i / n : 1f;
                offsets[i] = Vector3.Scale(strength, new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0)) * size;
            }
            return new ValueTweener<Vector3>(getter, setter, Vector3.zero, duration, (a, b, x) =>
            {
                float f = Mathf.Clamp01(x) * n;
                int i = Math.Min((int)f, n - 1);
                return Snap(a + Vector3.LerpUnclamped(offsets[i], offsets[i + 1], f - i), snapping);
            }) { target = t, ease = Ease.Linear, endAtStart = true };
        }

        static void CatmullRom(Vector3 from, Vector3[] path, int resolution, out Vector3[] line, out float[] length)
        {
            var p = new[] { from }.Concat(path).ToArray();
            int segments = p.Length - 1;
            line = new Vector3[segments * resolution + 1];
            length = new float[line.Length];
            line[0] = from;
            for (int s = 0; s < segments; s++)
            {
                Vector3 p0 = p[Math.Max(s - 1, 0)], p1 = p[s], p2 = p[s + 1], p3 = p[Math.Min(s + 2, segments)];
                for (int k = 1; k <= resolution; k++)
                {
                    float u = (float)k / resolution, u2 = u * u, u3 = u2 * u;
                    int i = s * resolution + k;
                    line[i] = 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
                    length[i] = length[i - 1] + Vector3.Distance(line[i - 1], line[i]);
                }
            }
        }

        static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
        }

        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
    }

    /// <summary>DOTween's shortcuts on SpriteRenderer (its Unity 4.3 module, which the game also calls by name).</summary>
    public static class ShortcutExtensions43
    {
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration) =>
            new ValueTweener<Color>(() => target.color, c => target.color = c, endValue, duration,
                (a, b, x) => new Color(a.r + (b.r - a.r) * x, a.g + (b.g - a.g) * x, a.b + (b.b - a.b) * x, a.a + (b.a - a.a) * x)) { target = target };

        /// <summary>Tweens the alpha alone, leaving the colour as it is.</summary>
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            new ValueTweener<float>(() => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration,
                (a, b, x) => a + (b - a) * x) { target = target };
    }
}
