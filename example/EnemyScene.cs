// The enemies' scene, the host's part: a small field with the player and its sword, the managers the
// enemies look up, and the spawner with one level of a knight, a ranged knight and a teleporting
// wizard, each built as its prefab is in the Inspector; then frames run with the contacts and
// animation events Unity would deliver. Everything else is the enemies' own code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static Host;

static class EnemyScene
{
    public static void Run()
    {
        Console.WriteLine("== Enemies");
        // The camera is left at its default position, and no FollowCamera is added.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        new GameObject("Dictionary") { tag = "Dict" }.AddComponent<DialogContainer>();
        // The Rect spans x -8 to 8 and y -5 to 5. No walls are built in this scene.
        new GameObject("GameField") { tag = "GameField" }.AddComponent<WizardTeleportArea>().teleportArea = new Rect(-8, -5, 16, 10);
        // The pillar is untagged, so Deliver never tests it. It is on layer 8, a box 1 by 2
        // standing 3 units left of the origin.
        var pillar = new GameObject("Pillar") { layer = 8 };
        pillar.transform.position = new Vector3(-3, 0, 0);
        pillar.AddComponent<BoxCollider2D>().size = new Vector2(1, 2);
        var scripts2 = new GameObject("Scripts2") { tag = "Scripts2" };
        var gm = scripts2.AddComponent<GameplayManager>();
        gm.events = scripts2.AddComponent<GameEvents>();
        // The same HitFX is used for both effects.
        gm.projHitEffect = gm.invulnHitEffect = Prefab("HitFX").transform;
        scripts2.AddComponent<ProjBoss>();

        // The player stands in the middle; its sword orbits it (the game's RotateSword).
        var player = new GameObject("Player") { tag = "Player" };
        // Unlike the boss scene, the player gets no PlayerControl, no TestingBot and no drag.
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<CircleCollider2D>().radius = 0.4f;
        player.AddComponent<SpriteRenderer>();
        var health = player.AddComponent<HealthMod>();
        // The player starts at 6 of 6 health.
        health.maxHealth = health.currentHealth = 6;
        Sword(player);

        // The level as its asset lists it: one of each, a second apart.
        var prefabs = new[] { KnightPrefab(), RangedKnightPrefab(), WizardPrefab() };
        var level = ScriptableObject.CreateInstance<SpawnLevel>();
        level.levelNumber = 1;
        level.requireKillAll = true;
        level.enemyList = prefabs.ToList();
        // Each type spawns once, at 0, 1 and 2 seconds, with no delay between repeats.
        level.maxEnemies = prefabs.Select(p => 1).ToList();
        level.enemyDelayTimes = new List<float> { 0, 1, 2 };
        level.interSpawnDelays = prefabs.Select(p => 0f).ToList();
        // These three flags all point to one shared list of false values.
        level.closeSpawns = level.isGhost = level.isStoreGuy = prefabs.Select(p => false).ToList();
        var spawner = new GameObject("Spawner") { tag = "Spawner" }.AddComponent<EnemySpawner>();
        spawner.levels.Add(level);
        spawner.levelLabel = spawner.gameObject.AddComponent<LevelLabel>();
        spawner.levelLabel.label = new GameObject("LevelLabel").AddComponent<dfLabel>();
        // Each point becomes a transform at (-6, 3), (6, 3) or (6, -3).
        spawner.forestSpawners = new[] { new Vector3(-6, 3), new Vector3(6, 3), new Vector3(6, -3) }
            .Select(p => { var t = new GameObject("SpawnPoint").transform; t.position = p; return t; }).ToArray();

        var kills = new List<int>();
        // The delegate is kept so that the same instance can be removed when the run ends.
        Action<int, Transform> count = (id, t) => kills.Add(id);
        GameEvents.monsterKilled += count;
        // shots is static, so it is reset before each run.
        shots = 0;
        StandIn.Step(1f / 60f);
        spawner.StartSpawning();
        var reached = new Dictionary<GameObject, List<string>>();
        var last = new Dictionary<GameObject, float>();
        // The loop covers 40 simulated seconds, which is 2400 frames.
        for (float t = 0; t < 40f; t += 1f / 60f)
        {
            Deliver();
            // The spawner's enemyList is read every frame. Each entry is expected to carry an
            // AILogic, and its health is sampled into last.
            foreach (var logic in spawner.enemyList.Select(e => e.GetComponent<AILogic>()))
            {
                // Entries are keyed by GameObject, so two enemies with the same name would keep
                // separate lists.
                if (!reached.TryGetValue(logic.gameObject, out var states)) reached[logic.gameObject] = states = new List<string>();
                string state = StateOf(logic);
                if (state != null && !states.Contains(state)) states.Add(state);
                last[logic.gameObject] = logic.GetComponent<HealthMod>().currentHealth;
            }
            StandIn.Step(1f / 60f);
        }

        foreach (var e in reached)
            Console.WriteLine("  {0}: health {1}/{2}, states {3}", e.Key.name, last[e.Key], e.Key.GetComponent<HealthMod>().maxHealth, string.Join(", ", e.Value));
        Console.WriteLine("  kills (ids): {0}; ranged knight's shots: {1}", string.Join(", ", kills), shots);
        GameEvents.monsterKilled -= count;
        StandIn.Clear();
        // touching and shooting are static. Clearing them stops stale contacts and stale Shoot
        // values from suppressing messages in a later run.
        touching.Clear();
        shooting.Clear();
    }

    static string StateOf(AILogic logic) =>
        typeof(AILogic).GetField("currentState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(logic)?.GetType().Name;

    static readonly HashSet<(GameObject, GameObject)> touching = new HashSet<(GameObject, GameObject)>();
    /// <summary>
    /// shooting remembers each animator's last Shoot value, so a shot is fired on the change to a
    /// positive value rather than on every frame it stays positive.
    /// </summary>
    static readonly Dictionary<Animator, int> shooting = new Dictionary<Animator, int>();
    static int shots;

    /// <summary>
    /// What Unity reports: a collision when the sword or the player starts to overlap an enemy or a
    /// shot (told to both), and the ranged knight's Shoot clip event, FireShot.
    /// </summary>
    static void Deliver()
    {
        var live = StandIn.Objects.Where(g => g.activeInHierarchy && g.GetComponent<Collider2D>() != null && g.GetComponent<Collider2D>().enabled).ToList();
        // Objects tagged Enemy include the projectiles, because ShotPrefab tags its shot the same
        // way.
        foreach (var self in live.Where(g => g.tag == "Player" || g.tag == "Weapon"))
            foreach (var other in live.Where(g => g.tag == "Enemy"))
            {
                bool now = Vector2.Distance(self.transform.position, other.transform.position) < Radius(self) + Radius(other);
                if (now && touching.Add((self, other)))
                {
                    // DontRequireReceiver lets the message reach objects that have no handler,
                    // such as a shot, without an error.
                    other.SendMessage("OnCollisionEnter2D", new Collision2D(other, self), SendMessageOptions.DontRequireReceiver);
                    self.SendMessage("OnCollisionEnter2D", new Collision2D(self, other), SendMessageOptions.DontRequireReceiver);
                }
                else if (!now) touching.Remove((self, other));
            }
        // Shots are counted on the rising edge, and GetValueOrDefault gives 0 for an animator not
        // seen before. For example, Shoot values of 0, 1, 1, 0, 2 send FireShot twice.
        foreach (var knight in live.Select(g => g.GetComponent<KnightRangedAttackState>()).Where(k => k != null))
        {
            int shoot = knight.anim.GetInteger("Shoot");
            if (shoot > 0 && shooting.GetValueOrDefault(knight.anim) <= 0) { knight.SendMessage("FireShot"); shots++; }
            shooting[knight.anim] = shoot;
        }
    }

    /// <summary>
    /// A box counts as a circle through its corners. For example, the 1 by 2 pillar would have a
    /// radius of about 1.12.
    /// </summary>
    static float Radius(GameObject go) =>
        go.GetComponent<Collider2D>() is CircleCollider2D c ? c.radius : ((BoxCollider2D)go.GetComponent<Collider2D>()).size.magnitude / 2f;

    /// <summary>What the three enemies share: body, health, target, attack, sight, state machine, hits.</summary>
    class Body
    {
        /// <summary>
        /// Enemy fills these fields. aiPath and pathFind stay null for an enemy that does not walk.
        /// </summary>
        public GameObject go, shadow;
        public SpriteRenderer sr;
        public Animator anim;
        public CircleCollider2D cir2d;
        public HealthMod health;
        public TargetMod target;
        public AttackMod attack;
        public LineOfSightMod los;
        public AILogic logic;
        public AttackableMod attackable;
        public FlipArt flip;
        public DeathSpawn ds;
        public AIPathing aiPath;
        public PathFindMod pathFind;
    }

    /// <summary>The wizard's sprite is a child, which it hides when it teleports.</summary>
    static Body Enemy(string name, float hp, float attackDistance, bool walks, bool spriteChild = false)
    {
        var b = new Body { go = Prefab(name, "Enemy") };
        var go = b.go;
        go.AddComponent<Rigidbody2D>();
        b.cir2d = go.AddComponent<CircleCollider2D>();
        // The radius-0.4 circle is the body's only collider here. The knight's breaker sits on a
        // child.
        b.cir2d.radius = 0.4f;
        // With spriteChild set, the renderer goes on a child named Sprite. Otherwise it goes on
        // the root.
        b.sr = (spriteChild ? Child("Sprite", go) : go).AddComponent<SpriteRenderer>();
        b.anim = go.AddComponent<Animator>();
        go.AddComponent<EnemySounds>();
        b.health = go.AddComponent<HealthMod>();
        b.health.maxHealth = hp;
        b.target = go.AddComponent<TargetMod>();
        b.attack = go.AddComponent<AttackMod>();
        b.attack.attackModeDistance = attackDistance;
        b.los = go.AddComponent<LineOfSightMod>();
        b.logic = go.AddComponent<AILogic>();
        go.AddComponent<HitByAbility>();
        b.ds = go.AddComponent<DeathSpawn>();
        // Every enemy built here drops one Coin prefab.
        b.ds.drops = new[] { Prefab("Coin").transform };
        b.flip = go.AddComponent<FlipArt>();
        b.flip.art = b.sr;
        if (walks)
        {
            b.aiPath = go.AddComponent<AIPathing>();
            b.pathFind = go.AddComponent<PathFindMod>();
        }
        b.attackable = go.AddComponent<AttackableMod>();
        var a = b.attackable;
        a.healthMod = a.healthScript = b.health;
        // aipath receives pathFind, which is null for the wizard.
        a.logic = b.logic; a.aipath = b.pathFind; a.anim = b.anim; a.sr = b.sr; a.flip = b.flip; a.owner = go;
        a.hitFX = a.invulnHitFX = Prefab("EnemyHitFX");
        b.shadow = Child("Shadow", go);
        b.shadow.AddComponent<SpriteRenderer>();
        return b;
    }

    static GameObject KnightPrefab()
    {
        // The knight has 2 health and attacks within 9.
        var b = Enemy("Knight", 2, 9f, true);
        var k = b.go.AddComponent<Knight>();
        k.healthMod = b.health; k.attackMod = b.attack; k.targetMod = b.target; k.losMod = b.los; k.pathFindMod = b.pathFind;
        k.attackableMod = b.attackable; k.logic = b.logic; k.sr = b.sr; k.anim = b.anim; k.cir2d = b.cir2d; k.shadow = b.shadow;
        k.aiPath = b.aiPath; k.spawnFX = Prefab("SpawnFX").transform;
        // The breaker circle starts disabled and is shared by the attack and pursue states.
        var breaker = Child("Breaker", b.go).AddComponent<CircleCollider2D>();
        breaker.enabled = false;
        k.attackState = b.go.AddComponent<KnightAttackState>();
        var atk = k.attackState;
        atk.owner = k; atk.anim = b.anim; atk.aiPath = b.aiPath; atk.flip = b.flip; atk.breakerCir = breaker;
        atk.dashFX = Child("DashFX", b.go);
        k.patrolState = b.go.AddComponent<KnightPatrolState>();
        k.patrolState.owner = k; k.patrolState.anim = b.anim; k.patrolState.aiPath = b.aiPath; k.patrolState.targetObj = Prefab("PatrolPoint").transform;
        k.pursueState = b.go.AddComponent<KnightPursueState>();
        k.pursueState.owner = k; k.pursueState.spawnBreaker = breaker;
        k.searchState = b.go.AddComponent<KnightSearchState>();
        k.searchState.owner = k;
        k.gotHitState = b.go.AddComponent<KnightGotHitState>();
        k.gotHitState.owner = k;
        k.dieState = b.go.AddComponent<KnightDieState>();
        var die = k.dieState;
        die.spritePivot = b.go.transform; die.deathFX = Prefab("DeathFX").transform; die.cir2d = b.cir2d; die.anim = b.anim;
        die.sr = b.sr; die.healthMod = b.health; die.shadow = b.shadow; die.ds = b.ds;
        return b.go;
    }

    static GameObject RangedKnightPrefab()
    {
        // The ranged knight has 2 health and attacks within 25.
        var b = Enemy("RangedKnight", 2, 25f, true);
        var k = b.go.AddComponent<KnightRanged>();
        k.healthMod = k.healthscript = b.health; k.attackMod = b.attack; k.targetMod = b.target; k.losMod = b.los;
        k.pathFindMod = b.pathFind; k.logic = b.logic; k.sr = b.sr; k.anim = b.anim; k.cir2d = b.cir2d; k.shadow = b.shadow;
        k.aiPath = b.aiPath; k.spawnFX = Prefab("SpawnFX").transform;
        // It gets three 1 by 1 palette textures.
        k.paletteTexs = new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
        // A single RetreatPoint is shared by the attack, patrol and escape states.
        var spot = Prefab("RetreatPoint").transform;
        var fire = b.go.AddComponent<FireProjectileMod>();
        fire.projectile = ShotPrefab();
        k.attackState = b.go.AddComponent<KnightRangedAttackState>();
        var atk = k.attackState;
        atk.owner = k; atk.fireProjectileMod = fire; atk.anim = b.anim; atk.aiPath = b.aiPath; atk.flip = b.flip; atk.targetObj = spot;
        atk.spawnBreaker = Child("Breaker", b.go).AddComponent<CircleCollider2D>();
        atk.spawnBreaker.enabled = false;
        atk.dashFX = Child("DashFX", b.go);
        // It fires 3 shots, 0.5 seconds apart, after 1 second of setup, and retreats 3 to 8 units.
        atk.totalShots = 3; atk.shotTimer = 0.5f; atk.setupTime = 1f; atk.minRetreatDistance = 3f; atk.maxRetreatDistance = 8f;
        k.patrolState = b.go.AddComponent<KnightRangedPatrolState>();
        k.patrolState.owner = k; k.patrolState.anim = b.anim; k.patrolState.aiPath = b.aiPath; k.patrolState.targetObj = spot;
        k.pursueState = b.go.AddComponent<KnightRangedPursueState>();
        k.pursueState.owner = k;
        k.searchState = b.go.AddComponent<KnightRangedSearchState>();
        k.searchState.owner = k;
        k.gotHitState = b.go.AddComponent<KnightRangedGotHitState>();
        // The got-hit state's aiPath is given the PathFindMod, not the AIPathing.
        k.gotHitState.owner = k; k.gotHitState.aiPath = b.pathFind; k.gotHitState.flip = b.flip;
        k.escapeState = b.go.AddComponent<KnightRangedEscapeState>();
        var esc = k.escapeState;
        esc.owner = k; esc.attackable = b.attackable; esc.attackState = atk; esc.aiPath = b.aiPath; esc.flip = b.flip; esc.targetObj = spot;
        k.dieState = b.go.AddComponent<KnightRangedDieState>();
        var die = k.dieState;
        die.aiPath = b.aiPath; die.pathFindMod = b.pathFind; die.spritePivot = b.go.transform; die.deathFX = Prefab("DeathFX").transform;
        die.cir2d = b.cir2d; die.anim = b.anim; die.sr = b.sr; die.healthMod = b.health; die.shadow = b.shadow; die.attackstate = atk; die.ds = b.ds;
        return b.go;
    }

    static GameObject WizardPrefab()
    {
        // The wizard has 1 health, attacks within 36, does not walk, and puts its sprite on a
        // child.
        var b = Enemy("Wizard", 1, 36f, false, true);
        var sprite = b.sr.gameObject;
        var w = b.go.AddComponent<TeleportingWizard>();
        w.sr = b.sr; w.anim = b.anim; w.cir2d = b.cir2d; w.spawnFX = Prefab("SpawnFX").transform; w.shadow = b.shadow; w.spriteObj = sprite;
        w.healthscript = w.healthMod = b.health; w.attackMod = b.attack; w.targetMod = b.target; w.losMod = b.los; w.logic = b.logic;
        w.paletteTexs = new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
        var fire = b.go.AddComponent<FireProjectileMod>();
        fire.projectile = ShotPrefab();
        w.attackState = b.go.AddComponent<TeleportingWizardAttackState>();
        w.attackState.owner = w; w.attackState.fireProjectileMod = fire; w.attackState.anim = b.anim;
        w.teleportState = b.go.AddComponent<TeleportingWizardTeleportState>();
        var tele = w.teleportState;
        // The teleport state is handed the attack state as well as the sprite and shadow.
        tele.owner = w; tele.sprite = b.sr; tele.shadow = b.shadow; tele.teleFX = Prefab("TeleportFX").transform; tele.anim = b.anim; tele.attackState = w.attackState;
        w.searchState = b.go.AddComponent<TeleportingWizardSearchState>();
        w.searchState.owner = w;
        w.gotHitState = b.go.AddComponent<TeleportingWizardGotHitState>();
        w.gotHitState.owner = w;
        w.dieState = b.go.AddComponent<TeleportingWizardDieState>();
        var die = w.dieState;
        die.spritePivot = b.go.transform; die.anim = b.anim; die.cir2d = b.cir2d; die.deathFX = Prefab("DeathFX").transform; die.sr = b.sr;
        // The die state gets the shadow's SpriteRenderer, not the shadow object.
        die.shadowSR = b.shadow.GetComponent<SpriteRenderer>(); die.ds = b.ds;
        return b.go;
    }

    static Transform ShotPrefab()
    {
        // The Enemy tag is what makes Deliver test the shot against the player and the sword. Each
        // call builds a separate shot, so the ranged knight and the wizard each have their own.
        var shot = Prefab("Fireball", "Enemy");
        shot.AddComponent<Rigidbody2D>();
        // A shot is a circle of radius 0.2.
        shot.AddComponent<CircleCollider2D>().radius = 0.2f;
        shot.AddComponent<SpriteRenderer>();
        return shot.transform;
    }
}
