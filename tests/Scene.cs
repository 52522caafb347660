using UnityEngine;
using Xunit;

// The stand-in holds one scene for the process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty scene, as the host would load one.</summary>
public abstract class Scene
{
    protected Scene()
    {
        StandIn.Clear();
    }

    protected static T Add<T>(string name = null, string tag = "Untagged") where T : Component =>
        new GameObject(name ?? typeof(T).Name) { tag = tag }.AddComponent<T>();

    /// <summary>A prefab asset that pools and Instantiate copy.</summary>
    protected static GameObject Prefab(string name, params System.Type[] components)
    {
        var go = StandIn.Prefab(new GameObject(name));
        foreach (var t in components) go.AddComponent(t);
        return go;
    }
}
