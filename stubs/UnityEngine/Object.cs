// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject): the host's part, no engine behind it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        public string name { get; set; }

        public int GetInstanceID() => id;

        /// <summary>
        /// Two destroyed objects compare equal here; Unity, given two non-null references, compares
        /// instance IDs, so two different destroyed objects are unequal there.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => id;
        /// <summary>
        /// Gives the bare name; Unity's Object.ToString gives the name followed by the type in
        /// parentheses.
        /// </summary>
        public override string ToString() => name;

        /// <summary>Takes effect at the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null || obj.destroyed) return;
            StandIn.ScheduleDestroy(obj, t);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var copy = Instantiate(original);
            GameObjectOf(copy)?.transform.SetParent(parent, false);
            return copy;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var copy = Instantiate(original);
            var go = GameObjectOf(copy);
            if (go != null) { go.transform.position = position; go.transform.rotation = rotation; }
            return copy;
        }

        public static Object Instantiate(Object original)
        {
            if (original is GameObject g) return Cloner.Clone(g);
            if (original is Component c)
            {
                var go = Cloner.Clone(c.gameObject);
                return go.components[c.gameObject.components.IndexOf(c)];
            }
            // A copy of any other Object is shallow and keeps the original's name; Unity names
            // such a copy with "(Clone)" added.
            var o = (Object)original.MemberwiseClone();
            typeof(Object).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, ++nextId);
            return o;
        }

        static GameObject GameObjectOf(Object o) => o as GameObject ?? (o as Component)?.gameObject;

        public static T FindObjectOfType<T>() where T : Object => StandIn.objects.Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public new string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public void SendMessage(string method, object value = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(method, value, o);
        public void SendMessage(string method, SendMessageOptions o) => gameObject.SendMessage(method, null, o);
        public void BroadcastMessage(string method, object value = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) => gameObject.BroadcastMessage(method, value, o);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && awoken)
                    StandIn.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
        internal bool awoken, started;
    }

    public class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object waitingOn;
        internal string method;
        internal int lastFrame;
        internal bool done;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => StandIn.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string method, object value = null) =>
            StandIn.StartCoroutine(this, (IEnumerator)StandIn.Call(this, method, value == null ? null : new[] { value }, true), method);
        public void StopCoroutine(string method) => StandIn.StopCoroutines(this, method);
        public void StopCoroutine(IEnumerator routine) => StandIn.StopCoroutines(this, routine);
        public void StopCoroutine(Coroutine routine) => StandIn.StopCoroutines(this, routine?.routine);
        public void StopAllCoroutines() => StandIn.StopCoroutines(this, null);
        /// <summary>
        /// Runs as a coroutine, so StopAllCoroutines and deactivating the object cancel it here; in
        /// Unity neither affects an Invoke, which CancelInvoke cancels.
        /// </summary>
        public void Invoke(string method, float time) => StartCoroutine(InvokeLater(method, time));
        IEnumerator InvokeLater(string method, float time) { yield return new WaitForSeconds(time); StandIn.Call(this, method); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool selfActive = true;
        internal bool asset;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && !destroyed && !asset && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            this.components.Add(transform);
            StandIn.objects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy && c is Behaviour b) StandIn.Awaken(b);
            return c;
        }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            var before = Hierarchy().Where(g => g.activeInHierarchy).ToList();
            selfActive = value;
            if (value)
            {
                foreach (var g in Hierarchy().Where(g => g.activeInHierarchy && !before.Contains(g)).ToList())
                    foreach (var b in g.components.OfType<Behaviour>().ToList())
                        if (!b.awoken) StandIn.Awaken(b); else if (b.enabled) StandIn.Call(b, "OnEnable");
            }
            else
            {
                foreach (var g in before.Where(g => !g.activeInHierarchy))
                    foreach (var b in g.components.OfType<Behaviour>().ToList())
                    {
                        if (b is MonoBehaviour m) StandIn.StopCoroutines(m, null);
                        if (b.awoken && b.enabled) StandIn.Call(b, "OnDisable");
                    }
            }
        }

        internal IEnumerable<GameObject> Hierarchy()
        {
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var g in child.gameObject.Hierarchy()) yield return g;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Hierarchy().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        /// <summary>
        /// Inactive parents are searched too; Unity's GetComponentInParent by default returns
        /// components only from active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                foreach (var c in t.gameObject.components.OfType<T>()) return c;
            return default;
        }

        public void SendMessage(string method, object value = null, SendMessageOptions o = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored: a message that no component answers passes
            // silently, where Unity logs an error under RequireReceiver.
            foreach (var c in components.OfType<MonoBehaviour>().ToList()) StandIn.Call(c, method, value == null ? null : new[] { value });
        }
        public void SendMessage(string method, SendMessageOptions o) => SendMessage(method, null, o);
        public void BroadcastMessage(string method, SendMessageOptions o) => BroadcastMessage(method, null, o);
        public void BroadcastMessage(string method, object value = null, SendMessageOptions o = SendMessageOptions.RequireReceiver)
        {
            foreach (var g in Hierarchy().Where(g => g.activeInHierarchy).ToList()) g.SendMessage(method, value, o);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.Trim('/').Split('/');
                var root = StandIn.objects.FirstOrDefault(g => g.activeInHierarchy && g.transform.parent is null && g.name == parts[0]);
                var t = root?.transform.Find(string.Join("/", parts.Skip(1)));
                return parts.Length == 1 ? root : t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
            }
            return StandIn.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        /// <summary>
        /// A tag no object has gives null here; Unity throws when the tag is not defined in its tag
        /// list.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => StandIn.objects.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => StandIn.objects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
    }

    /// <summary>Instantiate: copies a GameObject with its children and components; references inside the copy point at the copies.</summary>
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, null, map);
            copy.name = original.name + "(Clone)";
            foreach (var c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
                for (var t = c.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                    foreach (var f in t.GetFields(Fields))
                        f.SetValue(c, Remap(f.GetValue(c), map));
            foreach (var g in copy.Hierarchy().Where(g => g.activeInHierarchy).ToList())
                foreach (var b in g.components.OfType<Behaviour>().ToList()) StandIn.Awaken(b);
            return copy;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            if (!src.activeSelf) go.SetActive(false);
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.parent = parent;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Where(c => !(c is Transform)))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                // Every instance field is copied, private ones included; Unity's Instantiate
                // copies only serialized fields, so a private field without [SerializeField]
                // starts at its default there but keeps the original's value here.
                for (var t = c.GetType(); t != typeof(Object) && t != null; t = t.BaseType)
                    foreach (var f in t.GetFields(Fields)) f.SetValue(cc, f.GetValue(c));
                cc.gameObject = go;
                if (cc is Behaviour b) { b.awoken = false; b.started = false; }
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in src.transform.children.ToList()) CopyTree(child.gameObject, go.transform, map);
            return go;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o when map.TryGetValue(o, out var m): return m;
                case Array a when !a.GetType().GetElementType().IsPrimitive:
                    var na = (Array)a.Clone();
                    for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i);
                    return na;
                case Array a: return a.Clone();
                // The stand-in's per-component state (the Animator's parameters) is the copy's own, as in Unity.
                case Dictionary<string, object> d: return new Dictionary<string, object>(d);
                case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var e in l) nl.Add(Remap(e, map));
                    return nl;
                default: return value;
            }
        }
    }
}
