/*
 * Makes a ranged knight run to a random spot after being hit. Enter kills its tagged coroutines
 * and starts Escape. Escape waits out any stun, picks a spot within the attack state's retreat
 * range and speeds up by that state's multiplier. It then paths to a spawned marker and pauses
 * before restoring speed and facing. Update checks transitions only while no escape is running, so
 * the next state is chosen once the escape ends. The retreat tuning values and the breaker
 * collider both come from the attack state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;
using DarkTonic.MasterAudio;

public class KnightRangedEscapeState : MonoBehaviour, AIState {
    public AttackableMod attackable;
    public KnightRanged owner;
	private bool stateActive = false;
	private KnightRangedEscapeTransitionCriteria stateTransition;

    public KnightRangedAttackState attackState;
    public AIPathing aiPath;
    public FlipArt flip;
    private Transform player;
    private WizardTeleportArea gameField;
    public float retreatTime = 2.0f;
    /// <summary>
    /// Sampled on each spawn, not per escape, so every escape restores the same speed.
    /// </summary>
    private float originalSpeed;
    private bool escaping = false;
    private Transform target;
    public Transform targetObj;

    private CircleCollider2D spawnBreaker;

    //counstructor
    public KnightRangedEscapeState() {
    }

    public int stateID {
		get { return (int)AIStateID.ESCAPE_STATE; }
	}


	//unity methods
	void Awake () {
        stateTransition = new KnightRangedEscapeTransitionCriteria(owner);
        player = GameObject.FindGameObjectWithTag("Player").transform;
        // Borrows the attack state's breaker collider, so attackState must already be assigned
        // when this component wakes.
        spawnBreaker = attackState.spawnBreaker;
	}

    void OnSpawned() {
        originalSpeed = aiPath.speed;
        gameField = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
    }

    void OnDespawned() {
        // An escape cut short (by death, say) restores the speed and facing it changed, so the
        // next spawn samples the knight's own speed.
        if (escaping) {
            aiPath.speed = originalSpeed;
            flip.directionFlip = false;
        }
        escaping = false;
    }

	void Update() {
		if(stateActive && escaping == false) {
			stateTransition.CheckTransitions();
		}
	}
		
	public void Enter() {
        flip.disableFlip = false;
        aiPath.pathComplete = true;
        Timing.KillCoroutines(gameObject.GetInstanceID());
        stateActive = true;
        Timing.KillCoroutines(gameObject.GetInstanceID());
        Timing.RunCoroutine(Escape(), gameObject.GetInstanceID());
    }

    public void Execute() {
    }

	public void Exit () {
        flip.enabled = true ;
        flip.disableFlip = false;
        stateActive = false;
	}

    IEnumerator<float> Escape() {
        if (attackable != null) {
            // The escape does not start while the knight is stunned. The spot is picked only
            // afterwards, against the player's position at that moment.
            while (attackable.stunned) {
                yield return Timing.WaitForOneFrame;
            }
        }
        if (flip != null) {
            // directionFlip stays on for the run and is reset at its end or in OnDespawned.
            flip.directionFlip = true;
        }
        escaping = true;
        Vector2 targetPoint = PickSpot();
        // Same repick rule as the attack retreat: the spot must lie between the minimum and maximum
        // retreat distance.
        while (Vector3.Distance(player.position, targetPoint) > attackState.maxRetreatDistance || Vector3.Distance(player.position, targetPoint) < attackState.minRetreatDistance) {
            targetPoint = PickSpot();
        }
        if (aiPath != null) {
            aiPath.speed *= attackState.retreatMultiplier;
        }
        target = PoolBoss.SpawnInPool(targetObj, targetPoint, Quaternion.identity);
        owner.targetMod.target = target;
        if (aiPath != null) {
            aiPath.CallRotate(target.position);
            aiPath.pathComplete = false;
        }
        var handle = Timing.RunCoroutine(Path(), gameObject.GetInstanceID());
        yield return Timing.WaitUntilDone(handle);
        // Same inverted pause as the attack retreat: an Inspector value of 2.0 gives 0.5 seconds.
        yield return Timing.WaitForSeconds(attackState.RetreatSpeed);
        escaping = false;
        aiPath.speed = originalSpeed;
        flip.directionFlip = false;
    }

    Vector2 PickSpot() {
        Vector2 spot = Vector2.zero;
        // Looks the field up again if OnSpawned has not set it. With no field found, the spot
        // stays at the origin.
        if (gameField == null) {
            gameField = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
        }
        if (gameField != null) {
            spot.x = Random.Range(gameField.teleportArea.xMin, gameField.teleportArea.xMax);
            spot.y = Random.Range(gameField.teleportArea.yMin, gameField.teleportArea.yMax);
        }
        return spot;
    }

    /// <summary>
    /// Works like the attack state's Path. The run ends on arrival or after retreatTime seconds,
    /// and one second without movement pulses the breaker collider. The target is then handed back
    /// to the player.
    /// </summary>
    IEnumerator<float> Path() {
        float timer = retreatTime;
        float checkPosTimer = 0;
        Vector3 pos = transform.position;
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
  
            if (!owner.pathFindMod.IsPathfinding) {
                owner.pathFindMod.StartPathing();
            }
            yield return Timing.WaitForOneFrame;
        }
        owner.targetMod.target = player;
        owner.pathFindMod.StopPathing();
    }

    IEnumerator<float> BreakerEnable() {
        DLog.LogWarning("Enabled breaker: " + transform.name);
        spawnBreaker.enabled = true;
        yield return Timing.WaitForSeconds(.1f);
        spawnBreaker.enabled = false;
    }
}
