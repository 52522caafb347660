// Pickups, potions and traps beside the player, as the game's level data places them: the drops come
// from their pools where a monster fell, the traps stand under the area's trap group and are put out
// as the trap store does. The host part wires the objects the scripts look up, delivers the player's
// contacts and the animations' events as Unity would, and runs frames; the rest is the game's code.
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using static Host;

static class PickupScene
{
    static readonly List<GameObject> scene = new List<GameObject>();

    public static void Run()
    {
        Console.WriteLine("== Pickups and traps");
        var camera = Obj("Main Camera", "MainCamera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);
        Obj("Dictionary", "Dict").AddComponent<DialogContainer>();
        Obj("Playlists", "PLC").AddComponent<PlaylistController>();
        var ui = Obj("UI Root", "UIManager").AddComponent<dfGUIManager>();
        // The scene's Scripts object carries the Scripts2 tag; the game stats sit on the one tagged Scripts.
        var scripts = Obj("Scripts", "Scripts2");
        var events = scripts.AddComponent<GameEvents>();
        scripts.AddComponent<UIIndicatorCop>();
        scripts.AddComponent<SpawnCop>();
        var qcl = scripts.AddComponent<QuestCompletionListener>();
        var score = scripts.AddComponent<ScoreCalculator>();
        var stats = scripts.AddComponent<PlayerStats>();
        stats.events = events;
        Obj("GameStats", "Scripts").AddComponent<GameStats>();
        Obj("StoreUI", "StoreUI").AddComponent<StoreScript>();

        var player = Obj("Player", "Player");
        player.transform.position = new Vector3(0, 0, -2);
        var body = player.AddComponent<CircleCollider2D>();
        player.AddComponent<Rigidbody2D>().drag = 2;
        player.AddComponent<SpriteRenderer>();
        var hs = player.AddComponent<HealthScript>();
        hs.hp = hs.maxHP = 6;
        hs.isEnemy = false;
        var ph = player.AddComponent<PlayerHealth>();
        ph.hscript = hs;
        ph.anim = player.AddComponent<Animator>();
        ph.shadow = Obj("PlayerShadow").transform;
        ph.shadowSR = ph.shadow.gameObject.AddComponent<SpriteRenderer>();
        for (int i = 0; i < 8; i++) ph.hearts[i] = Control<dfSprite>(ui, "Heart" + i);
        var sword = Obj("Sword", "Weapon", player.transform);
        sword.transform.localPosition = new Vector3(0, 1.5f, 0);
        sword.AddComponent<BoxCollider2D>();

        var inv = Obj("Inventory", "Inventory").AddComponent<InventoryManager>();
        inv.ph = ph; inv.ps = stats; inv.manager = ui;
        inv.inventoryItem1 = Control<dfSprite>(ui, "Item1"); inv.inventoryItem2 = Control<dfSprite>(ui, "Item2");
        Control<dfSprite>(ui, "Item1Target").tag = "InvTarg1";
        Control<dfSprite>(ui, "Item2Target").tag = "InvTarg2";
        inv.coinTarget = Control<dfSprite>(ui, "CoinCounter").transform;
        inv.scoreTarget = Control<dfSprite>(ui, "ScoreCounter").transform;
        inv.spawnedCoinUI = Icon("CoinIcon"); inv.spawnedScoreUI = Icon("ScoreIcon"); inv.spawnedPotionUI = Icon("PotionIcon");
        inv.potionFX = inv.potionFXnoUI = Prefab("PotionFX").transform;
        inv.spawnedCoinList = new List<Transform>(); inv.spawnedScoreList = new List<Transform>();

        var notices = Obj("Notifier").AddComponent<NotifierLabel>();
        notices.notifierGold = Prefab("GoldNotice").transform;
        notices.notifierGold.gameObject.AddComponent<dfLabel>();
        notices.notifierGold.gameObject.AddComponent<dfTweenGroup>();
        foreach (var size in new[] { "SmallLabel", "MedLabel", "LargeLabel" })
            Obj("2x", "Untagged", Obj(size, "Untagged", notices.notifierGold).AddComponent<dfLabel>().transform).AddComponent<dfLabel>();
        notices.labelSmall = Control<dfLabel>(ui, "ComboSmall");
        notices.labelMetal = Control<dfLabel>(ui, "ComboMetal");
        notices.labelRed = Control<dfLabel>(ui, "ComboRed");
        notices.rootLabel = Control<dfLabel>(ui, "Combo");
        notices.notifierGO = notices.rootLabel.gameObject;
        notices.notifierGO.AddComponent<dfTweenFloat>();
        notices.qcl = qcl;

        // The scene wakes as Unity loads it, the player last (its health looks the others up on waking).
        foreach (var go in scene) if (go != player) go.SetActive(true);
        player.SetActive(true);

        // The drops a fallen monster's death spawn leaves around the player.
        var fx = Prefab("PickupFX").transform;
        var coin = Drop<CoinPickup>(fx, new Vector3(1, 0, -2));
        var heart = Drop<PickupHeart>(fx, new Vector3(-1, 0, -2));
        var trophy = Drop<PickupScore>(fx, new Vector3(0, 1, -2));
        var invuln = Drop<InvulnerablePotion>(fx, new Vector3(0, -1, -2), true);
        var mayhem = Drop<MayhemPotion>(fx, new Vector3(1, 1, -2), true);
        heart.events = events;

        // The area's traps, put out from their group as the trap store does.
        var traps = Obj("Traps").transform;
        var flame = Obj("Flame", "Untagged", traps).AddComponent<FlameTrigger>();
        flame.transform.position = new Vector3(2, 0, -2);
        var spikes = Obj("Spikes", "Untagged", traps).AddComponent<ProximitySpikeTrap>();
        spikes.anim = spikes.gameObject.AddComponent<Animator>();
        var tips = Obj("SpikeTips", "Untagged", spikes.transform).AddComponent<SpikeDamageTrigger>(); // out while the spikes are up
        tips.hitForce = 300;
        var bomb = BombTrap(traps);
        traps.gameObject.SetActive(true);
        foreach (Transform trap in traps) trap.gameObject.AddComponent<TrapTimeOut>().EnableTrap();

        StandIn.Run(1.2f);
        Touch(flame, body);
        Touch(spikes, body);
        bool spikesUp = spikes.anim.IsTriggerSet("SpikeTriggered");
        Touch(tips, body);
        spikes.SendMessage("OnTriggerExit2D", body);
        Touch(bomb, body);
        bomb.EnableBomb(); // the bomb's arming animation ends with this event
        foreach (Component pickup in new Component[] { coin, heart, trophy, invuln })
            Touch(pickup, body);
        StandIn.Run(0.6f); // the potion's icon lands in its slot before the next is taken
        Touch(mayhem, sword.GetComponent<Collider2D>());
        StandIn.Run(1.6f);
        bool exploded = bomb.explosion.activeSelf;
        StandIn.Run(4.5f);

        Console.WriteLine("After {0:F1} s:", Time.time);
        Console.WriteLine("  player hp {0} of {1} after the flame, the spikes and a heart", hs.hp, hs.maxHP);
        Console.WriteLine("  coin worth {0}: coins saved {1}, gold notice {2}", coin.value, SPrefs.GetInt("dk_coins"), GoldNotice(ui));
        Console.WriteLine("  score {0}, combo notice \"{1}\"", score.score, notices.labelSmall.Text);
        Console.WriteLine("  inventory slots: {0}, {1}", InventoryManager.heldItems[0], InventoryManager.heldItems[1]);
        Console.WriteLine("  spikes rose: {0}, lowered: {1}; bomb exploded: {2}, still out: {3}",
            spikesUp, spikes.anim.IsTriggerSet("SpikeReset"), exploded, bomb.gameObject.activeSelf);
        scene.Clear();
        StandIn.Clear();
    }

    static GameObject Obj(string name, string tag = "Untagged", Transform parent = null)
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.parent = parent;
        if (parent == null) { go.SetActive(false); scene.Add(go); }
        return go;
    }

    static T Control<T>(dfGUIManager ui, string name) where T : dfControl =>
        Obj(name, "Untagged", ui.transform).AddComponent<T>();

    static Transform Icon(string name)
    {
        var icon = Prefab(name);
        icon.AddComponent<dfSprite>();
        return icon.transform;
    }

    /// <summary>A drop spawned from its pool: the pickup with its box and sprite, under a pooled root unless it is its own root (the potions).</summary>
    static T Drop<T>(Transform fx, Vector3 at, bool ownRoot = false) where T : MonoBehaviour
    {
        var root = Prefab(typeof(T).Name);
        var go = ownRoot ? root : Obj(typeof(T).Name + "Body", "Untagged", root.transform);
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var pickup = go.AddComponent<T>();
        typeof(T).GetField("sr").SetValue(pickup, go.AddComponent<SpriteRenderer>());
        typeof(T).GetField("pickupFXPrefab").SetValue(pickup, fx);
        return PoolBoss.SpawnInPool(root.transform, at, Quaternion.identity).GetComponentInChildren<T>();
    }

    static BombTrapScript BombTrap(Transform group)
    {
        var root = Obj("BombTrap", "Untagged", group);
        root.transform.position = new Vector3(-2, 0, -2);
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

    /// <summary>A trigger contact as Unity reports it: none while the touched collider is off.</summary>
    static void Touch(Component target, Collider2D other)
    {
        if (target.GetComponent<Collider2D>() is var c && (c == null || c.enabled)) target.SendMessage("OnTriggerEnter2D", other);
    }

    static string GoldNotice(dfGUIManager ui)
    {
        foreach (var label in ui.GetComponentsInChildren<dfLabel>())
            if (label.IsVisible && label.Text != null && label.Text.StartsWith("+")) return label.Text;
        return "none";
    }
}
