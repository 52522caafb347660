/*
 * Repeatedly teleports the wizard to a random open point and decides after each jump whether to
 * attack. Each Execute call starts DoTeleportSequence unless one is already running, guarded by
 * engaging. The sequence picks a point inside the WizardTeleportArea rectangle, and on every other
 * cycle tries to land within 3 units of the player. It checks a circle at that point against the
 * collision layer mask, and if the point is clear it hides the wizard, moves it, shows it again
 * and runs ConsiderAttack. ConsiderAttack switches to Attacking when the target is in range and
 * visible as required; otherwise it waits teleportCooldown seconds before the cycle ends. Exit
 * stops the tagged coroutines and makes the wizard visible and hittable again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;
using DarkTonic.MasterAudio;

public class TeleportingWizardTeleportState : MonoBehaviour, AIState {
	public TeleportingWizard owner;
	public WizardTeleportArea wizardTeleportArea;
	public bool requireLineOfSight;
	public Transform appearEffect;
	public Transform disappearEffect;
	public SpriteRenderer sprite;

	private bool stateActive = false;
	private bool engaging = false;
	private Vector3 teleportPosition = Vector3.zero;
	private Collider2D unwalkablePart;
	private TeleportingWizardTeleportTransitionCriteria stateTransition;
	private GameObject spriteObj;

	public float teleportCooldown = 2;
	public float collisionCheckRadius = 0.4f;
	/// <summary>
	/// Defaults to layer 8 alone; a point whose circle of collisionCheckRadius overlaps any
	/// collider on these layers is rejected.
	/// </summary>
	public LayerMask collisionCheckLayerMask = 1 << 8;
	public float disappearDelay = 1;
	public GameObject shadow;
	public Transform teleFX;
	public Animator anim;

	public TeleportingWizardAttackState attackState;
	public bool closeTeleport = false;
	public Transform player;

	internal Transform transform;
	internal Collider2D collider2D;
	internal Rigidbody2D rigidbody2D;

	public int stateID {
		get { return (int)EnemyState.Teleporting; }
	}
	
	void Awake () {
		transform 		= GetComponent<Transform>();
		collider2D 		= GetComponent<Collider2D>();
		rigidbody2D 	= GetComponent<Rigidbody2D>();

		stateTransition = new TeleportingWizardTeleportTransitionCriteria(owner);
		// Needs an object tagged Player to exist when this awakes; FindTeleportPoint reads its
		// position on close teleports.
		player 			= GameObject.FindGameObjectWithTag ("Player").transform;;

		spriteObj 		= sprite.gameObject;
	}

	void OnSpawned()
	{
		// Replaces any inspector value with the scene's area on each spawn; FindTeleportPoint
		// reads its rectangle.
		wizardTeleportArea = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
	}
	
	void Update () 
	{
		if(stateActive) 
		{
			stateTransition.CheckTransitions();
		}
	}

	public void Enter() 
	{
		stateActive = true;

		// The idle trigger is not sent while the attack state still reports an attack in progress.
		if(!attackState.attacking)
		{
			anim.SetTrigger("Idle");
		}
	}
	
	public void Execute() 
	{
		TryTeleportSequence();
	}
	
	public void Exit() 
	{
		stateActive = false;
		engaging = false;

		Timing.KillCoroutines (gameObject.GetInstanceID());
		// A sequence stopped while hidden never reaches its appear step, so show the wizard again.
		spriteObj.gameObject.SetActive(true);
		shadow.SetActive(true);
		collider2D.enabled = true;
	}
	
	private void TryTeleportSequence() 
	{
		// engaging stays true for the whole sequence, so repeated Execute calls start at most one.
		if (!engaging) 
		{
			engaging = true;
			Timing.RunCoroutine(DoTeleportSequence(),gameObject.GetInstanceID());
		}
	}

	IEnumerator <float>DoTeleportSequence()
	{
		// Each step waits for the one before, so the point is chosen, checked and then used in
		// that order; the steps pass data through teleportPosition and unwalkablePart.
		CoroutineHandle handle = Timing.RunCoroutine(FindTeleportPoint(),gameObject.GetInstanceID());
		yield return Timing.WaitUntilDone(handle);
		handle = Timing.RunCoroutine(CheckTeleportPoint(),gameObject.GetInstanceID());
		yield return Timing.WaitUntilDone(handle);
		handle = Timing.RunCoroutine(TryTeleport(),gameObject.GetInstanceID());
		yield return Timing.WaitUntilDone(handle);

		// Cleared before the kill below, which ends this coroutine as well, so the next Execute
		// can start a new cycle.
		engaging = false;

		Timing.KillCoroutines(gameObject.GetInstanceID());
	}
	
	IEnumerator <float>FindTeleportPoint() 
	{
		teleportPosition.x = UnityEngine.Random.Range(wizardTeleportArea.teleportArea.xMin, wizardTeleportArea.teleportArea.xMax);
		teleportPosition.y = UnityEngine.Random.Range(wizardTeleportArea.teleportArea.yMin, wizardTeleportArea.teleportArea.yMax);
		teleportPosition.z = -1;

		// Every other cycle retries up to 30 more random points until one lies within 3 units of
		// the player; if none does, the last one is used however far it is.
		if(closeTeleport)
		{
			int i = 0;
			while(Vector2.Distance(teleportPosition, player.position) > 3)
			{
				teleportPosition.x = UnityEngine.Random.Range(wizardTeleportArea.teleportArea.xMin, wizardTeleportArea.teleportArea.xMax);
				teleportPosition.y = UnityEngine.Random.Range(wizardTeleportArea.teleportArea.yMin, wizardTeleportArea.teleportArea.yMax);
				teleportPosition.z = -1;
				i++;
				if(i > 29)
				{
					break;
				}
			}
		}

		// Flips each cycle, so from the default false the first cycle lands anywhere, the second
		// near the player, and so on; a blocked point still flips it.
		closeTeleport = !closeTeleport;
		yield return Timing.WaitForOneFrame;
	}

	IEnumerator <float>CheckTeleportPoint() 
	{
		// Null when the circle touches nothing on the mask; TryTeleport jumps only in that case.
		unwalkablePart = Physics2D.OverlapCircle(teleportPosition, collisionCheckRadius, collisionCheckLayerMask);
		yield return Timing.WaitForOneFrame;
	}
	
	IEnumerator <float>TryTeleport() 
	{
		if (unwalkablePart == null) 
		{
			// These child coroutines run without the instance tag, so Exit's kill stops the
			// waiting parent but not a child already running.
			CoroutineHandle handle = Timing.RunCoroutine(DoDisappearEffect());
			yield return Timing.WaitUntilDone(handle);
			transform.position = teleportPosition;
			handle = Timing.RunCoroutine(DoAppearEffect());
			yield return Timing.WaitUntilDone(handle);
			handle = Timing.RunCoroutine(ConsiderAttack());
			yield return Timing.WaitUntilDone(handle);
		} 
		else 
		{
			// A blocked point just ends this cycle after one frame; the next Execute picks a new
			// point.
			yield return Timing.WaitForOneFrame;
		}
	}
	
	IEnumerator <float>ConsiderAttack() 
	{
		if(!owner.menuMonster)
		{
			owner.targetMod.UpdateDistanceImmediate();
			
			// Distance is refreshed first so the check uses the landing position rather than an
			// earlier value.
			if (owner.targetMod.Distance < owner.attackMod.attackModeDistance) 
			{
				if (requireLineOfSight) 
				{
					// Tracking starts here, and the attack state's Exit stops it.
					owner.losMod.StartTrackLOS();
				}
				
				// Reads as (requireLineOfSight && HaveSight) || !requireLineOfSight, so without
				// the requirement, range alone is enough.
				if (requireLineOfSight && owner.losMod.HaveSight || !requireLineOfSight) 
				{

					// Switching here skips the cooldown wait.
					owner.logic.SwitchToState((int)EnemyState.Attacking);
				}
				else
				{
					yield return Timing.WaitForSeconds(teleportCooldown);
				}
			}
			else
			{
				yield return Timing.WaitForSeconds(teleportCooldown);
			}
		}
		else
		{
			// Menu wizards never attack; they only teleport and wait.
			yield return Timing.WaitForSeconds(teleportCooldown);
		}
	}
	
	IEnumerator <float>DoDisappearEffect() 
	{
		// Disabled before hiding so the wizard cannot be hit while gone; it stays off until 0.3
		// seconds after it reappears.
		collider2D.enabled = false;

		// Sound
		MasterAudio.PlaySound3DAtTransformAndForget(owner.sounds.teleportOutSound, transform);
		
		// Fx 
		PoolBoss.SpawnInPool(teleFX, transform.position, Quaternion.identity);
		
		// DISSAPEAR
		spriteObj.gameObject.SetActive(false);
		shadow.SetActive(false);
		
		yield return Timing.WaitForSeconds(0.3f);
		
		// The wizard stays hidden 0.3 seconds plus disappearDelay, 1.3 seconds with the default,
		// before it moves.
		yield return Timing.WaitForSeconds(disappearDelay);

	}
	
	IEnumerator <float>DoAppearEffect() 
	{
		// sound
		MasterAudio.PlaySound3DAtTransformAndForget(owner.sounds.teleportInSound, transform);
		
		// APPEAR
		spriteObj.gameObject.SetActive(true);
		shadow.SetActive(true);
		
		// effect
		PoolBoss.SpawnInPool(teleFX, transform.position, Quaternion.identity);
		
		yield return Timing.WaitForSeconds(0.3f);
		collider2D.enabled = true;
	}
}
