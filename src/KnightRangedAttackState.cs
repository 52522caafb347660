/*
 * Drives a ranged knight's attack as one timed sequence. Execute starts DoAttack once, and
 * DoAttack runs setup, a volley of shots, a retreat to a random spot, a recovery pause and an end
 * step, awaiting each before the next. Every coroutine is tagged with the GameObject's instance
 * ID, so Exit, Attack and End can each stop the whole chain with one call. Update checks
 * transitions only while the state is active and the knight is neither locked mid-volley nor
 * retreating. End checks them itself once the sequence is done. The retreat borrows the owner's
 * target and pathfinding modules and hands the target back to the player afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using MEC;
using DarkTonic.MasterAudio;

public class KnightRangedAttackState : MonoBehaviour, AIState {
    public KnightRanged owner;

    public float RetreatSpeed = 2.0f;
    public float RetreatDistance = 2.0f;
    public float retreatTime = 2.0f;
    public FireProjectileMod fireProjectileMod;
    private bool runCoroutines;
    private Transform projectile;
    /// <summary>
    /// Holds owner.attackMod.attackModeDistance as read in Awake; ResetAttackModeDistance writes it
    /// back on End and on Exit.
    /// </summary>
    private float cachedAttackModeDistance;

    private KnightRangedAttackTransitionCriteria stateTransition;
    private bool stateActive = false;
    /// <summary>
    /// True from the first Execute until End or Exit. It guards Attack, so the per-frame Execute
    /// starts the sequence only once.
    /// </summary>
    private bool attacking = false;

    public int shots = 0;
    public int totalShots = 0;
    public CircleCollider2D spawnBreaker;
    public float RecoverDuration = 1.5f;
    public float setupTime = 2.0f;
    public Animator anim;
    public AIPathing aiPath;
    public bool firing;
    /// <summary>
    /// Set in SetupAttack and cleared when the volley ends, so Update checks no transitions while
    /// the knight charges and fires.
    /// </summary>
    private bool attackLocked;
    public float shotTimer;
    public float maxRetreatDistance;
    public float minRetreatDistance;
    /// <summary>
    /// Holds the absolute value of aiPath.direction and feeds the Idle animation in Recover.
    /// storedDirection keeps the sign for the Charge and Shoot animations and for SetupTargets.
    /// </summary>
    private int fireDirection;
    public FlipArt flip;
    public Transform targetObj;
    private Transform target;
    public bool pursueAfterSetup = true;
    private bool retreating;
    private float originalSpeed;
    private Transform player;
    /// <summary>
    /// Hides the inherited Component members; Awake fills both fields from GetComponent.
    /// </summary>
    internal new Transform transform;
    internal new Rigidbody2D rigidbody2D;
    private WizardTeleportArea gameField;

    public GameObject dashFX;

    public float retreatMultiplier = 5.0f;

    private int storedDirection;
    public float soundWaitTime;

    //counstructor
    public KnightRangedAttackState() {
    }

    public int stateID {
        get { return (int)AIStateID.ATTACK_STATE; }
    }


    //unity methods
    void Awake() {
        transform = GetComponent<Transform>();
        rigidbody2D = GetComponent<Rigidbody2D>();
        // An object tagged Player must exist when this component wakes, since
        // FindGameObjectWithTag returns null otherwise and reading .transform then throws.
        player = GameObject.FindGameObjectWithTag("Player").transform;
        stateTransition = new KnightRangedAttackTransitionCriteria(owner);
        cachedAttackModeDistance = owner.attackMod.attackModeDistance;
        // Turns the Inspector value into the pause, in seconds, after the retreat path: the
        // default 2.0 becomes a 0.5-second wait. Awake runs once per component, so a pooled
        // respawn does not invert it again. KnightRangedEscapeState reads this inverted value too.
        RetreatSpeed = 1 / RetreatSpeed;
    }

    void OnSpawned() {
        shots = 0;
        // The game field is looked up on every spawn, because PickSpot draws retreat spots from
        // its teleportArea.
        gameField = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
    }

    void Update() {
        if (stateActive) {
            // With pursueAfterSetup off, transitions wait until the whole attack sequence has
            // finished.
            if (!pursueAfterSetup && attacking) return;
            if (retreating) return;
            if (attackLocked == false) {
                stateTransition.CheckTransitions();
            }
        }
    }

    public void Enter() {
        DLog.Log("KR2: Enter Attack: " + Time.time);
        flip.disableFlip = false;
        runCoroutines = true;
        stateActive = true;
        owner.losMod.StartTrackLOS();
    }

    public void Execute() {
        Attack();
    }


    public void Exit() {
        DLog.Log("KR2: Exit Attack: " + Time.time);
        flip.disableFlip = false;
        attacking = false;
        stateActive = false;
        if (retreating) aiPath.speed = originalSpeed;
        retreating = false;
        DLog.Log("Killing corourtines");
        runCoroutines = false;
        // Stops DoAttack and every step it started, since they all share this instance-ID tag.
        // Clearing runCoroutines also ends AnimateFiring's loop.
        Timing.KillCoroutines(gameObject.GetInstanceID());
        owner.losMod.StopTrackLOS();
        ResetAttackModeDistance();
    }

    //attack

    void Attack() {
        if (attacking == false) {
            DLog.Log("KR2: Attack()");
            attacking = true;
            DLog.Log("Killing coroutines");
            // Clears any leftover coroutines under this tag before a fresh sequence starts, so two
            // chains never run at once.
            Timing.KillCoroutines(gameObject.GetInstanceID());
            Timing.RunCoroutine(DoAttack(), gameObject.GetInstanceID());
        }

    }

    /// <summary>
    /// Each step runs as its own tagged coroutine and is awaited with WaitUntilDone. This keeps the
    /// order setup, fire, retreat, recover, end, and lets one kill call stop them all.
    /// </summary>
    IEnumerator<float> DoAttack() {
        DLog.Log("KR2: Setting up");
        var handle = Timing.RunCoroutine(SetupAttack(), gameObject.GetInstanceID());
        yield return Timing.WaitUntilDone(handle);
        var handle2 = Timing.RunCoroutine(FireProjectile(), gameObject.GetInstanceID());
        yield return Timing.WaitUntilDone(handle2);
        var handle3 = Timing.RunCoroutine(Retreat(), gameObject.GetInstanceID());
        yield return Timing.WaitUntilDone(handle3);
        var handle4 = Timing.RunCoroutine(Recover(), gameObject.GetInstanceID());
        yield return Timing.WaitUntilDone(handle4);
        var handle5 = Timing.RunCoroutine(End(), gameObject.GetInstanceID());
        yield return Timing.WaitUntilDone(handle5);
    }

    IEnumerator<float> SetupAttack() {
        // Waits one frame before locking. The velocity is then zeroed so the knight stands still
        // through the shake and the charge.
        yield return Timing.WaitForOneFrame;
        attackLocked = true;
        rigidbody2D.velocity = Vector2.zero;
        MasterAudio.PlaySound3DAtTransformAndForget(owner.sounds.alertSound, null);
        MasterAudio.PlaySound3DAtTransformAndForget(owner.sounds.alertSound2, null);
        // Shakes the scale by 0.15 on x and y for setupTime, the same span this step waits at its
        // end.
        iTween.ShakeScale((gameObject), iTween.Hash("x", .15f, "y", .15f, "time", setupTime, "name", "ShakeAttack"));
        aiPath.CallRotate(player.position);
        // The direction is captured once, after turning toward the player, so later shots keep
        // storedDirection even if the player moves.
        fireDirection = Mathf.Abs(aiPath.direction);
        storedDirection = aiPath.direction;
        anim.enabled = false;
        yield return Timing.WaitForOneFrame;
        anim.enabled = true;
        flip.disableFlip = true;
        anim.SetInteger("Charge", storedDirection);
        // Charge goes back to -1 once the Animator leaves its transition, so the value acts like a
        // one-shot trigger.
        Timing.RunCoroutine(RevertAnim("Charge"), gameObject.GetInstanceID());
        yield return Timing.WaitForSeconds(setupTime);
    }

    IEnumerator<float> ChargeSound()
    {
        while (runCoroutines)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(owner.sounds.alertSound, transform);
            yield return Timing.WaitForSeconds(soundWaitTime);
        }
    }

    /// <summary>
    /// Waits until layer 0 is out of transition, then one more frame, and then sets the parameter
    /// to -1. The patrol state has its own copy of this routine.
    /// </summary>
    IEnumerator<float> RevertAnim(string animName) {
        while (anim.IsInTransition(0)) {
            yield return Timing.WaitForOneFrame;
        }
        yield return Timing.WaitForOneFrame;
        anim.SetInteger(animName, -1);
    }

    IEnumerator<float> FireProjectile() {
        firing = true;
        DLog.Log("KR2: Firing Projectile");
        var handle = Timing.RunCoroutine(AnimateFiring(storedDirection), gameObject.GetInstanceID());
        yield return Timing.WaitUntilDone(handle);
    }


    IEnumerator<float> AnimateFiring(int dir) {
        DLog.Log("KR2: Animate Firing ");
        // Each pass fires one shot and waits shotTimer. With totalShots 3, the passes with shots
        // 1, 2 and 3 fire and the fourth pass sees 4 and ends the volley, about 3 × shotTimer in
        // all. With totalShots 0, no shot fires. Clearing runCoroutines stops the loop early.
        while (firing && runCoroutines) {

            shots ++;
            if (shots <= totalShots) {
            fireProjectileMod.SetupTargets(storedDirection);
            anim.SetInteger("Shoot", storedDirection);
            Timing.RunCoroutine(RevertAnim("Shoot"), gameObject.GetInstanceID());
            yield return Timing.WaitForSeconds(shotTimer);
            }
            else {
                // The counter is reset here so the next volley starts from zero. This branch also
                // unlocks transitions and lets the art flip again.
                shots = 0;
                firing = false;
                attackLocked = false;
                flip.disableFlip = false;
                yield return Timing.WaitForOneFrame;
            }

        }


    }

    /// <summary>
    /// Public entry that launches the projectile through fireProjectileMod. Within this class, the
    /// direction for it is handed over earlier through SetupTargets.
    /// </summary>
    public void FireShot() {
        fireProjectileMod.Fire();
    }

    IEnumerator<float> Retreat() {
        DLog.Log("KR2: Retreat");
        retreating = true;
        // PickSpot draws each spot uniformly over the game field's teleportArea.
        Vector2 targetPoint = PickSpot();
        // Repicks until the spot lies between the minimum and maximum retreat distance from the
        // player.
        while (Vector3.Distance(player.position, targetPoint) > maxRetreatDistance || Vector3.Distance(player.position, targetPoint) < minRetreatDistance) {
            targetPoint = PickSpot();
        }
        originalSpeed = aiPath.speed;
        // The original speed is restored after the wait, or by Exit if the state is left before.
        aiPath.speed *= retreatMultiplier;
        // A pooled marker object is placed at the spot and made the chase target, so the normal
        // pathfinding walks to it.
        target = PoolBoss.SpawnInPool(targetObj, targetPoint, Quaternion.identity);
        owner.targetMod.target = target;
        aiPath.pathComplete = false;
        if (!owner.pathFindMod.IsPathfinding) {
            owner.pathFindMod.StopPathing();
        }
        var handle = Timing.RunCoroutine(Path(), gameObject.GetInstanceID());
        yield return Timing.WaitUntilDone(handle);
        // RetreatSpeed holds the inverted value from Awake, so this is the pause in seconds after
        // the knight arrives or times out.
        yield return Timing.WaitForSeconds(RetreatSpeed);
        retreating = false;
        aiPath.speed = originalSpeed;
    }

    /// <summary>
    /// Turns spawnBreaker on for 0.1 seconds. Path starts this when the knight seems stuck.
    /// </summary>
    IEnumerator<float> BreakerEnable() {
        DLog.LogWarning("KR2: Enabled breaker: " + transform.name);
        spawnBreaker.enabled = true;
        yield return Timing.WaitForSeconds(.1f);
        spawnBreaker.enabled = false;
    }

    IEnumerator<float> Path() {
        DLog.Log("KR2: Path");
        float timer = retreatTime;
        float checkPosTimer = 0;
        Vector3 pos = transform.position;
        // Runs until the pathing reports arrival or retreatTime seconds pass. A position unchanged
        // from the last one seen adds frame time to checkPosTimer, and once that reaches one
        // second BreakerEnable pulses the breaker collider. Any movement resets the count.
        while (!aiPath.pathComplete && timer >= 0) {
            timer -= Time.deltaTime;
            if (transform.position == pos) {
                checkPosTimer += Time.deltaTime;
                if (checkPosTimer >= 1f) {
                    Timing.RunCoroutine(BreakerEnable(), gameObject.GetInstanceID());
                }
            }
            else {
                pos = transform.position;
                checkPosTimer = 0;
            }
            // Restarts pathfinding on every frame it has stopped, for as long as the retreat
            // lasts.
            if (!owner.pathFindMod.IsPathfinding) {
                owner.pathFindMod.StartPathing();
            }
            yield return Timing.WaitForOneFrame;
        }
        // The target goes back to the player and pathing stops, whether the spot was reached or
        // time ran out.
        owner.targetMod.target = player;
        owner.pathFindMod.StopPathing();
    }

    IEnumerator<float> Recover() {
        DLog.Log("Recover");
        rigidbody2D.velocity = Vector2.zero;
        // Idle uses the unsigned direction as it stands after the retreat moved the knight.
        fireDirection = Mathf.Abs(aiPath.direction);
        anim.enabled = false;
        yield return Timing.WaitForOneFrame;
        anim.enabled = true;
        anim.SetInteger("Idle", fireDirection);
        Timing.RunCoroutine(RevertAnim("Idle"), gameObject.GetInstanceID());
        // The knight idles for RecoverDuration seconds before End.
        yield return Timing.WaitForSeconds(RecoverDuration);
    }

    IEnumerator<float> End() {
        DLog.Log("KR2: End");
        ResetAttackModeDistance();
        attacking = false;
        DLog.Log("Killing coroutines");
        runCoroutines = false;
        // Kills every coroutine under this tag, DoAttack included. Transitions are then checked at
        // once instead of waiting for Update.
        Timing.KillCoroutines(gameObject.GetInstanceID());
        stateTransition.CheckTransitions();
        yield return Timing.WaitForOneFrame;
    }

    void IncreaseAttackModeDistance() {
        // Multiplies the current distance by 6, so 2.0 becomes 12.0; ResetAttackModeDistance
        // restores the cached value.
        owner.attackMod.attackModeDistance = owner.attackMod.attackModeDistance * 6;
    }

    void ResetAttackModeDistance() {
        owner.attackMod.attackModeDistance = cachedAttackModeDistance;
    }

    /// <summary>
    /// Returns a uniform random point inside gameField.teleportArea. gameField is set in OnSpawned,
    /// so a spawn must come first.
    /// </summary>
    Vector2 PickSpot() {
        Vector2 spot = Vector2.zero;
        spot.x = Random.Range(gameField.teleportArea.xMin, gameField.teleportArea.xMax);
        spot.y = Random.Range(gameField.teleportArea.yMin, gameField.teleportArea.yMax);
        return spot;
    }
}
