// The start: the host's part of what Unity does when it loads the game's scene. It creates the
// objects the game's scripts expect, with the values an Inspector would give, adds the game's own
// components and runs frames; everything after that is the game's own code.
using System;
using UnityEngine;

static class Program
{
    static void Main()
    {
        MenuScene.Run();
        PickupScene.Run();

        Console.WriteLine("== Play");
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);

        var player = new GameObject("Player") { tag = "Player" };
        var events = player.AddComponent<GameEvents>();
        var stats = player.AddComponent<PlayerStats>();
        stats.events = events;

        var target = new GameObject("Chest").transform;
        target.position = new Vector3(3, 3, 0);
        var marker = new GameObject("ChestMarker").AddComponent<MarkerPosition>();
        marker.target = target;

        var pickupFX = new GameObject("PickupFX");
        pickupFX.SetActive(false);
        pickupFX.AddComponent<ItemPickupEffect>();

        StandIn.Run(0.5f);
        stats.AddCoins(25);
        PoolBoss.SpawnInPool(pickupFX.transform, player.transform.position, Quaternion.identity);
        StandIn.Run(2f);

        Console.WriteLine("After {0:F1} s of play ({1} frames):", Time.time, Time.frameCount);
        Console.WriteLine("  coins saved: {0}, this session's gold: {1}", SPrefs.GetInt("dk_coins"), PlayerStats.sessionGold);
        Console.WriteLine("  chest marker angle: {0:F0}", marker.transform.localEulerAngles.z);
        Console.WriteLine("  pickup effects still out: {0}", PoolBoss.PrefabSpawnedCount(pickupFX.transform));
    }
}
