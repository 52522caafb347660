// Replacement for Dark Tonic's PoolBoss object pool: spawning clones the prefab or reuses a despawned clone, activates it and sends OnSpawned; despawning sends OnDespawned and deactivates.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PoolBoss
{
    static readonly Dictionary<Transform, List<Transform>> clones = new Dictionary<Transform, List<Transform>>();

    static PoolBoss()
    {
        StandIn.Cleared += () => { clones.Clear(); };
    }

    public static Transform SpawnInPool(Transform prefab, Vector3 position, Quaternion rotation) => Spawn(prefab, position, rotation, null);

    public static Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation, Transform parent)
    {
        if (prefab == null) { Debug.LogError("PoolBoss: no prefab to spawn"); return null; }
        // Any prefab gets a pool here, made on its first spawn and grown without limit; PoolBoss
        // itself spawns only prefabs set up as items in its pool.
        if (!clones.TryGetValue(prefab, out var list)) clones[prefab] = list = new List<Transform>();
        list.RemoveAll(t => t == null);
        var clone = list.FirstOrDefault(t => !t.gameObject.activeSelf);
        if (clone == null)
        {
            // Pool clones are made inactive, so they wake only when spawned.
            bool active = prefab.gameObject.activeSelf;
            prefab.gameObject.SetActive(false);
            clone = Object.Instantiate(prefab);
            prefab.gameObject.SetActive(active);
            clone.gameObject.name = prefab.gameObject.name;
            list.Add(clone);
        }
        clone.SetParent(parent, true);
        clone.position = position;
        clone.rotation = rotation;
        clone.gameObject.SetActive(true);
        clone.gameObject.BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
        return clone;
    }

    public static void Despawn(Transform clone)
    {
        if (clone == null || !clone.gameObject.activeSelf) return;
        clone.gameObject.BroadcastMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
        clone.gameObject.SetActive(false);
    }

    public static int PrefabSpawnedCount(Transform prefab) =>
        clones.TryGetValue(prefab, out var list) ? list.Count(t => t != null && t.gameObject.activeSelf) : 0;

    public static void DespawnAllOfPrefab(Transform prefab)
    {
        if (clones.TryGetValue(prefab, out var list)) foreach (var t in list.ToList()) Despawn(t);
    }

    public static void DespawnAllPrefabs()
    {
        foreach (var t in clones.Values.SelectMany(l => l).ToList()) Despawn(t);
    }
}
