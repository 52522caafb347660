// Stand-in for Unity's rendering, animation and audio assets: renderers, sprites, textures, cameras, particles and the Animator keep their state and draw or play nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's renderers, textures, cameras, particles and Animator. These classes only
    /// store what is set on them, and nothing is drawn, read back or played.
    /// </summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; } = new Material();
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>Seen by a camera: the host sets it; a renderer counts as seen until then.</summary>
        public bool isVisible { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
    }

    /// <summary>A sprite; art is not shipped, so sprites are blank placeholders the host names.</summary>
    public class Sprite : Object
    {
        public Sprite() { }
        public Sprite(string name) { this.name = name; }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public enum TextureFormat { ARGB32, RGBA32, RGB24 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        /// <summary>
        /// Nothing is copied here, unlike Unity, where ReadPixels reads from the active render
        /// target and Apply uploads the pixels.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
    }

    public class AudioClip : Object { }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float fov { get => fieldOfView; set => fieldOfView = value; }
        public RenderTexture targetTexture { get; set; }
        public float aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
        public static Camera[] allCameras => StandIn.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Camera>()).Where(c => c.enabled).ToArray();
        public void Render() { }

        // An orthographic camera looking down +z.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float h = orthographicSize * 2f, w = h * aspect;
            return new Vector3(((p.x - c.x) / w + 0.5f) * Screen.width, ((p.y - c.y) / h + 0.5f) * Screen.height, p.z - c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 c = transform.position;
            float h = orthographicSize * 2f, w = h * aspect;
            return new Vector3(c.x + (s.x / Screen.width - 0.5f) * w, c.y + (s.y / Screen.height - 0.5f) * h, c.z + s.z);
        }
        public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, 0)), Vector3.forward);
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool enableEmission { get; set; } = true;
        /// <summary>Seconds of particle time simulated since the last Play.</summary>
        public float time { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { time = 0; }
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            if (restart) time = 0;
            time += t;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public bool IsName(string n) => name == n;
    }

    /// <summary>Keeps the parameters and triggers set on it; the host names the state it is in.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public string currentState { get; set; } = "";
        public float speed { get; set; } = 1f;
        public bool isPlaying { get; private set; } = true;
        /// <summary>
        /// A trigger stays set until ResetTrigger in this stub, unlike Unity, where a transition
        /// that uses it clears it.
        /// </summary>
        public void SetTrigger(string n) => parameters[n] = true;
        public void ResetTrigger(string n) => parameters[n] = false;
        public bool IsTriggerSet(string n) => GetBool(n);
        public void SetBool(string n, bool v) => parameters[n] = v;
        public bool GetBool(string n) => parameters.TryGetValue(n, out var v) && v is bool b && b;
        public void SetInteger(string n, int v) => parameters[n] = v;
        public int GetInteger(string n) => parameters.TryGetValue(n, out var v) && v is int i ? i : 0;
        public void SetFloat(string n, float v) => parameters[n] = v;
        public float GetFloat(string n) => parameters.TryGetValue(n, out var v) && v is float f ? f : 0f;
        public void Play(string state) { currentState = state; isPlaying = true; }
        public void StopPlayback() { isPlaying = false; }
        /// <summary>
        /// Always false here, unlike Unity during a transition.
        /// </summary>
        public bool IsInTransition(int layer) => false;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { name = currentState };
    }
}
