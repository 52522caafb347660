/*
 * Drives the three enemy kinds through their behaviour in a built scene. EnemyField sets up the
 * shared managers, the player and the hand-wired prefabs. Each test spawns enemies from PoolBoss,
 * runs frames and checks their state, speed, velocity or components. The current state is read by
 * reflection from AILogic's private currentState and compared by type name. Deaths show up as the
 * monsterKilled id kept in killed, and pooled respawns are checked with Assert.Same.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The enemies' field as the start builds it: the player in the middle of the game field, the
/// managers the enemies look up, and the knight, ranged knight and wizard prefabs wired as the
/// Inspector does; the enemies come out of the pool as the spawner takes them.
/// </summary>
public abstract class EnemyField : Scene
{
    protected readonly GameObject player;
    protected readonly ProjBoss projBoss;
    protected readonly GameEvents events;
    protected readonly Transform coin, shot;
    /// <summary>
    /// Holds the id passed by the last monsterKilled event. xUnit builds a new class instance for
    /// each test, so the field starts at 0 in every test.
    /// </summary>
    protected int killed;

    protected EnemyField()
    {
        EnemySpawner.okToEngage = true;
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // The teleport area spans x -8 to 8 and y -5 to 5. The patrol test checks that patrol
        // points land inside this same rectangle, and WideField replaces it.
        new GameObject("GameField") { tag = "GameField" }.AddComponent<WizardTeleportArea>().teleportArea = new Rect(-8, -5, 16, 10);
        // GameEvents, GameplayManager and ProjBoss share one object tagged "Scripts2". The
        // ProjBoss reference is kept so that tests can read activeProjectiles and set
        // maxProjectiles.
        var scripts2 = new GameObject("Scripts2") { tag = "Scripts2" };
        events = scripts2.AddComponent<GameEvents>();
        scripts2.AddComponent<GameplayManager>();
        projBoss = scripts2.AddComponent<ProjBoss>();
        player = new GameObject("Player") { tag = "Player" };
        var hm = player.AddComponent<HealthMod>();
        // The player has 6 health. The wizard test sets it to 0 and back to 6 to switch the player
        // between dead and alive.
        hm.maxHealth = hm.currentHealth = 6;
        coin = Prefab("Coin").transform;
        // The shot prefab gets a Rigidbody2D because the volley test reads each shot's velocity.
        shot = Prefab("Shot", typeof(Rigidbody2D)).transform;
        // Keeps the kill id. In the tests below the knight reports 5, the ranged knight 6 and the
        // wizard 7.
        GameEvents.monsterKilled += (id, t) => killed = id;
    }

    /// <summary>
    /// Reads AILogic's non-public currentState and returns the name of its runtime type, such as
    /// "KnightPursueState". The ?. gives null when no state is set. Renaming a state class breaks
    /// the string comparisons in the tests.
    /// </summary>
    protected static string State(Component enemy) =>
        typeof(AILogic).GetField("currentState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(enemy.GetComponent<AILogic>())?.GetType().Name;

    /// <summary>Runs frames until the condition holds (true) or the time is up (false); the ranged knight's Shoot clip sends FireShot, as its animation event does.</summary>
    static readonly System.Collections.Generic.HashSet<Animator> shooting = new System.Collections.Generic.HashSet<Animator>();

    protected static bool RunUntil(Func<bool> done, float seconds = 10f)
    {
        // The loop steps 1/60 s at a time, so the default 10 s is about 600 frames, and the
        // condition is tested before each step.
        for (float t = 0; t < seconds; t += 1f / 60f)
        {
            if (done()) return true;
            // Only active ranged knights are polled. The list is copied first, so a FireShot that
            // spawns objects does not change the sequence being walked. An animator joins shooting
            // when its Shoot integer turns positive, which fires once, and leaves when the integer
            // drops to 0 or below, so each rise fires exactly one shot.
            foreach (var k in StandIn.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<KnightRangedAttackState>()).Where(k => k != null).ToList())
                if (k.anim.GetInteger("Shoot") <= 0) shooting.Remove(k.anim);
                else if (shooting.Add(k.anim)) k.FireShot();
            StandIn.Step(1f / 60f);
        }
        // One last check after the final step, so a condition met on the last frame still returns
        // true.
        return done();
    }

    /// <summary>A wall on the layer that blocks sight, or, for a cage, low walls that do not.</summary>
    protected static GameObject Wall(float x, float y, float w, float h, int layer = 8)
    {
        // Uses layer 8 by default; Cage passes 0.
        var wall = new GameObject("Wall") { layer = layer };
        wall.transform.position = new Vector3(x, y, 0);
        // The box is w by h, centred on (x, y).
        wall.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
        return wall;
    }

    /// <summary>Boxes a spot in with low walls, leaving a body there a quarter unit of room each way.</summary>
    protected static void Cage(float x, float y)
    {
        // For Cage(-3, 0), the upright walls at x -4 and -2 are 0.5 wide and 3 tall, leaving open
        // space from -3.75 to -2.25. The flat walls at y -1 and 1 close the box the same way.
        Wall(x - 1, y, 0.5f, 3, 0); Wall(x + 1, y, 0.5f, 3, 0); Wall(x, y - 1, 3, 0.5f, 0); Wall(x, y + 1, 3, 0.5f, 0);
    }

    /// <summary>
    /// Spawns from the pool at (x, y, 0) with no rotation. Spawning the same prefab after a death
    /// returns the same instance, which the respawn tests check with Assert.Same.
    /// </summary>
    protected static T Spawn<T>(GameObject prefab, float x, float y) where T : Component =>
        PoolBoss.SpawnInPool(prefab.transform, new Vector3(x, y, 0), Quaternion.identity).GetComponent<T>();

    /// <summary>
    /// Builds the parts all three enemies share. hp becomes HealthMod.maxHealth and attackDistance
    /// becomes AttackMod.attackModeDistance. Each death drops one coin, and only walkers get
    /// AIPathing and PathFindMod. With spriteChild set, the SpriteRenderer sits on a child named
    /// "Sprite"; otherwise it is on the root. The "Shadow" child is later found by name in the
    /// prefab methods.
    /// </summary>
    GameObject Body(string name, float hp, float attackDistance, bool walks, bool spriteChild = false)
    {
        var go = Prefab(name, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(Animator), typeof(EnemySounds), typeof(HealthMod), typeof(TargetMod),
            typeof(AttackMod), typeof(LineOfSightMod), typeof(AILogic), typeof(HitByAbility), typeof(DeathSpawn), typeof(FlipArt));
        go.tag = "Enemy";
        var sr = (spriteChild ? Child("Sprite", go) : go).AddComponent<SpriteRenderer>();
        go.GetComponent<FlipArt>().art = sr;
        go.GetComponent<HealthMod>().maxHealth = hp;
        go.GetComponent<AttackMod>().attackModeDistance = attackDistance;
        go.GetComponent<DeathSpawn>().drops = new[] { coin };
        if (walks) { go.AddComponent<AIPathing>(); go.AddComponent<PathFindMod>(); }
        var a = go.AddComponent<AttackableMod>();
        a.healthMod = a.healthScript = go.GetComponent<HealthMod>();
        a.logic = go.GetComponent<AILogic>(); a.aipath = go.GetComponent<PathFindMod>(); a.anim = go.GetComponent<Animator>();
        // One "HitFX" prefab serves for both hit effects.
        a.sr = sr; a.flip = go.GetComponent<FlipArt>(); a.owner = go; a.hitFX = a.invulnHitFX = Prefab("HitFX");
        Child("Shadow", go).AddComponent<SpriteRenderer>();
        return go;
    }

    protected GameObject KnightPrefab()
    {
        // The knight has 2 health, enters attack mode at 9 units, and walks.
        var go = Body("Knight", 2, 9f, true);
        var k = go.AddComponent<Knight>();
        Wire(k, go);
        k.shadow = go.transform.Find("Shadow").gameObject; k.attackableMod = go.GetComponent<AttackableMod>(); k.spawnFX = Prefab("FX").transform;
        // One disabled breaker collider is shared by the attack state (breakerCir) and the pursue
        // state (spawnBreaker). The breaker tests watch this single collider turn on and off.
        var breaker = Child("Breaker", go).AddComponent<CircleCollider2D>();
        breaker.enabled = false;
        k.attackState = go.AddComponent<KnightAttackState>();
        k.attackState.owner = k; k.attackState.anim = k.anim; k.attackState.aiPath = k.aiPath; k.attackState.flip = go.GetComponent<FlipArt>();
        k.attackState.breakerCir = breaker; k.attackState.dashFX = Child("DashFX", go);
        k.attackState.dashFX.SetActive(false);
        k.patrolState = go.AddComponent<KnightPatrolState>();
        // The patrol target is its own pooled prefab. The patrol test checks that it is despawned,
        // with a count of 0, once the knight spots the player.
        k.patrolState.owner = k; k.patrolState.anim = k.anim; k.patrolState.aiPath = k.aiPath; k.patrolState.targetObj = Prefab("PatrolPoint").transform;
        k.pursueState = go.AddComponent<KnightPursueState>();
        k.pursueState.owner = k; k.pursueState.spawnBreaker = breaker;
        (k.searchState = go.AddComponent<KnightSearchState>()).owner = k;
        (k.gotHitState = go.AddComponent<KnightGotHitState>()).owner = k;
        var die = k.dieState = go.AddComponent<KnightDieState>();
        die.spritePivot = go.transform; die.deathFX = Prefab("DeathFX").transform; die.cir2d = k.cir2d; die.anim = k.anim; die.sr = k.sr;
        die.healthMod = k.healthMod; die.shadow = k.shadow; die.ds = go.GetComponent<DeathSpawn>();
        return go;
    }

    protected GameObject RangedPrefab()
    {
        // The ranged knight has 2 health, enters attack mode at 25 units, and walks.
        var go = Body("RangedKnight", 2, 25f, true);
        var k = go.AddComponent<KnightRanged>();
        Wire(k, go);
        k.healthscript = k.healthMod; k.shadow = go.transform.Find("Shadow").gameObject; k.spawnFX = Prefab("FX").transform;
        k.paletteTexs = new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
        // One "RetreatPoint" prefab is the target of the patrol, attack and escape states alike,
        // which is why the tests spot a retreat by the target's name.
        var spot = Prefab("RetreatPoint").transform;
        var flip = go.GetComponent<FlipArt>();
        var atk = k.attackState = go.AddComponent<KnightRangedAttackState>();
        atk.owner = k; atk.anim = k.anim; atk.aiPath = k.aiPath; atk.flip = flip; atk.targetObj = spot; atk.dashFX = Child("DashFX", go);
        atk.fireProjectileMod = go.AddComponent<FireProjectileMod>();
        atk.fireProjectileMod.projectile = shot;
        atk.spawnBreaker = Child("Breaker", go).AddComponent<CircleCollider2D>();
        atk.spawnBreaker.enabled = false;
        // Three shots per volley match the activeProjectiles == 3 check. The retreat distances of
        // 3 to 8 match the InRange checks in the boxed-in tests.
        atk.totalShots = 3; atk.shotTimer = 0.5f; atk.setupTime = 1f; atk.maxRetreatDistance = 8f; atk.minRetreatDistance = 3f;
        k.patrolState = go.AddComponent<KnightRangedPatrolState>();
        k.patrolState.owner = k; k.patrolState.anim = k.anim; k.patrolState.aiPath = k.aiPath; k.patrolState.targetObj = spot;
        (k.pursueState = go.AddComponent<KnightRangedPursueState>()).owner = k;
        (k.searchState = go.AddComponent<KnightRangedSearchState>()).owner = k;
        k.gotHitState = go.AddComponent<KnightRangedGotHitState>();
        // The got-hit state's aiPath takes the PathFindMod, not the AIPathing that the other
        // states get.
        k.gotHitState.owner = k; k.gotHitState.aiPath = k.pathFindMod; k.gotHitState.flip = flip;
        var esc = k.escapeState = go.AddComponent<KnightRangedEscapeState>();
        esc.owner = k; esc.attackable = go.GetComponent<AttackableMod>(); esc.attackState = atk; esc.aiPath = k.aiPath; esc.flip = flip; esc.targetObj = spot;
        var die = k.dieState = go.AddComponent<KnightRangedDieState>();
        die.aiPath = k.aiPath; die.pathFindMod = k.pathFindMod; die.spritePivot = go.transform; die.deathFX = Prefab("DeathFX").transform; die.cir2d = k.cir2d;
        die.anim = k.anim; die.sr = k.sr; die.healthMod = k.healthMod; die.shadow = k.shadow; die.attackstate = atk; die.ds = go.GetComponent<DeathSpawn>();
        return go;
    }

    protected GameObject WizardPrefab()
    {
        // The wizard has 2 health, enters attack mode at 36 units, and has no pathing. Its sprite
        // sits on the "Sprite" child, whose object the teleport tests watch being hidden and shown
        // again.
        var go = Body("Wizard", 2, 36f, false, true);
        var w = go.AddComponent<TeleportingWizard>();
        w.sr = go.transform.Find("Sprite").GetComponent<SpriteRenderer>(); w.spriteObj = w.sr.gameObject; w.shadow = go.transform.Find("Shadow").gameObject;
        w.anim = go.GetComponent<Animator>(); w.cir2d = go.GetComponent<CircleCollider2D>(); w.spawnFX = Prefab("FX").transform;
        w.healthMod = w.healthscript = go.GetComponent<HealthMod>(); w.attackMod = go.GetComponent<AttackMod>(); w.targetMod = go.GetComponent<TargetMod>();
        w.losMod = go.GetComponent<LineOfSightMod>(); w.logic = go.GetComponent<AILogic>();
        w.paletteTexs = new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
        var atk = w.attackState = go.AddComponent<TeleportingWizardAttackState>();
        atk.owner = w; atk.anim = w.anim; atk.fireProjectileMod = go.AddComponent<FireProjectileMod>();
        atk.fireProjectileMod.projectile = shot;
        var tele = w.teleportState = go.AddComponent<TeleportingWizardTeleportState>();
        tele.owner = w; tele.sprite = w.sr; tele.shadow = w.shadow; tele.teleFX = Prefab("FX").transform; tele.anim = w.anim; tele.attackState = atk;
        (w.searchState = go.AddComponent<TeleportingWizardSearchState>()).owner = w;
        (w.gotHitState = go.AddComponent<TeleportingWizardGotHitState>()).owner = w;
        var die = w.dieState = go.AddComponent<TeleportingWizardDieState>();
        die.spritePivot = go.transform; die.anim = w.anim; die.cir2d = w.cir2d; die.deathFX = Prefab("DeathFX").transform; die.sr = w.sr;
        die.shadowSR = w.shadow.GetComponent<SpriteRenderer>(); die.ds = go.GetComponent<DeathSpawn>();
        return go;
    }

    /// <summary>
    /// dynamic lets one method wire both Knight and KnightRanged by field name. A misspelt or
    /// missing field fails only at run time, with a binder exception.
    /// </summary>
    static void Wire(dynamic k, GameObject go)
    {
        k.healthMod = go.GetComponent<HealthMod>(); k.attackMod = go.GetComponent<AttackMod>(); k.targetMod = go.GetComponent<TargetMod>();
        k.losMod = go.GetComponent<LineOfSightMod>(); k.pathFindMod = go.GetComponent<PathFindMod>(); k.logic = go.GetComponent<AILogic>();
        k.sr = go.GetComponent<SpriteRenderer>(); k.anim = go.GetComponent<Animator>(); k.cir2d = go.GetComponent<CircleCollider2D>(); k.aiPath = go.GetComponent<AIPathing>();
    }

    static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local position at zero, so the child sits on the
        // parent's origin.
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}

public class EnemyTests : EnemyField
{
    [Fact]
    public void KnightPursuesWindsUpDashesBouncesBackIsStunnedDiesAndComesBack()
    {
        var prefab = KnightPrefab();
        // The player stays at the origin, so the knight starts 6 units to its left.
        var k = Spawn<Knight>(prefab, -6, 0);
        var rb = k.GetComponent<Rigidbody2D>();
        StandIn.Run(0.5f);
        Assert.Equal("KnightPursueState", State(k));
        Assert.True(k.transform.position.x > -5.5f);
        Assert.True(RunUntil(() => State(k) == "KnightAttackState"));
        StandIn.Run(0.5f);
        // During the wind-up the knight holds still: attacking is set and its velocity is zero.
        Assert.True(k.attackState.attacking);
        Assert.Equal(Vector2.zero, rb.velocity);
        // The player walks off during the wind-up: the knight walks after it and winds up again.
        player.transform.position = new Vector3(3, 0, 0);
        Assert.True(RunUntil(() => State(k) == "KnightPursueState", 1f));
        Assert.True(RunUntil(() => State(k) == "KnightAttackState", 3f));
        // The dash shows as an x velocity above 5 while the knight is invulnerable. The bounce
        // back shows as an x velocity below -3 once it is vulnerable again.
        Assert.True(RunUntil(() => rb.velocity.x > 5f));
        Assert.True(k.attackableMod.Invulnerable);
        Assert.True(RunUntil(() => rb.velocity.x < -3f));
        Assert.False(k.attackableMod.Invulnerable);

        // Two hits of 1 against 2 health. The first stuns for 0.5 s and the state has moved on
        // after 0.6 s; the second kills. Within 1.2 s the body is despawned, the kill id is 5 and
        // one coin is out.
        k.attackableMod.RegisterHit(1, 0.5f);
        Assert.Equal("KnightGotHitState", State(k));
        StandIn.Run(0.6f);
        Assert.NotEqual("KnightGotHitState", State(k));
        k.attackableMod.RegisterHit(1, 0.5f);
        StandIn.Run(0.1f);
        Assert.Equal("KnightDieState", State(k));
        StandIn.Run(1.2f);
        Assert.False(k.gameObject.activeSelf);
        Assert.Equal(5, killed);
        Assert.Equal(1, PoolBoss.PrefabSpawnedCount(coin));

        // Its second life from the pool, with the player 19 units off, beyond its pursuit range (16).
        player.transform.position = new Vector3(12, 0, 0);
        // The same pooled instance comes back and starts in patrol, then walks more than 0.3 units
        // from its spawn point within half a second.
        Assert.Same(k, Spawn<Knight>(prefab, -7, 0));
        StandIn.Step(1f / 60f);
        Assert.Equal("KnightPatrolState", State(k));
        StandIn.Run(0.5f);
        Assert.True(Vector3.Distance(k.transform.position, new Vector3(-7, 0, 0)) > 0.3f);
    }

    [Fact]
    public void RangedKnightPursuesFiresAVolleyRetreatsIsStunnedAndDies()
    {
        var k = Spawn<KnightRanged>(RangedPrefab(), -7, 0);
        // Starting at x -7, the ranged knight must close in past x -6 before it attacks.
        Assert.True(RunUntil(() => State(k) == "KnightRangedAttackState"));
        Assert.True(k.transform.position.x > -6f);
        // All three shots are active at once, and every active shot moves right, toward the
        // player, faster than 3 units per second.
        Assert.True(RunUntil(() => projBoss.activeProjectiles == 3));
        Assert.All(StandIn.Objects.Where(g => g.activeInHierarchy && g.name == "Shot"), s => Assert.True(s.GetComponent<Rigidbody2D>().velocity.x > 3f));
        // The retreat runs at speed 10 toward the RetreatPoint. Afterwards the target returns to
        // the player at speed 2.
        Assert.True(RunUntil(() => k.targetMod.target.name == "RetreatPoint"));
        Assert.Equal(10f, k.aiPath.speed);
        Assert.True(RunUntil(() => k.targetMod.target == player.transform && k.aiPath.speed == 2f));

        // The first hit stuns and the second takes the last of its 2 health. The kill id 6 and a
        // single coin follow within 2 s.
        k.GetComponent<AttackableMod>().RegisterHit(1, 0.5f);
        Assert.Equal("KnightRangedGotHitState", State(k));
        Assert.True(k.GetComponent<AttackableMod>().stunned);
        k.GetComponent<AttackableMod>().RegisterHit(1, 0.5f);
        Assert.True(RunUntil(() => !k.gameObject.activeSelf, 2f));
        Assert.Equal(6, killed);
        Assert.Equal(1, PoolBoss.PrefabSpawnedCount(coin));
    }

    [Fact]
    public void WizardTeleportsOnlyToFreeSpotsCastsIsStunnedDiesAndComesBack()
    {
        // The wall covers x -8 to 0 and y -5 to 5, the left half of the teleport area, on the
        // sight-blocking layer 8.
        var wall = new GameObject("Wall") { layer = 8 };
        wall.transform.position = new Vector3(-4, 0, 0);
        wall.AddComponent<BoxCollider2D>().size = new Vector2(8, 10);
        var prefab = WizardPrefab();
        var w = Spawn<TeleportingWizard>(prefab, 5, 3);
        Assert.True(RunUntil(() => State(w) == "TeleportingWizardTeleportState", 1.5f));
        var seen = new System.Collections.Generic.HashSet<Vector3>();
        bool cast = false;
        // The condition always returns false, so this runs the full 20 s. It records every
        // position the wizard takes and whether any projectile was ever active.
        RunUntil(() => { seen.Add(w.transform.position); cast |= projBoss.activeProjectiles > 0; return false; }, 20f);
        Assert.True(seen.Count > 3);
        // Every recorded spot lies right of x 0.4, clear of the wall.
        Assert.All(seen, p => Assert.True(p.x > 0.4f));
        Assert.True(cast);

        // The same two-hit sequence as the knight: a stun that ends within 0.6 s, then death
        // within 2 s with kill id 7.
        w.GetComponent<AttackableMod>().RegisterHit(1, 0.5f);
        Assert.Equal("TeleportingWizardGotHitState", State(w));
        StandIn.Run(0.6f);
        Assert.NotEqual("TeleportingWizardGotHitState", State(w));
        w.GetComponent<AttackableMod>().RegisterHit(1, 0.5f);
        Assert.True(RunUntil(() => !w.gameObject.activeSelf, 2f));
        Assert.Equal(7, killed);

        // Its second life from the pool, at full health.
        killed = 0;
        // killed was reset above, so the checks below show that the second life sends no kill
        // event and still has its full 2 health after 2 s.
        Assert.Same(w, Spawn<TeleportingWizard>(prefab, 5, 3));
        Assert.True(RunUntil(() => State(w) == "TeleportingWizardTeleportState", 1.5f));
        StandIn.Run(2f);
        Assert.Equal(2, w.healthMod.currentHealth);
        Assert.Equal(0, killed);
    }

    [Fact]
    public void ASwordHitRestartsOnlyTheStunOfTheEnemyItHits()
    {
        var prefab = KnightPrefab();
        // Health 3 on the prefab, so the two hits on a leave it alive.
        prefab.GetComponent<HealthMod>().maxHealth = 3;
        var a = Spawn<AttackableMod>(prefab, -6, 2);
        var b = Spawn<AttackableMod>(prefab, -6, -2);
        var sword = new GameObject("Sword") { tag = "Weapon" };
        sword.AddComponent<CircleCollider2D>();
        sword.AddComponent<WeaponStats>().hitEffect = Prefab("SwordHit").transform;
        StandIn.Run(0.2f);
        // Hit times: b at 0.2 s, a at 0.2 s and again at 0.4 s. At 0.8 s, b was hit once, 0.6 s
        // earlier, and must be out of its stun even though a was hit later.
        b.SendMessage("OnCollisionEnter2D", new Collision2D(b.gameObject, sword));
        a.SendMessage("OnCollisionEnter2D", new Collision2D(a.gameObject, sword));
        StandIn.Run(0.2f);
        a.SendMessage("OnCollisionEnter2D", new Collision2D(a.gameObject, sword));
        Assert.True(a.stunned && b.stunned);
        StandIn.Run(0.4f);
        Assert.False(b.stunned);
        Assert.NotEqual("KnightGotHitState", State(b));
    }

    [Fact]
    public void WizardLosingItsTargetWhileHiddenInATeleportIsShownAgain()
    {
        var w = Spawn<TeleportingWizard>(WizardPrefab(), 3, 0);
        // Waits until a teleport hides the sprite object, then removes the player while the wizard
        // is hidden.
        Assert.True(RunUntil(() => !w.spriteObj.activeSelf, 3f));
        UnityEngine.Object.Destroy(player);
        StandIn.Run(2f);
        Assert.Equal("TeleportingWizardSearchState", State(w));
        // After 2 s in search, the sprite object, the shadow and the collider must all be back.
        Assert.True(w.spriteObj.activeSelf && w.shadow.activeSelf && w.cir2d.enabled);
    }

    [Fact]
    public void KnightSearchesALostTargetAttacksOnlyInSightAndPatrolsOnceThePlayerDies()
    {
        var k = Spawn<Knight>(KnightPrefab(), -7, 0);
        var rb = k.GetComponent<Rigidbody2D>();
        StandIn.Run(0.2f);
        // Dropping the target sends the knight into search within 0.1 s. Restoring it brings
        // pursuit back within 1 s.
        k.targetMod.target = null;
        StandIn.Run(0.1f);
        Assert.Equal("KnightSearchState", State(k));
        k.targetMod.target = player.transform;
        Assert.True(RunUntil(() => State(k) == "KnightPursueState", 1f));

        // A sight-blocking wall stands between the knight and the player at the origin. There is
        // no dash, seen as x velocity above 5, for 5 s; with the wall turned off, a dash comes
        // within 3 s.
        var wall = new GameObject("Wall") { layer = 8 };
        wall.transform.position = new Vector3(-1.5f, 0, 0);
        wall.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 10);
        Assert.False(RunUntil(() => rb.velocity.x > 5f, 5f));
        wall.SetActive(false);
        Assert.True(RunUntil(() => rb.velocity.x > 5f, 3f));

        // Health 0 and PlayerDied together end the chase: the knight patrols within 5 s, still
        // patrols 5 s later, and heads for a PatrolPoint inside the field rectangle.
        player.GetComponent<HealthMod>().currentHealth = 0;
        events.PlayerDied();
        Assert.True(RunUntil(() => State(k) == "KnightPatrolState", 5f));
        StandIn.Run(5f);
        Assert.Equal("KnightPatrolState", State(k));
        Assert.Equal("PatrolPoint", k.targetMod.target.name);
        Assert.True(new Rect(-8, -5, 16, 10).Contains(k.targetMod.target.position));
    }

    [Fact]
    public void WizardWaitsForALiveTargetAndCastsOnlyUnderTheProjectileCap()
    {
        var w = Spawn<TeleportingWizard>(WizardPrefab(), 3, 0);
        var health = player.GetComponent<HealthMod>();
        Assert.True(RunUntil(() => State(w) == "TeleportingWizardTeleportState", 1.5f));
        // With no target, the wizard is in search after one frame. With the player's health at 0,
        // it stays in search for a full second even though the target is back.
        w.targetMod.target = null;
        StandIn.Step(1f / 60f);
        Assert.Equal("TeleportingWizardSearchState", State(w));
        health.currentHealth = 0;
        w.targetMod.target = player.transform;
        StandIn.Run(1f);
        Assert.Equal("TeleportingWizardSearchState", State(w));
        health.currentHealth = 6;
        StandIn.Step(1f / 60f);
        Assert.Equal("TeleportingWizardTeleportState", State(w));

        // With a cap of 0 the wizard still reaches attacking, but 3.5 s later no projectile is
        // active.
        projBoss.maxProjectiles = 0;
        Assert.True(RunUntil(() => w.attackState.attacking, 15f));
        StandIn.Run(3.5f);
        Assert.Equal(0, projBoss.activeProjectiles);
    }

    [Fact]
    public void KnightWindsUpOnlyInSightAndLeftMidAttackTurnsOffItsFlipLockBreakerAndDashEffect()
    {
        var k = Spawn<Knight>(KnightPrefab(), -6, 0);
        var rb = k.GetComponent<Rigidbody2D>();
        // With a sight-blocking wall in the way, the knight reaches the attack state, but the
        // Charge integer stays 0 while the wall stands.
        var wall = Wall(-1.5f, 0, 0.5f, 10);
        Assert.True(RunUntil(() => State(k) == "KnightAttackState"));
        StandIn.Run(0.5f);
        Assert.Equal(0, k.anim.GetInteger("Charge"));
        wall.SetActive(false);
        StandIn.Run(0.5f);
        // The player walks off during the wind-up.
        player.transform.position = new Vector3(3, 0, 0);
        Assert.True(RunUntil(() => State(k) == "KnightPursueState", 1f));
        // Leaving the attack mid wind-up must clear the flip lock.
        Assert.False(k.attackState.flip.disableFlip);
        // Hit at the end of its dash, once it is vulnerable again.
        Assert.True(RunUntil(() => rb.velocity.x > 5f && !k.attackableMod.Invulnerable));
        // A hit at the end of the dash must switch off the breaker collider and the dash effect
        // object.
        k.attackableMod.RegisterHit(1, 0.5f);
        Assert.False(k.attackState.breakerCir.enabled);
        Assert.False(k.attackState.dashFX.activeSelf);
    }

    [Fact]
    public void KnightStuckAtAWallWhilePursuingPulsesItsBreaker()
    {
        var k = Spawn<Knight>(KnightPrefab(), -7, 0);
        // The wall at x -4 stands between the knight at -7 and the player. Pushing into it turns
        // the breaker on within 3 s, and the breaker is off again 0.2 s later.
        Wall(-4, 0, 0.5f, 10);
        Assert.True(RunUntil(() => k.pursueState.spawnBreaker.enabled, 3f));
        StandIn.Run(0.2f);
        Assert.False(k.pursueState.spawnBreaker.enabled);
    }

    [Fact]
    public void KnightPutsItsPatrolPointBackWhenItSpotsThePlayer()
    {
        // With the player 19 units off, the knight patrols. Once the player moves to x -3, 4 units
        // away, the knight spots it within a second.
        player.transform.position = new Vector3(12, 0, 0);
        var k = Spawn<Knight>(KnightPrefab(), -7, 0);
        StandIn.Run(0.5f);
        Assert.Equal("KnightPatrolState", State(k));
        player.transform.position = new Vector3(-3, 0, 0);
        Assert.True(RunUntil(() => State(k) == "KnightPursueState", 1f));
        // A count of 0 means the patrol point was despawned back to the pool.
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(k.patrolState.targetObj));
    }

    [Fact]
    public void RangedKnightStuckAtAWallWhilePursuingPulsesItsBreaker()
    {
        var k = Spawn<KnightRanged>(RangedPrefab(), -7, 0);
        // The ranged knight pulses the same shared breaker at this wall and is still pursuing
        // afterwards.
        Wall(-5, 0, 0.5f, 10);
        Assert.True(RunUntil(() => k.attackState.spawnBreaker.enabled, 3f));
        StandIn.Run(0.2f);
        Assert.False(k.attackState.spawnBreaker.enabled);
        Assert.Equal("KnightRangedPursueState", State(k));
    }

    /// <summary>A wide field on the player's far side, where a random spot seldom lies 3 to 8 units from the player.</summary>
    void WideField() =>
        GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>().teleportArea = new Rect(0, -50, 50, 100);

    [Fact]
    public void RangedKnightBoxedInRetreatsToASpotInRangePulsesItsBreakerAndHitMidRetreatKeepsItsSpeed()
    {
        // In WideField's 50 by 100 rectangle, the half ring 3 to 8 units from the player at the
        // origin covers about 86 of 5000 square units, under 2 %. The InRange checks below would
        // therefore seldom pass on a single random pick.
        WideField();
        var k = Spawn<KnightRanged>(RangedPrefab(), -3, 0);
        // Cage(-3, 0) boxes the ranged knight in where it stands, 3 units left of the player.
        Cage(-3, 0);
        Assert.True(RunUntil(() => k.targetMod.target.name == "RetreatPoint"));
        Assert.InRange(Vector3.Distance(k.targetMod.target.position, player.transform.position), 3f, 8f);
        // While boxed in, the breaker comes on. After the target returns to the player, the
        // breaker is off 0.2 s later.
        Assert.True(RunUntil(() => k.attackState.spawnBreaker.enabled, 2f));
        Assert.True(RunUntil(() => k.targetMod.target == player.transform, 2f));
        StandIn.Run(0.2f);
        Assert.False(k.attackState.spawnBreaker.enabled);
        // After a hit following the retreat, the speed stays at the normal 2 rather than the
        // retreat speed of 10.
        k.GetComponent<AttackableMod>().RegisterHit(1, 0.5f);
        Assert.Equal(2f, k.aiPath.speed);
    }

    [Fact]
    public void RangedKnightBoxedInEscapesToASpotInRangePulsesItsBreakerAndKilledMidEscapeComesBackAtItsSpeed()
    {
        WideField();
        var prefab = RangedPrefab();
        var k = Spawn<KnightRanged>(prefab, -7, 0);
        Cage(-7, 0);
        StandIn.Run(0.5f);
        // A hit after half a second starts the escape toward a RetreatPoint 3 to 8 units from the
        // player.
        k.GetComponent<AttackableMod>().RegisterHit(1, 0.5f);
        Assert.True(RunUntil(() => k.targetMod.target.name == "RetreatPoint", 2f));
        Assert.InRange(Vector3.Distance(k.targetMod.target.position, player.transform.position), 3f, 8f);
        Assert.True(RunUntil(() => k.targetMod.target == player.transform, 3f));
        StandIn.Run(0.2f);
        Assert.False(k.attackState.spawnBreaker.enabled);
        // The second hit kills. The respawned instance must have speed 2, and its escape state's
        // flip must have directionFlip cleared.
        k.GetComponent<AttackableMod>().RegisterHit(1, 0.5f);
        Assert.True(RunUntil(() => !k.gameObject.activeSelf, 2f));
        Assert.Same(k, Spawn<KnightRanged>(prefab, -7, 0));
        Assert.Equal(2f, k.aiPath.speed);
        Assert.False(k.escapeState.flip.directionFlip);
    }
}
