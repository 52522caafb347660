// Replacement for More Effective Coroutines (MEC): runs IEnumerator<float> coroutines on the Unity stand-in's frames.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MEC
{
    public struct CoroutineHandle
    {
        internal readonly int id;
        internal CoroutineHandle(int id) { this.id = id; }
        public bool IsRunning { get { int me = id; return Timing.running.Any(c => c.handle.id == me && !c.killed); } }
    }

    public static class Timing
    {
        internal class Routine
        {
            public IEnumerator<float> body;
            public CoroutineHandle handle;
            public string tag;
            public int? layer;
            public float resumeAt;
            public CoroutineHandle? waitingFor;
            public bool killed;
        }

        internal static readonly List<Routine> running = new List<Routine>();
        static int nextId;
        static CoroutineHandle? pendingWait;

        /// <summary>Returned by a coroutine to wait for the next frame.</summary>
        public const float WaitForOneFrame = float.NegativeInfinity;
        public static float LocalTime => Time.time;

        static Timing()
        {
            StandIn.Coroutines += Tick;
            StandIn.Cleared += () => running.Clear();
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine) => Run(coroutine, null, null);
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, string tag) => Run(coroutine, tag, null);
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, int layer) => Run(coroutine, null, layer);
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, int layer, string tag) => Run(coroutine, tag, layer);

        static CoroutineHandle Run(IEnumerator<float> body, string tag, int? layer)
        {
            var r = new Routine { body = body, handle = new CoroutineHandle(++nextId), tag = tag, layer = layer };
            if (body == null) return r.handle;
            running.Add(r);
            Advance(r);
            return r.handle;
        }

        public static float WaitForSeconds(float seconds) => LocalTime + seconds;

        /// <summary>Makes the calling coroutine wait until the other one has ended.</summary>
        public static float WaitUntilDone(CoroutineHandle other)
        {
            if (!other.IsRunning) return 0f;
            pendingWait = other;
            return float.NaN;
        }

        public static int KillCoroutines() { int n = running.Count(r => !r.killed); Kill(r => true); return n; }
        public static int KillCoroutines(string tag) => Kill(r => r.tag == tag);
        public static int KillCoroutines(int layer) => Kill(r => r.layer == layer);
        public static int KillCoroutines(CoroutineHandle handle) => Kill(r => r.handle.id == handle.id);

        static int Kill(System.Func<Routine, bool> which)
        {
            var hit = running.Where(r => !r.killed && which(r)).ToList();
            foreach (var r in hit) { r.killed = true; running.Remove(r); }
            return hit.Count;
        }

        static void Advance(Routine r)
        {
            pendingWait = null;
            bool more = false;
            try { more = r.body.MoveNext(); }
            catch (System.Exception e) { Debug.LogException(e); }
            if (r.killed) return;
            if (!more) { running.Remove(r); r.killed = true; return; }
            float next = r.body.Current;
            if (float.IsNaN(next) && pendingWait.HasValue) { r.waitingFor = pendingWait; r.resumeAt = float.NegativeInfinity; }
            else { r.waitingFor = null; r.resumeAt = next; }
            pendingWait = null;
        }

        static void Tick()
        {
            foreach (var r in running.ToList())
            {
                if (r.killed) continue;
                if (r.waitingFor.HasValue ? r.waitingFor.Value.IsRunning : r.resumeAt > LocalTime) continue;
                Advance(r);
            }
        }

        /// <summary>Ends the coroutine once the object is destroyed or inactive.</summary>
        public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject)
        {
            while (gameObject && gameObject.activeInHierarchy && coroutine.MoveNext()) yield return coroutine.Current;
        }
    }
}
