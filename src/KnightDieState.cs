/*
 * Plays the knight's death once the state machine enters this state. Enter flags the death and
 * calls Die, which stops the object's tagged coroutines, fires the death spawn for non-menu,
 * non-UI knights, disables the collider and starts PlayOnce. PlayOnce plays the sound, score,
 * animation and tweens, then after a second hides the sprite, restores scale and health, reports
 * the kill and returns the object to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using MEC;

public class KnightDieState : MonoBehaviour, AIState
{

    public Transform spritePivot;

    public Transform deathFX;

    public CircleCollider2D cir2d;

    public Animator anim;

    public SpriteRenderer sr;

    public HealthMod healthMod;

    public GameObject shadow;

    private GameEvents events;

    private HitByAbility hitAbility;

    public DeathSpawn ds;

    private bool stateActive;

    //Caching Variables
    internal Transform transform;

    /// <summary>
    /// Static, so one value is shared by every KnightDieState: any knight entering this state sets
    /// it, and any Awake or OnSpawned clears it, while deadPublic is per instance.
    /// </summary>
    public static bool dead;

    public bool deadPublic;

    private EnemySounds sounds;

    public int stateID
    {
        get
        {
            return 5;
        }
    }

    void Awake()
    {
        sounds = GetComponent<EnemySounds>();
        transform = GetComponent<Transform>();
        dead = false;
        hitAbility = GetComponent<HitByAbility>();
        events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
    }

    void OnSpawned()
    {
        deadPublic = false;
        dead = false;
    }

    public void Enter()
    {
        stateActive = true;
        dead = true;
        Die();
    }

    public void Execute()
    {

    }

    public void Exit()
    {

    }

    public void Die()
    {
        deadPublic = true;
        // Kills every MEC coroutine tagged with this GameObject's instance ID, whichever component
        // started it.
        Timing.KillCoroutines(gameObject.GetInstanceID());
        if (gameObject.GetComponent<IsMenuMonster>() == null && gameObject.GetComponent<Knight>().uiVersion == false)
            ds.OnDeath();

        cir2d.enabled = false;
        PoolBoss.SpawnInPool(deathFX, spritePivot.position, Quaternion.identity);

        Timing.RunCoroutine(PlayOnce("Death"), gameObject.GetInstanceID());
    }

    /// <summary>
    /// The parameter named boolName is the animator bool name and is separate from the static field.
    /// </summary>
    IEnumerator<float> PlayOnce(string boolName)
    {
		MasterAudio.PlaySoundAndForget(sounds.deathSound);
        if (gameObject.GetComponent<IsMenuMonster>() == null)
        {
            events.MonsterScorePop(5, transform.position);
        }

        //set anim parameter to true to play death animation
        anim.SetBool(boolName, true);
        transform.DOScale(.1f, .3f);
        sr.DOFade(0, .3f);
        shadow.SetActive(false);

        //wait one frame to account for transition to happen
        yield return Timing.WaitForOneFrame;

        // Cleared after one frame so the bool acts as a one-shot and the death animation does not
        // restart.
        anim.SetBool(boolName, false);

        // One second outlasts the 0.3 second scale and fade tweens, so the scale reset below is
        // not overwritten by a running tween.
        yield return Timing.WaitForSeconds(1f);

        //turn off
        DLog.Log("Is Cir2d enabled: " + cir2d.enabled);
        sr.enabled = false;

        //reset scale
        transform.localScale = Vector3.one;

        //reset health       
        healthMod.currentHealth = healthMod.maxHealth;

        if (gameObject.GetComponent<IsMenuMonster>() == null)
        {
            events.MonsterKill(5, transform);
        }

        if (hitAbility.hitByAbility == true || PlayerControl.isDashing == true)
        {
            events.AbilityKill();
        }

        PoolBoss.Despawn(transform);
    }
}
