/*
 * Lich attack state. Enter starts one Attack coroutine that runs the next pattern in a three-step
 * cycle and then switches to Teleport. Waits shrink as gotHitState.healthStage rises. The got-hit
 * state can abort loops midway through killCoroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;
using DarkTonic.MasterAudio;

public class BossLichAttackState : MonoBehaviour, AIState {
	/// <summary>
	/// Set true by the got-hit state. The fireball loops check it each step and stop.
	/// </summary>
	public bool killCoroutines;
	public BossLich owner;
	public FireProjectileMod fireProjectileMod;
	public float PauseDuration = 1.5f;
	public float radiusX = 1f;
	public float radiusY = 1f;
	public float fireballWaitTime = 0.5f;
	public float fireballWaitTime2 = 0.3f;
	public int pointNumber = 8;
	public Transform burstFX;
	public Transform FXlocation;

		BossLichAttackTransitionCriteria stateTransition;
	bool stateActive;
	public Animator anim;
	public bool attacking;
	public Transform fireballPrefab;
	/// <summary>
	/// Cycles 0, 1, 2, 0: ring around the target, projectile fire, then fireballs on the target.
	/// </summary>
	int attackNum;
internal Transform transform;
	internal Rigidbody2D rigidbody2D;
	
	public int stateID{ get{ return (int)StateIDs.Attack; } }

	CoroutineHandle handle;

	void Awake () 
	{
		transform = GetComponent<Transform>();
		rigidbody2D = GetComponent<Rigidbody2D>();
		attackNum = 0;
		
		stateTransition = new BossLichAttackTransitionCriteria(owner);
	}
	
	void Update () 
	{
		if(stateActive)
		{
			//check state transition conditions
			stateTransition.CheckTransitions();
		}
	}
	
	#region AIState implementation
	
	public void Enter ()
	{		
		killCoroutines = false;
		stateActive = true;
		
		// Tagged with both the instance ID and "Attack" so Exit and the got-hit state can kill it.
		Timing.RunCoroutine (Attack (), gameObject.GetInstanceID(), "Attack");
	}
	
	public void Execute ()
	{
	}
	
	public void Exit ()
	{
		stateActive = false;

		owner.losMod.StopTrackLOS();
		Timing.KillCoroutines(gameObject.GetInstanceID());
	}
	#endregion
	IEnumerator<float> Attack () {
		attacking = true;
		// healthStage / 2 is integer division. Stage 1 gives a divisor of 0.9 and a wait of about
		// 1.67 s; stages 2 and 3 give 1.9 and about 0.79 s.
		yield return Timing.WaitForSeconds(PauseDuration / (.9f+(owner.gotHitState.healthStage / 2)));
		Debug.Log ("Attack Number: " + attackNum);
		if (attackNum == 0) {
		
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget (owner.sounds.bossLichFireSound, transform);
			anim.SetTrigger ("Attack");
			// Each stage adds one fireball: 8 at stage 1, 9 at stage 2.
			int numPoints = pointNumber + (owner.gotHitState.healthStage - 1);
			// Captured once, so the ring stays where the target was when the attack began.
			Vector3 centrePos = owner.targetMod.target.position;
			for (int pointNum = 0; pointNum < numPoints; ++pointNum) {
				if (killCoroutines) {
					yield break;
				}
				float fraction = pointNum * 1.0f / (numPoints);
				// Spreads the points evenly around an ellipse. With 8 points the steps are 45°,
				// and because x uses sin and y uses cos, the first fireball lands directly above
				// the centre.
				float angle = fraction * Mathf.PI * 2;
				float x = (Mathf.Sin (angle) * radiusX);
				float y = (Mathf.Cos (angle) * radiusY);
				Vector3 pos = new Vector3 (x, y, 0f) + centrePos;

				PoolBoss.SpawnInPool (fireballPrefab, pos, Quaternion.identity);
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget (owner.sounds.bossLichFireballWarn, pos);
				yield return Timing.WaitForSeconds (fireballWaitTime / (.9f+(owner.gotHitState.healthStage / 2)));
			}
		} else if (attackNum == 1) {
			Debug.Log ("Random = 1");
			fireProjectileMod.isFiring = true;
			fireProjectileMod.Fire ();
			// Waits until isFiring is cleared before finishing this attack.
			while (fireProjectileMod.isFiring) {
				yield return Timing.WaitForOneFrame;
			}
		} else {
			int numPoints = pointNumber + (owner.gotHitState.healthStage - 1);
			for (int pointNum = 0; pointNum < numPoints; ++pointNum) {
				if (killCoroutines) {
					yield break;
				}
				// Reads the target's position at every shot, so these fireballs follow the target.
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget (owner.sounds.bossLichFireballWarn, owner.targetMod.target.position);
				PoolBoss.SpawnInPool (fireballPrefab, owner.targetMod.target.position, Quaternion.identity);
				yield return Timing.WaitForSeconds (fireballWaitTime2 / (.9f+(owner.gotHitState.healthStage / 2)));
			}
		}

		attackNum++;
		if (attackNum > 2) {
			attackNum = 0;
		}

		yield return Timing.WaitForSeconds (1.0f / (.9f+(owner.gotHitState.healthStage / 2)));
		// Every attack ends by switching to Teleport after a stage-scaled pause.
		owner.logic.SwitchToState((int)StateIDs.Teleport);
	}

	public void BurstParticles() {
		PoolBoss.SpawnInPool (burstFX, FXlocation.position, Quaternion.identity);
	}
}
