/*
 * Wanders a ranged knight between random points of the game field. Enter halves the path speed and
 * Exit doubles it back, so a matched pair leaves the speed unchanged. Patrol spawns a marker at a
 * random spot and makes it the target, and PatrolState keeps pathfinding toward it. On arrival the
 * knight idles three seconds and gets a new spot. If it still stands exactly where it entered the
 * state, it is teleported, with spawn effects at both ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using MEC;

public class KnightRangedPatrolState : MonoBehaviour, AIState {
    public KnightRanged owner;

    bool stateActive = false;
    private KnightRangedPatrolTransitionCriteria stateTransition;

    private Transform target;
    public Animator anim;
    public Transform targetObj;
    public AIPathing aiPath;
	private WizardTeleportArea gameField;

    public bool idling = false;
    public float updatesPerSecond = 5;
	private Vector2 patrolTarget = Vector3.zero;
    /// <summary>
    /// Recorded only in Enter; PatrolState compares against it after each idle.
    /// </summary>
    private Vector3 pos;

    //counstructor
    public KnightRangedPatrolState() {
	}

    public int stateID {
        get { return (int)AIStateID.PATROL_STATE; }
    }
    void Awake() {
        stateTransition = new KnightRangedPatrolTransitionCriteria(owner);
        // Refreshed on each level change through HandleLevelChange, so spots come from the current
        // field.
        gameField = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
    }

    void OnEnable() {
        // Subscribed only while enabled and removed in OnDisable, so a disabled knight receives no
        // level events.
        GameEvents.levelChangeTo += HandleLevelChange;
    }

    void OnDisable() {
        GameEvents.levelChangeTo -= HandleLevelChange;
    }

    public void HandleLevelChange(int num) {
    	gameField = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
    }

    void Update() {
        if (stateActive) {
            stateTransition.CheckTransitions();
        }
    }


    public void Enter() {
        stateActive = true;
        aiPath.speed *= .5f;
        pos = transform.position;
        Patrol();
	}

    public void Execute() {
	}


	public void Exit() {
        Timing.KillCoroutines(gameObject.GetInstanceID());
        aiPath.speed *= 2.0f;
        // The target is handed back to the player found by tag, replacing the patrol marker.
        owner.targetMod.target = GameObject.FindGameObjectWithTag("Player").transform;
		stateActive = false;
	}

	void Patrol() {
        patrolTarget = PickSpot();
        target = PoolBoss.SpawnInPool(targetObj, patrolTarget, Quaternion.identity);
        owner.targetMod.target = target;
        Timing.RunCoroutine(PatrolState(), gameObject.GetInstanceID());
    }

    IEnumerator<float> PatrolState() {
        while (stateActive) {
            // Restarts pathfinding whenever it has stopped, until the pathing reports arrival.
            if (!aiPath.pathComplete) {
                if (!owner.pathFindMod.IsPathfinding) {
                    owner.pathFindMod.StartPathing();
                }
                yield return Timing.WaitForOneFrame;
            }
            else {
                idling = true;
                anim.SetInteger("Idle", aiPath.direction);
                Timing.RunCoroutine(RevertAnim("Idle"), gameObject.GetInstanceID());
                yield return Timing.WaitForSeconds(3);
                patrolTarget = PickSpot();
                target = PoolBoss.SpawnInPool(targetObj, patrolTarget, Quaternion.identity);
                owner.targetMod.target = target;
                idling = false;
                aiPath.pathComplete = false;
                // pos is set only in Enter, so this compares against the position at state entry.
                // If the knight stands on that exact spot after an idle, it is moved to a random
                // spot.
                if (pos == transform.position) {
                    DLog.LogWarning("Moving because I haven't moved");
                    PoolBoss.SpawnInPool(owner.spawnFX, transform.position, Quaternion.identity);
                    transform.position = PickSpot();
                    PoolBoss.SpawnInPool(owner.spawnFX, transform.position, Quaternion.identity);
                }
            }
        }
    }

    IEnumerator<float> RevertAnim(string animName) {
        while (anim.IsInTransition(0)) {
            yield return Timing.WaitForOneFrame;
        }
        yield return Timing.WaitForOneFrame;
        anim.SetInteger(animName, -1);
    }

    Vector2 PickSpot() {
		Vector2 spot = Vector2.zero;
		spot.x = Random.Range(gameField.teleportArea.xMin, gameField.teleportArea.xMax);
		spot.y = Random.Range(gameField.teleportArea.yMin, gameField.teleportArea.yMax);
		return spot;
	}
}
