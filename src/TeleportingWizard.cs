/*
 * Sets up a teleporting wizard enemy and resets it each time it is spawned. Awake registers the
 * Attacking, Searching, Teleporting and Dead state components in one transition table and the
 * got-hit state in an event table, and hands both to the AILogic. OnSpawned restores visibility,
 * collider and scale, and picks a palette texture from max health. Except in the UI version, it
 * then starts a coroutine that waits until the spawner allows engagement and enters Teleporting.
 * Menu monsters drive the spawn and despawn handlers from OnEnable and OnDisable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using MEC;

public class TeleportingWizard : Enemy {
	public bool uiVersion = false;

	public SpriteRenderer sr;
	public Animator anim;
	public CircleCollider2D cir2d;
	public Transform spawnFX;
	public GameObject shadow;
	public GameObject spriteObj;
	public ReSkinAnimation reskinScript;
	public HealthMod healthscript;
	public bool menuMonster;
	public Texture2D[] paletteTexs;

	[HideInInspector]
	public AITransitionTable stateTransitionTable;
	public AITransitionTable aiEventTransitionTable;
	public HealthMod healthMod;
	public AttackMod attackMod;
	public TargetMod targetMod;
	public LineOfSightMod losMod;
	public AILogic logic;
	public TeleportingWizardAttackState attackState;
	public TeleportingWizardTeleportState teleportState;
	public TeleportingWizardSearchState searchState;
	public TeleportingWizardDieState dieState;
	public TeleportingWizardGotHitState gotHitState;

	internal EnemySounds sounds;

	void Awake () {
		sounds = GetComponent<EnemySounds>();

		SetupNormalStates();
		SetupEventStates();

	}

	void OnEnable()
	{
		if(menuMonster)
			OnSpawned();
	}
	
	void OnDisable()
	{
		if(menuMonster)
			OnDespawned();
	}
	
	void OnDespawned()
	{
		// Stops every coroutine tagged with this object's instance ID, including WaitAndSwitch if
		// it is still waiting.
		Timing.KillCoroutines (gameObject.GetInstanceID());	
	}

	void OnSpawned()
	{
		if(!menuMonster)
			MasterAudio.PlaySound3DAtTransformAndForget(sounds.spawnSound, transform);
		
		iTween.FadeTo(shadow, 1, 0.1f);	
		iTween.FadeTo(spriteObj, 1, 0.1f);	

		// Max health selects the palette: 1 uses texture 1, 2 uses texture 0, 3 uses texture 2.
		// Any other value keeps the current texture, and the cast truncates, so 2.5 picks texture
		// 0.
		switch((int)healthscript.maxHealth)
		{
			case 2:
				sr.material.SetTexture("_PaletteTex", paletteTexs[0]);
				break;
				
			case 3:
				sr.material.SetTexture("_PaletteTex", paletteTexs[2]);
				break;
				
			case 1:
				sr.material.SetTexture("_PaletteTex", paletteTexs[1]);
				break;
		}
		// Undoes what the die state changes (scale shrunk to zero, sprite hidden and faded,
		// collider off), so a pooled wizard comes back whole.
		transform.localScale = Vector3.one;
		sr.enabled = true;
		sr.color = Color.white;	
		cir2d.enabled = true;
		
		PoolBoss.SpawnInPool(spawnFX, transform.position, Quaternion.identity);

		// Clears a Hit trigger left over from before despawn so it does not fire in the new life.
		anim.ResetTrigger ("Hit");

		if(!uiVersion)
			Timing.RunCoroutine(WaitAndSwitch(), gameObject.GetInstanceID());
	}
	
	void LateUpdate () {
		if(uiVersion)
		{
			// Runs every LateUpdate, so the UI copy stays at 0.65 scale even after OnSpawned
			// resets it to one.
			transform.localScale = new Vector3(0.65f, 0.65f, 1);
		}
	}

	IEnumerator<float> WaitAndSwitch()
	{
		// Polled once a frame; the wizard stays idle until the spawner's static flag is set, then
		// waits one more second.
		while(!EnemySpawner.okToEngage)
		{
			yield return Timing.WaitForOneFrame;
		}
		
		yield return Timing.WaitForSeconds (1);
		
		logic.SwitchToState((int)EnemyState.Teleporting);
	}

	private void SetupNormalStates() 
	{
		stateTransitionTable = new AITransitionTable();
		stateTransitionTable.AddState((int)EnemyState.Attacking, attackState);
		stateTransitionTable.AddState((int)EnemyState.Searching, searchState);
		stateTransitionTable.AddState((int)EnemyState.Teleporting, teleportState);
		stateTransitionTable.AddState((int)EnemyState.Dead, dieState);

		logic.dieState = dieState;
		logic.stateTransitionTable = stateTransitionTable;
	}
	
	private void SetupEventStates() 
	{
		aiEventTransitionTable = new AITransitionTable();
		// Got-hit is reached as an event and is kept out of the normal state table.
		aiEventTransitionTable.AddState((int)AIEvent.GotHit, gotHitState);
		logic.eventTransitionTable = aiEventTransitionTable;
	}
}
