using UnityEngine;
using System.Collections.Generic;
using MEC;
using DarkTonic.MasterAudio;

/// <summary>
/// Teleport state for the lich: it vanishes, picks a clear point in the game field, clears the
/// landing spot with the breaker volume, appears there (TeleportIn, which also lifts the shield its
/// got-hit state raised) and goes back to attacking. TeleportIn is also the end of its intros.
/// </summary>
public class BossLichTeleportState : MonoBehaviour, AIState
{
	public BossLich owner;
	public WizardTeleportArea wizardTeleportArea;
	public Transform breakerVol;
	public GameObject staffParticles;
	public Transform teleFX;
	public Animator anim;

	public float disappearDelay = 1f;
	public float collisionCheckRadius = 0.4f;
	public LayerMask collisionCheckLayerMask = 1 << 8;
	public int maxTries = 30;

	bool stateActive;
	BossLichTeleportTransitionCriteria stateTransition;

	public int stateID{ get{ return (int)StateIDs.Teleport; } }

	void Awake()
	{
		stateTransition = new BossLichTeleportTransitionCriteria(owner);
	}

	void OnSpawned()
	{
		// Looked up on each spawn so a pooled lich uses the current area.
		wizardTeleportArea = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
	}

	void Update()
	{
		if (stateActive)
		{
			stateTransition.CheckTransitions();
		}
	}

	public void Enter()
	{
		stateActive = true;
		Timing.RunCoroutine(Teleport(), gameObject.GetInstanceID());
	}

	public void Execute()
	{
	}

	public void Exit()
	{
		stateActive = false;
		Timing.KillCoroutines(gameObject.GetInstanceID());
	}

	IEnumerator<float> Teleport()
	{
		MasterAudio.PlaySound3DAtTransformAndForget(owner.sounds.bossTeleportOutSound, transform);
		PoolBoss.SpawnInPool(teleFX, transform.position, Quaternion.identity);
		owner.sr.enabled = false;
		owner.shadow.SetActive(false);
		owner.cir2d.enabled = false;
		owner.box2d.enabled = false;
		StopParticles(staffParticles);
		yield return Timing.WaitForSeconds(disappearDelay);

		transform.position = PickPoint();
		Transform breaker = PoolBoss.SpawnInPool(breakerVol, transform.position, Quaternion.identity);
		yield return Timing.WaitForSeconds(0.1f);
		MasterAudio.PlaySound3DAtTransformAndForget(owner.sounds.bossTeleportInSound, transform);
		TeleportIn();
		PoolBoss.Despawn(breaker);
		yield return Timing.WaitForSeconds(owner.afterTeleWaitTime);
		owner.logic.SwitchToState((int)StateIDs.Attack);
	}

	/// <summary>
	/// A random point in the area, tried again while it overlaps the mask; after maxTries the last
	/// one is kept.
	/// </summary>
	Vector3 PickPoint()
	{
		Vector3 point = transform.position;
		for (int i = 0; i < maxTries; i++)
		{
			point.x = Random.Range(wizardTeleportArea.teleportArea.xMin, wizardTeleportArea.teleportArea.xMax);
			point.y = Random.Range(wizardTeleportArea.teleportArea.yMin, wizardTeleportArea.teleportArea.yMax);
			if (Physics2D.OverlapCircle(point, collisionCheckRadius, collisionCheckLayerMask) == null)
			{
				break;
			}
		}
		return point;
	}

	/// <summary>
	/// Shows the lich where it stands and makes it hittable again.
	/// </summary>
	public void TeleportIn()
	{
		PoolBoss.SpawnInPool(teleFX, transform.position, Quaternion.identity);
		owner.sr.enabled = true;
		owner.shadow.SetActive(true);
		owner.cir2d.enabled = true;
		owner.box2d.enabled = true;
		staffParticles.SetActive(true);
		StartParticles(staffParticles);
		anim.SetTrigger("Idle");
		owner.attackable.StopInvulnerable();
	}

	/// <summary>
	/// Stops the emission of every particle system under the object; live particles finish.
	/// </summary>
	public void StopParticles(GameObject parentObj)
	{
		ParticleSystem[] particles = parentObj.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particles.Length; i++)
		{
			particles[i].enableEmission = false;
		}
	}

	void StartParticles(GameObject parentObj)
	{
		ParticleSystem[] particles = parentObj.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particles.Length; i++)
		{
			particles[i].enableEmission = true;
		}
	}
}
