/*
 * Handles a boss slime's contact responses. A weapon collision damages it through BossSlimeAI, or,
 * while isInvulnerable is set, only shows a block effect; either way it pushes the weapon's body
 * away and starts a cooldown that Update counts down. Trigger contacts smash tagged breakables
 * without letting them drop items. The red hit flash chains into ColorBack through iTween's
 * oncomplete callback, while a blow that looks fatal starts a looping flash instead.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class BossSlimeCollision : MonoBehaviour
{
    /// <summary>
    /// Seconds left before another weapon hit counts. Update lowers it every frame and each counted
    /// hit resets it to delay, so counted hits are at least one second apart.
    /// </summary>
    public float baseTime;
    public BossSlimeAI bsai;
    public GameObject spriteObj;
    private Rigidbody2D playerR2D;
    private float delay = 1f;
    public int force = 100;
    public int forceMult = 100;
    private bool aboutToDie;
    public bool isInvulnerable;
    public Transform hitFX;
    public Transform blockFX;
    public HealthScript healthscript;
    public bool hit;

    private void OnSpawned()
    {
        aboutToDie = false;
        hit = false;
    }

    private void Update()
    {
        baseTime -= Time.deltaTime;
    }

    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.transform.tag == "Breakable")
        {
            BreakableScript breakable = coll.gameObject.GetComponent<BreakableScript>();
            bool savedSpawnItem = breakable.bSpawnItem;
            // Item spawning is switched off only for this 100-damage call and the previous setting
            // is put back, so breakables crushed by the boss drop nothing.
            breakable.bSpawnItem = false;
            breakable.Damage(coll.transform.position, 100);
            breakable.bSpawnItem = savedSpawnItem;
        }
    }

    private void OnCollisionEnter2D(Collision2D coll)
    {
        if (baseTime <= 0f && coll.contacts[0].collider.tag == "Weapon")
        {
            if (!isInvulnerable)
            {
                DLog.Log("Weapon collision");
                hit = true;
                int damage = 1;
                bsai.Damage(damage);
                var hitParticle = PoolBoss.SpawnInPool(hitFX, coll.contacts[0].point, Quaternion.identity);
                DLog.Log("checking for flash type");
                // If hp minus this hit's damage is zero or less, the looping flash starts;
                // aboutToDie makes that happen once, and after it later hits start neither flash.
                if (healthscript.hp - damage <= 0 && !aboutToDie)
                {
                    DLog.Log("Death flash");
                    iTween.ColorTo(spriteObj, iTween.Hash("color", Color.red, "time", 0.3f, "looptype", iTween.LoopType.pingPong, "name", "RepeatFlash"));
                    aboutToDie = true;
                }
                else if (!aboutToDie)
                {
                    DLog.Log("HitFlash");
                    iTween.ColorTo(spriteObj, iTween.Hash("color", Color.red, "time", 0.3f, "oncompletetarget", gameObject, "oncomplete", "ColorBack", "name", "HitFlash"));
                }
                // Example: boss at (0,0) and weapon body at (2,0) give knockBack (-2,0). Negated
                // and normalized that is (1,0), so force 100 pushes the body straight away from
                // the boss.
                Vector3 knockBack = transform.position - coll.transform.position;
                if (coll.gameObject.GetComponent<Rigidbody2D>() != null)
                {
                    coll.gameObject.GetComponent<Rigidbody2D>().AddForce(-knockBack.normalized * force);
                }
                baseTime = delay;
            }
            else
            {
                DLog.Log("Hit with weapon but Invulerable");
                var hitParticle = PoolBoss.SpawnInPool(blockFX, coll.contacts[0].point, Quaternion.identity);
                Vector3 knockBack = transform.position - coll.transform.position;
                if (coll.gameObject.GetComponent<Rigidbody2D>() != null)
                {
                    coll.gameObject.GetComponent<Rigidbody2D>().AddForce(-knockBack.normalized * force);
                }
                baseTime = delay;
            }
        }
    }

    public void ColorBack()
    {
        iTween.ColorTo(spriteObj, iTween.Hash("color", Color.white, "time", 0.3f, "name", "HitFlashBack"));
    }

    public void KnockBackPlayer(Transform player)
    {
        DLog.Log("Adding force", Color.yellow);
        Vector3 knockBack = transform.position - player.position;
        player.GetComponent<Rigidbody2D>().AddForce(-knockBack.normalized * force);

    }
}
