/*
 * Moves a slime through a fixed hop cycle between the two slimeTarget2 points and oldManPos. The
 * cycle restarts whenever the slime survives a hit, and the slime deactivates itself a second
 * after death. OnEnable resets health and starts WaitAndJump. Each hop runs SampleParabola under
 * the object's instance ID, which Damage and the death branch in Update use to cancel the cycle.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class CinemaSlime2 : MonoBehaviour
{
    private Vector3 newPos;
    private Vector3 startPos;
    public Transform[] slimeTarget1;
    public Transform[] slimeTarget2;
    public Transform oldManPos;

    private float baseTime;
    private float curTime;
    public Animator anim;
    
    public float h = 0.5f;
    private float jumpTime = 1f;
    private float jumpSpeedMult;
    public Damage damageScript;

    public HealthScript healthscript;
    public bool deathChecked;

    // Start is called before the first frame update
    private void Start()
    {
        // A random per-instance extra added to curTime each frame, so some slimes finish a hop in
        // fewer frames. At 60 fps an extra 0.003 cuts a one-second hop from about 60 frames to
        // about 51.
        jumpSpeedMult = Random.Range(0, 0.005f);

    }

    private void OnEnable()
    {
        healthscript = GetComponent<HealthScript>();
        healthscript.hp = healthscript.maxHP;
        healthscript.dead = false;
        GetComponent<CircleCollider2D>().enabled = true;

        deathChecked = false;

        Timing.RunCoroutine(WaitAndJump().CancelWith(gameObject), gameObject.GetInstanceID());
    }

    private void Update()
    {
        baseTime -= Time.deltaTime;
        if (damageScript.hit)
        {
            damageScript.hit = false;
            Damage(damageScript.dmgValue);
        }
        if (healthscript.dead && !deathChecked)
        {
            deathChecked = true;
            Timing.KillCoroutines(gameObject.GetInstanceID());
            GetComponent<CircleCollider2D>().enabled = false;
            Timing.RunCoroutine(PlayOnce("Death"));
        }

    }

    private IEnumerator<float> WaitAndJump()
    {
        yield return Timing.WaitForSeconds(1.5f);
        int jumpCount = 0;
        // Traced from jumpCount 0, the targets run slimeTarget2[0], [1], [0], then oldManPos. In
        // the same pass the slime hops to [0] again with the count back at 1, so oldManPos comes
        // after every third target hop.
        while (!healthscript.dead && gameObject.activeSelf)
        {
            // jumpCount counts jumps: targets alternate index 0 and 1, and after the count reaches
            // 3 it jumps to oldManPos and resets to 0 before continuing.
            if(jumpCount == 3)
            {
                jumpCount = 0;
                startPos = transform.position;
                newPos = oldManPos.position;
                curTime = 0;
                anim.SetTrigger("JumpPrep");
                yield return Timing.WaitForSeconds(0.5f);
                var handle = Timing.RunCoroutine(SampleParabola(startPos, newPos, h, curTime), gameObject.GetInstanceID());
                yield return Timing.WaitUntilDone(handle);
                yield return Timing.WaitForSeconds(0.5f);
            }
            if (jumpCount % 2 == 0)
            {
                jumpCount++;
                startPos = transform.position;
                newPos = slimeTarget2[0].position;
                curTime = 0;
                anim.SetTrigger("JumpPrep");
                yield return Timing.WaitForSeconds(0.5f);
                var handle = Timing.RunCoroutine(SampleParabola(startPos, newPos, h, curTime), gameObject.GetInstanceID());
                yield return Timing.WaitUntilDone(handle);
                yield return Timing.WaitForSeconds(0.5f);
            }
            else
            {
                jumpCount++;
                startPos = transform.position;
                newPos = slimeTarget2[1].position;
                curTime = 0;
                anim.SetTrigger("JumpPrep");
                yield return Timing.WaitForSeconds(0.5f);
                var handle = Timing.RunCoroutine(SampleParabola(startPos, newPos, h, curTime), gameObject.GetInstanceID());
                yield return Timing.WaitUntilDone(handle);
                yield return Timing.WaitForSeconds(0.5f);
            }
        }
    }

    private IEnumerator<float> SampleParabola(Vector3 start, Vector3 end, float height, float t)
    {
        // start is replaced by the current position, so the hop always begins where the slime
        // stands.
        start = transform.position;
        while (curTime < jumpTime)
        {
            float parabolicT = curTime * 2 - 1;
            Vector3 travelDirection = end - start;
            Vector3 levelDirection = end - new Vector3(start.x, end.y, start.z);
            // right points out of the screen and up lies in the screen, perpendicular to the
            // travel line. From (0,0) to (2,1), up is (2,-4,0), which the next line flips to
            // (-2,4,0) so the bulge points upward. When start and end share a y, travel and level
            // are parallel, up is zero and the hop is a straight line.
            Vector3 right = Vector3.Cross(travelDirection, levelDirection);
            Vector3 up = Vector3.Cross(right, travelDirection);
            if (end.y > start.y) up = -up;
            Vector3 result = start + curTime * travelDirection;
            // -p²+1 is 0 at curTime 0 and 1 and is 1 at curTime 0.5, so the offset peaks at height
            // mid-hop.
            result += (-parabolicT * parabolicT + 1) * height * up.normalized;
            transform.position = result;
            curTime += Time.deltaTime + jumpSpeedMult;
            
            yield return Timing.WaitForOneFrame;
        }
        
        anim.SetTrigger("JumpHoldDone");

        yield return Timing.WaitForSeconds(0.1f);

    }
    private IEnumerator<float> Wait(float duration)
    {
        for (float timer = 0; timer < duration; timer += Time.deltaTime)
            yield return Timing.WaitForOneFrame;
    }

    private IEnumerator<float> PlayOnce(string boolName)
    {
        anim.SetBool(boolName, true);
        yield return Timing.WaitForOneFrame;
        anim.SetBool(boolName, false);
        yield return Timing.WaitForSeconds(1f);
        // The object is deactivated rather than despawned, so enabling it again runs OnEnable,
        // which resets health and restarts the hop cycle.
        gameObject.SetActive(false);
    }

    public void Damage(int dmg)
    {
        healthscript.Damage(dmg);
        if (!healthscript.dead)
        {
            anim.SetTrigger("Hit");
            // A surviving hit cancels the current jump and restarts the WaitAndJump loop.
            Timing.KillCoroutines(gameObject.GetInstanceID());
            Timing.RunCoroutine(WaitAndJump().CancelWith(gameObject), gameObject.GetInstanceID());
        }
    }

    private void RemoveDead()
    {
        DLog.Log("Trying to destroy");
        anim.StopPlayback();
        PoolBoss.Despawn(transform);
    }
}
