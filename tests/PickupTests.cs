/*
 * Checks the game's pickups, traps, combo notices, store keepers, enemy hits and a cutscene slime.
 * Each test builds its objects in code and calls their trigger and collision handlers directly,
 * then moves time on with StandIn.Step and StandIn.Run. Pickups.World wires a PlayWorld's
 * inventory before starting it. Pickups.Drop builds a pickup prefab that tests spawn through
 * PoolBoss. The tests then read pool counts, stored prefs, health and label state. Tests that turn
 * on CoinDoublerScript.engaged turn it off again in a finally block, so a failed assertion does
 * not leave it on for later tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The play scene with what the pickups reach: the inventory's flying icons, the player's stats and the notices.</summary>
public static class Pickups
{
    /// <summary>
    /// Wires the inventory to a PlayerStats, the UI manager, the named icon targets, the icon
    /// prefabs and empty lists. All of this is done before w.Start() runs, and the started world is
    /// returned.
    /// </summary>
    public static PlayWorld World()
    {
        var w = new PlayWorld();
        // In the scene the Scripts2-tagged holder is the object named Scripts (PickupScore finds it by name).
        w.made.First(g => g.tag == "Scripts").name = "Stats";
        w.events.name = "Scripts";
        var inv = w.inv;
        // The PlayerStats sits on the same object as the events, and its events field points back
        // at them.
        inv.ps = w.events.gameObject.AddComponent<PlayerStats>();
        inv.ps.events = w.events;
        inv.manager = w.made.First(g => g.tag == "UIManager").GetComponent<dfGUIManager>();
        inv.coinTarget = Icon("CoinTarget"); inv.scoreTarget = Icon("ScoreTarget");
        // These three targets are not stored on the inventory. Only their tags make them findable,
        // so the tag argument is what matters here.
        Icon("Slot1Target", "InvTarg1"); Icon("Slot2Target", "InvTarg2"); Icon("HeartTarget", "HeartTarg1");
        inv.spawnedCoinUI = IconPrefab("CoinIcon"); inv.spawnedScoreUI = IconPrefab("ScoreIcon");
        inv.spawnedHeartUI = IconPrefab("HeartIcon"); inv.spawnedPotionUI = IconPrefab("PotionIcon");
        inv.potionFXnoUI = PlayWorld.Prefab("PickupFX").transform;
        // Lists the Inspector serialises as empty ones.
        inv.spawnedHeartsList = new List<Transform>(); inv.spawnedCoinList = new List<Transform>(); inv.spawnedScoreList = new List<Transform>();
        return w.Start();
    }

    /// <summary>
    /// Makes a UI sprite named as given and retags it (Untagged unless a tag is passed). It returns
    /// the sprite's transform for use as an icon's flight target.
    /// </summary>
    static Transform Icon(string name, string tag = "Untagged")
    {
        var icon = PlayWorld.Ui<dfSprite>(name);
        icon.gameObject.tag = tag;
        return icon.transform;
    }

    /// <summary>
    /// Makes a prefab object with a dfSprite on it, so every icon spawned from it carries a sprite.
    /// </summary>
    static Transform IconPrefab(string name)
    {
        var icon = PlayWorld.Prefab(name);
        icon.AddComponent<dfSprite>();
        return icon.transform;
    }

    /// <summary>A drop's prefab: the pickup with its box and sprite, under a pooled root unless it is its own root (the potions).</summary>
    public static Transform Drop<T>(out T pickup, bool ownRoot = false) where T : MonoBehaviour
    {
        // The root is named after the pickup type, for example CoinPickup.
        var root = PlayWorld.Prefab(typeof(T).Name);
        // With ownRoot the script sits on the spawned object itself, so callers use GetComponent.
        // Otherwise it sits on a child named like CoinPickupBody, and callers use
        // GetComponentInChildren.
        var go = ownRoot ? root : new GameObject(typeof(T).Name + "Body");
        go.transform.parent = ownRoot ? null : root.transform;
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        go.AddComponent<SpriteRenderer>();
        pickup = go.AddComponent<T>();
        // T is only known as a MonoBehaviour, so sr and pickupFXPrefab are set by reflection.
        // Every type passed here needs public fields with these names; otherwise GetField returns
        // null and SetValue throws a NullReferenceException.
        typeof(T).GetField("sr").SetValue(pickup, go.GetComponent<SpriteRenderer>());
        typeof(T).GetField("pickupFXPrefab").SetValue(pickup, PlayWorld.Prefab("FX").transform);
        return root.transform;
    }

    /// <summary>A trigger contact as Unity reports it: none while the touched collider is off.</summary>
    public static void Enter(Component target, GameObject other)
    {
        // The target must carry a Collider2D. SendMessage calls OnTriggerEnter2D on the target
        // object's components with the other object's collider. This is how a disabled collider
        // turns away a second touch in the tests.
        if (target.GetComponent<Collider2D>().enabled) target.SendMessage("OnTriggerEnter2D", other.GetComponent<Collider2D>());
    }

    /// <summary>
    /// Builds the notice UI. A GoldNotice prefab holds a label and a tween group, plus Small, Med
    /// and Large labels that each have a 2x child. A NotifierLabel is wired to four UI labels and
    /// the world's qcl, and one 0.02 s step is taken before it is returned.
    /// </summary>
    public static NotifierLabel Notices(PlayWorld w)
    {
        var gold = PlayWorld.Prefab("GoldNotice");
        gold.AddComponent<dfLabel>();
        gold.AddComponent<dfTweenGroup>();
        foreach (var size in new[] { "SmallLabel", "MedLabel", "LargeLabel" })
        {
            var label = new GameObject(size, typeof(dfLabel));
            label.transform.parent = gold.transform;
            // NoticeTests reads this 2x child as the size label's GetChild(0).
            new GameObject("2x", typeof(dfLabel)).transform.parent = label.transform;
        }
        var n = new GameObject("Notifier").AddComponent<NotifierLabel>();
        n.notifierGold = gold.transform;
        n.labelSmall = PlayWorld.Ui<dfLabel>("Small"); n.labelMetal = PlayWorld.Ui<dfLabel>("Metal"); n.labelRed = PlayWorld.Ui<dfLabel>("Red");
        n.rootLabel = PlayWorld.Ui<dfLabel>("Root");
        // The root label's object is the notifier object, and a float tween is added to it.
        n.notifierGO = n.rootLabel.gameObject;
        n.notifierGO.AddComponent<dfTweenFloat>();
        n.qcl = w.qcl;
        StandIn.Step(0.02f);
        return n;
    }
}

public class CoinTests : Scene
{
    [Fact]
    public void CoinCountsOnceDoubledWhileTheDoublerIsOnAndGoesBackToItsPool()
    {
        var w = Pickups.World();
        var prefab = Pickups.Drop<CoinPickup>(out _);
        try
        {
            // Round 1 runs with the doubler off and round 2 with it on, so the expected gain is
            // value × round. For a coin worth 5 that is 5, then 10.
            for (int round = 1; round <= 2; round++)
            {
                CoinDoublerScript.engaged = round == 2;
                // The count is read at the start of each round, so each assertion measures only
                // that round's gain.
                int before = SPrefs.GetInt("dk_coins");
                var coin = PoolBoss.SpawnInPool(prefab, new Vector3(1, 0, 0), Quaternion.identity).GetComponentInChildren<CoinPickup>();
                // This touch comes at the moment of spawning, before any time has passed. The
                // unchanged count 0.6 s later shows the test expects it to give nothing.
                Pickups.Enter(coin, w.player);
                StandIn.Run(0.6f);
                Assert.Equal(0, SPrefs.GetInt("dk_coins") - before);
                // The player and then the sword touch the coin. The coin must be back in the pool
                // after these two touches, and only one credit may come of them.
                Pickups.Enter(coin, w.player);
                Pickups.Enter(coin, w.sword);
                Assert.Equal(0, PoolBoss.PrefabSpawnedCount(prefab));
                StandIn.Run(0.6f);
                // The credit lands only after the next 0.6 s.
                Assert.Equal(coin.value * round, SPrefs.GetInt("dk_coins") - before);
            }
        }
        finally { CoinDoublerScript.engaged = false; }
    }
}

public class HeartTests : Scene
{
    [Fact]
    public void HeartHealsOnceAndTheBigHeartGoesThroughTheInventoryToANewHeart()
    {
        var w = Pickups.World();
        // Starting at 2 makes a single heal visible as 3, and a double heal as 4.
        w.hs.hp = 2;
        var heartPrefab = Pickups.Drop<PickupHeart>(out var h);
        // PickupHeart needs the events set on the prefab's script before spawning.
        h.events = w.events;
        var heart = PoolBoss.SpawnInPool(heartPrefab, Vector3.right, Quaternion.identity).GetComponentInChildren<PickupHeart>();
        // The heart is touched only after 0.6 s, unlike the coin's first touch.
        StandIn.Run(0.6f);
        Pickups.Enter(heart, w.player);
        // The sword's touch after the player's must not heal a second time.
        Pickups.Enter(heart, w.sword);
        Assert.Equal(3, w.hs.hp);
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(heartPrefab));

        var bigPrefab = Pickups.Drop<BigHeart>(out _);
        var big = PoolBoss.SpawnInPool(bigPrefab, Vector3.left, Quaternion.identity).GetComponentInChildren<BigHeart>();
        StandIn.Run(0.6f);
        Pickups.Enter(big, w.player);
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(bigPrefab));
        // Taking the big heart despawns it at once, and one heart icon starts its flight.
        Assert.Equal(1, PoolBoss.PrefabSpawnedCount(w.inv.spawnedHeartUI));
        StandIn.Run(0.6f);
        // The icon is back in its pool by 0.6 s later.
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(w.inv.spawnedHeartUI));
        // Landed, it is a fourth heart: two more hit points, and full health.
        Assert.Equal(4, w.ph.enabledHearts.Length);
        Assert.Equal(8, w.hs.hp);
    }
}

public class ScorePickupTests : Scene
{
    [Fact]
    public void ScorePickupAwardsOnceAndDespawns()
    {
        var w = Pickups.World();
        var prefab = Pickups.Drop<PickupScore>(out _);
        var pickup = PoolBoss.SpawnInPool(prefab, Vector3.right, Quaternion.identity).GetComponentInChildren<PickupScore>();
        // raised sums every amount passed to the static scoreChanged event. The handler is removed
        // in finally so it cannot outlive this test.
        int raised = 0;
        System.Action<int> count = n => raised += n;
        GameEvents.scoreChanged += count;
        try
        {
            StandIn.Run(0.6f);
            // Sword first, then player: both may touch it, but the award must come only once.
            Pickups.Enter(pickup, w.sword);
            Pickups.Enter(pickup, w.player);
        }
        finally { GameEvents.scoreChanged -= count; }
        // Both the score field and the event total come to 100, so one award of 100 was made and
        // raised once in sum.
        Assert.Equal(100, w.score.score);
        Assert.Equal(100, raised);
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(prefab));
        StandIn.Run(0.6f);
        // The score icon has landed and been despawned 0.6 s after the pickup.
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(w.inv.spawnedScoreUI));
    }
}

public class PotionTests : Scene
{
    [Fact]
    public void PotionsFillTheFreeSlotsAndStayWhenNoneIsFree()
    {
        var w = Pickups.World();
        // Potions are their own root, so the spawned object itself carries the script.
        var invulnPrefab = Pickups.Drop<InvulnerablePotion>(out _, true);
        var mayhemPrefab = Pickups.Drop<MayhemPotion>(out _, true);
        var invuln = PoolBoss.SpawnInPool(invulnPrefab, Vector3.right, Quaternion.identity).GetComponent<InvulnerablePotion>();
        var mayhem = PoolBoss.SpawnInPool(mayhemPrefab, Vector3.left, Quaternion.identity).GetComponent<MayhemPotion>();
        // One step lets the spawned potions run before they are touched.
        StandIn.Step(0.02f);

        // The invulnerable potion is taken by the player and the mayhem potion by the sword, each
        // given 0.6 s to land.
        Pickups.Enter(invuln, w.player);
        StandIn.Run(0.6f);
        Pickups.Enter(mayhem, w.sword);
        StandIn.Run(0.6f);
        // Slots fill in pickup order: the first holds the invulnerable potion's item, the second
        // the mayhem potion's. With both slots full, no slot is left free.
        Assert.Equal(new[] { 4, 1 }, InventoryManager.heldItems);
        Assert.False(w.inv.availableSlot);
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(invulnPrefab) + PoolBoss.PrefabSpawnedCount(mayhemPrefab));

        // A third potion is spawned while no slot is free. It must stay active and leave both
        // slots unchanged.
        var third = PoolBoss.SpawnInPool(mayhemPrefab, Vector3.up, Quaternion.identity).GetComponent<MayhemPotion>();
        StandIn.Step(0.02f);
        Pickups.Enter(third, w.player);
        StandIn.Run(0.6f);
        Assert.True(third.gameObject.activeSelf);
        Assert.Equal(new[] { 4, 1 }, InventoryManager.heldItems);
    }

    [Fact]
    public void TwoPotionsTakenInOneFlightEachLandAsThemselves()
    {
        var w = Pickups.World();
        var invuln = PoolBoss.SpawnInPool(Pickups.Drop<InvulnerablePotion>(out _, true), Vector3.right, Quaternion.identity).GetComponent<InvulnerablePotion>();
        var mayhem = PoolBoss.SpawnInPool(Pickups.Drop<MayhemPotion>(out _, true), Vector3.left, Quaternion.identity).GetComponent<MayhemPotion>();
        StandIn.Step(0.02f);
        // Both are taken in the same frame, before either icon lands. Each slot must still end up
        // with its own potion's item, not one item twice.
        Pickups.Enter(invuln, w.player);
        Pickups.Enter(mayhem, w.player);
        StandIn.Run(0.6f);
        Assert.Equal(new[] { 4, 1 }, InventoryManager.heldItems);
    }

    [Fact]
    public void UntakenPotionsBlinkAndGoBackToThePoolButTheTutorialKeepsTheInvulnerableOne()
    {
        var w = Pickups.World();
        var invuln = PoolBoss.SpawnInPool(Pickups.Drop<InvulnerablePotion>(out _, true), Vector3.right, Quaternion.identity).GetComponent<InvulnerablePotion>();
        var mayhem = PoolBoss.SpawnInPool(Pickups.Drop<MayhemPotion>(out _, true), Vector3.left, Quaternion.identity).GetComponent<MayhemPotion>();
        // The tutorial flag stays set until it is cleared further down.
        Tutorial.inTutorial = true;
        StandIn.Step(0.02f);
        Pickups.Enter(mayhem, w.sword); // the sword takes no mayhem potion in the tutorial
        // The mayhem potion is still there after 5.2 s and gone by 7.2 s, with its sprite faded to
        // zero alpha.
        StandIn.Run(5.2f);
        Assert.True(mayhem.gameObject.activeSelf);
        StandIn.Run(2f);
        Assert.False(mayhem.gameObject.activeSelf);
        Assert.Equal(0f, mayhem.sr.color.a); // blinked out
        // In the tutorial the invulnerable potion outlives the same time, and nothing went into
        // the first slot.
        Assert.True(invuln.gameObject.activeSelf);
        Assert.Equal(0, InventoryManager.heldItems[0]);

        Tutorial.inTutorial = false;
        // Once the tutorial flag is cleared, the invulnerable potion is gone within 7 more
        // seconds.
        StandIn.Run(7f);
        Assert.False(invuln.gameObject.activeSelf);
    }
}

public class ReusedPickupTests : Scene
{
    [Theory]
    [InlineData(typeof(CoinPickup), false)]
    [InlineData(typeof(PickupHeart), false)]
    [InlineData(typeof(BigHeart), false)]
    [InlineData(typeof(PickupScore), false)]
    [InlineData(typeof(MayhemPotion), true)]
    [InlineData(typeof(InvulnerablePotion), true)]
    public void APickupTakenWhileBlinkingAndSpawnedAgainIsNotTakenAwayByItsOldBlink(System.Type type, bool ownRoot)
    {
        var w = Pickups.World();
        // Invoke writes Drop's out parameter back into args[0], so after the call args[0] holds
        // the pickup script.
        var args = new object[] { null, ownRoot };
        // Drop is called by reflection because the pickup type is a test argument.
        var prefab = (Transform)typeof(Pickups).GetMethod("Drop").MakeGenericMethod(type).Invoke(null, args);
        // The ?. skips types with no events field. Only those that have one get the world's
        // events.
        type.GetField("events")?.SetValue(args[0], w.events);
        // The BoxCollider2D is found on the spawned object or its child, so this works for both
        // prefab layouts.
        var body = PoolBoss.SpawnInPool(prefab, Vector3.right, Quaternion.identity).GetComponentInChildren<BoxCollider2D>();
        // Runs 0.35 s past the pickup's lifeTimer, into its blinking phase. The field must hold a
        // float, or the unboxing cast throws.
        StandIn.Run((float)type.GetField("lifeTimer").GetValue(args[0]) + 0.35f);
        Pickups.Enter(body, w.player);
        // The pickup was taken mid-blink, and the prefab is spawned again. After 1.3 s the new
        // spawn must still be active, so the blink that began before the pickup must not end it.
        var again = PoolBoss.SpawnInPool(prefab, Vector3.left, Quaternion.identity);
        StandIn.Run(1.3f);
        Assert.True(again.gameObject.activeSelf);
    }
}

public class TrapTests : Scene
{
    /// <summary>
    /// A circle collider on a new object with the given name and tag, used as a touching body.
    /// </summary>
    static Collider2D Body(string name, string tag) => Add<CircleCollider2D>(name, tag);

    [Fact]
    public void FlameBurnsForTwoAndPushesAwayWithItsCooldownAndSpikesHurt()
    {
        var w = Pickups.World();
        var flame = Add<FlameTrigger>("Flame");
        flame.transform.position = w.player.transform.position + Vector3.right;
        // The key must come back as the player's killNameKey once the flame hurts.
        flame.nameKey = 7;
        var spikes = Add<SpikeDamageTrigger>("Spikes");
        // The first burn leaves 6 hit points, two fewer than after the second burn's 6 → 4.
        flame.SendMessage("OnTriggerEnter2D", w.player.GetComponent<Collider2D>());
        Assert.Equal(6, w.hs.hp);

        // After 1.1 s a new touch burns again, 6 → 4, and records a projectile hit carrying key 7.
        StandIn.Run(1.1f);
        flame.SendMessage("OnTriggerEnter2D", w.player.GetComponent<Collider2D>());
        Assert.Equal(4, w.hs.hp);
        Assert.True(w.ph.projectileHit);
        Assert.Equal(7, w.ph.killNameKey);
        StandIn.Step(0.02f);
        // The flame sits one unit to the player's right, so being pushed away gives a negative x
        // velocity.
        Assert.True(w.player.GetComponent<Rigidbody2D>().velocity.x < 0f);
        // A touch straight after the burn falls inside the cooldown and costs nothing.
        flame.SendMessage("OnTriggerEnter2D", w.player.GetComponent<Collider2D>());
        Assert.Equal(4, w.hs.hp);

        // The spikes ignore the enemy. The two player touches together leave 2 hit points.
        spikes.SendMessage("OnTriggerEnter2D", Body("Slime", "Enemy"));
        spikes.SendMessage("OnTriggerEnter2D", w.player.GetComponent<Collider2D>());
        spikes.SendMessage("OnTriggerEnter2D", w.player.GetComponent<Collider2D>());
        Assert.Equal(2, w.hs.hp);
    }

    [Fact]
    public void SpikesRiseWhileThePlayerIsInsideAndLowerOnExit()
    {
        var trap = Add<ProximitySpikeTrap>("Spikes");
        var anim = trap.anim = trap.gameObject.AddComponent<Animator>();
        var player = Body("Player", "Player");

        // Leaving before any entry sets no reset trigger.
        trap.SendMessage("OnTriggerExit2D", player);
        Assert.False(anim.IsTriggerSet("SpikeReset"));
        // An enemy entering does not raise the spikes.
        trap.SendMessage("OnTriggerEnter2D", Body("Slime", "Enemy"));
        Assert.False(anim.IsTriggerSet("SpikeTriggered"));

        trap.SendMessage("OnTriggerEnter2D", player);
        Assert.True(anim.IsTriggerSet("SpikeTriggered"));
        // Once the trigger is cleared, a second entry while the player is still inside must not
        // set it again.
        anim.ResetTrigger("SpikeTriggered");
        trap.SendMessage("OnTriggerEnter2D", player);
        Assert.False(anim.IsTriggerSet("SpikeTriggered"));

        trap.SendMessage("OnTriggerExit2D", player);
        Assert.True(anim.IsTriggerSet("SpikeReset"));
    }

    /// <summary>A bomb trap as its prefab holds it: the trap's box, the hidden bomb and explosion, and its breakable part.</summary>
    static Transform BombPrefab()
    {
        // The root carries the trap script, its box, a sprite and an animator, and the script's
        // fields are wired to these below.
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
        // The bomb, explosion and breakable part are parented to the root, so they spawn and
        // return to the pool with it.
        foreach (var part in new[] { bomb.bomb, bomb.explosion, breakable }) part.transform.parent = root.transform;
        // The bomb and explosion start hidden. The test later sees the explosion shown and the
        // bomb's sprite off.
        bomb.bomb.SetActive(false);
        bomb.explosion.SetActive(false);
        return root.transform;
    }

    [Fact]
    public void BombArmsOnThePlayersTouchExplodesAfterItsWaitAndDespawns()
    {
        var prefab = BombPrefab();
        var trap = PoolBoss.SpawnInPool(prefab, new Vector3(2, 0, 0), Quaternion.identity).GetComponent<BombTrapScript>();
        // The player's touch disables the trap's box and the breakable part's collider and starts
        // the bomb animation.
        trap.SendMessage("OnTriggerEnter2D", Body("Player", "Player"));
        Assert.False(trap.box.enabled);
        Assert.False(trap.ts.breakCollider.enabled);
        Assert.True(trap.bombAnim.IsTriggerSet("BombTrigger"));

        trap.EnableBomb(); // the animation's event
        // The explosion appears between 1.9 s and 2.1 s after EnableBomb.
        StandIn.Run(1.9f);
        Assert.False(trap.explosion.activeSelf);
        StandIn.Run(0.2f);
        Assert.True(trap.explosion.activeSelf);
        Assert.False(trap.bombSR.enabled);
        // The blast collider is live at first and off within 0.6 s.
        Assert.True(trap.explosion.GetComponent<CircleCollider2D>().enabled);
        StandIn.Run(0.6f);
        Assert.False(trap.explosion.GetComponent<CircleCollider2D>().enabled);
        // After 4 more seconds the trap is back in the pool with its animator off.
        StandIn.Run(4f);
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(prefab));
        Assert.False(trap.bombAnim.enabled);

        // Spawned again, it is armed again, and its breakable part can be broken again.
        Assert.Same(trap.transform, PoolBoss.SpawnInPool(prefab, Vector3.zero, Quaternion.identity));
        // Re-enabled when spawned again: the trap's box, animator, bomb sprite and the breakable
        // collider.
        Assert.True(trap.box.enabled && trap.bombAnim.enabled && trap.bombSR.enabled);
        Assert.True(trap.ts.breakCollider.enabled);
    }

    [Fact]
    public void SwordBreaksAPlacedTrapOnceAndReportsTheTrapKill()
    {
        // A GameEvents component is placed on an object tagged Scripts2 before the trap is made.
        new GameObject("Scripts2") { tag = "Scripts2" }.AddComponent<GameEvents>();
        // Instantiated directly, not from the pool. The breakable part is the child under test.
        var trap = Object.Instantiate(BombPrefab()).GetComponentInChildren<TrapBreakableScript>();
        var sword = Add<BoxCollider2D>("Sword", "Weapon");
        int kills = 0;
        System.Action<int, Vector3> count = (id, pos) => kills++;
        GameEvents.trapKilledEvent += count;
        try
        {
            // A player collision leaves the part unbroken.
            trap.SendMessage("OnCollisionEnter2D", new Collision2D(trap.gameObject, Body("Player", "Player").gameObject));
            Assert.True(trap.breakCollider.enabled);
            // Two sword hits: only the first may break it and report a kill.
            trap.SendMessage("OnCollisionEnter2D", new Collision2D(trap.gameObject, sword.gameObject));
            trap.SendMessage("OnCollisionEnter2D", new Collision2D(trap.gameObject, sword.gameObject));
        }
        finally { GameEvents.trapKilledEvent -= count; }
        Assert.Equal(1, kills);
        Assert.False(trap.breakCollider.enabled || trap.sr.enabled);

        // Setup turns the break collider and sprite back on.
        trap.Setup();
        Assert.True(trap.breakCollider.enabled && trap.sr.enabled);
    }

    [Fact]
    public void PlayersBombHurtsTheEnemiesItTouchesByFiveWhileItsBlastIsLive()
    {
        var root = Prefab("PlayerBomb", typeof(UIPlayerBombScript), typeof(CircleCollider2D), typeof(Animator));
        var bomb = root.GetComponent<UIPlayerBombScript>();
        bomb.cir2D = root.GetComponent<CircleCollider2D>();
        bomb.bombAnim = root.GetComponent<Animator>();
        (bomb.bomb = new GameObject("Bomb")).transform.parent = root.transform;
        (bomb.explosion = new GameObject("Blast")).transform.parent = root.transform;
        var enemy = Add<HealthScript>("Knight", "Enemy");
        enemy.gameObject.AddComponent<CircleCollider2D>();
        enemy.hp = 8;
        var player = Add<HealthScript>("Player", "Player");
        player.gameObject.AddComponent<CircleCollider2D>();

        // Spawning through the pool sets the Spawned trigger.
        bomb = PoolBoss.SpawnInPool(root.transform, Vector3.zero, Quaternion.identity).GetComponent<UIPlayerBombScript>();
        Assert.True(bomb.bombAnim.IsTriggerSet("Spawned"));
        // Before the fuse runs out, a touch does no damage.
        StandIn.Run(0.5f);
        Pickups.Enter(bomb, enemy.gameObject);
        Assert.Equal(8, enemy.hp);

        bomb.bombAnim.currentState = "BombLightEnd"; // the fuse animation ran out
        StandIn.Run(0.2f);
        // 0.2 s after the fuse state, the blast is shown and the bomb hidden.
        Assert.True(bomb.explosion.activeSelf && !bomb.bomb.activeSelf);
        // The enemy loses five, 8 → 3. The player's health is expected at 1 after the same blast
        // touches it.
        Pickups.Enter(bomb, enemy.gameObject);
        Pickups.Enter(bomb, player.gameObject);
        Assert.Equal(3, enemy.hp);
        Assert.Equal(1, player.hp);
        // The blast collider is off within 0.6 s of the blast, and the object is inactive within a
        // further second.
        StandIn.Run(0.4f);
        Assert.False(bomb.cir2D.enabled);
        StandIn.Run(1f);
        Assert.False(bomb.gameObject.activeSelf);
    }
}

public class NoticeTests : Scene
{
    [Fact]
    public void PickingUpCoinsAndScoreShowsTheirNotices()
    {
        var w = Pickups.World();
        var notices = Pickups.Notices(w);
        Tutorial.inTutorial = true; // a tutorial coin is worth 100
        // The doubler is on during the pickups and turned off again in finally.
        CoinDoublerScript.engaged = true;
        try
        {
            var coin = PoolBoss.SpawnInPool(Pickups.Drop<CoinPickup>(out _), Vector3.right, Quaternion.identity).GetComponentInChildren<CoinPickup>();
            var score = PoolBoss.SpawnInPool(Pickups.Drop<PickupScore>(out _), Vector3.left, Quaternion.identity).GetComponentInChildren<PickupScore>();
            StandIn.Run(0.6f);
            Pickups.Enter(coin, w.player);
            Pickups.Enter(score, w.player);
            StandIn.Run(0.6f);
        }
        finally { CoinDoublerScript.engaged = false; }
        // LargeLabel is one of the size labels inside the GoldNotice built by Notices.
        var large = GameObject.Find("LargeLabel").GetComponent<dfLabel>();
        Assert.Equal("+100", large.Text);
        // With the doubler engaged, the large label and its 2x child are both expected to show,
        // and the small size label stays hidden.
        Assert.True(large.IsVisible && large.transform.GetChild(0).GetComponent<dfLabel>().IsVisible);
        Assert.False(GameObject.Find("SmallLabel").GetComponent<dfLabel>().IsVisible);
        Assert.True(notices.labelSmall.IsVisible);
        // The small combo label shows the picked-up score.
        Assert.Equal("100", notices.labelSmall.Text);
    }

    [Fact]
    public void CombosClimbTheTiersAtTheLastKillsPlaceMarkTheQuestsAndEndWhenIdle()
    {
        var w = Pickups.World();
        var n = Pickups.Notices(w);
        // 250 lands in the first tier: the small label shows and the metal one does not.
        w.events.ScoreChanged(250);
        Assert.True(n.labelSmall.IsVisible && !n.labelMetal.IsVisible);
        // 250 + 400 = 650 moves to the metal tier and hides the small label.
        w.events.ScoreChanged(400);
        Assert.Equal("650", n.labelMetal.Text);
        Assert.True(n.labelMetal.IsVisible && !n.labelSmall.IsVisible);
        // A trap kill at (3, 2, 0) comes just before the next score, so that position becomes the
        // label's place.
        w.events.TrapKilled(1, new Vector3(3, 2, 0));
        // 650 + 2400 = 3050 reaches the red tier. The campaign combo quest is marked and the
        // endless one is not.
        w.events.ScoreChanged(2400);
        Assert.Equal("3050", n.labelRed.Text);
        Assert.True(n.labelRed.IsVisible && w.qcl.comboQuestCampaignDone && !w.qcl.comboQuestEndlessDone);
        var manager = GameObject.FindGameObjectWithTag("UIManager").GetComponent<dfGUIManager>();
        // The root label sits at the kill's world position plus n.offset, taken to screen and then
        // to GUI coordinates.
        Assert.Equal((Vector3)manager.ScreenToGui(Camera.main.WorldToScreenPoint(new Vector3(3, 2, 0) + n.offset)), n.rootLabel.RelativePosition);

        StandIn.Run(2.5f);
        w.events.ScoreChanged(10); // a kill inside the window keeps the combo going
        // The label is still red 2.5 s after the last score, and all tier labels are hidden 3.5 s
        // after it. So the idle end falls between the two.
        StandIn.Run(2.5f);
        Assert.True(n.labelRed.IsVisible);
        StandIn.Run(1f);
        Assert.False(n.labelSmall.IsVisible || n.labelMetal.IsVisible || n.labelRed.IsVisible);

        AppOptions.endless = true; // endless counts kills
        // Ten scores of 1 make 10 either way. A 10 rather than 3060 shows the combo restarted
        // after the idle end, and it marks the endless quest.
        for (int i = 0; i < 10; i++) w.events.ScoreChanged(1);
        Assert.Equal("10", n.labelRed.Text);
        Assert.True(w.qcl.comboQuestEndlessDone);
    }
}

public class StoreTalkTests : Scene
{
    [Fact]
    public void TalkCallsTheWalkingKeeperUnlessItsSoundsAreOff()
    {
        // A plain started world, without the pickup wiring from Pickups.World.
        var w = new PlayWorld().Start();
        var prefab = StoreTests.Keeper<OldManStore>("OldMan");
        prefab.GetComponent<storeTrigger>().oms = prefab.GetComponent<OldManStore>();
        var talk = prefab.AddComponent<TalkSounds>();
        talk.oldManStore = prefab.GetComponent<OldManStore>();
        // Sounds are off in the prefab, so the spawned keeper's TalkSounds starts with them off.
        talk.disableSounds = true;
        var keeper = PoolBoss.SpawnInPool(prefab.transform, new Vector3(0, 6, -1), Quaternion.identity).GetComponent<OldManStore>();
        // The keeper's walk target is the spawner's first forest store end.
        keeper.targetMod.target = w.spawner.forestStoreEnds[0];
        talk = keeper.GetComponent<TalkSounds>();
        StandIn.Run(0.5f);
        // callPlayed is private, so it is read by reflection as an instance non-public field.
        var callPlayed = typeof(OldManStore).GetField("callPlayed", BindingFlags.Instance | BindingFlags.NonPublic);
        talk.CallSounds(); // the talk animation's event
        // With sounds off the call is not played.
        Assert.False((bool)callPlayed.GetValue(keeper));
        talk.disableSounds = false;
        talk.CallSounds();
        Assert.True((bool)callPlayed.GetValue(keeper));
    }

    [Fact]
    public void TheTrapKeepersTriggerOpensTheStoreOnce()
    {
        var w = new PlayWorld().Start();
        // A TrapCamPoint-tagged object with StorePoint and PlayerPoint children is made before the
        // keeper spawns.
        var camPoint = new GameObject("TrapCam") { tag = "TrapCamPoint" }.transform;
        foreach (var point in new[] { "StorePoint", "PlayerPoint" }) new GameObject(point).transform.parent = camPoint;
        // The stored TrapsScenePlayed value is set to 1 before the keeper is made.
        SPrefs.SetInt("TrapsScenePlayed", 1);
        var prefab = StoreTests.Keeper<OldManStoreTraps>("TrapMan");
        Object.Destroy(prefab.GetComponent<storeTrigger>()); // this keeper has the trap store's own trigger
        // Object.Destroy takes effect only after the current frame, so one step lets the old
        // trigger go before the new one is added.
        StandIn.Step(0.02f);
        var st = prefab.AddComponent<storeTriggerTraps>();
        st.oms = prefab.GetComponent<OldManStoreTraps>();
        st.trigger = prefab.GetComponent<CircleCollider2D>();
        // The spawned keeper's trigger is used from here on, not the prefab's.
        st = PoolBoss.SpawnInPool(prefab.transform, new Vector3(0, 5, -1), Quaternion.identity).GetComponent<storeTriggerTraps>();
        StandIn.Run(0.5f);

        // The first touch opens the store, marks it visited, disables the trigger collider and
        // hides the stick.
        Pickups.Enter(st, w.player);
        Assert.True(StoreScript.storeActive && w.store.storePanel.IsVisible && st.oms.bStoreVisited);
        Assert.False(st.trigger.enabled || w.gm.stick.activeSelf);
        // The trigger collider is now off, so Pickups.Enter sends nothing and the store cannot
        // open twice.
        Pickups.Enter(st, w.player);
        StandIn.Run(0.6f);
        // 0.6 s later the next wave is flagged and the stick is shown again.
        Assert.True(st.nextWave && w.gm.stick.activeSelf);
    }
}

public class SimplerHitTests : Scene
{
    [Fact]
    public void WeaponAndDirectHitsHurtStunAndPushUnlessInvulnerable()
    {
        var sword = Add<BoxCollider2D>("Sword", "Weapon");
        sword.transform.position = new Vector3(0, 1, 0);
        var ws = sword.gameObject.AddComponent<WeaponStats>();
        // Equal minimum and maximum fix each sword hit at 2 damage.
        ws.minDamage = ws.maxDamage = 2;
        ws.stunDuration = 0.5f;
        var enemy = new GameObject("Knight") { tag = "Enemy" };
        enemy.AddComponent<CircleCollider2D>();
        var body = enemy.AddComponent<Rigidbody2D>();
        var logic = enemy.AddComponent<AILogic>();
        var patrol = enemy.AddComponent<CountingState>();
        var hit = enemy.AddComponent<CountingState>();
        logic.stateTransitionTable = new AITransitionTable();
        logic.stateTransitionTable.AddState(0, patrol);
        logic.eventTransitionTable = new AITransitionTable();
        logic.eventTransitionTable.AddState((int)AILogic.AIComponentState.Hit, hit);
        // Entering state 0 counts the patrol state's first entry.
        logic.SwitchToState(0);
        var mod = enemy.AddComponent<AttackableModBackup>();
        mod.healthMod = enemy.AddComponent<HealthMod>();
        mod.healthMod.currentHealth = 10;
        mod.logic = logic;
        // Each counted sword hit should spawn one copy of this effect.
        mod.hitFX = Prefab("HitFX");

        StandIn.Run(0.2f);
        // Two sword collisions in a row: 10 → 8 shows only one counted, with one Hit state entry
        // and one effect.
        enemy.SendMessage("OnCollisionEnter2D", new Collision2D(enemy, sword.gameObject));
        enemy.SendMessage("OnCollisionEnter2D", new Collision2D(enemy, sword.gameObject));
        Assert.Equal(8f, mod.healthMod.currentHealth);
        Assert.True(mod.stunned && hit.entered == 1);
        Assert.Equal(1, PoolBoss.PrefabSpawnedCount(mod.hitFX.transform));
        StandIn.Step(0.02f);
        // The sword is one unit above the enemy, so the push is downward.
        Assert.True(body.velocity.y < 0f);
        StandIn.Run(0.3f);
        // The push is stopped 0.32 s after the hit.
        Assert.Equal(Vector2.zero, body.velocity);
        StandIn.Run(0.3f);
        // The stun ends within 0.62 s, and patrol has been entered a second time.
        Assert.False(mod.stunned);
        Assert.Equal(2, patrol.entered);

        // A direct hit costs 3, 10 → ... 8 → 5.
        mod.RegisterHit(3, 0.1f);
        Assert.Equal(5f, mod.healthMod.currentHealth);
        // For one second neither direct nor sword hits cost health.
        mod.GoInvulnerableForSeconds(1f);
        mod.RegisterHit(3, 0.1f);
        enemy.SendMessage("OnCollisionEnter2D", new Collision2D(enemy, sword.gameObject));
        Assert.Equal(5f, mod.healthMod.currentHealth);
        StandIn.Run(1.1f);
        mod.RegisterHit(3, 0.1f);
        // After 1.1 s the invulnerability is over: 5 → 2.
        Assert.Equal(2f, mod.healthMod.currentHealth);

        // A sword hit during a stun restarts it: the earlier stun's end does not let the enemy go.
        StandIn.Run(0.2f);
        enemy.SendMessage("OnCollisionEnter2D", new Collision2D(enemy, sword.gameObject));
        StandIn.Run(0.2f);
        // The first hit comes at t and the second at t + 0.2. At t + 0.6 the first hit's 0.5 s
        // stun has run out but the enemy is still stunned; at t + 0.8 the second's stun has ended
        // too.
        enemy.SendMessage("OnCollisionEnter2D", new Collision2D(enemy, sword.gameObject));
        StandIn.Run(0.4f);
        Assert.True(mod.stunned);
        StandIn.Run(0.2f);
        Assert.False(mod.stunned);
    }
}

public class CinemaSlimeTests : Scene
{
    [Fact]
    public void CutsceneSlimeJumpsBetweenItsTargetsAndTheOldManUntilItDies()
    {
        var slime = new GameObject("CinemaSlime");
        // The object stays inactive while it is wired, so its scripts first run with all fields
        // set when it is activated.
        slime.SetActive(false);
        slime.AddComponent<CircleCollider2D>();
        var hs = slime.AddComponent<HealthScript>();
        hs.maxHP = 3;
        var cs = slime.AddComponent<CinemaSlime2>();
        cs.anim = slime.AddComponent<Animator>();
        cs.damageScript = slime.AddComponent<Damage>();
        Transform Spot(float x, float y) { var t = new GameObject("Spot").transform; t.position = new Vector3(x, y, 0); return t; }
        cs.slimeTarget2 = new[] { Spot(3, 0), Spot(-3, 1) };
        cs.oldManPos = Spot(0, 4);
        slime.SetActive(true);

        var nearest = new float[3];
        for (int i = 0; i < 3; i++) nearest[i] = float.MaxValue;
        // Ten seconds at 60 steps per second, keeping the slime's nearest distance to each target
        // and to the old man's spot. Each must come within 0.3.
        for (float t = 0; t < 10f; t += 1f / 60f)
        {
            StandIn.Step(1f / 60f);
            var spots = new[] { cs.slimeTarget2[0], cs.slimeTarget2[1], cs.oldManPos };
            for (int i = 0; i < 3; i++) nearest[i] = Mathf.Min(nearest[i], Vector3.Distance(slime.transform.position, spots[i].position));
        }
        Assert.All(nearest, d => Assert.True(d < 0.3f));

        // One damage of three maximum hit points.
        cs.damageScript.ReceiveDamage(1);
        StandIn.Step(1f / 60f);
        Vector3 stopped = slime.transform.position;
        Assert.True(cs.anim.IsTriggerSet("Hit"));
        StandIn.Run(1f);
        // The slime stays put for the first second after the hit and is moving again within three.
        Assert.Equal(stopped, slime.transform.position);
        // After the hit's pause it jumps on again.
        StandIn.Run(2f);
        Assert.NotEqual(stopped, slime.transform.position);

        // The remaining two damage kill it. Within 0.5 s it is dead with its collider off but
        // still active, and by 1.1 s it is inactive.
        cs.damageScript.ReceiveDamage(2);
        StandIn.Run(0.5f);
        Assert.True(hs.dead && !slime.GetComponent<CircleCollider2D>().enabled);
        Assert.True(slime.activeSelf);
        StandIn.Run(0.6f);
        Assert.False(slime.activeSelf);
    }
}
