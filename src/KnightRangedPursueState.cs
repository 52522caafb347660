/*
 * Keeps the ranged knight pathfinding toward its target while it is Pursuing, and frees it when it
 * stops moving. Enter starts pathing and a Path coroutine tagged with this object's instance ID,
 * so Exit can stop both together. Update runs the transition criteria each frame while the state
 * is active. Path watches the position each frame, and after a full second without movement it
 * runs BreakerEnable. BreakerEnable briefly enables the attack state's breaker collider, and on
 * every second use also nudges the knight by a small random offset. breakerCount is shared across
 * those calls and is reset on spawn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;

public class KnightRangedPursueState : MonoBehaviour, AIState {
	public KnightRanged owner;
	public float activePursuitRange = 16;

	private bool stateActive = false;
	private KnightRangedPursueTransitionCriteria stateTransition;
	private CircleCollider2D spawnBreaker;

	int breakerCount = 0;
	
	public int stateID {
		get { return (int)EnemyState.Pursuing; }
	}
	
	void Awake () {
		// Stored squared, so the default 16 becomes 256; compare it only against squared
		// distances.
		activePursuitRange *= activePursuitRange;

		stateTransition = new KnightRangedPursueTransitionCriteria(owner);
		spawnBreaker = owner.attackState.spawnBreaker;
	}
	
	void Update () {
		// When the player dies, the state deactivates itself and runs the criteria one last time,
		// so later frames skip the check.
		if(owner.playerDead && stateActive){
			stateActive = false;
			stateTransition.CheckTransitions();
		}
		if(stateActive) {
			stateTransition.CheckTransitions();
		}
	}
	
	void OnSpawned(){
		breakerCount = 0;
	}
	
	public void Enter() {
		stateActive = true;
		owner.pathFindMod.StopPathing();
		// Neither the coroutine nor pathing starts on an inactive object.
		if(!owner.pathFindMod.IsPathfinding && gameObject.activeSelf)
		{
			Timing.RunCoroutine(Path(),gameObject.GetInstanceID());
			owner.pathFindMod.StartPathing();
		}
	}
	
	public void Execute() {

	}
	
	public void Exit() {
		stateActive = false;
		owner.pathFindMod.StopPathing();
		Timing.KillCoroutines(gameObject.GetInstanceID());
	}

	IEnumerator<float> Path()
	{
		float 	checkPosTimer	= 0;
		Vector3 pos 			= transform.position;

		if(!owner.pathFindMod.IsPathfinding)
		{
			owner.pathFindMod.StartPathing();
		}
		while(owner.pathFindMod.IsPathfinding)
		{
			// Unity's Vector3 == compares with a small tolerance, so tiny drift still counts as
			// standing still; while the object is inactive the timer resets instead.
			if(pos == transform.position && gameObject.activeSelf)
			{
				checkPosTimer += Time.deltaTime;
				// Time is summed frame by frame, so the breaker fires after about one second
				// standing still and again after each further second.
				if(checkPosTimer >= 1.0f)
				{
					DLog.LogWarning("Same position, spawning breaker " + gameObject.name);
					Timing.RunCoroutine(BreakerEnable(),gameObject.GetInstanceID());
					checkPosTimer = 0;
				}
			}
			else
			{
				pos = transform.position;
				checkPosTimer = 0;
			}
			yield return Timing.WaitForOneFrame;
		}
	}

	IEnumerator<float> BreakerEnable()
	{
		breakerCount++;
		spawnBreaker.enabled = true;
		yield return Timing.WaitForSeconds(0.1f);
		spawnBreaker.enabled = false;

		// With the count at 2, every second breaker pulse also shifts x and y by up to 0.25 each,
		// then the count starts over.
		if(breakerCount >= 2)
		{
			transform.position = new Vector3(transform.position.x + Random.Range(-0.25f,0.25f),
				transform.position.y + Random.Range(-0.25f,0.25f),transform.position.z);
			breakerCount = 0;
		}
	}
}
