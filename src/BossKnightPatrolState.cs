/*
 * Patrols the boss knight between random points. Enter starts hovering and spawns a pooled marker
 * at a random spot in the game field's teleport area, making it the move target. PatrolState moves
 * toward the marker; once within 0.5 units it idles for a second, despawns the marker and spawns a
 * new one. Exit stops the loop and the hover, and points the target back at the Player.
 */
using UnityEngine;
using System.Collections;

public class BossKnightPatrolState: MonoBehaviour, AIState {
	public int stateID{
		get{return 1;}
	}
	
	public BossKnight owner;
	private bool stateActive;
	BossKnightPatrolTransitionCriteria stateTransition;
	
	Transform target;
	Vector2 patrolTarget = Vector3.zero;
	public float timer;
	public float patrolTimer = 10f;
	
	public Animator anim;
	public Transform targetObj;
	public AIPathing aiPath;
	WizardTeleportArea gameField;
	public bool idling;
	public float targetDistance;
	public Hover hover;

    void Awake() {
		stateTransition = new BossKnightPatrolTransitionCriteria(owner);
		timer = patrolTimer;
    }
    
    void OnSpawned(){
    	gameField = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
    }
    void Update() {
    	// Counts down every frame, whether or not this state is active.
    	timer -= Time.deltaTime;
        if (stateActive) {
        	stateTransition.CheckTransitions();
        }
    }

    public void Enter() {
        stateActive = true;
        hover.StartHover();
        Patrol();
    }
    
    public void Execute() {
    }
    
    public void Exit() {
    	StopAllCoroutines();
    	hover.StopHover();
    	owner.targetMod.target = GameObject.FindGameObjectWithTag("Player").transform;
        stateActive = false;
    }
    
    void Patrol(){
    	patrolTarget = PickSpot();
    	target = PoolBoss.SpawnInPool(targetObj, patrolTarget, Quaternion.identity);
    	owner.targetMod.target = target;
    	StartCoroutine(PatrolState());
    }
    
    IEnumerator PatrolState() {
    	while (stateActive){
	    	if (owner.targetMod.target != null){
	    		targetDistance = Vector3.Distance(transform.position, owner.targetMod.target.position);
	    		// Within 0.5 units counts as arrival. Until then, movement is restarted only if it
	    		// has stopped, and the check runs once per frame.
	    		if (targetDistance > 0.5f){
	    			if (!owner.moveToTargetMod.isMoving){
	    				owner.moveToTargetMod.StartMoving();
	    			}
						
	    			yield return null;
	    		}else{
	    			DLog.Log ("Idling and picking new spot");
	    			idling = true;
	    			// Plays the idle animation facing aiPath.direction; RevertAnim later resets
	    			// the parameter to -1.
	    			anim.SetInteger ("Idle", aiPath.direction);
	    			StartCoroutine(RevertAnim("Idle"));
	    			yield return new WaitForSeconds(1f);
	    			// The reached marker goes back to the pool before a new spot is picked.
	    			PoolBoss.Despawn(target);
	    			patrolTarget = PickSpot();
	    			// A spawn failure is only logged, and the loop carries on.
	    			try{
	    			target = PoolBoss.SpawnInPool(targetObj, patrolTarget, Quaternion.identity);
	    			owner.targetMod.target = target;
	    			}catch (System.Exception e){
	    				DLog.Log ("Caught exception: " + e);
	    			}
	    			idling = false;
	    		}
	    		
		        
	    	}
    	}
    }
    
    IEnumerator RevertAnim(string animName) {
		while (anim.IsInTransition (0)){
			yield return null;
		}
		yield return new WaitForEndOfFrame();
		anim.SetInteger(animName, -1);
	}
    
    /// <summary>
    /// Draws a uniform random point in the teleport area, with no distance check against the player
    /// or the current position.
    /// </summary>
    Vector2 PickSpot(){
		Vector2 gamefieldSpot = Vector2.zero;
		gamefieldSpot.x = Random.Range(gameField.teleportArea.xMin, gameField.teleportArea.xMax);
		gamefieldSpot.y = Random.Range(gameField.teleportArea.yMin, gameField.teleportArea.yMax);
		return gamefieldSpot;
	}

}
