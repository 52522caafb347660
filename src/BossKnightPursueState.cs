/*
 * Chases the target while active. Enter starts hovering and the move-to-target module, Update runs
 * the pursue transition checks each frame, and Exit stops the hover, the movement and any
 * coroutines.
 */
using UnityEngine;

public class BossKnightPursueState: MonoBehaviour, AIState {
	public int stateID{
		get{return 3;}
	}
	
	public BossKnight owner;
	private bool stateActive;
	BossKnightPursueTransitionCriteria stateTransition;
	public float activePursuitRange = 16f;
	public Hover hover;

	
    void Awake() {
    	// Holds the square after Awake, so the default 16 becomes 256.
    	activePursuitRange *= activePursuitRange;
		stateTransition = new BossKnightPursueTransitionCriteria(owner);
    }
    
    void Update() {
        if (stateActive) {
        	stateTransition.CheckTransitions();
        }
    }

    public void Enter() {
        stateActive = true;
        hover.StartHover();
        if (!owner.moveToTargetMod.isMoving){
			owner.moveToTargetMod.StartMoving();
		}
    }
    
    public void Execute() {
    }
    
    public void Exit() {
    	hover.StopHover();
        stateActive = false;
        owner.moveToTargetMod.StopMoving();
        StopAllCoroutines();
    }
}
