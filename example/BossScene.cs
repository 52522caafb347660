// The boss levels' scene, the host's part: the field with its walls, the player and its orbiting
// sword, the managers and labels the bosses look up, and the spawner with the campaign's boss
// levels (ghosts, then the boss knight, the boss slime with its minions and the lich), each boss
// built as its prefab is in the Inspector; then frames run with the contacts and animation events
// Unity would deliver. Everything else is the game's own code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DarkTonic.MasterAudio;
using UnityEngine;
using static Host;

static class BossScene
{
    public static void Run()
    {
        Console.WriteLine("== Bosses");
        // The camera sits 10 units in front of the field's plane, and FollowCamera is given limits
        // of -9 to 9 across and -6 to 6 up and down.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        var follow = camera.AddComponent<FollowCamera>();
        follow.xMin = -9; follow.xMax = 9; follow.yMin = -6; follow.yMax = 6;
        // The bosses' intro captions are not among the shipped lines; the host names them.
        Resources.Register("Dialog/english", new TextAsset(Resources.Load<TextAsset>("Dialog/english").text + "2330\t(boss intro)\n2630\t(final battle)\n"));
        // Each manager object is tagged so that code which searches by tag can find it. Only the
        // tag and the component matter here.
        new GameObject("Dictionary") { tag = "Dict" }.AddComponent<DialogContainer>();
        new GameObject("Playlists") { tag = "PLC" }.AddComponent<PlaylistController>();
        // The off-screen pointers' root moves with the camera, in the field's plane.
        var cameraRoot = Child("CameraRoot", camera);
        cameraRoot.tag = "CameraRoot";
        // The camera is at z -10, so a local z of 10 puts this root at world z 0.
        cameraRoot.transform.localPosition = new Vector3(0, 0, 10);
        // The QuestCompletionListener is kept so that its bossSlimeNum can be printed when the run
        // ends.
        var qcl = new GameObject("Base") { tag = "Base" }.AddComponent<QuestCompletionListener>();
        var bossLabel = new GameObject("BossLabel") { tag = "BossLabel" }.AddComponent<dfLabel>();
        bossLabel.gameObject.AddComponent<dfTweenFloat>();
        // The Rect covers x -7 to 7 and y -4 to 4. That keeps it inside the walls, whose inner
        // faces are at x ±8 and y ±4.5.
        new GameObject("GameField") { tag = "GameField" }.AddComponent<WizardTeleportArea>().teleportArea = new Rect(-7, -4, 14, 8);
        // There are four walls. The top and bottom walls are 18 by 1 at y ±5, and the side walls
        // are 1 by 12 at x ±8.5. The Blocker tag is what Deliver and Overlap use to recognise a
        // wall.
        foreach (var (at, size) in new[] { (new Vector3(0, 5), new Vector2(18, 1)), (new Vector3(0, -5), new Vector2(18, 1)), (new Vector3(8.5f, 0), new Vector2(1, 12)), (new Vector3(-8.5f, 0), new Vector2(1, 12)) })
        {
            var wall = new GameObject("Wall") { tag = "Blocker" };
            wall.transform.position = at;
            wall.AddComponent<BoxCollider2D>().size = size;
        }
        // Scripts2 holds the shared managers, so they are found through one tagged object.
        var scripts2 = new GameObject("Scripts2") { tag = "Scripts2" };
        var gm = scripts2.AddComponent<GameplayManager>();
        gm.events = scripts2.AddComponent<GameEvents>();
        gm.projHitEffect = gm.invulnHitEffect = Prefab("HitFX").transform;
        // The cop is kept so that its count can be sampled every frame for the highest number of
        // pointers.
        var cop = scripts2.AddComponent<UIIndicatorCop>();
        // This must run before SlimePrefab and LichPrefab are called, because both copy
        // pointerPrefab into their UIindicator when they are built.
        pointerPrefab = Prefab("Pointer", "Compass").transform;
        pointerPrefab.gameObject.AddComponent<SpriteRenderer>();
        pointerPrefab.gameObject.AddComponent<CompassPointer>();
        scripts2.AddComponent<ProjBoss>();
        // TileFadeOut gets one environment object and one playlist name.
        var tiles = scripts2.AddComponent<TileFadeOut>();
        tiles.environments = new[] { new GameObject("Forest") };
        tiles.environPlaylists = new[] { "Forest Playlist" };

        // The player, steered by the game's testing bot in the campaign; its sword orbits it (the game's RotateSword).
        AppOptions.enableBotStat = true;
        // AppOptions is set through its type, so it is static. That is why enableBotStat is
        // switched off again once the run ends.
        AppOptions.endless = false;
        var inControl = new GameObject("InControl") { tag = "InControl" };
        inControl.AddComponent<InControl.TouchManager>();
        // The touch manager gets Pad and Stick children.
        Child("Pad", inControl); Child("Stick", inControl);
        var player = new GameObject("Player") { tag = "Player" };
        player.AddComponent<Rigidbody2D>().drag = 2;
        player.AddComponent<CircleCollider2D>().radius = 0.4f;
        player.AddComponent<SpriteRenderer>();
        var health = player.AddComponent<HealthMod>();
        // The player starts at 6 of 6 health. The final line reports what remains.
        health.maxHealth = health.currentHealth = 6;
        player.AddComponent<PlayerControl>();
        player.AddComponent<TestingBot>();
        Sword(player);

        // The campaign's levels as their assets list them: a ghost wave, then one boss a level.
        var spawner = new GameObject("Spawner") { tag = "Spawner" }.AddComponent<EnemySpawner>();
        // The level label's dfLabel lives on its own object, apart from the spawner.
        spawner.levelLabel = spawner.gameObject.AddComponent<LevelLabel>();
        spawner.levelLabel.label = new GameObject("LevelLabel").AddComponent<dfLabel>();
        // Forest spawns and safety spawns share the same four points at (±6, ±3), well inside the
        // walls.
        spawner.forestSpawners = spawner.safetySpawns = Points(new Vector3(-6, 3), new Vector3(6, 3), new Vector3(6, -3), new Vector3(-6, -3));
        // These ghost points lie outside the walled area: two are beyond the side walls at x ±8.5,
        // and (1, 6) is above the top wall at y 5.
        spawner.ghostSpawners = Points(new Vector3(-9, 1), new Vector3(9, -1), new Vector3(1, 6));
        // Tester's blockingLayers is 1 << 8, which is 256, a mask with only layer 8 set.
        spawner.spawnTester = Tester();
        // The minion is built once and handed to the boss slime. It needs pointerPrefab, which has
        // already been set above.
        var minion = SlimePrefab();
        // The levels are numbered 1 to 4. Only the first is not a boss level, and it sends 3
        // ghosts. Every other level has a single boss.
        spawner.levels = new List<SpawnLevel>
        {
            Level(1, false, GhostPrefab(), 3),
            Level(2, true, BossKnightPrefab(), 1),
            Level(3, true, BossSlimePrefab(minion), 1),
            Level(4, true, LichPrefab(), 1),
        };

        var kills = new List<int>();
        var bossKills = new List<int>();
        // Both handlers are kept in variables because removing them from the events when the run
        // ends needs these same delegate instances.
        Action<int, Transform> kill = (id, t) => kills.Add(id);
        Action<int, Vector3, Transform> bossKill = (id, p, t) => bossKills.Add(id);
        GameEvents.monsterKilled += kill;
        GameEvents.bossKillEvent += bossKill;
        // One frame is stepped before spawning starts.
        StandIn.Step(1f / 60f);
        spawner.StartSpawning();
        var reached = new Dictionary<string, List<string>>();
        int minions = 0, pointers = 0;
        string pointed = "none";
        // The loop covers 150 simulated seconds at 60 frames a second, which is 9000 frames.
        for (float t = 0; t < 150f; t += 1f / 60f)
        {
            // Contacts are worked out from the positions the previous step left, before this
            // frame's step moves anything.
            Deliver();
            // Every active object with an AILogic adds the names of the states it reaches, in the
            // order first seen. Entries are keyed by name, so several objects sharing a name, such
            // as the three ghosts, merge into one list.
            foreach (var logic in StandIn.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<AILogic>()).Where(l => l != null))
            {
                if (!reached.TryGetValue(logic.name, out var states)) reached[logic.name] = states = new List<string>();
                string state = StateOf(logic);
                if (state != null && !states.Contains(state)) states.Add(state);
            }
            // slimesSpawned is a static that can fall as minions die, so the highest value seen is
            // kept.
            minions = Math.Max(minions, BossSlimeAI.slimesSpawned);
            pointers = Math.Max(pointers, cop.count);
            // Only the first active CompassPointer with a target is described. Because the
            // description is overwritten each frame, the printout shows the last frame in which
            // one existed.
            var shown = StandIn.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<CompassPointer>()).FirstOrDefault(p => p != null && p.target != null);
            if (shown != null) pointed = string.Format("{0:F1} from the camera's centre, turned {1:F0} toward its {2} at {3:F1}", shown.transform.localPosition,
                shown.transform.eulerAngles.z, shown.target.root.name, shown.target.position - cameraRoot.transform.position);
            StandIn.Step(1f / 60f);
        }

        foreach (var e in reached)
            Console.WriteLine("  {0}: {1}", e.Key, string.Join(", ", e.Value));
        // currentLevelNumber is read from the type, so it is whatever the spawner reached by the
        // end.
        Console.WriteLine("  level {0} of {1}; bosses killed (ids): {2}; other kills (ids): {3}", EnemySpawner.currentLevelNumber, spawner.levels.Count, string.Join(", ", bossKills), string.Join(", ", kills));
        Console.WriteLine("  minion slimes out at most: {0}; boss slimes killed: {1}; chests left: {2}; player health {3}/{4}", minions, qcl.bossSlimeNum,
            StandIn.Objects.Count(g => g.activeInHierarchy && g.name == "Chest"), health.currentHealth, health.maxHealth);
        Console.WriteLine("  off-screen pointers out at most: {0}; the last stood {1}", pointers, pointed);
        AppOptions.enableBotStat = false;
        GameEvents.monsterKilled -= kill;
        GameEvents.bossKillEvent -= bossKill;
        // touching is static. A pair left in it would stop the next run from reporting that
        // contact's first touch, so it is cleared here together with the objects.
        StandIn.Clear();
        touching.Clear();
    }

    /// <summary>
    /// This reads AILogic's private currentState field by reflection and returns the state's type
    /// name. It returns null while no state is set.
    /// </summary>
    static string StateOf(AILogic logic) =>
        typeof(AILogic).GetField("currentState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(logic)?.GetType().Name;

    /// <summary>
    /// touching holds the (self, other) pairs that overlap right now. An enter message goes out
    /// only when a pair is newly added, so each contact is reported once until the pair separates.
    /// </summary>
    static readonly HashSet<(GameObject, GameObject)> touching = new HashSet<(GameObject, GameObject)>();
    static Transform pointerPrefab;

    /// <summary>
    /// What Unity reports: a contact when the sword or the player starts to overlap an enemy (a
    /// trigger for the ghosts, a collision told to both otherwise), or an enemy a wall; and the
    /// minion slime's JumpPrep clip event, AnimDone; and a renderer with a pointer leaving or coming
    /// back into the camera's view.
    /// </summary>
    static void Deliver()
    {
        // live holds active objects whose Collider2D, as GetComponent returns it, is enabled.
        // Objects with a disabled collider drop out of every contact test.
        var live = StandIn.Objects.Where(g => g.activeInHierarchy && g.GetComponent<Collider2D>() != null && g.GetComponent<Collider2D>().enabled).ToList();
        var enemies = live.Where(g => g.tag == "Enemy").ToList();
        // Players, weapons and walls are tested against enemies only. Enemies are never tested
        // against one another.
        foreach (var self in live.Where(g => g.tag == "Player" || g.tag == "Weapon" || g.tag == "Blocker"))
            foreach (var other in enemies)
            {
                bool now = Overlap(self, other);
                // HashSet.Add returns false when the pair is already present. A contact that
                // carries on therefore sends nothing after its first frame.
                if (now && touching.Add((self, other)))
                {
                    // When the enemy's collider is a trigger, only the enemy hears about it, with
                    // self's collider. The continue skips both collision messages.
                    if (other.GetComponent<Collider2D>().isTrigger) { other.SendMessage("OnTriggerEnter2D", self.GetComponent<Collider2D>()); continue; }
                    // Each side receives its own Collision2D, built with itself first. A wall has
                    // no scripts to tell, so it is skipped.
                    other.SendMessage("OnCollisionEnter2D", new Collision2D(other, self));
                    if (self.tag != "Blocker") self.SendMessage("OnCollisionEnter2D", new Collision2D(self, other));
                }
                else if (!now) touching.Remove((self, other));
            }
        // A set JumpPrep trigger stands for the clip reaching its event. Resetting the trigger
        // before sending AnimDone makes the event fire once for each time the trigger is set.
        foreach (var slime in live.Select(g => g.GetComponent<spawnedSlimeAI>()).Where(s => s != null && s.anim.IsTriggerSet("JumpPrep")))
        {
            slime.anim.ResetTrigger("JumpPrep");
            slime.SendMessage("AnimDone");
        }
        // Camera.main finds the camera tagged MainCamera at the start of Run.
        var view = Camera.main;
        // The ToList snapshot means objects created or removed by the visibility handlers do not
        // change the sequence being walked.
        foreach (var r in StandIn.Objects.Where(g => g.activeInHierarchy && g.GetComponent<UIindicator>() != null).Select(g => g.GetComponent<Renderer>()).ToList())
        {
            Vector2 d = r.transform.position - view.transform.position;
            // An object counts as seen when it is inside the view's half-width, orthographicSize
            // times aspect, and half-height, orthographicSize. For example, with size 5 and aspect
            // 1.5, a renderer 8 units to the right is off-screen, because 8 is not below 7.5.
            bool seen = Mathf.Abs(d.x) < view.orthographicSize * view.aspect && Mathf.Abs(d.y) < view.orthographicSize;
            // The message goes out only when visibility changes, and isVisible is updated first.
            // Each crossing of the view's edge therefore produces one call.
            if (seen != r.isVisible) { r.isVisible = seen; r.SendMessage(seen ? "OnBecameVisible" : "OnBecameInvisible"); }
        }
    }

    /// <summary>A wall (a long box) counts only while the body moves into it, as it would be pressed against it, from Unity's contact offset (0.01) away.</summary>
    static bool Overlap(GameObject a, GameObject b)
    {
        // Anything other than a wall is treated as a circle. The two objects touch when their
        // centres are closer than the sum of their radii.
        if (a.tag != "Blocker")
            return Vector2.Distance(a.transform.position, b.transform.position) < Radius(a) + Radius(b);
        // Adding 0.02 to each axis grows the box by 0.01 on every side.
        var size = ((BoxCollider2D)a.GetComponent<Collider2D>()).size + new Vector2(0.02f, 0.02f);
        Vector2 gap = a.transform.position - b.transform.position;
        // A body with no Rigidbody2D counts as still. A still body never registers against a wall.
        Vector2 v = b.GetComponent<Rigidbody2D>()?.velocity ?? Vector2.zero;
        // A wide wall tests motion along y, and a tall wall tests it along x. For example, at the
        // top wall (y 5, box grown to 18.02 by 1.02), a body of radius 0.4 at y 4.2 moving up at 1
        // has a gap of 0.8, which is below 0.51 + 0.4, and a product of 0.8 × 1, which is above 0,
        // so it touches. If it moves down, it does not.
        return Mathf.Abs(gap.x) < size.x / 2 + Radius(b) && Mathf.Abs(gap.y) < size.y / 2 + Radius(b) && (size.x > size.y ? gap.y * v.y : gap.x * v.x) > 0;
    }

    /// <summary>
    /// A box counts as a circle through its corners. For example, a 1 by 2 box has radius √5 / 2,
    /// about 1.12.
    /// </summary>
    static float Radius(GameObject go) =>
        go.GetComponent<Collider2D>() is CircleCollider2D c ? c.radius : ((BoxCollider2D)go.GetComponent<Collider2D>()).size.magnitude / 2f;

    static SpawnLevel Level(int number, bool boss, GameObject prefab, int count)
    {
        // The lists below run in parallel, each with a single entry for the one prefab: count,
        // start delay 0, 3 seconds between spawns, and the ghost flag.
        var level = ScriptableObject.CreateInstance<SpawnLevel>();
        level.levelNumber = number;
        level.isBossLevel = boss;
        level.requireKillAll = true;
        level.initialWaveDelay = 2;
        level.enemyList = new List<GameObject> { prefab };
        level.maxEnemies = new List<int> { count };
        level.enemyDelayTimes = new List<float> { 0 };
        level.interSpawnDelays = new List<float> { 3 };
        // The ghost flag comes from whether the prefab carries IsGhost, so only the ghost level
        // sets it.
        level.isGhost = new List<bool> { prefab.GetComponent<IsGhost>() != null };
        // closeSpawns and isStoreGuy are the same list instance, so changing one also changes the
        // other.
        level.closeSpawns = level.isStoreGuy = new List<bool> { false };
        return level;
    }

    /// <summary>What the bosses share: body, health, the state machine and the hits it takes.</summary>
    static (GameObject go, Animator anim, HealthMod health, AILogic logic, AttackableMod attackable, SpriteRenderer sr) Enemy(string name, float hp, bool boss)
    {
        // No collider is added here. Each prefab adds its own, and the order of those collider
        // calls decides which one GetComponent<Collider2D> returns to Deliver.
        var go = Prefab(name, "Enemy");
        go.AddComponent<Rigidbody2D>();
        var anim = go.AddComponent<Animator>();
        go.AddComponent<EnemySounds>();
        go.AddComponent<HitByAbility>();
        var health = go.AddComponent<HealthMod>();
        health.maxHealth = hp;
        var logic = go.AddComponent<AILogic>();
        var sr = Child("Sprite", go).AddComponent<SpriteRenderer>();
        var a = go.AddComponent<AttackableMod>();
        // isGhost is simply the opposite of boss. That matches the one non-boss built with this
        // method, the ghost.
        a.healthMod = a.healthScript = health; a.logic = logic; a.anim = anim; a.sr = sr; a.owner = go; a.isBoss = boss; a.isGhost = !boss;
        a.hitFX = a.invulnHitFX = Prefab("EnemyHitFX");
        return (go, anim, health, logic, a, sr);
    }

    static GameObject GhostPrefab()
    {
        var b = Enemy("Ghost", 1, false);
        b.go.AddComponent<IsGhost>();
        var trigger = b.go.AddComponent<CircleCollider2D>();
        // This trigger is the ghost's only collider, so Deliver always sends it OnTriggerEnter2D
        // and never collision messages.
        trigger.radius = 0.4f; trigger.isTrigger = true;
        var g = b.go.AddComponent<Ghost>();
        g.healthMod = g.healthscript = b.health; g.logic = b.logic;
        g.damageMod = b.go.AddComponent<DamageMod>();
        // damage and maxDamage are both 1.
        g.damageMod.damage = g.damageMod.maxDamage = 1;
        var atk = g.attackState = b.go.AddComponent<GhostAttackState>();
        atk.owner = g; atk.anim = b.anim; atk.sr = b.sr; atk.attackable = b.attackable; atk.hitFX = Prefab("GhostHitFX").transform;
        atk.flipArt = b.go.AddComponent<FlipArt>();
        atk.flipArt.art = b.sr;
        atk.ghostTrail = Child("Trail", b.go).AddComponent<ParticleSystem>();
        // The trail's child gets a Renderer alongside its ParticleSystem.
        atk.ghostTrail.gameObject.AddComponent<Renderer>();
        g.dieState = b.go.AddComponent<GhostDieState>();
        g.dieState.owner = g; g.dieState.sr = b.sr; g.dieState.deathFX = Prefab("GhostDeathFX").transform;
        g.dieState.ds = b.go.AddComponent<DeathSpawn>();
        return b.go;
    }

    static GameObject BossKnightPrefab()
    {
        var b = Enemy("BossKnight", 4, true);
        // drag 3 is set on the Rigidbody2D that Enemy added.
        b.go.GetComponent<Rigidbody2D>().drag = 3;
        var k = b.go.AddComponent<BossKnight>();
        k.healthMod = b.health; k.logic = b.logic; k.attackableMod = b.attackable; k.sr = b.sr;
        // The solid circle of radius 0.5 is added before the trigger circle.
        k.colCir2d = b.go.AddComponent<CircleCollider2D>();
        k.colCir2d.radius = 0.5f;
        k.trigCir2d = b.go.AddComponent<CircleCollider2D>();
        k.trigCir2d.isTrigger = true;
        k.targetMod = b.go.AddComponent<TargetMod>();
        k.attackMod = b.go.AddComponent<AttackMod>();
        // attackModeDistance is 9.
        k.attackMod.attackModeDistance = 9;
        k.losMod = b.go.AddComponent<LineOfSightMod>();
        var path = b.go.AddComponent<AIPathing>();
        path.speed = 2.5f;
        // One MoveToTargetMod fills both pathFindMod and moveToTargetMod. AttackableMod is given
        // it as well, through aipath.
        k.pathFindMod = k.moveToTargetMod = b.go.AddComponent<MoveToTargetMod>();
        k.moveToTargetMod.aiPathing = path;
        b.attackable.aipath = k.pathFindMod;
        k.shadow = Child("Shadow", b.go);
        k.shadow.AddComponent<SpriteRenderer>();
        k.spawnFX = Prefab("SpawnFX").transform;
        // One Hover, on the sprite child, is shared by the patrol, attack and pursue states.
        var hover = b.sr.gameObject.AddComponent<Hover>();
        var flip = b.go.AddComponent<FlipArt>();
        flip.art = b.sr;
        b.attackable.flip = flip;
        k.patrolState = b.go.AddComponent<BossKnightPatrolState>();
        k.patrolState.owner = k; k.patrolState.anim = b.anim; k.patrolState.aiPath = path; k.patrolState.hover = hover;
        k.patrolState.targetObj = Prefab("PatrolPoint").transform;
        var atk = k.attackState = b.go.AddComponent<BossKnightAttackState>();
        atk.owner = k; atk.anim = b.anim; atk.aiPath = path; atk.hover = hover; atk.flip = flip;
        atk.dashFX = Child("DashFX", b.go);
        atk.dashFX.AddComponent<ParticleSystem>();
        atk.stunFX = Prefab("StunFX").transform;
        // The dash runs at speed 6, with a 0.3-second wait on each side of it.
        atk.dashSpeed = 6; atk.dashWait1 = atk.dashWait2 = 0.3f;
        k.pursueState = b.go.AddComponent<BossKnightPursueState>();
        k.pursueState.owner = k; k.pursueState.hover = hover;
        k.searchState = b.go.AddComponent<BossKnightSearchState>();
        k.searchState.owner = k;
        k.gotHitState = b.go.AddComponent<BossKnightGotHitState>();
        k.gotHitState.owner = k; k.gotHitState.attackable = b.attackable;
        var die = k.dieState = b.go.AddComponent<BossKnightDieState>();
        die.owner = k; die.anim = b.anim; die.sr = b.sr; die.cir2d = k.colCir2d; die.healthMod = b.health; die.shadow = k.shadow;
        die.spriteObj = b.sr.gameObject; die.spritePivot = b.go.transform; die.deathFXSpawners = new[] { b.go.transform };
        // Each call to Chest builds a separate chest prefab, so the knight, the lich and the slime
        // do not share one.
        die.deathFX = Prefab("BossExplosionFX").transform; die.deathFX2 = Prefab("BossGlowFX").transform; die.chestPrefab = Chest();
        die.deathSprite = Child("DeathSprite", b.go).AddComponent<SpriteRenderer>();
        var staff = Child("Staff", b.go);
        die.staffSR = staff.AddComponent<SpriteRenderer>(); die.staffSpin = staff.AddComponent<StaffSpin>();
        return b.go;
    }

    static Transform Chest()
    {
        // The end-of-run count looks for active objects with this name.
        var chest = Prefab("Chest");
        chest.AddComponent<SpriteRenderer>();
        return chest.transform;
    }

    static Transform Tester()
    {
        var tester = Prefab("SpawnTester");
        // 1 << 8 sets only the bit for layer 8.
        tester.AddComponent<SpawnTester>().blockingLayers = 1 << 8;
        return tester.transform;
    }

    static GameObject LichPrefab()
    {
        // The lich has 3 health, one less than the knight or the slime.
        var b = Enemy("BossLich", 3, true);
        var l = b.go.AddComponent<BossLich>();
        l.healthMod = l.healthscript = b.health; l.logic = b.logic; l.attackable = b.attackable; l.anim = b.anim; l.sr = b.sr;
        l.spriteObj = b.sr.gameObject;
        l.cir2d = b.go.AddComponent<CircleCollider2D>();
        l.cir2d.radius = 0.5f;
        l.box2d = b.go.AddComponent<BoxCollider2D>();
        // The box trigger is added after the solid circle of radius 0.5.
        l.box2d.isTrigger = true;
        l.targetMod = b.go.AddComponent<TargetMod>();
        l.attackMod = b.go.AddComponent<AttackMod>();
        l.losMod = b.go.AddComponent<LineOfSightMod>();
        // The indicator sits on the sprite child, so the Renderer that Deliver watches for
        // visibility is the lich's sprite.
        l.pointer = b.sr.gameObject.AddComponent<UIindicator>();
        l.pointer.pointerPrefab = pointerPrefab;
        l.shadow = Child("Shadow", b.go);
        l.shadow.AddComponent<SpriteRenderer>();
        l.spawnTester = Tester();
        // These are four spots 3 units out in each axis direction.
        l.offsets = new[] { new Vector3(3, 0), new Vector3(-3, 0), new Vector3(0, 3), new Vector3(0, -3) };
        var atk = l.attackState = b.go.AddComponent<BossLichAttackState>();
        atk.owner = l; atk.anim = b.anim; atk.fireballPrefab = Prefab("FireballStrike").transform;
        atk.fireProjectileMod = b.go.AddComponent<FireProjectileMod>();
        atk.fireProjectileMod.projectile = Prefab("Fireball").transform;
        atk.fireProjectileMod.projectile.gameObject.AddComponent<Rigidbody2D>();
        // A volley fires 3 projectiles.
        atk.fireProjectileMod.volley = 3;
        var tele = l.teleportState = b.go.AddComponent<BossLichTeleportState>();
        tele.owner = l; tele.anim = b.anim; tele.teleFX = Prefab("TeleportFX").transform;
        tele.breakerVol = Prefab("BreakerVolume").transform;
        // The breaker volume's circle is a trigger.
        tele.breakerVol.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        tele.staffParticles = Child("StaffFX", b.go);
        tele.staffParticles.AddComponent<ParticleSystem>();
        l.searchState = b.go.AddComponent<BossLichSearchState>();
        l.searchState.owner = l;
        l.gotHitState = b.go.AddComponent<BossLichGotHitState>();
        l.gotHitState.owner = l; l.gotHitState.anim = b.anim; l.gotHitState.attackable = b.attackable;
        var die = l.dieState = b.go.AddComponent<BossLichDieState>();
        die.owner = l; die.anim = b.anim; die.sr = b.sr; die.cir2d = l.cir2d; die.healthMod = b.health; die.shadow = l.shadow;
        die.spriteObj = b.sr.gameObject; die.spritePivot = b.go.transform; die.deathFXSpawners = new[] { b.go.transform };
        die.deathFX = Prefab("BossExplosionFX").transform; die.deathFX2 = Prefab("BossGlowFX").transform; die.chestPrefab = Chest();
        die.deathSprite = Child("DeathSprite", b.go).AddComponent<SpriteRenderer>();
        var staff = Child("Staff", b.go);
        die.staffSR = staff.AddComponent<SpriteRenderer>(); die.staffSpin = staff.AddComponent<StaffSpin>(); die.staffFX = Child("StaffDeathFX", b.go);
        return b.go;
    }

    /// <summary>The boss slime: a root that moves, and the slime sprite child that drops onto it.</summary>
    static GameObject BossSlimePrefab(GameObject minion)
    {
        // The spawner gets this root. It carries no Enemy tag, so Deliver tests contacts against
        // the tagged child only.
        var root = Prefab("BossSlime");
        var go = Child("SlimeBoss", root);
        go.tag = "Enemy";
        // The slime starts 6 units above its root.
        go.transform.localPosition = new Vector3(0, 6, 0);
        go.AddComponent<SpriteRenderer>();
        var s = go.AddComponent<BossSlimeAI>();
        s.rootSprite = root.transform;
        s.anim = go.AddComponent<Animator>();
        s.cir2d = go.AddComponent<CircleCollider2D>();
        s.cir2d.radius = 0.8f;
        s.trigger2d = go.AddComponent<CircleCollider2D>();
        s.trigger2d.isTrigger = true;
        // The boss slime uses HealthScript with maxHP 4, not HealthMod.
        s.healthscript = go.AddComponent<HealthScript>();
        s.healthscript.maxHP = 4;
        s.sounds = go.AddComponent<EnemySounds>();
        go.AddComponent<HitByAbility>();
        s.damageScript = go.AddComponent<Damage>();
        s.ds = go.AddComponent<DeathSpawn>();
        // The collision component is given the AI, its health and its own object.
        var coll = s.bsColl = go.AddComponent<BossSlimeCollision>();
        coll.bsai = s; coll.healthscript = s.healthscript; coll.spriteObj = go;
        coll.hitFX = Prefab("SlimeHitFX").transform; coll.blockFX = Prefab("SlimeBlockFX").transform;
        s.shadow = Child("Shadow", root);
        s.shadow.AddComponent<SpriteRenderer>();
        s.warningSprite = Child("Warning", root).AddComponent<SpriteRenderer>();
        s.offsets = new[] { new Vector3(3, 0), new Vector3(-3, 0), new Vector3(0, 3), new Vector3(0, -3) };
        // One tester object serves as both spawnTester and subTester.
        s.spawnTester = s.subTester = Tester();
        s.slimeSpawn = minion.transform;
        s.subSpawnFX = Prefab("SubSpawnFX").transform; s.deathFX = Prefab("BossExplosionFX").transform;
        s.chestPrefab = Chest(); s.slimeBreaker = Prefab("SlimeBreaker").transform; s.spawnFX = Prefab("LandFX");
        s.subSpawners = new Transform[4]; s.jumpTargs = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            // Turning right by 0, 90, 180 and 270 degrees gives about (1,0), (0,1), (-1,0) and
            // (0,-1). Sub-spawners sit at distance 1 in those directions and jump targets at
            // distance 3.
            var dir = Quaternion.Euler(0, 0, 90 * i) * Vector3.right;
            s.subSpawners[i] = Child("SubSpawner", root).transform;
            s.subSpawners[i].localPosition = dir;
            s.jumpTargs[i] = Child("JumpTarget", root).transform;
            s.jumpTargs[i].localPosition = dir * 3;
        }
        // vulnTime and airTime are 1.5 seconds, explodeTime is 0.5, and flashTime and solidTime
        // are both 0.3.
        s.vulnTime = 1.5f; s.airTime = 1.5f; s.explodeTime = 0.5f; s.flashTime = s.solidTime = 0.3f;
        return root;
    }

    static GameObject SlimePrefab()
    {
        var go = Prefab("Slime", "Enemy");
        var s = go.AddComponent<spawnedSlimeAI>();
        s.sr = go.AddComponent<SpriteRenderer>();
        s.anim = go.AddComponent<Animator>();
        s.cir2d = go.AddComponent<CircleCollider2D>();
        s.cir2d.radius = 0.4f;
        // A minion has 1 HP and a single solid circle of radius 0.4.
        go.AddComponent<HealthScript>().maxHP = 1;
        s.damageScript = go.AddComponent<Damage>();
        s.ds = go.AddComponent<DeathSpawn>();
        s.sounds = go.AddComponent<EnemySounds>();
        go.AddComponent<HitByAbility>();
        // The indicator is on the slime's own object, which also carries its SpriteRenderer.
        // Deliver watches that renderer.
        s.pointer = go.AddComponent<UIindicator>();
        s.pointer.pointerPrefab = pointerPrefab;
        s.shadow = Child("Shadow", go);
        s.shadow.AddComponent<SpriteRenderer>();
        s.deathFX1 = Prefab("SlimeDeathFX").transform;
        s.hitFXpixel1 = s.flashFX = Prefab("SlimeHitFX").transform;
        // There are three unit offsets: right, left and up.
        s.offsets = new[] { Vector3.right, Vector3.left, Vector3.up };
        return go;
    }
}
