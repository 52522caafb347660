using UnityEngine;
using Xunit;

public class TrapTests : Scene
{
    static Collider2D Body(string name, string tag) => Add<CircleCollider2D>(name, tag);

    [Fact]
    public void SpikesRiseWhileThePlayerIsInsideAndLowerOnExit()
    {
        var trap = Add<ProximitySpikeTrap>("Spikes");
        var anim = trap.anim = trap.gameObject.AddComponent<Animator>();
        var player = Body("Player", "Player");

        trap.SendMessage("OnTriggerExit2D", player);
        Assert.False(anim.IsTriggerSet("SpikeReset"));
        trap.SendMessage("OnTriggerEnter2D", Body("Slime", "Enemy"));
        Assert.False(anim.IsTriggerSet("SpikeTriggered"));

        trap.SendMessage("OnTriggerEnter2D", player);
        Assert.True(anim.IsTriggerSet("SpikeTriggered"));
        anim.ResetTrigger("SpikeTriggered");
        trap.SendMessage("OnTriggerEnter2D", player);
        Assert.False(anim.IsTriggerSet("SpikeTriggered"));

        trap.SendMessage("OnTriggerExit2D", player);
        Assert.True(anim.IsTriggerSet("SpikeReset"));
    }

    /// <summary>A bomb trap as its prefab holds it: the trap's box, the hidden bomb and explosion, and its breakable part.</summary>
    static Transform BombPrefab()
    {
        var root = Prefab("BombTrap", typeof(BombTrapScript), typeof(BoxCollider2D), typeof(SpriteRenderer), typeof(Animator));
        var bomb = root.GetComponent<BombTrapScript>();
        bomb.box = root.GetComponent<BoxCollider2D>();
        bomb.sr = root.GetComponent<SpriteRenderer>();
        bomb.bombAnim = root.GetComponent<Animator>();
        bomb.bomb = new GameObject("Bomb", typeof(SpriteRenderer));
        bomb.bombSR = bomb.bomb.GetComponent<SpriteRenderer>();
        bomb.explosion = new GameObject("Explosion", typeof(CircleCollider2D));
        var breakable = new GameObject("Breakable", typeof(TrapBreakableScript), typeof(BoxCollider2D), typeof(SpriteRenderer));
        bomb.ts = breakable.GetComponent<TrapBreakableScript>();
        bomb.ts.breakCollider = breakable.GetComponent<BoxCollider2D>();
        bomb.ts.sr = breakable.GetComponent<SpriteRenderer>();
        foreach (var part in new[] { bomb.bomb, bomb.explosion, breakable }) part.transform.parent = root.transform;
        bomb.bomb.SetActive(false);
        bomb.explosion.SetActive(false);
        return root.transform;
    }

    [Fact]
    public void BombArmsOnThePlayersTouchExplodesAfterItsWaitAndDespawns()
    {
        var prefab = BombPrefab();
        var trap = PoolBoss.SpawnInPool(prefab, new Vector3(2, 0, 0), Quaternion.identity).GetComponent<BombTrapScript>();
        trap.SendMessage("OnTriggerEnter2D", Body("Player", "Player"));
        Assert.False(trap.box.enabled);
        Assert.False(trap.ts.breakCollider.enabled);
        Assert.True(trap.bombAnim.IsTriggerSet("BombTrigger"));

        trap.EnableBomb(); // the animation's event
        StandIn.Run(1.9f);
        Assert.False(trap.explosion.activeSelf);
        StandIn.Run(0.2f);
        Assert.True(trap.explosion.activeSelf);
        Assert.False(trap.bombSR.enabled);
        Assert.True(trap.explosion.GetComponent<CircleCollider2D>().enabled);
        StandIn.Run(0.6f);
        Assert.False(trap.explosion.GetComponent<CircleCollider2D>().enabled);
        StandIn.Run(4f);
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(prefab));
        Assert.False(trap.bombAnim.enabled);

        // Spawned again, it is armed again.
        Assert.Same(trap.transform, PoolBoss.SpawnInPool(prefab, Vector3.zero, Quaternion.identity));
        Assert.True(trap.box.enabled && trap.bombAnim.enabled && trap.bombSR.enabled);
    }

    [Fact]
    public void SwordBreaksAPlacedTrapOnceAndReportsTheTrapKill()
    {
        new GameObject("Scripts2") { tag = "Scripts2" }.AddComponent<GameEvents>();
        var trap = Object.Instantiate(BombPrefab()).GetComponentInChildren<TrapBreakableScript>();
        var sword = Add<BoxCollider2D>("Sword", "Weapon");
        int kills = 0;
        System.Action<int, Vector3> count = (id, pos) => kills++;
        GameEvents.trapKilledEvent += count;
        try
        {
            trap.SendMessage("OnCollisionEnter2D", new Collision2D(trap.gameObject, Body("Player", "Player").gameObject));
            Assert.True(trap.breakCollider.enabled);
            trap.SendMessage("OnCollisionEnter2D", new Collision2D(trap.gameObject, sword.gameObject));
            trap.SendMessage("OnCollisionEnter2D", new Collision2D(trap.gameObject, sword.gameObject));
        }
        finally { GameEvents.trapKilledEvent -= count; }
        Assert.Equal(1, kills);
        Assert.False(trap.breakCollider.enabled || trap.sr.enabled);

        trap.Setup();
        Assert.True(trap.breakCollider.enabled && trap.sr.enabled);
    }
}
