/*
 * Runs the boss knight's attack state as a chain of coroutines that alternates between two attack
 * patterns on successive attacks. Execute starts DoAttack whenever no attack is in progress. The
 * first pattern charges in place, then dashes along the dominant axis toward the target until it
 * touches a Blocker, bounces back and is stunned. The second pattern moves to a point beside the
 * target, charges, makes a timed dash at it, retreats and is stunned. The attacking and doingDash
 * flags are shared with Update to hold off transition checks mid-attack, and most timings scale
 * with the got-hit state's healthStage.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using DG.Tweening;

public class BossKnightAttackState: MonoBehaviour, AIState {
	public int stateID{
		get{return 2;}
	}
	
	public float dashSpeed = 0.5f;



	public float dashDistance = 2.75f;
	public float dashDistance2 = 5f;
	public float setupTime = 1.5f; //Time taken to charge
	public bool pursueAfterSetup = true;
	Vector3 setupPosition = Vector3.zero;
	public Vector3 setupOffset = new Vector3(1,0.7f,0);
	/// <summary>
	/// Multiplied component-wise into setupOffset to mirror it horizontally: (1, 0.7, 0) becomes
	/// (-1, 0.7, 0).
	/// </summary>
	Vector3 invertOffset = new Vector3(-1,1,0);

	public float hoverDistance = 2f;
	public bool shouldRetreat = false;
	Vector3 attackDashEndPosition = Vector3.zero;

	public BossKnight owner;
	public Transform hitEffect;
	public float dashDuration = 0.5f;
	public float retreatFactor = 4f;
	public float retreatPause = 2f;
	public float attackEndWait = 1f;
	public float shakeAmount = 0.15f;
	Vector3 attackDashStartPos;
	float setupDistance;
	public int direction;
	public float knockForce = 0.5f;
	public float jumpTime = 1f;
	public float jumpHeight = 0.5f;
	float curTime;
	public float velocityNudge = 2f;
	public float stunTime = 2f;
	public float setupDashSpeed = 2f;
	bool canAttack = true;
	/// <summary>
	/// Flipped each time DoAttack runs, so attacks alternate: true runs the charge-and-dash-to-wall
	/// pattern, false the dash-to-setup pattern.
	/// </summary>
	bool dashAttack = true;
	
    private bool stateActive;
	BossKnightAttackTransitionCriteria stateTransition;
	public bool attacking;
	bool doingDash;
	public Animator anim;
	public AIPathing aiPath;
	public GameObject dashFX;
	public Transform stunFX;
	public FlipArt flip;
	public Hover hover;
	WizardTeleportArea gameField;
	Transform player;
	public float dizzySoundWait = 0.25f;
	Transform target;
	public bool dashing;
	Vector3 initialCharge;
	float cachedAttackModeDistance;
	bool attackingTowardsLeft;
	
	 [HideInInspector]
    internal new Transform transform;
    [HideInInspector]
    internal new Rigidbody2D rigidbody2D;
    [HideInInspector]
    internal new Collider2D collider2D;
    
    Vector3 origLocalScale;

   void Awake()
    {
        transform = GetComponent<Transform>();
        rigidbody2D = GetComponent<Rigidbody2D>();
        collider2D = GetComponent<Collider2D>();
        // Cached here, before DashToSetup overwrites attackModeDistance with its square, so
        // repeated attacks square the original value instead of compounding it.
        cachedAttackModeDistance = owner.attackMod.attackModeDistance;
		stateTransition = new BossKnightAttackTransitionCriteria(owner);
    }

    void OnSpawned()
    {
    	dashFX.SetActive(false);
		gameField = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
		player = GameObject.FindGameObjectWithTag("Player").transform;
		// Scale is recorded at spawn so ResetSize can restore it after each shake.
		origLocalScale = transform.localScale;
    }

    void Update()
    {
        if (stateActive) {
	    	// Transition checks are skipped while charging with pursueAfterSetup off, or while
	    	// doingDash is set; the attack coroutines call CheckTransitions themselves when they
	    	// finish.
	    	if (!pursueAfterSetup && attacking) //if just charging
	    		return;
	    	else if (doingDash)
	    		return;
        	stateTransition.CheckTransitions();
        }
    }

    public void Enter() {
        stateActive = true;
        owner.losMod.StartTrackLOS();
        dashFX.SetActive(true);
    }
    
    public void Execute() {
    	if (!attacking){
    		DLog.Log ("Executing attack");
    		Attack();
    	}
    }
    
    public void Exit() {
    	ResetAttack();
        stateActive = false;
        // Stopping the coroutines aborts an attack mid-way, which is why the flip lock,
        // invulnerability and velocity they set are undone here.
        StopAllCoroutines();
        owner.attackableMod.StopInvulnerable();
        flip.disableFlip = false;
        owner.losMod.StopTrackLOS();
        rigidbody2D.velocity = Vector2.zero;
        dashFX.SetActive(false);
    }

    void DealDamage(Collider2D targetToDamage)
    {
        targetToDamage.GetComponent<HealthMod>().RegisterDamage(owner.attackMod.damage);
    }
    
    private void Attack()
    {
    	if (!attacking){
    		attacking = true;
    		// attacking is already true when the transitions are checked, and DoAttack is started
    		// by name so it can also be stopped by name.
    		stateTransition.CheckTransitions();
    		StartCoroutine("DoAttack");
    	}
    }
    
    IEnumerator DoAttack() {
    	if (dashAttack){
	    	DLog.Log ("Attack1");
	    	dashAttack = false;
	    	yield return StartCoroutine("SetupAttack");
	    	yield return StartCoroutine("DashAttack");
	    }else{
	    	DLog.Log ("Attack2");
	    	dashAttack = true;
    		yield return StartCoroutine("DashToSetup");
	    	yield return StartCoroutine("SetupAttack");
	    	yield return StartCoroutine("DashAttack2");
	    	yield return StartCoroutine("EndAttack");
	    }
	    	
    }
    void ResetSize(){
    	transform.localScale = origLocalScale;
    }
    
    IEnumerator SetupAttack(){
    	if (!stateActive || BossKnightDieState.dead)
    		yield break;
    	
    	rigidbody2D.velocity = Vector2.zero;
    	
    	MasterAudio.PlaySound3DAtTransformAndForget (owner.sounds.alertSound, null);
    	
    	// Shakes the scale for setupTime as the charge tell, and ResetSize puts origLocalScale
    	// back when the shake completes.
    	transform.DOShakeScale (setupTime, shakeAmount).OnComplete (ResetSize);
    	owner.attackableMod.GoInvulnerable();

    	DLog.Log ("BK: Charging");
    	anim.SetTrigger("Charge");

    	// healthStage/3 is integer division, so the divisor is 0.9 for stages 1 and 2 and 1.9 from
    	// stage 3 on. With setupTime 1.5 the wait is about 1.67 s, then about 0.79 s.
    	yield return new WaitForSeconds(setupTime/(.9f + (owner.gotHitState.healthStage/3) ) ); //takes longer to charge at higher health
    	// Set only once charging ends, so with pursueAfterSetup true, Update keeps checking
    	// transitions during the charge.
    	doingDash = true;
  	}

	/// <summary>
	/// Sets an integer animator parameter back to -1 once layer 0 is out of transition and the
	/// frame has ended, so the value acts as a one-shot signal.
	/// </summary>
	IEnumerator RevertAnim(string animName) {
		while (anim.IsInTransition (0)){
			yield return null;
		}
		yield return new WaitForEndOfFrame();
		anim.SetInteger(animName, -1);
	}
	
	IEnumerator DashAttack(){
		if (!stateActive)
			yield break;
		
		// Snaps the offset to the target onto its dominant axis, with a tie going to x. For
		// example, (-3, 1) becomes left with direction code 2; right is 7, down 5 and up 9.
		initialCharge = owner.targetMod.target.position - transform.position;
		float maxV3 = Mathf.Max(Mathf.Abs(initialCharge.x), Mathf.Abs(initialCharge.y));
		
		if (Mathf.Abs(initialCharge.x) == maxV3){
			if (initialCharge.x < 0){
				initialCharge = Vector3.left; 
				direction = 2;
			}else{
				initialCharge = Vector3.right;
				direction = 7;
			}
		}else{
			if (initialCharge.y < 0){
				initialCharge = Vector3.down;  
				direction = 5;
			}else{
				initialCharge = Vector3.up;  
				direction = 9;
			}
		}
		
		// Started by name so StopCoroutine("DashSounds") can end it after the dash.
		StartCoroutine("DashSounds");
		
		anim.SetInteger("Dash", direction);
		DLog.Log ("Dashing: " + anim.GetInteger("Dash"));
		StartCoroutine(RevertAnim("Dash"));

		StartParticles(dashFX);
		dashing = true;
		flip.disableFlip = true;
		Vector2 vel = (Vector2) initialCharge;
		
		MasterAudio.PlaySound3DAtTransformAndForget(owner.sounds.dashSound, transform);
		
		// This dash has no time limit: it runs until OnCollisionEnter2D clears dashing on contact
		// with a Blocker, and the velocity is re-applied every frame.
		while (dashing){
			// With dashSpeed 0.5 the speed is 0.45 units/s at stages 1 and 2, and 0.95 units/s
			// from stage 3.
			rigidbody2D.velocity = vel * dashSpeed * (.9f + (owner.gotHitState.healthStage/3) ); //faster at higher health
			yield return null;
		}
		DLog.Log ("Broke dash loop");
		
		StopParticles(dashFX);
		rigidbody2D.velocity = Vector2.zero;
		
		
		// The bounce point lies opposite the dash: with knockForce 0.5 it is 0.375 units back.
		Vector3 knockbackPoint = transform.position - (initialCharge * knockForce * .75f);

		transform.DOShakeScale (setupTime, shakeAmount).OnComplete (ResetSize);
		
		StopCoroutine("DashSounds");
		MasterAudio.PlaySound3DAtTransformAndForget(owner.sounds.bossKnightThudSound, transform);
		
		anim.SetTrigger("Hit");
		owner.attackableMod.StopInvulnerable();
    	while (Vector3.Distance (transform.position, knockbackPoint) > .5f){
    		// Velocity is proportional to the remaining offset, so the bounce slows as it nears
    		// the point. healthStage/2 is integer division, giving a factor of 0.9 at stage 1 and
    		// 1.9 at stages 2 and 3.
    		rigidbody2D.velocity = (knockbackPoint - transform.position) * velocityNudge * (.9f + (owner.gotHitState.healthStage/2));
    		yield return null;
    	}
    	
    	PoolBoss.SpawnInPool(stunFX, transform.position, Quaternion.identity);
    	
    	
    	DLog.Log ("Arrived at knockback point");
    	
    	float timer = 0;
    	StartCoroutine("DizzySounds");
    	anim.SetTrigger("Stunned");
    	// The stun lasts stunTime divided by that factor, for example 2/0.9 ≈ 2.2 s at stage 1. It
    	// ends early once attackableMod reports a hit.
    	while (timer <= (stunTime / (.9f + (owner.gotHitState.healthStage/2) ) ) ){ //stun time gets shorter at higher health
    		timer += Time.deltaTime;
    		if (owner.attackableMod.hit) //get it over with
    			break;
    		yield return null;
    	}
    	flip.disableFlip = false;
    	StopCoroutine("DizzySounds");
    	DLog.Log ("Ending attack after stun");
    	anim.SetTrigger("ResetToIdle");
    	// Clearing attacking lets Execute start the next attack, which uses the other pattern.
    	attacking = false;
    	stateTransition.CheckTransitions();
    }
    
    void OnCollisionEnter2D(Collision2D coll) {
		// Only Blocker contacts end the dash-to-wall pattern; any other collision leaves dashing
		// set.
		if (coll.transform.tag == "Blocker"){
			DLog.Log ("Hit blocker");
			dashing = false;
		}
	}

    void ResetAttack() {
        attacking = false;
        doingDash = false;
    }
    
    Vector2 PickSpot(){
		Vector2 gamefieldSpot = Vector2.zero;
		gamefieldSpot.x = Random.Range(gameField.teleportArea.xMin, gameField.teleportArea.xMax);
		gamefieldSpot.y = Random.Range(gameField.teleportArea.yMin, gameField.teleportArea.yMax);
		
		while (Vector3.Distance(gamefieldSpot, player.position) < 2f){
			gamefieldSpot.x = Random.Range(gameField.teleportArea.xMin, gameField.teleportArea.xMax);
			gamefieldSpot.y = Random.Range(gameField.teleportArea.yMin, gameField.teleportArea.yMax);
		}
		
		return gamefieldSpot;
	}
    
    IEnumerator DashToSetup(){
    	// Replaces attackModeDistance with the square of the cached value, so a cached 3 becomes
    	// 9.
    	owner.attackMod.attackModeDistance = cachedAttackModeDistance * cachedAttackModeDistance; //turn off thinks are in attackmode
		attackingTowardsLeft = owner.targetMod.TargetIsOnLeftSide;
		// With the default offset, a target on the left puts the setup point at target + (1, 0.7);
		// otherwise it is at target + (-1, 0.7).
		if (attackingTowardsLeft){
			setupPosition = owner.targetMod.target.position + setupOffset;
			attackDashEndPosition = owner.targetMod.target.position + Vector3.Scale(setupOffset, invertOffset);
		}else{
			setupPosition = owner.targetMod.target.position + Vector3.Scale(setupOffset, invertOffset);
			attackDashEndPosition = owner.targetMod.target.position + setupOffset;
		}
		
		
		setupDistance = Vector3.Distance(setupPosition, transform.position);
		
    	// Speed is setupDistance/setupDashSpeed times the stage factor, and the wait is
    	// setupDashSpeed divided by that factor, so the distance covered equals setupDistance. For
    	// example, 4 units at factor 0.9 gives 1.8 units/s for about 2.22 s.
    	rigidbody2D.velocity = (setupPosition - transform.position).normalized * setupDistance/setupDashSpeed* (.9f + (owner.gotHitState.healthStage/3) ); //faster at higher health
    	yield return new WaitForSeconds(setupDashSpeed / (.9f + (owner.gotHitState.healthStage/3) ) ); //time to cover setupDistance
    	rigidbody2D.velocity = Vector2.zero; //just in case
		yield return null;
    }
    
    IEnumerator DashAttack2(){
    	if (!stateActive)
			yield break;
		
		// Invulnerable only for the timed dash; this is turned off again at the end of this
		// coroutine.
		owner.attackableMod.GoInvulnerable();
		
		// Uses the same axis snap as DashAttack, but here the result only picks the animation and
		// the later retreat. The velocity below aims straight at the target.
		initialCharge = owner.targetMod.target.position - transform.position;
		float maxV3 = Mathf.Max(Mathf.Abs(initialCharge.x), Mathf.Abs(initialCharge.y));
		
		if (Mathf.Abs(initialCharge.x) == maxV3){
			if (initialCharge.x < 0){
				initialCharge = Vector3.left; 
				direction = 2;
			}else{
				initialCharge = Vector3.right;
				direction = 7;
			}
		}else{
			if (initialCharge.y < 0){
				initialCharge = Vector3.down;  
				direction = 5;
			}else{
				initialCharge = Vector3.up;  
				direction = 9;
			}
		}
		
		StartCoroutine("DashSounds");
		
		anim.SetInteger("Dash", direction);
		StartCoroutine(RevertAnim("Dash"));

		StartParticles(dashFX);
		
		// Speed is dashDistance2 / dashDuration * 0.9. With the defaults that is 5 / 0.5 * 0.9 = 9
		// units/s for 0.5 s, covering 4.5 units.
		rigidbody2D.velocity = (owner.targetMod.target.position - transform.position).normalized * dashDistance2 / dashDuration * .9f;
		// At 90% of the dash time, sets the Direction animation to the dash direction, just before
		// the dash ends.
		StartCoroutine(DashReset(dashDuration*.9f, direction));
		yield return new WaitForSeconds(dashDuration);
		
		// Clearing doingDash lets Update resume transition checks while EndAttack runs.
		doingDash = false;
		
		StopCoroutine("DashSounds");
		StopParticles(dashFX);
		owner.attackableMod.StopInvulnerable();
    }
    
    IEnumerator DashReset(float time, int dir) {
    	yield return new WaitForSeconds(time);
		anim.SetInteger("Direction", dir);
		StartCoroutine(RevertAnim("Direction"));
    }
    
    IEnumerator EndAttack(){
    	rigidbody2D.velocity = Vector2.zero;
		yield return new WaitForSeconds(attackEndWait);
		
		anim.SetTrigger("ResetToIdle");
		flip.disableFlip = true;
		DLog.Log ("Direction: " + direction);
		// Each case retreats roughly opposite the dash, flips the art and sets Direction to the
		// opposite code. For example, a rightward dash (7) retreats left with Direction 3.
		switch (direction){
			case 9:
				rigidbody2D.velocity = new Vector2(0f, -1f);
				flip.Flip();
				anim.SetInteger("Direction", 5);
				StartCoroutine(RevertAnim("Direction"));
				break;
			case 5:
				rigidbody2D.velocity = Vector2.up;
				flip.Flip();
				anim.SetInteger("Direction", 9);
				StartCoroutine(RevertAnim("Direction"));
				break;
			case 4:
				rigidbody2D.velocity = new Vector2(1, 1);
				flip.Flip();
				anim.SetInteger("Direction", 1);
				StartCoroutine(RevertAnim("Direction"));
				break;
			case 6:
				rigidbody2D.velocity = new Vector2(-1, 1);
				flip.Flip();
				anim.SetInteger("Direction", 8);
				StartCoroutine(RevertAnim("Direction"));
				break;
			case 7:
				rigidbody2D.velocity = -Vector2.right;
				flip.Flip();
				anim.SetInteger("Direction", 3);
				StartCoroutine(RevertAnim("Direction"));
				break;
			case 3:
				rigidbody2D.velocity = Vector2.right;
				flip.Flip();
				anim.SetInteger("Direction", 7);
				StartCoroutine(RevertAnim("Direction"));
				break;
			case 2:
				rigidbody2D.velocity = Vector2.right;
				flip.Flip();
				anim.SetInteger("Direction", 7);
				StartCoroutine(RevertAnim("Direction"));
				break;
			case 8:
				rigidbody2D.velocity = new Vector2(-1, -1);
				flip.Flip();
				anim.SetInteger("Direction", 6);
				StartCoroutine(RevertAnim("Direction"));
				break;
			case 1:
				rigidbody2D.velocity = new Vector2(1, -1);
				flip.Flip();
				anim.SetInteger("Direction", 4);
				StartCoroutine(RevertAnim("Direction"));
				break;
		}
		// retreatFactor * 0.75 is 3 with the defaults, so a unit retreat velocity becomes 3
		// units/s.
		rigidbody2D.velocity *= retreatFactor *.75f;
		// The retreat lasts retreatPause/2 divided by the stage factor: 1/0.9 ≈ 1.1 s at stages 1
		// and 2.
		yield return new WaitForSeconds(retreatPause/2 / (.9f + (owner.gotHitState.healthStage/3) ) );

    	float timer = 0;
    	StartCoroutine("DizzySounds");
    	anim.SetTrigger("Stunned");
    	// Same stun rule as DashAttack: shorter at higher stages, and cut short by a hit.
    	while (timer <= (stunTime / (.9f + (owner.gotHitState.healthStage/2) ) ) ){
    		timer += Time.deltaTime;
    		if (owner.attackableMod.hit) //get it over with
    			break;
    		yield return null;
    	}
    	flip.disableFlip = false;
    	StopCoroutine("DizzySounds");
    	anim.SetTrigger("ResetToIdle");
    	DLog.Log ("Ending pathing");
    	attacking = false;
    	stateTransition.CheckTransitions();
    }
    
    /// <summary>
    /// Toggling enableEmission stops new particles without clearing live ones. It applies to every
    /// ParticleSystem on parentObj and its children.
    /// </summary>
    public void StopParticles(GameObject parentObj){
		ParticleSystem[] particles = parentObj.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particles.Length; i++){
			particles[i].enableEmission = false;
		}
	}
	
	public void StartParticles(GameObject parentObj){
		ParticleSystem[] particles = parentObj.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particles.Length; i++){
			particles[i].enableEmission = true;
		}
	}
	
	/// <summary>
	/// Alternates two dash sounds with the dashWait1 and dashWait2 gaps, looping until stopped by
	/// name or by StopAllCoroutines in Exit.
	/// </summary>
	IEnumerator DashSounds() {
		while (true){
			MasterAudio.PlaySound3DFollowTransformAndForget(owner.sounds.bossDash1, transform);
			yield return new WaitForSeconds(dashWait1);
			MasterAudio.PlaySound3DFollowTransformAndForget(owner.sounds.bossDash2, transform);
			yield return new WaitForSeconds(dashWait2);
		}
	}
	
	public float dashWait1;
	public float dashWait2;
	
	/// <summary>
	/// After a 0.25 s delay, plays the dizzy sound back to back, each play waiting until the
	/// previous one finishes.
	/// </summary>
	IEnumerator DizzySounds() {
		yield return new WaitForSeconds(0.25f); 
		while (true){
			yield return StartCoroutine( MasterAudio.PlaySoundAndWaitUntilFinished(owner.sounds.bossKnightDizzySound) );
		}
	}
}
