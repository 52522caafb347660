/*
 * Plays a ranged knight's death and returns it to the pool. Enter stops its coroutines and
 * pathing, disables its collider and spawns the death effect. PlayOnce then triggers the death
 * spawn, sound and score pop and a 0.2-second fade and shrink. After one second it resets sprite,
 * scale and health, reports the kill and despawns. OnSpawned restores the shadow alpha that the
 * death faded out.
 */
using UnityEngine;
using MEC;
using DG.Tweening;
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;

public class KnightRangedDieState : MonoBehaviour, AIState {
    public AIPathing aiPath;
    public PathFindMod pathFindMod;

    public Transform spritePivot;
    public Transform deathFX;
    public CircleCollider2D cir2d;
    public Animator anim;
    public SpriteRenderer sr;

    public HealthMod healthMod;
    public GameObject shadow;

    public KnightRangedAttackState attackstate;
    private GameEvents events;
    private HitByAbility hitAbility;

    public DeathSpawn ds;
    bool stateActive;
    internal new Transform transform;
    EnemySounds sounds;
    /// <summary>
    /// Static, so every instance shares one flag: any knight's Awake or spawn clears it, and any
    /// death sets it.
    /// </summary>
    public static bool dead;

    //counstructor
    public KnightRangedDieState() {
    }

    public int stateID {
        get { return (int)AIStateID.DIE_STATE; }
    }

    //unity methods
    void Awake() {
        sounds = GetComponent<EnemySounds>();
        transform = GetComponent<Transform>();
        dead = false;
        hitAbility = GetComponent<HitByAbility>();
        events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
    }

    void OnSpawned() {
        dead = false;
        // The shadow fades back to full over 0.1 seconds, since the death tween left it at 0.
        shadow.GetComponent<SpriteRenderer>().DOFade(1, .1f);
    }

    public void Enter() {
        stateActive = true;
        dead = true;
        Die();
    }

    public void Execute() {
    }


    public void Exit() {

    }

    void Die() {
        Timing.KillCoroutines(gameObject.GetInstanceID());
        aiPath.pathComplete = true;
        pathFindMod.StopPathing();
        // The collider is turned off so the dying knight takes no further hits or contacts.
        cir2d.enabled = false;
        PoolBoss.SpawnInPool(deathFX, spritePivot.position, Quaternion.identity);
        Timing.RunCoroutine(PlayOnce("Death"), gameObject.GetInstanceID());
    }

    IEnumerator<float> PlayOnce(string boolName) {
        // Menu monsters skip the death spawn; the rest of the death plays the same for them.
        if (gameObject.GetComponent<IsMenuMonster>() == null) {
            ds.OnDeath();
        }
        MasterAudio.PlaySoundAndForget(sounds.deathSound);
        events.MonsterScorePop(6, transform.position);
        // The bool is set for one frame and then cleared, so the Death animation starts without
        // staying latched.
        anim.SetBool(boolName, true);
        sr.DOFade(0, .2f).SetId("Death");
        shadow.GetComponent<SpriteRenderer>().DOFade(0, .2f).SetId("Death");
        transform.DOScale(0, .2f).SetId("Death");
        yield return Timing.WaitForOneFrame;
        anim.SetBool(boolName, false);
        // The one-second wait outlasts the 0.2-second tweens. Colour, scale and health are then
        // put back so a pooled respawn starts whole.
        yield return Timing.WaitForSeconds(1f);
        sr.enabled = false;
        sr.color = Color.white;
        transform.localScale = Vector3.one;
        attackstate.dashFX.SetActive(false);
        healthMod.currentHealth = healthMod.maxHealth;
        events.MonsterKill(6, transform);
        // An extra ability kill is counted when an ability hit the knight or the player was
        // dashing.
        if (hitAbility.hitByAbility || PlayerControl.isDashing)
        {
            events.AbilityKill();
        }
        DOTween.Complete("Death");
        PoolBoss.Despawn(transform);
    }
}
