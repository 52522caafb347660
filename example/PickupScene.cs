// Pickups, potions and traps beside the player, as the game's level data places them: drops come
// from their pools where a monster fell, traps stand under their area's trap group. The host part
// delivers the player's contacts as Unity would and runs frames; the rest is the game's own code.
using System;
using UnityEngine;

static class PickupScene
{
    public static void Run()
    {
        Console.WriteLine("== Pickups and traps");
        var events = Obj("Scripts2", "Scripts2").AddComponent<GameEvents>();
        var player = Obj("Player", "Player");
        var body = player.AddComponent<CircleCollider2D>();
        player.AddComponent<Rigidbody2D>();

        // Drops, spawned from their pools as a monster's death spawn does.
        var fx = StandIn.Prefab(new GameObject("PickupFX", typeof(ItemPickupEffect))).transform;
        var heartPrefab = Drop("Heart", out var pickup);
        var heartScript = pickup.AddComponent<PickupHeart>();
        heartScript.sr = pickup.GetComponent<SpriteRenderer>();
        heartScript.pickupFXPrefab = fx;
        heartScript.events = events;
        int healed = 0;
        GameEvents.pickupHeart += n => healed += n;
        var heart = PoolBoss.SpawnInPool(heartPrefab, new Vector3(1, 0, 0), Quaternion.identity).GetComponentInChildren<PickupHeart>();

        // The forest's traps, placed under their group as the area's level data names it.
        var traps = Obj("ForestTraps", "ForestTraps").transform;
        var spikes = Obj("Spikes", "Untagged", traps).AddComponent<ProximitySpikeTrap>();
        spikes.anim = spikes.gameObject.AddComponent<Animator>();
        var bomb = BombTrap(traps);

        StandIn.Run(0.6f);
        heart.SendMessage("OnTriggerEnter2D", body);
        spikes.SendMessage("OnTriggerEnter2D", body);
        bool spikesUp = spikes.anim.IsTriggerSet("SpikeTriggered");
        spikes.SendMessage("OnTriggerExit2D", body);
        bomb.SendMessage("OnTriggerEnter2D", body);
        bomb.EnableBomb(); // the bomb animation's event
        StandIn.Run(2.2f);
        bool exploded = bomb.explosion.activeSelf;
        StandIn.Run(4.5f);

        Console.WriteLine("After {0:F1} s:", Time.time);
        Console.WriteLine("  heart: healed {0}, hearts out {1}", healed, PoolBoss.PrefabSpawnedCount(heartPrefab));
        Console.WriteLine("  spikes rose: {0}, lowered: {1}", spikesUp, spikes.anim.IsTriggerSet("SpikeReset"));
        Console.WriteLine("  bomb exploded: {0}, still out: {1}", exploded, bomb.gameObject.activeSelf);
        StandIn.Clear();
    }

    static GameObject Obj(string name, string tag = "Untagged", Transform parent = null)
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.parent = parent;
        return go;
    }

    /// <summary>A drop's prefab: a pooled root holding the pickup, which has its box and sprite.</summary>
    static Transform Drop(string name, out GameObject pickup)
    {
        var root = StandIn.Prefab(new GameObject(name));
        pickup = Obj(name + "Pickup", "Untagged", root.transform);
        pickup.AddComponent<BoxCollider2D>();
        pickup.AddComponent<SpriteRenderer>();
        return root.transform;
    }

    static BombTrapScript BombTrap(Transform group)
    {
        var root = Obj("BombTrap", "Untagged", group);
        root.transform.position = new Vector3(-2, 0, 0);
        root.AddComponent<TrapTimeOut>();
        var bomb = root.AddComponent<BombTrapScript>();
        bomb.box = root.AddComponent<BoxCollider2D>();
        bomb.sr = root.AddComponent<SpriteRenderer>();
        bomb.bombAnim = root.AddComponent<Animator>();
        bomb.bomb = Obj("Bomb", "Untagged", root.transform);
        bomb.bombSR = bomb.bomb.AddComponent<SpriteRenderer>();
        bomb.explosion = Obj("Explosion", "Untagged", root.transform);
        bomb.explosion.AddComponent<CircleCollider2D>();
        bomb.bomb.SetActive(false);
        bomb.explosion.SetActive(false);
        var breakable = Obj("Breakable", "Untagged", root.transform);
        bomb.ts = breakable.AddComponent<TrapBreakableScript>();
        bomb.ts.breakCollider = breakable.AddComponent<BoxCollider2D>();
        bomb.ts.sr = breakable.AddComponent<SpriteRenderer>();
        return bomb;
    }
}
