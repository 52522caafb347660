using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using MEC;
using System;


/// <summary>
/// AI state that winds up, dashes at the target, then bounces back; the three phases run in
/// sequence under this object's coroutine tag so Exit can kill them all at once.
/// </summary>
public class KnightAttackState : MonoBehaviour, AIState
{
    public Knight owner;

    public float dashDuration = 0.5f;

    public float dashDistance = 2.75f;

    public float setupTime = 1.5f;

    public bool pursueAfterSetup = true;

    public float retreatFactor = 4f;

    public float retreatPause = 2f;

    public float attackEndWait = 1f;

    public float shakeAmount = 0.15f;

    public Transform hitEffect;

    public int direction;

    private int storedDirection;

    private bool canAttack = true;

    private KnightAttackTransitionCriteria stateTransition;

    private bool stateActive;

    public bool attacking;

    private bool doingDash;

    public Animator anim;

    public AIPathing aiPath;

    public FlipArt flip;

    public CircleCollider2D breakerCir;

    private WizardTeleportArea gameField;

    private Transform player;

    private Transform target;

    public GameObject dashFX;

    private bool settingUp;

    //Caching Variables
    internal Transform transform;

    internal Rigidbody2D rigidbody2D;

    internal Collider2D collider2D;

    /// <summary>
    /// Fixed id this state is registered under; must stay distinct from the other knight states.
    /// </summary>
    public int stateID
    {
        get
        {
            return 2;
        }
    }

    //Animations
    //Setup - "Charge" 1-8
    //Dash - "Dash" 1-8
    //Retreat - "Retreat" 1-8
    //Die - "Death"
    //GotHit - "Hit"
    //Direction - "Direction" 1-8 (For Direction After Dash)
    void Awake()
    {
        //Components
        transform = GetComponent<Transform>();
        rigidbody2D = GetComponent<Rigidbody2D>();
        collider2D = GetComponent<Collider2D>();
        //State Transition Criteria
        stateTransition = new KnightAttackTransitionCriteria(owner);
    }

    void OnSpawned()
    {
        //Setup variables
        gameField = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
        player = GameObject.FindGameObjectWithTag("Player").transform;
        flip.disableFlip = false;
    }

    void Update()
    {
        if (stateActive == true)
        {
            //Check if I should transition to another state
            if ((pursueAfterSetup == false && attacking == true) || doingDash == true)
            {
                return;
            }
            stateTransition.CheckTransitions();
        }
    }

    public void Enter()
    {
        flip.disableFlip = false;
        flip.Rectify();
        stateActive = true;
        owner.losMod.StartTrackLOS();
    }

    public void Execute()
    {
        //Only attack is there is no attacking going on 
        if (attacking == false)
        {
            Attack();
        }
    }

    /// <summary>
    /// Resets flags and invulnerability, and turns off the flip lock, breaker and dash effect,
    /// before killing coroutines, since a killed coroutine would otherwise leave them as the attack
    /// set them and leave attacking or doingDash stuck true, blocking both Execute and Update.
    /// </summary>
    public void Exit()
    {
        ResetAttack();
        flip.disableFlip = false;
        breakerCir.enabled = false;
        dashFX.SetActive(false);
        stateActive = false;
        //turn off Coroutines
        Timing.KillCoroutines(gameObject.GetInstanceID());
        owner.losMod.StopTrackLOS();
        //Stop Movement
        rigidbody2D.velocity = Vector2.zero;
    }


    void DealDamage(Collider2D targetToDamage)
    {
        //Passes in the Collider2D of the target to damage and calls his health mod RegisterDamage method passing in his own damage value
        targetToDamage.GetComponent<HealthMod>().RegisterDamage(owner.attackMod.damage);
    }


    /// <summary>
    /// The attacking flag is set before CheckTransitions so a transition fired here cannot start a
    /// second attack; the attack starts only if that check left this state active.
    /// </summary>
    void Attack()
    {
        if (attacking == false)
        {
            attacking = true;
            stateTransition.CheckTransitions();
            if (stateActive == true)
            {
                Timing.RunCoroutine(DoAttack(), gameObject.GetInstanceID());
            }
        }
    }

    /// <summary>
    /// Pathfinding is turned off for the whole attack and only turned back on at the end of
    /// EndAttack.
    /// </summary>
    IEnumerator<float> DoAttack()
    {
        owner.pathFindMod.enabled = false;
        CoroutineHandle handle = Timing.RunCoroutine(SetupAttack(), gameObject.GetInstanceID());
        yield return Timing.WaitUntilDone(handle);

        CoroutineHandle handle2 = Timing.RunCoroutine(DashAttack(), gameObject.GetInstanceID());
        yield return Timing.WaitUntilDone(handle2);

        CoroutineHandle handle3 = Timing.RunCoroutine(EndAttack(), gameObject.GetInstanceID());
        yield return Timing.WaitUntilDone(handle3);
    }


    IEnumerator<float> SetupAttack()
    {
        settingUp = true;

        //Turn off my movement
        rigidbody2D.velocity = Vector2.zero;
        //play warning sound
        MasterAudio.PlaySound3DAtTransformAndForget(owner.sounds.alertSound, transform);
        //shake animation
        iTween.ShakeScale(gameObject, iTween.Hash("x", shakeAmount, "y", shakeAmount, "time", setupTime, "name", "ShakeAttack"));
        //Rectify flip because his collider causes problems as he moves forward slightly before the attack
        //Flip to where the player is after SetupTIme.
        aiPath.CallRotate(owner.targetMod.target.position);

        // The direction is stored so the dash and the bounce back use the facing chosen here, even
        // if the player moves during setup.
        int chargeDirection = Mathf.Abs(aiPath.direction);
        flip.Rectify();
        flip.disableFlip = true;
        //Anim stuff
        anim.SetInteger("Charge", chargeDirection);
        storedDirection = chargeDirection;

        // Animator integers are set back to -1 after the transition begins so the same clip does
        // not trigger again.
        Timing.RunCoroutine(RevertAnim("Charge"), gameObject.GetInstanceID());
        //Wait until we charge, create the charging effect
        yield return Timing.WaitForSeconds(setupTime);

        //Allow Start Of Dash
        doingDash = true;
        settingUp = false;
    }

    /// <summary>
    /// Waits for any layer-0 transition to end, plus one more frame, before clearing the parameter
    /// so the animator has already read it.
    /// </summary>
    IEnumerator<float> RevertAnim(string animName)
    {
        while (anim.IsInTransition(0))
        {
            yield return Timing.WaitForOneFrame;
        }
        yield return Timing.WaitForOneFrame;
        anim.SetInteger(animName, -1);
    }

    IEnumerator<float> DashAttack()
    {
        if (settingUp == true)
        {
            DLog.LogWarning("Bool is still true");
            DLog.Log("Current health: " + owner.healthMod.currentHealth + " Max: " + owner.healthMod.maxHealth);
        }

        owner.attackableMod.GoInvulnerable();
        //Turn on breaker

        breakerCir.enabled = true;
        //Play dash sound
        MasterAudio.PlaySound3DAtTransformAndForget(owner.sounds.dashSound, transform);

        Vector3 dirV = GetDirectionVector(storedDirection);

        anim.SetInteger("Dash", storedDirection);
        Timing.RunCoroutine(RevertAnim("Dash"), gameObject.GetInstanceID());

        //Set Velocity = to distance/time
        dashFX.SetActive(true);
        StartParticles(dashFX);
        // Speed equals distance over time, so the dash covers about dashDistance in dashDuration;
        // with 2.75 and 0.5 that is 5.5 units per second along an axis, and more on diagonals
        // because those vectors are not normalized.
        rigidbody2D.velocity = (dirV * dashDistance) / dashDuration;
        // Invulnerability ends 0.2 seconds before the dash stops, so with the default 0.5 it lasts
        // 0.3 seconds.
        Timing.RunCoroutine(DashReset(dashDuration - .2f, storedDirection), gameObject.GetInstanceID());

        //Wait for the dash duration
        yield return Timing.WaitForSeconds(dashDuration);
        //End Dash
        doingDash = false;
        StopParticles(dashFX);
    }

    IEnumerator<float> DashReset(float time, int dir)
    {
        yield return Timing.WaitForSeconds(time);
        anim.SetInteger("Direction", dir);
        Timing.RunCoroutine(RevertAnim("Direction"), gameObject.GetInstanceID());
        owner.attackableMod.StopInvulnerable();
    }

    IEnumerator<float> EndAttack()
    {
        //reset breaker and velocity and animation
        breakerCir.enabled = false;
        rigidbody2D.velocity = Vector2.zero;
        //Wait for a while at the end of the dash so the player can react.
        yield return Timing.WaitForSeconds(attackEndWait);

        dashFX.SetActive(false);
        // Each case pushes the knight back against its dash, since the dash used the negated
        // vector, and plays the facing for the opposite direction. Unknown values leave the
        // velocity at zero.
        switch (storedDirection)
        {
            case 9:
                rigidbody2D.velocity = new Vector2(0, -1);
                flip.Flip();
                anim.SetInteger("Direction", 5);
                Timing.RunCoroutine(RevertAnim("Direction"), gameObject.GetInstanceID());
                break;
            case 5:
                rigidbody2D.velocity = Vector2.up;
                flip.Flip();
                anim.SetInteger("Direction", 9);
                Timing.RunCoroutine(RevertAnim("Direction"), gameObject.GetInstanceID());
                break;
            case 4:
                rigidbody2D.velocity = new Vector2(1, 1);
                flip.Flip();
                anim.SetInteger("Direction", 1);
                Timing.RunCoroutine(RevertAnim("Direction"), gameObject.GetInstanceID());
                break;
            case 6:
                rigidbody2D.velocity = new Vector2(-1, 1);
                flip.Flip();
                anim.SetInteger("Direction", 8);
                Timing.RunCoroutine(RevertAnim("Direction"), gameObject.GetInstanceID());
                break;
            case 7:
                rigidbody2D.velocity = -Vector2.right;
                flip.Flip();
                anim.SetInteger("Direction", 3);
                Timing.RunCoroutine(RevertAnim("Direction"), gameObject.GetInstanceID());
                break;
            case 3:
                rigidbody2D.velocity = Vector2.right;
                flip.Flip();
                anim.SetInteger("Direction", 7);
                Timing.RunCoroutine(RevertAnim("Direction"), gameObject.GetInstanceID());
                break;
            case 2:
                rigidbody2D.velocity = Vector2.right;
                flip.Flip();
                anim.SetInteger("Direction", 7);
                Timing.RunCoroutine(RevertAnim("Direction"), gameObject.GetInstanceID());
                break;
            case 8:
                rigidbody2D.velocity = new Vector2(-1, -1);
                flip.Flip();
                anim.SetInteger("Direction", 6);
                Timing.RunCoroutine(RevertAnim("Direction"), gameObject.GetInstanceID());
                break;
            case 1:
                rigidbody2D.velocity = new Vector2(1, -1);
                flip.Flip();
                anim.SetInteger("Direction", 4);
                Timing.RunCoroutine(RevertAnim("Direction"), gameObject.GetInstanceID());
                break;
            default:
                break;
        }
        //Multiply the velocity by the retreatFactor to bounce back from the attack		
        rigidbody2D.velocity = rigidbody2D.velocity * retreatFactor;

        yield return Timing.WaitForSeconds(retreatPause);

        flip.disableFlip = false;
        //Allow this state to transition
        attacking = false;
        owner.pathFindMod.enabled = true;
        stateTransition.CheckTransitions();
    }

    //direction I face during dash

    Vector3 GetDirectionVector(int dir)
    {
        Vector3 directionVector = Vector3.zero;
        switch (dir)
        {
            case 9:
                directionVector = new Vector2(0, -1);
                break;
            case 5:
                directionVector = Vector2.up;
                break;
            case 4:
                directionVector = new Vector2(1, 1);
                break;
            case 6:
                directionVector = new Vector2(-1, 1);
                break;
            case 7:
                directionVector = -Vector2.right;
                break;
            case 3:
                directionVector = Vector2.right;
                break;
            case 2:
                directionVector = Vector2.right;
                break;
            case 8:
                directionVector = new Vector2(-1, -1);
                break;
            case 1:
                directionVector = new Vector2(1, -1);
                break;
            default:
                break;
        }
        return -1f * directionVector;
    }

    void ResetAttack()
    {
        attacking = false;
        doingDash = false;
        collider2D.isTrigger = false;
        owner.attackableMod.StopInvulnerable();
    }

    Vector2 PickSpot()
    {

        Vector2 spot = Vector2.zero;

        spot.x = UnityEngine.Random.Range(gameField.teleportArea.xMin, gameField.teleportArea.xMax);
        spot.y = UnityEngine.Random.Range(gameField.teleportArea.yMin, gameField.teleportArea.yMax);

        // Rerolls until the spot is at least 2 units from the player; if the whole area is within
        // 2 units of the player this never ends.
        while (Vector2.Distance(spot, player.position) < 2)
        {
            spot.x = UnityEngine.Random.Range(gameField.teleportArea.xMin, gameField.teleportArea.xMax);
            spot.y = UnityEngine.Random.Range(gameField.teleportArea.yMin, gameField.teleportArea.yMax);
        }


        return spot;

    }

    public void StopParticles(GameObject parentObj)
    {
        ParticleSystem[] childParts = parentObj.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < childParts.Length; i++)
        {
            childParts[i].enableEmission = false;
        }
    }

    /// <summary>
    /// Enables Particles
    /// </summary>
    /// <param name="parentObj">GameObject that has children that have enough particle components</param>
    public void StartParticles(GameObject parentObj)
    {
        ParticleSystem[] childParts = parentObj.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < childParts.Length; i++)
        {
            childParts[i].enableEmission = true;
        }
    }
}
