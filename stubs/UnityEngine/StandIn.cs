// The host's part of the Unity stand-in: holds the scene and runs the frame loop that Unity would run. Only the start and the tests call it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class StandIn
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
        static float fixedAccumulator;

        /// <summary>Run after Update (MEC's coroutines), after LateUpdate (tweens), and on Clear, by the outside libraries' replacements.</summary>
        internal static event Action Coroutines, Tweens, Cleared;

        /// <summary>Advances one frame of <paramref name="deltaTime"/> unscaled seconds.</summary>
        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;

            foreach (var b in Live()) if (!b.started && b.enabled) { b.started = true; Call(b, "Start"); }

            float frameDelta = Time.deltaTime;
            fixedAccumulator += frameDelta;
            // At most ten fixed steps run per frame, and a remainder above one step is then
            // dropped; Unity instead bounds the catch-up by clamping the frame time with
            // Time.maximumDeltaTime.
            for (int i = 0; i < 10 && Time.fixedDeltaTime > 0 && fixedAccumulator >= Time.fixedDeltaTime; i++)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                // Only deltaTime switches to the fixed step here, and Time.time keeps the frame's
                // value. In Unity, Time.time read inside FixedUpdate returns the fixed-step clock,
                // Time.fixedTime.
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var b in Live()) if (b.started && b.enabled) Call(b, "FixedUpdate");
                foreach (var rb in objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Rigidbody2D>().ToList())
                    rb.Step(Time.fixedDeltaTime);
                RunCoroutines(typeof(WaitForFixedUpdate));
            }
            if (fixedAccumulator > Time.fixedDeltaTime) fixedAccumulator = 0;
            Time.deltaTime = frameDelta;

            foreach (var b in Live()) if (b.started && b.enabled) Call(b, "Update");
            RunCoroutines(null);
            Coroutines?.Invoke();
            foreach (var b in Live()) if (b.started && b.enabled) Call(b, "LateUpdate");
            Tweens?.Invoke();
            RunCoroutines(typeof(WaitForEndOfFrame));

            foreach (var d in pendingDestroys.Where(d => d.time <= Time.time).ToList())
            {
                pendingDestroys.Remove(d);
                DestroyNow(d.obj);
            }
        }

        /// <summary>Runs frames of <paramref name="deltaTime"/> until <paramref name="seconds"/> of unscaled time have passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0; t < seconds - 1e-6f; t += deltaTime) Step(deltaTime);
        }

        /// <summary>Empties the scene and sets time, input and stores back to their start, for tests.</summary>
        public static void Clear()
        {
            // The scene unloads as Unity's does: live behaviours get OnDisable (their static event handlers go).
            foreach (var b in Live()) if (b.enabled) Call(b, "OnDisable");
            // Objects are only marked destroyed here and no OnDestroy is sent, unlike Unity, where
            // unloading a scene calls OnDestroy on each behaviour after OnDisable.
            foreach (var g in objects.ToList()) g.destroyed = true;
            objects.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            fixedAccumulator = 0;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.DeleteAll();
            Resources.registered.Clear();
            Random.InitState(1);
            Cleared?.Invoke();
        }

        /// <summary>Makes a new, empty object a prefab asset: it stays out of the scene (never runs, is never found), and
        /// Instantiate makes live copies of it. Add its components and children after this call.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.asset = true;
            return go;
        }

        /// <summary>All objects in the scene, active or not.</summary>
        public static IReadOnlyList<GameObject> Objects => objects;

        static List<Behaviour> Live() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Behaviour>().Where(b => b.awoken).ToList();

        internal static void Awaken(Behaviour b)
        {
            if (b.awoken) return;
            b.awoken = true;
            Call(b, "Awake");
            if (b.enabled && b.gameObject.activeInHierarchy && !b.destroyed) Call(b, "OnEnable");
        }

        /// <summary>Calls a message method by name (private ones too), as Unity does; returns its result.</summary>
        internal static object Call(Component target, string name, object[] args = null, bool required = false)
        {
            if (target is null || target.destroyed) return null;
            var key = (target.GetType(), name);
            if (!methods.TryGetValue(key, out var found))
            {
                var list = new List<MethodInfo>();
                for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == name));
                methods[key] = found = list.ToArray();
            }
            int n = args?.Length ?? 0;
            var method = found.FirstOrDefault(m => m.GetParameters().Length == n) ?? found.FirstOrDefault(m => m.GetParameters().Length == 1 && n == 0);
            if (method == null)
            {
                if (required) throw new MissingMethodException(target.GetType().Name, name);
                return null;
            }
            if (method.GetParameters().Length != n) args = new object[] { null };
            // As in Unity, a script that throws is logged and the frame goes on.
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method = null)
        {
            var c = new Coroutine { routine = routine, owner = owner, method = method };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, object which)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner && (which == null || which.Equals(c.method) || which == c.routine)).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static void Advance(Coroutine c)
        {
            c.lastFrame = Time.frameCount;
            if (c.done) return;
            bool more = false;
            try { more = c.routine != null && c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); }
            if (!more) { c.done = true; coroutines.Remove(c); return; }
            switch (c.routine.Current)
            {
                case WaitForSeconds w: c.waitingOn = Time.time + w.seconds; break;
                case IEnumerator nested: c.waitingOn = StartCoroutine(c.owner, nested); break;
                default: c.waitingOn = c.routine.Current; break;
            }
        }

        static void RunCoroutines(Type phase)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done || c.lastFrame == Time.frameCount && phase == null) continue;
                bool ready = c.waitingOn switch
                {
                    float until => phase == null && Time.time >= until,
                    Coroutine other => phase == null && other.done,
                    WaitForEndOfFrame _ => phase == typeof(WaitForEndOfFrame),
                    WaitForFixedUpdate _ => phase == typeof(WaitForFixedUpdate),
                    _ => phase == null,
                };
                if (ready) Advance(c);
            }
        }

        internal static void ScheduleDestroy(Object obj, float t) => pendingDestroys.Add((obj, Time.time + t));

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var g in go.Hierarchy().ToList())
                {
                    foreach (var c in g.components.ToList()) DestroyComponent(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.SetParent(null, false);
            }
            else if (obj is Component c) { DestroyComponent(c); c.gameObject.components.Remove(c); }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.awoken)
            {
                if (b is MonoBehaviour m) StopCoroutines(m, null);
                if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
                Call(b, "OnDestroy");
            }
            c.destroyed = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// Advanced only by the frame times given to Step, unlike Unity, where it reads the real
        /// clock and keeps running between frames and while the game is paused.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
