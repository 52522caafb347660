/*
 * Builds a small game scene (tagged manager objects, a camera, a play area, a player and a sword)
 * and then hand-assembles the knight, lich, slime and ghost enemies as prefabs with their states
 * and effects. The tests spawn these through PoolBoss and step frames with StandIn.Step and
 * StandIn.Run, then assert on positions, health, flags and the kill events. The constructor
 * subscribes two handlers that log the ids raised by GameEvents.bossKillEvent and
 * GameEvents.monsterKilled, and Dispose removes them. Two rule tests swap each enemy's transition
 * table for recording probes, to see which state id each rule switches to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The bosses and the ghost, built as their prefabs are and spawned from their pools as the spawner does.</summary>
public class BossTests : Scene, IDisposable
{
    readonly Transform player;
    readonly HealthMod playerHealth;
    readonly EnemySpawner spawner;
    readonly GameObject weapon;
    /// <summary>
    /// bossKills gets each id passed to bossKillEvent and kills each id passed to monsterKilled, so
    /// tests can compare exact sequences, such as { 2 } after the knight's death or { 1, 1, 1, 1 }
    /// for four slimes.
    /// </summary>
    readonly List<int> bossKills = new List<int>(), kills = new List<int>();
    /// <summary>
    /// The handlers are kept because removing a delegate from an event needs the same instance that
    /// was added; a new lambda in Dispose would remove nothing, and the old handler would keep
    /// filling an earlier test's lists.
    /// </summary>
    readonly Action<int, Vector3, Transform> onBoss;
    readonly Action<int, Transform> onKill;

    /// <summary>
    /// xUnit builds a new instance for each test, so this whole scene is rebuilt before every test.
    /// </summary>
    public BossTests()
    {
        PlayWorld.ResetStatics();
        // slimesSpawned is a static counter that the slime test expects to read 4 and then 0, so
        // it is zeroed here before any slime exists.
        BossSlimeAI.slimesSpawned = 0;
        var scripts = new GameObject("Scripts2") { tag = "Scripts2" };
        scripts.AddComponent<GameEvents>(); scripts.AddComponent<GameplayManager>(); scripts.AddComponent<UIIndicatorCop>();
        var areas = scripts.AddComponent<TileFadeOut>();
        // The area fader gets empty arrays rather than null for its environments and playlists.
        areas.environments = new GameObject[0]; areas.environPlaylists = new string[0];
        // Each of these objects gets its tag as its name, so the FindGameObjectWithTag calls below
        // can attach components to them.
        foreach (var tag in new[] { "CameraRoot", "Dict", "PLC", "Base", "BossLabel" }) new GameObject(tag) { tag = tag };
        // The bosses' intro captions are not among the shipped lines; the test brings its own.
        Resources.Register("Dialog/english", new TextAsset(Resources.Load<TextAsset>("Dialog/english").text + "2330\tintro\n2630\tfinal\n"));
        GameObject.FindGameObjectWithTag("Dict").AddComponent<DialogContainer>();
        GameObject.FindGameObjectWithTag("PLC").AddComponent<DarkTonic.MasterAudio.PlaylistController>();
        GameObject.FindGameObjectWithTag("Base").AddComponent<QuestCompletionListener>();
        // The lich test reads this dfLabel's Text to check that the intro caption is showing.
        GameObject.FindGameObjectWithTag("BossLabel").AddComponent<dfLabel>().gameObject.AddComponent<dfTweenFloat>();
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        var follow = cam.AddComponent<FollowCamera>();
        // Camera follow bounds run from -9 to 9 in x and -6 to 6 in y.
        follow.xMin = -9; follow.xMax = 9; follow.yMin = -6; follow.yMax = 6;
        cam.transform.position = new Vector3(0, 0, -10);
        // Rect(-8, -5, 16, 10) spans x from -8 to 8 and y from -5 to 5.
        new GameObject("GameField") { tag = "GameField" }.AddComponent<WizardTeleportArea>().teleportArea = new Rect(-8, -5, 16, 10);
        var p = new GameObject("Player") { tag = "Player" };
        player = p.transform;
        playerHealth = p.AddComponent<HealthMod>();
        // Both values start at 5, so one ghost touch is expected to leave 4 and setting 0 in the
        // knight tests makes the player count as dead.
        playerHealth.maxHealth = playerHealth.currentHealth = 5;
        p.AddComponent<CircleCollider2D>();
        p.AddComponent<Rigidbody2D>().drag = 2;
        // PlayerControl is present but disabled; the intro tests still read its controlsEnabled
        // flag to see the boss take control and give it back.
        p.AddComponent<PlayerControl>().enabled = false;
        weapon = new GameObject("Sword") { tag = "Weapon" };
        weapon.AddComponent<BoxCollider2D>();
        weapon.AddComponent<Rigidbody2D>().isKinematic = true;
        // The sword is the other party in every hit: Hit sends a collision with it, and the ghost
        // test sends its collider as a trigger.
        weapon.AddComponent<WeaponStats>().hitEffect = Fx("SwordHit");
        spawner = new GameObject("Spawner") { tag = "Spawner" }.AddComponent<EnemySpawner>();
        // The spawner gets one empty transform as its only safety spawn point.
        spawner.safetySpawns = new[] { new GameObject("Safe").transform };
        // The assignment inside the += both stores the lambda for Dispose and subscribes it.
        GameEvents.bossKillEvent += onBoss = (id, pos, boss) => bossKills.Add(id);
        GameEvents.monsterKilled += onKill = (id, mon) => kills.Add(id);
    }

    /// <summary>
    /// xUnit calls Dispose after each test because the class is IDisposable; without it the static
    /// events would keep every earlier test's handlers.
    /// </summary>
    public void Dispose()
    {
        GameEvents.bossKillEvent -= onBoss;
        GameEvents.monsterKilled -= onKill;
    }

    /// <summary>
    /// Makes an empty prefab with the given name and optionally one component of the given type,
    /// and returns its transform; effects, markers and the chests are all made this way.
    /// </summary>
    static Transform Fx(string name, Type part = null)
    {
        // StandIn.Prefab marks the object as a prefab, so pools and Instantiate copy it rather
        // than use it directly.
        var go = StandIn.Prefab(new GameObject(name));
        if (part != null) go.AddComponent(part);
        return go.transform;
    }

    /// <summary>
    /// Adds a new child object under the parent and returns the component T put on it; sprites,
    /// particle systems and plain transforms are made this way.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    /// <summary>What every enemy prefab here carries: body, health, state machine and the hits it takes.</summary>
    static (GameObject go, Animator anim, HealthMod health, AILogic logic, AttackableMod attackable, SpriteRenderer sr) Body(string name, float hp, bool boss = true)
    {
        // The enemy is tagged "Enemy" and marked as a prefab before its components are added.
        var go = StandIn.Prefab(new GameObject(name) { tag = "Enemy" });
        go.AddComponent<Rigidbody2D>();
        var anim = go.AddComponent<Animator>();
        go.AddComponent<EnemySounds>(); go.AddComponent<HitByAbility>();
        var health = go.AddComponent<HealthMod>();
        health.maxHealth = hp;
        var logic = go.AddComponent<AILogic>();
        // The visible sprite lives on a child called "Sprite", so hover and flip effects can move
        // it separately from the body.
        var sr = Child<SpriteRenderer>(go, "Sprite");
        var a = go.AddComponent<AttackableMod>();
        // isBoss and isGhost are set opposite to each other, so the ghost, built with boss false,
        // counts as a ghost and every other body counts as a boss.
        a.healthMod = a.healthScript = health; a.logic = logic; a.owner = go; a.isBoss = boss; a.isGhost = !boss; a.sr = sr; a.anim = anim;
        // One "Hit" prefab serves for both the normal hit effect and the effect shown on a hit
        // taken while invulnerable.
        a.hitFX = a.invulnHitFX = Fx("Hit").gameObject;
        return (go, anim, health, logic, a, sr);
    }

    /// <summary>Each state's owner field, as the Inspector links them.</summary>
    static void Own(GameObject go, Component owner)
    {
        // Reflection looks for a public field named exactly "owner" on every MonoBehaviour of the
        // object and fills it only when its declared type equals the owner's runtime type; a field
        // declared as a base type would be left empty. Each prefab calls this after all its states
        // are added, since states added later would be missed.
        foreach (var c in go.GetComponents<MonoBehaviour>())
        {
            var f = c.GetType().GetField("owner");
            if (f != null && f.FieldType == owner.GetType()) f.SetValue(c, owner);
        }
    }

    /// <summary>
    /// Sends OnCollisionEnter2D to the enemy with a Collision2D between it and the sword, in place
    /// of a physics contact.
    /// </summary>
    void Hit(GameObject enemy) => enemy.SendMessage("OnCollisionEnter2D", new Collision2D(enemy, weapon));

    /// <summary>Runs frames until the condition holds, for at most the given seconds.</summary>
    static bool Until(Func<bool> done, float seconds)
    {
        // Steps 1/60-second frames while the condition is false and the budget lasts, then checks
        // once more so a condition met on the last frame still counts; 3 seconds allows about 180
        // frames.
        for (float t = 0; t < seconds && !done(); t += 1 / 60f) StandIn.Step(1 / 60f);
        return done();
    }

    internal static Transform BossKnightPrefab()
    {
        // The knight has 6 health, so a single sword hit leaves 5.
        var b = Body("BossKnight", 6);
        var k = b.go.AddComponent<BossKnight>();
        k.healthMod = b.health; k.logic = b.logic; k.attackableMod = b.attackable; k.sr = b.sr;
        k.colCir2d = b.go.AddComponent<CircleCollider2D>(); k.trigCir2d = b.go.AddComponent<CircleCollider2D>();
        k.targetMod = b.go.AddComponent<TargetMod>();
        k.attackMod = b.go.AddComponent<AttackMod>();
        // An attack distance of 9 is less than the 10 units between the knight at x 5 and the
        // player at x -5 in the first test, so the knight starts by pursuing.
        k.attackMod.attackModeDistance = 9;
        k.losMod = b.go.AddComponent<LineOfSightMod>();
        var path = b.go.AddComponent<AIPathing>();
        path.speed = 4;
        // One MoveToTargetMod fills both the path-finding and the move-to-target slots.
        k.pathFindMod = k.moveToTargetMod = b.go.AddComponent<MoveToTargetMod>();
        k.moveToTargetMod.aiPathing = path;
        // Hover goes on the sprite child, not the body, and the patrol, attack and pursue states
        // all share it.
        var hover = b.sr.gameObject.AddComponent<Hover>();
        k.shadow = Child<SpriteRenderer>(b.go, "Shadow").gameObject;
        k.spawnFX = Fx("SpawnFX");
        var flip = b.go.AddComponent<FlipArt>();
        flip.art = b.sr;
        k.patrolState = b.go.AddComponent<BossKnightPatrolState>();
        // The patrol target is a "Marker" prefab; the first test checks that the knight targets it
        // once the player is dead.
        k.patrolState.anim = b.anim; k.patrolState.aiPath = path; k.patrolState.hover = hover; k.patrolState.targetObj = Fx("Marker");
        var atk = k.attackState = b.go.AddComponent<BossKnightAttackState>();
        atk.anim = b.anim; atk.aiPath = path; atk.hover = hover; atk.flip = flip; atk.stunFX = Fx("StunFX");
        atk.dashFX = Child<ParticleSystem>(b.go, "DashFX").gameObject;
        // Dash speed 6 with a 0.3-second wait before and after each dash.
        atk.dashSpeed = 6; atk.dashWait1 = atk.dashWait2 = 0.3f;
        k.pursueState = b.go.AddComponent<BossKnightPursueState>();
        k.pursueState.hover = hover;
        k.searchState = b.go.AddComponent<BossKnightSearchState>();
        var die = k.dieState = b.go.AddComponent<BossKnightDieState>();
        die.anim = b.anim; die.sr = b.sr; die.cir2d = k.colCir2d; die.healthMod = b.health; die.shadow = k.shadow;
        // The body's own transform is the only death-effect spawn point.
        die.deathFX = Fx("Explosion"); die.deathFX2 = Fx("DeathGlow"); die.chestPrefab = Fx("Chest"); die.deathFXSpawners = new[] { b.go.transform };
        die.staffSR = Child<SpriteRenderer>(b.go, "Staff");
        die.staffSpin = die.staffSR.gameObject.AddComponent<StaffSpin>();
        die.deathSprite = Child<SpriteRenderer>(b.go, "DeathSprite");
        k.gotHitState = b.go.AddComponent<BossKnightGotHitState>();
        k.gotHitState.attackable = b.attackable;
        // Owners are linked last, after every state component is on the body.
        Own(b.go, k);
        return b.go.transform;
    }

    /// <summary>
    /// One long run through the knight's cycle: pursuit, the invulnerable charge and dash, the stun
    /// on a wall, a hit, losing and regaining the target, the patrol while the player is dead, and
    /// death.
    /// </summary>
    [Fact]
    public void BossKnightPursuesDashesIsStunnedSearchesPatrolsAndDies()
    {
        player.position = new Vector3(-5, 0, 0);
        var wall = new GameObject("Wall") { tag = "Blocker", layer = 8 };
        // The wall is 1 wide and 20 tall at x -8.5, so its face is at x -8, on layer 8 and tagged
        // "Blocker".
        wall.AddComponent<BoxCollider2D>().size = new Vector2(1, 20);
        wall.transform.position = new Vector3(-8.5f, 0, 0);
        var k = PoolBoss.SpawnInPool(BossKnightPrefab(), new Vector3(5, 0, 0), Quaternion.identity).GetComponent<BossKnight>();
        StandIn.Run(0.3f);
        Assert.True(k.moveToTargetMod.isMoving);
        // At speed 4, 0.3 seconds would carry the knight about 1.2 units left from x 5; the check
        // only needs it below 4.5.
        Assert.True(k.transform.position.x < 4.5f);

        Assert.True(Until(() => k.attackState.attacking, 3));
        Assert.True(k.attackableMod.Invulnerable);
        Assert.True(Until(() => k.attackState.dashing, 2));
        Assert.True(k.GetComponent<Rigidbody2D>().velocity.x < 0);
        // x below -7.4 puts the knight within about 0.6 units of the wall's face at -8.
        Assert.True(Until(() => k.transform.position.x < -7.4f, 3));
        // The wall collision is sent by hand, as with the sword hits.
        k.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(k.gameObject, wall));
        StandIn.Run(0.5f);
        Assert.False(k.attackState.dashing);
        Assert.False(k.attackableMod.Invulnerable);
        Hit(k.gameObject);
        StandIn.Run(0.2f);
        // The hit counted because the stun ended invulnerability: 6 - 1 = 5.
        Assert.Equal(5, k.healthMod.currentHealth);
        Assert.False(k.attackState.attacking);
        Assert.True(k.attackableMod.Invulnerable);
        StandIn.Run(0.5f);
        // Hit at the wall, it is not left inside it, where it would see nothing.
        Assert.True(k.transform.position.x > -7.5f);
        Assert.True(k.losMod.HaveSight);

        // With no target the knight stops moving within 0.1 seconds; giving the target back with
        // the player at (5, 4) starts it moving again.
        k.targetMod.target = null;
        StandIn.Run(0.1f);
        Assert.False(k.moveToTargetMod.isMoving);
        player.position = new Vector3(5, 4, 0);
        k.targetMod.target = player;
        StandIn.Run(0.1f);
        Assert.True(k.moveToTargetMod.isMoving);
        // A player at zero health is dropped as the target and the patrol marker takes its place.
        playerHealth.currentHealth = 0;
        StandIn.Run(0.3f);
        Assert.Equal("Marker", k.targetMod.target.name);
        playerHealth.currentHealth = 5;
        float patrolFrom = Time.time;
        Assert.True(Until(() => k.targetMod.target == player, 10.5f));
        // The knight patrols for more than 9.5 and, by the Until limit, at most 10.5 seconds
        // before taking the player back as its target.
        Assert.True(Time.time - patrolFrom > 9.5f);

        // Five damage takes the remaining 5 health to zero.
        k.healthMod.RegisterDamage(5);
        StandIn.Run(0.2f);
        Assert.True(BossKnightDieState.dead);
        // The knight reports boss id 2 through bossKillEvent, exactly once.
        Assert.Equal(new[] { 2 }, bossKills);
        Assert.NotNull(spawner.bossChest);
        Assert.True(Until(() => PoolBoss.PrefabSpawnedCount(k.dieState.deathFX) > 0, 2));
        // Within 8 seconds of death the knight's object is deactivated.
        Assert.True(Until(() => !k.gameObject.activeSelf, 8));
    }

    /// <summary>
    /// Covers a charge cut short when the player moves out of reach, and the next attack, which
    /// starts from a setup spot offset from the player.
    /// </summary>
    [Fact]
    public void BossKnightLeftMidChargeIsHittableAndItsNextAttackDashesBesideThePlayer()
    {
        player.position = new Vector3(-5, 0, 0);
        var k = PoolBoss.SpawnInPool(BossKnightPrefab(), new Vector3(5, 0, 0), Quaternion.identity).GetComponent<BossKnight>();
        Assert.True(Until(() => k.attackState.attacking, 3));
        Assert.True(k.attackableMod.Invulnerable);
        // The player jumps to x -15, 20 units from the knight's start.
        player.position = new Vector3(-15, 0, 0);
        StandIn.Run(0.3f);
        Assert.False(k.attackState.attacking);
        Assert.False(k.attackableMod.Invulnerable);

        // The second pattern: to its setup spot beside and above the player, then the charge there.
        Assert.True(Until(() => k.attackState.attacking, 5));
        StandIn.Run(3f);
        // Precision 1 makes xUnit round both y values to one decimal place before comparing them.
        Assert.Equal(player.position.y + k.attackState.setupOffset.y, k.transform.position.y, 1);
    }

    static Transform GhostPrefab()
    {
        // The ghost has 2 health and is built with boss false, so it counts as a ghost.
        var b = Body("Ghost", 2, false);
        b.go.AddComponent<IsGhost>();
        // The ghost's collider is a trigger, which is why the test sends OnTriggerEnter2D rather
        // than collisions.
        b.go.AddComponent<CircleCollider2D>().isTrigger = true;
        var g = b.go.AddComponent<Ghost>();
        g.healthMod = g.healthscript = b.health; g.logic = b.logic;
        g.damageMod = b.go.AddComponent<DamageMod>();
        // Both damage values are 1, so one touch takes the player from 5 to 4.
        g.damageMod.damage = g.damageMod.maxDamage = 1;
        var a = g.attackState = b.go.AddComponent<GhostAttackState>();
        a.anim = b.anim; a.sr = b.sr; a.hitFX = Fx("GhostHit"); a.attackable = b.attackable;
        a.flipArt = b.go.AddComponent<FlipArt>();
        a.flipArt.art = b.sr;
        a.ghostTrail = Child<ParticleSystem>(b.go, "Trail");
        // The trail's object also gets a Renderer next to its ParticleSystem.
        a.ghostTrail.gameObject.AddComponent<Renderer>();
        g.dieState = b.go.AddComponent<GhostDieState>();
        g.dieState.sr = b.sr; g.dieState.deathFX = Fx("GhostDeath"); g.dieState.ds = b.go.AddComponent<DeathSpawn>();
        Own(b.go, g);
        return b.go.transform;
    }

    /// <summary>
    /// Four ghosts from one prefab cross the field from four sides; the first is then used for
    /// contact damage, a survived hit, a kill, and a reuse from the pool.
    /// </summary>
    [Fact]
    public void GhostWavesAcrossHurtsOnContactDiesAndComesBack()
    {
        var prefab = GhostPrefab();
        // Start points and headings pair by index: the ghost at (-7, 0) heads right, (6, 1) left,
        // (1, 4) down and (0, -4) up.
        var from = new[] { new Vector3(-7, 0, 0), new Vector3(6, 1, 0), new Vector3(1, 4, 0), new Vector3(0, -4, 0) };
        var heading = new[] { Vector3.right, Vector3.left, Vector3.down, Vector3.up };
        var ghosts = Array.ConvertAll(from, at => PoolBoss.SpawnInPool(prefab, at, Quaternion.identity).GetComponent<GhostAttackState>());
        float sway = 0;
        // Sixty 1/60-second frames make one second, during which sway tracks the largest |y| of
        // the first ghost, which starts at y 0.
        for (int f = 0; f < 60; f++)
        {
            StandIn.Step(1 / 60f);
            sway = Mathf.Max(sway, Mathf.Abs(ghosts[0].transform.position.y));
        }
        for (int i = 0; i < 4; i++)
            Assert.True(Vector3.Dot(ghosts[i].transform.position - from[i], heading[i]) > 0.5f, "ghost " + i);
        Assert.True(sway > 0.5f);

        var ghost = ghosts[0].gameObject;
        ghost.SendMessage("OnTriggerEnter2D", player.GetComponent<Collider2D>());
        // One touch costs the player one health: 5 - 1 = 4.
        Assert.Equal(4, playerHealth.currentHealth);
        ghost.SendMessage("OnTriggerEnter2D", weapon.GetComponent<Collider2D>());
        Assert.True(ghosts[0].hit);
        // The sword hit takes the ghost from 2 to 1, and 1.6 seconds later its hit flag is cleared
        // again.
        Assert.Equal(1, ghosts[0].owner.healthMod.currentHealth);
        StandIn.Run(1.6f);
        Assert.False(ghosts[0].hit);

        ghost.SendMessage("OnTriggerEnter2D", weapon.GetComponent<Collider2D>());
        // The second hit is fatal, but the kill is reported only between 1.4 and 2.6 seconds after
        // it, with id 4, and the ghost's object is then inactive while the others go on.
        StandIn.Run(1.4f);
        Assert.Empty(kills);
        StandIn.Run(1.2f);
        Assert.Equal(new[] { 4 }, kills);
        Assert.False(ghost.activeSelf);
        Assert.True(ghosts[1].gameObject.activeSelf);

        // A second ghost from the pool, hit once, lives on.
        Assert.Same(ghost.transform, PoolBoss.SpawnInPool(prefab, from[0], Quaternion.identity));
        // The reused ghost takes one hit and, 2 seconds later, is still active with no new kill
        // reported, so it came back with more than 1 health.
        StandIn.Run(0.5f);
        ghost.SendMessage("OnTriggerEnter2D", weapon.GetComponent<Collider2D>());
        StandIn.Run(2f);
        Assert.False(ghosts[0].hit);
        Assert.True(ghost.activeSelf);
        Assert.Equal(new[] { 4 }, kills);
    }

    static Transform Tester()
    {
        var t = Fx("SpawnTester", typeof(SpawnTester));
        // 1 << 8 is the mask for layer 8 only, the layer the test walls are put on.
        t.GetComponent<SpawnTester>().blockingLayers = 1 << 8;
        return t;
    }

    /// <summary>
    /// The lich has 6 health; its three offsets lie 3 units right, left and above, and the lich
    /// test finds it exactly 3 units from the player after its intro.
    /// </summary>
    static Transform LichPrefab()
    {
        var b = Body("BossLich", 6);
        var l = b.go.AddComponent<BossLich>();
        l.healthMod = l.healthscript = b.health; l.logic = b.logic; l.attackable = b.attackable; l.anim = b.anim; l.sr = b.sr;
        l.spriteObj = b.sr.gameObject;
        l.cir2d = b.go.AddComponent<CircleCollider2D>(); l.box2d = b.go.AddComponent<BoxCollider2D>();
        l.targetMod = b.go.AddComponent<TargetMod>(); l.attackMod = b.go.AddComponent<AttackMod>(); l.losMod = b.go.AddComponent<LineOfSightMod>();
        l.pointer = l.spriteObj.AddComponent<UIindicator>();
        l.shadow = Child<SpriteRenderer>(b.go, "Shadow").gameObject;
        l.spawnTester = Tester();
        l.offsets = new[] { new Vector3(3, 0, 0), new Vector3(-3, 0, 0), new Vector3(0, 3, 0) };
        var atk = l.attackState = b.go.AddComponent<BossLichAttackState>();
        atk.anim = b.anim; atk.fireballPrefab = Fx("Fireball");
        atk.fireProjectileMod = b.go.AddComponent<FireProjectileMod>();
        var tele = l.teleportState = b.go.AddComponent<BossLichTeleportState>();
        // The breaker is a prefab carrying a CircleCollider2D.
        tele.anim = b.anim; tele.teleFX = Fx("TeleFX"); tele.breakerVol = Fx("Breaker", typeof(CircleCollider2D));
        tele.staffParticles = Child<ParticleSystem>(b.go, "StaffFX").gameObject;
        l.searchState = b.go.AddComponent<BossLichSearchState>();
        var die = l.dieState = b.go.AddComponent<BossLichDieState>();
        die.anim = b.anim; die.sr = b.sr; die.cir2d = l.cir2d; die.healthMod = b.health; die.shadow = l.shadow;
        // The lich's chest prefab carries a SpriteRenderer, which the knight's chest does not.
        die.deathFX = Fx("Explosion"); die.deathFX2 = Fx("DeathGlow"); die.chestPrefab = Fx("Chest", typeof(SpriteRenderer));
        die.deathFXSpawners = new[] { b.go.transform };
        die.deathSprite = Child<SpriteRenderer>(b.go, "DeathSprite");
        die.staffSR = Child<SpriteRenderer>(b.go, "Staff");
        die.staffSpin = die.staffSR.gameObject.AddComponent<StaffSpin>();
        die.staffFX = Child<ParticleSystem>(b.go, "StaffDeathFX").gameObject;
        l.gotHitState = b.go.AddComponent<BossLichGotHitState>();
        l.gotHitState.anim = b.anim; l.gotHitState.attackable = b.attackable;
        Own(b.go, l);
        return b.go.transform;
    }

    /// <summary>
    /// The lich's intro, attack, hit, loss of target with teleport, death, and a second spawn from
    /// the pool.
    /// </summary>
    [Fact]
    public void BossLichIntroAttackStunSearchTeleportDeathAndSecondLife()
    {
        var pc = player.GetComponent<PlayerControl>();
        var prefab = LichPrefab();
        // It spawns far below the play area at (0, -20).
        var lich = PoolBoss.SpawnInPool(prefab, new Vector3(0, -20, 0), Quaternion.identity).GetComponent<BossLich>();
        StandIn.Run(5.5f);
        Assert.False(pc.controlsEnabled);
        Assert.True(AppOptions.isGodMode);
        Assert.False(EnemySpawner.okToEngage);
        // 5.5 seconds in, the intro holds the player: controls off, god mode on, engaging
        // disallowed, and the label shows "intro" from the dialog entries added in the
        // constructor.
        Assert.Equal("intro", GameObject.FindGameObjectWithTag("BossLabel").GetComponent<dfLabel>().Text);
        StandIn.Run(2f);
        // Precision 0 rounds to whole units, so the distance must round to 3, matching an offset
        // of length 3 from the player at the origin.
        Assert.Equal(3f, Vector3.Distance(lich.transform.position, player.position), 0);
        Assert.True(lich.sr.enabled);
        StandIn.Run(1f);
        // By 8.5 seconds the intro has ended and each of the three flags is back.
        Assert.True(pc.controlsEnabled);
        Assert.False(AppOptions.isGodMode);
        Assert.True(EnemySpawner.okToEngage);
        StandIn.Run(3f);
        // After 3 seconds of fighting the lich has spawned at least one fireball from the pool.
        Assert.True(PoolBoss.PrefabSpawnedCount(lich.attackState.fireballPrefab) > 0);

        Hit(lich.gameObject);
        // The hit takes health from 6 to 5, sets killCoroutines and invulnerability, and
        // killCoroutines is clear again within 0.6 seconds.
        Assert.Equal(5, lich.healthMod.currentHealth);
        Assert.True(lich.attackState.killCoroutines);
        Assert.True(lich.attackable.Invulnerable);
        StandIn.Run(0.6f);
        Assert.False(lich.attackState.killCoroutines);

        lich.targetMod.target = null;
        StandIn.Step(1 / 60f);
        // One frame after the target is cleared it is the player again, and on the next frame the
        // sprite is hidden as the teleport begins.
        Assert.Equal(player, lich.targetMod.target);
        StandIn.Step(1 / 60f);
        Assert.False(lich.sr.enabled);
        var left = lich.transform.position;
        StandIn.Run(1.2f);
        Assert.True(lich.sr.enabled);
        // 1.2 seconds later the lich is visible again, somewhere other than where it vanished, and
        // can be hit.
        Assert.NotEqual(left, lich.transform.position);
        Assert.False(lich.attackable.Invulnerable);

        // Five damage takes the remaining 5 health to zero.
        lich.healthMod.RegisterDamage(5);
        StandIn.Step(1 / 60f);
        Assert.True(BossLichDieState.dead);
        // The lich reports boss id 3, and its object is deactivated within 6 seconds.
        Assert.Equal(new[] { 3 }, bossKills);
        Assert.NotNull(spawner.bossChest);
        Assert.True(Until(() => !lich.gameObject.activeSelf, 6));

        // Its second life from the pool: the intro again, then the fight at full health.
        Assert.Same(lich, PoolBoss.SpawnInPool(prefab, new Vector3(0, -20, 0), Quaternion.identity).GetComponent<BossLich>());
        // The whole intro is replayed in 9 seconds, after which health is the full 6 and no second
        // kill has been reported.
        StandIn.Run(9f);
        Assert.True(pc.controlsEnabled);
        Assert.Equal(6, lich.healthMod.currentHealth);
        Assert.Equal(new[] { 3 }, bossKills);
    }

    /// <summary>
    /// Checks that the intro sets god mode back to the value it found, not to false.
    /// </summary>
    [Fact]
    public void ASecondBossLichIntroLeavesGodModeAsItWas()
    {
        var prefab = LichPrefab();
        AppOptions.isGodMode = true;
        var lich = PoolBoss.SpawnInPool(prefab, new Vector3(0, -20, 0), Quaternion.identity).GetComponent<BossLich>();
        // God mode was already on before the intro and is still on after it.
        StandIn.Run(9f);
        Assert.True(AppOptions.isGodMode);

        AppOptions.isGodMode = false;
        // Six damage takes the lich from its full 6 health to zero.
        lich.healthMod.RegisterDamage(6);
        Assert.True(Until(() => !lich.gameObject.activeSelf, 8));
        PoolBoss.SpawnInPool(prefab, new Vector3(0, -20, 0), Quaternion.identity);
        StandIn.Run(9f);
        // On the second spawn god mode starts off and is off again after that intro.
        Assert.False(AppOptions.isGodMode);
    }

    static Transform SlimePrefab()
    {
        var go = StandIn.Prefab(new GameObject("Slime") { tag = "Enemy" });
        var s = go.AddComponent<spawnedSlimeAI>();
        s.sr = go.AddComponent<SpriteRenderer>(); s.anim = go.AddComponent<Animator>(); s.cir2d = go.AddComponent<CircleCollider2D>();
        // Each minion has 1 health, and its single offset is one unit to the right.
        go.AddComponent<HealthScript>().maxHP = 1;
        s.damageScript = go.AddComponent<Damage>(); s.ds = go.AddComponent<DeathSpawn>(); s.sounds = go.AddComponent<EnemySounds>();
        go.AddComponent<HitByAbility>();
        s.pointer = go.AddComponent<UIindicator>();
        s.shadow = Child<SpriteRenderer>(go, "Shadow").gameObject;
        s.deathFX1 = Fx("SlimePop");
        s.offsets = new[] { Vector3.right };
        return go.transform;
    }

    /// <summary>
    /// Builds a root prefab with the boss on a child 6 units above it, a shadow, a warning sprite,
    /// and four sub-spawners and jump targets; callers spawn the root through the returned
    /// component's parent.
    /// </summary>
    static BossSlimeAI BossSlimePrefab(Transform minion)
    {
        var root = StandIn.Prefab(new GameObject("BossSlime"));
        var go = new GameObject("SlimeBoss") { tag = "Enemy" };
        go.transform.parent = root.transform;
        // The boss child starts 6 units above the root, and the slime test expects its local
        // position to be zero once it has landed.
        go.transform.localPosition = new Vector3(0, 6, 0);
        var b = go.AddComponent<BossSlimeAI>();
        b.rootSprite = root.transform;
        b.sr = go.AddComponent<SpriteRenderer>(); b.anim = go.AddComponent<Animator>();
        b.cir2d = go.AddComponent<CircleCollider2D>(); b.trigger2d = go.AddComponent<CircleCollider2D>();
        b.healthscript = go.AddComponent<HealthScript>();
        // The boss has 4 health.
        b.healthscript.maxHP = 4;
        b.sounds = go.AddComponent<EnemySounds>();
        go.AddComponent<HitByAbility>();
        b.bsColl = go.AddComponent<BossSlimeCollision>();
        b.bsColl.bsai = b; b.bsColl.healthscript = b.healthscript; b.bsColl.spriteObj = go; b.bsColl.hitFX = b.bsColl.blockFX = Fx("SlimeHit");
        b.shadow = Child<SpriteRenderer>(root, "Shadow").gameObject;
        b.warningSprite = Child<SpriteRenderer>(root, "Warning");
        b.offsets = new[] { new Vector3(3, 0, 0), new Vector3(-3, 0, 0), new Vector3(0, 3, 0) };
        // One tester serves both the boss's landing spot and its minions' spots.
        b.spawnTester = b.subTester = Tester();
        b.slimeSpawn = minion;
        b.subSpawnFX = Fx("SubSpawnFX"); b.deathFX = Fx("Explosion"); b.chestPrefab = Fx("Chest", typeof(SpriteRenderer));
        b.slimeBreaker = Fx("SlimeBreaker"); b.spawnFX = Fx("LandFX").gameObject;
        b.subSpawners = new Transform[4]; b.jumpTargs = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            // Rotating right by 0, 90, 180 and 270 degrees gives (1, 0), (0, 1), (-1, 0) and (0,
            // -1); sub-spawners sit at these points and jump targets three times as far out.
            var dir = Quaternion.Euler(0, 0, 90 * i) * Vector3.right;
            b.subSpawners[i] = Child<Transform>(root, "SubSpawner");
            b.subSpawners[i].localPosition = dir;
            b.jumpTargs[i] = Child<Transform>(root, "JumpTarget");
            b.jumpTargs[i].localPosition = dir * 3;
        }
        return b;
    }

    /// <summary>
    /// The slime boss drops in, spawns four minions, takes hits, jumps onto the player and dies
    /// along with its minions.
    /// </summary>
    [Fact]
    public void BossSlimeDropsSpawnsSlimesJumpsOnThePlayerTakesHitsAndDies()
    {
        var pc = player.GetComponent<PlayerControl>();
        var minion = SlimePrefab();
        var boss = PoolBoss.SpawnInPool(BossSlimePrefab(minion).transform.parent, new Vector3(0, -20, 0), Quaternion.identity).GetComponentInChildren<BossSlimeAI>();
        var root = boss.transform.parent;
        StandIn.Run(6f);
        Assert.False(pc.controlsEnabled);
        // After 6 seconds the root is 3 units from the player, rounded to whole units, with the
        // body collider still off.
        Assert.Equal(3f, Vector3.Distance(root.position, player.position), 0);
        Assert.False(boss.cir2d.enabled);
        StandIn.Run(1f);
        Assert.True(boss.cir2d.enabled);
        // A second later the collider is on and the boss child is back at the root, so it has
        // landed.
        Assert.Equal(Vector3.zero, boss.transform.localPosition);

        StandIn.Run(5f);
        Assert.Equal(4, BossSlimeAI.slimesSpawned);
        Assert.Equal(4, spawner.enemyNumbers);
        // Five more seconds give four minions, each counted by the static counter, the spawner and
        // the pool, and each sitting on its initialJumpPos.
        Assert.Equal(4, PoolBoss.PrefabSpawnedCount(minion));
        foreach (var slime in spawner.enemyList)
            Assert.Equal(0f, Vector3.Distance(slime.position, slime.GetComponent<spawnedSlimeAI>().initialJumpPos), 0);
        Assert.True(pc.controlsEnabled);
        Assert.False(boss.bsColl.isInvulnerable);

        Hit(boss.gameObject);
        // The first hit takes health from 4 to 3; the second, sent straight after, leaves it at 3.
        Assert.Equal(3, boss.healthscript.hp);
        Hit(boss.gameObject);
        Assert.Equal(3, boss.healthscript.hp);
        player.position = new Vector3(2, 2, 0);
        StandIn.Run(3f);
        // Three seconds after the player moves to (2, 2), the root is exactly on the player.
        Assert.Equal(player.position, root.position);

        // Damage(3) takes the remaining 3 health to zero.
        boss.Damage(3);
        StandIn.Run(0.1f);
        Assert.Equal(new[] { 1 }, bossKills);
        // The boss reports id 1 and the quest listener counts one slime boss.
        Assert.Equal(1, GameObject.FindGameObjectWithTag("Base").GetComponent<QuestCompletionListener>().bossSlimeNum);
        Assert.NotNull(spawner.bossChest);
        StandIn.Run(2.5f);
        // Within 2.5 seconds each of the four minions is killed with id 1 and the static counter
        // is back to 0.
        Assert.Equal(new[] { 1, 1, 1, 1 }, kills);
        Assert.Equal(0, BossSlimeAI.slimesSpawned);
        Assert.True(Until(() => !root.gameObject.activeSelf, 3));
    }

    [Fact]
    public void BossSlimeJumpsToAboveThePlayer()
    {
        var boss = PoolBoss.SpawnInPool(BossSlimePrefab(SlimePrefab()).transform.parent, new Vector3(0, -20, 0), Quaternion.identity).GetComponentInChildren<BossSlimeAI>();
        // The collider coming on marks a landing and going off marks a jump; 0.45 seconds into the
        // jump the boss is within 0.5 units of jumpHeight above the player.
        Assert.True(Until(() => boss.cir2d.enabled, 8));
        Assert.True(Until(() => !boss.cir2d.enabled, 10));
        StandIn.Run(0.45f);
        Assert.True(Vector3.Distance(boss.transform.position, player.position + Vector3.up * boss.jumpHeight) < 0.5f);
    }

    [Fact]
    public void TwoBossSlimesOutAtOnceBothFindAFreeSpot()
    {
        var minion = SlimePrefab();
        BossSlimeAI a = BossSlimePrefab(minion), b = BossSlimePrefab(minion);
        // Both bosses share one tester instead of each having its own.
        a.spawnTester = b.spawnTester = Tester();
        // Two spots each, swapped by the shuffle: the first's (0, 3) is free, the second's (-3, 0) is walled.
        a.offsets = new[] { new Vector3(3, 0, 0), new Vector3(0, 3, 0) };
        b.offsets = new[] { new Vector3(3, 0, 0), new Vector3(-3, 0, 0) };
        // A default BoxCollider2D at (-3, -0.4) on layer 8; both expected spots below lie 0.4
        // under player plus offset, so this wall covers the second boss's (-3, 0) spot.
        var wall = new GameObject("Wall") { layer = 8 };
        wall.AddComponent<BoxCollider2D>();
        wall.transform.position = new Vector3(-3, -0.4f, 0);
        var first = PoolBoss.SpawnInPool(a.transform.parent, new Vector3(0, -20, 0), Quaternion.identity);
        // The first boss is spawned 0.1 seconds earlier, so both are out at the same time.
        StandIn.Run(0.1f);
        var second = PoolBoss.SpawnInPool(b.transform.parent, new Vector3(0, -20, 0), Quaternion.identity);
        StandIn.Run(5.5f);
        // (0, 3) less 0.4 in y gives (0, 2.6) for the first boss, and (3, 0) less 0.4 gives (3,
        // -0.4) for the second, whose other spot is walled.
        Assert.Equal(new Vector3(0, 2.6f, 0), first.position);
        Assert.Equal(new Vector3(3, -0.4f, 0), second.position);
    }

    /// <summary>Stands in the state table's states, recording the ids switched to.</summary>
    sealed class Probe : AIState
    {
        readonly List<int> log;
        public Probe(int id, List<int> log) { stateID = id; this.log = log; }
        /// <summary>
        /// The id is fixed at construction; Enter logs it, and Execute and Exit do nothing.
        /// </summary>
        public int stateID { get; }
        public void Enter() => log.Add(stateID);
        public void Execute() { }
        public void Exit() { }
    }

    /// <summary>Each rule's switch (0 for none), after replacing the logic's states with probes.</summary>
    static int[] Switches(AILogic logic, params Action[] rules)
    {
        // Builds a new transition table holding probes with ids 1 to 7, so any switch a rule makes
        // lands on a probe and no real state runs.
        var log = new List<int>();
        logic.stateTransitionTable = new AITransitionTable();
        for (int id = 1; id <= 7; id++) logic.stateTransitionTable.AddState(id, new Probe(id, log));
        // Each rule runs on a cleared log and yields the id of the last state entered, or 0; for
        // example { 0, 3 } means the first rule switched nothing and the second switched to 3.
        return Array.ConvertAll(rules, rule => { log.Clear(); rule(); return log.Count == 0 ? 0 : log[log.Count - 1]; });
    }

    /// <summary>
    /// Checks the knight's five rules through Switches at set distances, with and without sight,
    /// target, player health and stun.
    /// </summary>
    [Fact]
    public void BossKnightRulesPutDeathFirstThenTheTargetThenRangeAndSight()
    {
        var k = Object.Instantiate(BossKnightPrefab()).GetComponent<BossKnight>();
        Action pursue = new BossKnightPursueTransitionCriteria(k).CheckTransitions, attack = new BossKnightAttackTransitionCriteria(k).CheckTransitions,
            patrol = new BossKnightPatrolTransitionCriteria(k).CheckTransitions, search = new BossKnightSearchTransitionCriteria(k).CheckTransitions,
            gotHit = new BossKnightGotHitTransitionCriteria(k).CheckTransitions;
        k.targetMod.target = player;
        // At moves the player along x and updates distance and sight at once, so the rules see the
        // new values without stepping frames.
        void At(float x) { player.position = new Vector3(x, 0, 0); k.targetMod.UpdateDistanceImmediate(); k.losMod.StartTrackLOS(); }

        At(10);
        // At x 10 only the attack rule switches, to 3; at x 2 only the pursue rule switches, to 2.
        Assert.Equal(new[] { 0, 3 }, Switches(k.logic, pursue, attack));
        At(2);
        Assert.Equal(new[] { 2, 0 }, Switches(k.logic, pursue, attack));
        var wall = new GameObject("Wall") { layer = 8 };
        // The wall is 0.2 wide and 4 tall at x 1, blocking sight to the player at x 2, and now
        // both rules switch.
        wall.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 4);
        wall.transform.position = new Vector3(1, 0, 0);
        At(2);
        Assert.Equal(new[] { 2, 3 }, Switches(k.logic, pursue, attack));
        At(17);
        // With the player at x 17 and the patrol timer below zero, pursue switches to 1 and resets
        // the timer to patrolTimer; patrol then waits while the timer runs and switches to 3 at 0.
        k.patrolState.timer = -1;
        Assert.Equal(new[] { 1 }, Switches(k.logic, pursue));
        Assert.Equal(k.patrolState.patrolTimer, k.patrolState.timer);
        Assert.Equal(new[] { 0 }, Switches(k.logic, patrol));
        k.patrolState.timer = 0;
        Assert.Equal(new[] { 3 }, Switches(k.logic, patrol));

        At(-2);
        playerHealth.currentHealth = 0;
        // With the player at zero health, pursue and attack both switch to 1.
        Assert.Equal(new[] { 1, 1 }, Switches(k.logic, pursue, attack));
        k.targetMod.target = null;
        k.targetMod.UpdateDistanceImmediate();
        // With no target, pursue, attack and patrol switch to 4 and search stays.
        Assert.Equal(new[] { 4, 4, 4, 0 }, Switches(k.logic, pursue, attack, patrol, search));
        k.targetMod.target = player;
        playerHealth.currentHealth = 5;
        // With a live target back, search switches to 3 and pursue, at range 2, to 2.
        Assert.Equal(new[] { 3, 2 }, Switches(k.logic, search, pursue));
        k.attackableMod.stunned = true;
        // While stunned the hit rule holds; once the stun is cleared it switches to 3.
        Assert.Equal(new[] { 0 }, Switches(k.logic, gotHit));
        k.attackableMod.stunned = false;
        Assert.Equal(new[] { 3 }, Switches(k.logic, gotHit));
        k.healthMod.currentHealth = 0;
        k.targetMod.target = null;
        // At zero health every rule switches to 5, even with no target, so that check comes before
        // the others.
        Assert.Equal(new[] { 5, 5, 5, 5, 5 }, Switches(k.logic, pursue, attack, patrol, search, gotHit));
    }

    [Fact]
    public void BossLichAndGhostRulesPutDeathFirst()
    {
        var l = Object.Instantiate(LichPrefab()).GetComponent<BossLich>();
        var rules = new Action[] { new BossLichAttackTransitionCriteria(l).CheckTransitions, new BossLichTeleportTransitionCriteria(l).CheckTransitions,
            new BossLichSearchTransitionCriteria(l).CheckTransitions, new BossLichGotHitTransitionCriteria(l).CheckTransitions };
        l.targetMod.target = player;
        // With a live target only the search rule switches, to 7; with the player at zero health
        // none switch.
        Assert.Equal(new[] { 0, 0, 7, 0 }, Switches(l.logic, rules));
        playerHealth.currentHealth = 0;
        Assert.Equal(new[] { 0, 0, 0, 0 }, Switches(l.logic, rules));
        l.targetMod.target = null;
        // Losing the target sends attack and teleport to 4; at zero health all four rules switch
        // to 5.
        Assert.Equal(new[] { 4, 4, 0, 0 }, Switches(l.logic, rules));
        l.healthMod.currentHealth = 0;
        Assert.Equal(new[] { 5, 5, 5, 5 }, Switches(l.logic, rules));

        var g = Object.Instantiate(GhostPrefab()).GetComponent<Ghost>();
        Action[] ghostRules = { new GhostAttackTransitionCriteria(g).CheckTransitions, new GhostGotHitTransitionCriteria(g).CheckTransitions };
        Assert.Equal(new[] { 0, 0 }, Switches(g.logic, ghostRules));
        g.healthMod.currentHealth = 0;
        // The ghost's two rules switch nothing while it lives and both switch to 5 at zero health.
        Assert.Equal(new[] { 5, 5 }, Switches(g.logic, ghostRules));
    }
}
