/*
 * Drives a timed attack in which the player is carried along a bouncing path and damages what it
 * hits. MayhemCinematic sets the static flags, engages bullet time, zooms and twists the camera,
 * then polls each frame until btDone becomes true. It then takes over the player's physics, picks
 * a diagonal and calls Mayhem, which precomputes bounce waypoints by raycasting. MoveToPoints
 * walks ObjectToMove along them while Wait times the run, freezes the camera, slows to a stop and
 * starts EndMayhem to give control back. Death and reset events clear the shared static flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class MayhemTest : MonoBehaviour
{
    public float speed = 4f;
    public BulletTime bt;
    public float zoomLevel;
    public float zoomTimeIn;
    public float zoomTimeOut;
    public float twistLevel;

    /// <summary>
    /// Static flag polled by MayhemCinematic to start the run; it is consumed there and cleared
    /// again on death.
    /// </summary>
    public static bool btDone = false;
    private bool wobbleActivated = false;
    private FollowCamera followScript;
    private float xOrig;
    private float yOrig;
    public GameObject mayhemParticles, mayhemInitialFX;
    public GameObject maleParticles, femaleParticles;
    public GameObject maleInitial, femaleInitial;
    RaycastHit2D hit;
    private Vector3 rayDir;
    private float originalSpeed;

    public Vector3[] waypoints;
    private Transform player;
    public Transform ObjectToMove;
    public Animator anim;
    /// <summary>
    /// starting is true from the cinematic's start until the run begins. inMayhem stays true until
    /// EndMayhem finishes and also keeps MoveToPoints moving.
    /// </summary>
    public static bool starting = false;
    public static bool inMayhem = false;
    public GameObject mayhemGuide;
    public GameObject weapon;
    public Transform parent;
    public HealthScript playerHealth;
    private bool slow = false;
    public LayerMask mask;
    public CircleCollider2D cir2d;
    private FollowCamera follow;

    public Vector3 offset1, offset2, offset3, offset4, offset5, offset6;

    private GameObject[] enemies;

    public bool mayhemActivated = false;
    public bool mayhemSequence = false;
    public UIIndicatorCop uiCop;
    private bool done = false;
    private bool force = false;
    private float baseOrtho;
    public CoroutineHandle mayhemHandle;
    private WizardTeleportArea wta;

    [SoundGroupAttribute]
    public string soundMayhemInitial;

    [SoundGroupAttribute]
    public string soundMayhemBoost;

    [SoundGroupAttribute]
    public string soundMayhemStop;

    [SoundGroupAttribute]
    public string soundMayhemHit;

    void Start()
    {
        // Static fields outlive any one component, so each new instance resets the flag.
        inMayhem = false;
        uiCop = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<UIIndicatorCop>();
        follow = Camera.main.GetComponent<FollowCamera>();
        player = GameObject.FindGameObjectWithTag("Player").transform;
        // Fifty slots match the bounce count passed to Mayhem, and MoveToPoints walks every slot.
        // A count above the array length would throw.
        waypoints = new Vector3[50];//total number of points to teleport to
        followScript = Camera.main.GetComponent<FollowCamera>();
        // Kept so CameraFreeze can put the smoothing back after the cinematic raises it to 100.
        xOrig = followScript.xSmooth;
        yOrig = followScript.ySmooth;
        cir2d.enabled = false;
        originalSpeed = speed;
    }

    void OnEnable()
    {
        GameEvents.gameReset += HandleGameReset;
        GameEvents.playerDead += HandlePlayerDeath;
        GameEvents.deathEvent += HandlePlayerDeath;
    }

    void OnDisable()
    {
        GameEvents.gameReset -= HandleGameReset;
        GameEvents.playerDead -= HandlePlayerDeath;
        GameEvents.deathEvent -= HandlePlayerDeath;
    }

    void HandlePlayerDeath()
    {
        // Stops the wobble through its tag and clears every static flag, so a later cinematic
        // starts fresh.
        mayhemSequence = false;
        wobbleActivated = false;
        Timing.KillCoroutines("Wobble");
        btDone = false;
        starting = false;
        inMayhem = false;
    }

    void HandleGameReset()
    {
        mayhemSequence = false;
        inMayhem = false;
    }

    /// <summary>
    /// Builds n waypoints. Each step casts a 10-unit ray along rayDir against mask, stores the hit
    /// with z forced to -2, and reflects rayDir off the wall normal for the next cast. A hit
    /// outside the teleport area is scaled toward the origin by 0.9 per step until it fits, e.g.
    /// (10, 5) to (9, 4.5) to (8.1, 4.05). The method then starts Wait and MoveToPoints and sets
    /// the invulnerability flag that EndMayhem clears.
    /// </summary>
    void Mayhem(Vector3 startPoint, int n, float timer)
    {
        wta = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
        PowerUpManager.isInvulnerable = true;
        // Each cast starts 0.01 along the last wall normal so it does not hit that wall again at
        // once. On the first pass the offset is only in z, which Physics2D ignores.
        Vector3 normalToBounce = new Vector3(0f, 0f, -2f);
        for (int i = 0; i < n; i++)
        {

            hit = Physics2D.Raycast(startPoint + normalToBounce * 0.01f, rayDir, 10f, mask);
            Vector3 hitPoint = new Vector3(hit.point.x, hit.point.y, -2f);

            if (!wta.teleportArea.Contains(hitPoint))
            {
                DLog.Log("Does not contain " + hitPoint);
                while (!wta.teleportArea.Contains(hitPoint))
                {
                    hitPoint = new Vector3(hitPoint.x*0.9f, hitPoint.y*0.9f, -2f);
                    DLog.Log("reducing");
                }
                DLog.Log("contains!");
            } else
            {
                DLog.Log("Contains! " + hitPoint);
            }

            // The normal keeps z at -2. Once the travel direction has z 0, the x and y from
            // Vector3.Reflect are the plain mirror about the wall, and z is dropped when the
            // direction becomes a 2D ray.
            normalToBounce = new Vector3(hit.normal.x, hit.normal.y, -2f);

            //save point for transform to tween our collider to
            waypoints[i] = hitPoint;//after raycast we know the hit point 

            //Get direction and reverse it to reflect it off the wall
            Vector3 dirVector = (hitPoint - startPoint).normalized;

            //If direction is really horizontal or vertical, raycast keeps bouncing in the same path so we pick a random path to give randomness
            if (Mathf.Abs(dirVector.x) <= 0.1f || Mathf.Abs(dirVector.y) <= 0.1f)
            {
                DLog.Log("Match");
                rayDir = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f);
            } else
            {
                rayDir = Vector3.Reflect((hitPoint - startPoint).normalized, normalToBounce);
            }

            //Draw a ray for debugging. It will only stay on our screen for 5 seconds
            Debug.DrawRay(startPoint, dirVector, Color.green, 5f);

            startPoint = hitPoint; //now we have a new start point
        }
        // Wait runs alongside the movement and ends the run timer seconds from now. MoveToPoints
        // is started next under this object's ID and is cancelled with the game object.
        Timing.RunCoroutine(Wait(timer));

        //Finally, move our object along the waypoints

        mayhemHandle = Timing.RunCoroutine(MoveToPoints().CancelWith(gameObject), gameObject.GetInstanceID());
    }

    /// <summary>
    /// Runs when the zoom-in tween ends: rotation and size return to their base values over
    /// zoomTimeOut, and the finished rotation starts the wobble.
    /// </summary>
    void OnCameraZoomComplete()
    {
        DLog.Log("Base ortho size: " + baseOrtho);
        Camera.main.transform.DORotate(Vector3.zero, zoomTimeOut).OnComplete(InitialRotDone);
        DOTween.To(() => Camera.main.orthographicSize, x => Camera.main.orthographicSize = x, baseOrtho, zoomTimeOut);
    }

    void InitialRotDone()
    {
        DLog.Log("InitialRotDone()");
        Timing.RunCoroutine(CameraWobble(), gameObject.GetInstanceID(), "Wobble");
    }

    /// <summary>
    /// The waiting loop ends on btDone, on hp at or below zero, or when the coroutine is killed.
    /// </summary>
    public IEnumerator<float> MayhemCinematic(float timer)
    {
        inMayhem = true;
        weapon = GameObject.FindGameObjectWithTag("Weapon");

        if (Tutorial.inTutorial)
        {
            uiCop.DisablePointers();
        }

        mayhemSequence = true;

        starting = true;
        DLog.Log("mayhem activated");
        mayhemActivated = true;
        // High smoothing makes the camera track the player closely during the run; CameraFreeze
        // restores the saved values.
        followScript.xSmooth = 100;
        followScript.ySmooth = 100;

        if (playerHealth.hp <= 0)
        {
            Timing.KillCoroutines(gameObject.GetInstanceID());
        }
        DLog.Log("Engaging bullet time");
        bt.EngageBulletTime();

        baseOrtho = Camera.main.orthographicSize;

        // Zoom and twist both take zoomTimeIn; only the zoom's completion continues to zoom-out
        // and wobble.
        DOTween.To(() => Camera.main.orthographicSize, x => Camera.main.orthographicSize = x, zoomLevel, zoomTimeIn).OnComplete(OnCameraZoomComplete);
        Camera.main.transform.DORotate(new Vector3(0f, 0f, twistLevel), zoomTimeIn);

        MasterAudio.PlaySoundAndForget(soundMayhemInitial);

        mayhemInitialFX.SetActive(true);
        DLog.Log("Is Male? " + AppOptions.bGlobalIsMale);

        if (AppOptions.bGlobalIsMale)
        {
            maleInitial.SetActive(true);
            femaleInitial.SetActive(false);
        } else
        {
            femaleInitial.SetActive(true);
            maleInitial.SetActive(false);
        }
        while (true)
        {
            if (playerHealth.hp <= 0)
            {
                break;
            }
          
            if (btDone)
            {
               
                // Cleared at once so the start block runs only once per signal.
                btDone = false;
                DLog.Log("Hit this one");
                // Player and weapon colliders go off and the body turns kinematic for the run.
                // EndMayhem undoes each in the same order, checking BoxCollider2D before
                // CircleCollider2D.
                player.GetComponent<CircleCollider2D>().enabled = false;
                player.GetComponent<Rigidbody2D>().isKinematic = true;

                if (weapon.GetComponent<BoxCollider2D>() != null)
                {
                    weapon.GetComponent<BoxCollider2D>().enabled = false;
                } else if (weapon.GetComponent<CircleCollider2D>() != null)
                {
                    weapon.GetComponent<CircleCollider2D>().enabled = false;
                }
                
                
                parent.transform.position = new Vector3(player.transform.position.x, player.transform.position.y, 0f);
                // The player stays a child of mayhemGuide until EndMayhem sets its parent back to
                // null.
                player.transform.parent = mayhemGuide.transform;
                // This object's own collider is live only during the run, so OnCollisionEnter2D
                // hits happen then.
                cir2d.enabled = true;
                // Random.Range with ints excludes the maximum, so the result is 1 to 4 and one of
                // the four diagonals is always chosen.
                switch (Random.Range(1, 5))
                {
                    case 1:
                        rayDir = new Vector3(1f, 1f, 0f);
                        break;
                    case 2:
                        rayDir = new Vector3(1f, -1f, 0f);
                        break;
                    case 3:
                        rayDir = new Vector3(-1f, -1f, 0f);
                        break;
                    case 4:
                        rayDir = new Vector3(-1f, 1f, 0f);
                        break;
                }
                // 50 bounces fill the waypoint array; the 5-second timer sets when Wait ends the
                // run.
                Mayhem(ObjectToMove.transform.position, 50, 5f);
                DLog.Log("woohoo");
                player.GetComponent<PlayerControl>().enabled = false;
                mayhemParticles.SetActive(true);
                StartParticles(mayhemParticles);

                if (AppOptions.bGlobalIsMale)
                {
                    maleParticles.SetActive(true);
                    femaleParticles.SetActive(false);
                }
                else
                {
                    femaleParticles.SetActive(true);
                    maleParticles.SetActive(false);
                }

                starting = false;
                mayhemInitialFX.SetActive(false);
                // Stops coroutines tagged MayhemCinematic, which ends this loop when it was
                // started under that tag.
                Timing.KillCoroutines("MayhemCinematic");

                MasterAudio.PlaySoundAndForget(soundMayhemBoost);
            }
            yield return Timing.WaitForOneFrame;
        }
    }

    public void SpeedDown(float newSpeed)
    {
        speed = newSpeed;
    }

    /// <summary>
    /// Times the end of a run. With timer 5: at 4.25 s the stop sound, camera freeze and bullet
    /// time begin and speed eases to 0 over 0.6 s. At 4.75 s tutorial slimes take 2 damage, the
    /// wobble stops and the camera unwinds. At 5.0 s EndMayhem starts.
    /// </summary>
    IEnumerator<float> Wait(float timer)
    {
        yield return Timing.WaitForSeconds(timer - 0.75f);
        MasterAudio.PlaySoundAndForget(soundMayhemStop);
        Timing.RunCoroutine(CameraFreeze(), gameObject.GetInstanceID(), "CameraFreeze");
        DLog.Log("Engaging bullet time");
        bt.EngageBulletTime();
        DLog.Log("Timer done");

        // iTween calls SpeedDown with the interpolated value on each update, so MoveToPoints slows
        // as speed falls.
        iTween.ValueTo(gameObject, iTween.Hash("from", speed, "to", 0f, "time", 0.6f, "onupdate", "SpeedDown"));
        yield return Timing.WaitForSeconds(0.5f);

        if (Tutorial.inTutorial)
        {
            enemies = GameObject.FindGameObjectsWithTag("Enemy");
            foreach (GameObject enemy in enemies)
            {
                SlimeAI slime = enemy.GetComponent<SlimeAI>();
                if (slime != null)
                {
                    slime.Damage(2);
                }
            }
        }

        wobbleActivated = false;
        Timing.KillCoroutines("Wobble");
        // 65 and 66 are the ids CameraWobble gives its swings; killing them keeps them from
        // fighting the final rotation back to zero.
        DOTween.Kill(65);
        DOTween.Kill(66);
        Camera.main.transform.DORotate(Vector3.zero, zoomTimeOut);

        StopParticles(mayhemParticles);

        yield return Timing.WaitForSeconds(0.25f);
        Timing.RunCoroutine(EndMayhem(), gameObject.GetInstanceID());
        yield return Timing.WaitForOneFrame;
    }

    /// <summary>
    /// Restores the saved smoothing, turns off follow tracking and moves the camera directly. It
    /// clamps the player's x and y to the follow bounds (xMax 10 and player x 12 give camera x 10)
    /// and keeps the camera's z. With two waits per pass the position is set every second frame,
    /// until EndMayhem kills the CameraFreeze tag.
    /// </summary>
    IEnumerator<float> CameraFreeze()
    {
        followScript.xSmooth = xOrig;
        followScript.ySmooth = yOrig;
        follow.tracking = false;
        float x = player.position.x;
        float y = player.position.y;
        while (true)
        {
            yield return Timing.WaitForOneFrame;
            if (player.position.x > follow.xMax)
            {
                x = follow.xMax;
            }
            else if (player.position.x < follow.xMin)
            {
                x = follow.xMin;
            }
            else
            {
                x = player.position.x;
            }

            if (player.position.y > follow.yMax)
            {
                y = follow.yMax;
            }
            else if (player.position.y < follow.yMin)
            {
                y = follow.yMin;
            }
            else
            {
                y = player.position.y;
            }
            Camera.main.transform.position = new Vector3(x, y, Camera.main.transform.position.z);
            yield return Timing.WaitForOneFrame;
        }

    }

    /// <summary>
    /// Reverses the run setup. Colliders, body, parent and control come back at once. Half a second
    /// later speed, particles, the sequence flag and invulnerability are reset, and finally this
    /// object's ID-tagged coroutines are stopped.
    /// </summary>
    IEnumerator<float> EndMayhem()
    {
        cir2d.enabled = false;
        player.transform.GetComponent<CircleCollider2D>().enabled = true;
        player.GetComponent<Rigidbody2D>().isKinematic = false;
        
        if (weapon.GetComponent<BoxCollider2D>() != null)
        {
            weapon.GetComponent<BoxCollider2D>().enabled = true;
        }
        else if (weapon.GetComponent<CircleCollider2D>() != null)
        {
            weapon.GetComponent<CircleCollider2D>().enabled = true;
        }

        player.transform.parent = null;
        player.GetComponent<PlayerControl>().enabled = true;
        Timing.KillCoroutines("CameraFreeze");
        follow.tracking = true;
        DLog.Log("Mayhem deactivated");
        mayhemActivated = false;
        yield return Timing.WaitForSeconds(0.5f);
        // Reset after the delay because the iTween ease had brought speed down to 0.
        speed = originalSpeed;
        mayhemParticles.SetActive(false);
        mayhemSequence = false;
        PowerUpManager.isInvulnerable = false;

        if (Tutorial.inTutorial)
        {
            uiCop.EnablePointers();
        }
        Timing.KillCoroutines(gameObject.GetInstanceID());
        inMayhem = false;
    }

    /// <summary>
    /// For each waypoint, steps ObjectToMove toward it by speed times deltaTime per frame until
    /// within 0.5 units, then snaps it onto the point. Once inMayhem is false the inner loop is
    /// skipped, so the remaining waypoints are assigned within one frame and the object ends on the
    /// last.
    /// </summary>
    IEnumerator<float> MoveToPoints()
    {
        for (int i = 0; i < waypoints.Length; i++)
        {
            while (Vector2.Distance(ObjectToMove.transform.position, waypoints[i]) > 0.5f && inMayhem)
            {
                // The hit sound plays once per bounce, on leaving the previous waypoint.
                if (i > 0 && ObjectToMove.position == waypoints[i - 1])
                {
                    MasterAudio.PlaySoundAndForget(soundMayhemHit);
                }
                ObjectToMove.transform.position = Vector3.MoveTowards(ObjectToMove.transform.position, waypoints[i], speed * Time.deltaTime);
                yield return Timing.WaitForOneFrame;
            }
            ObjectToMove.position = waypoints[i];
        }
        yield break;
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        // Reset for each collision; done records whether a Damage component handled the enemy.
        done = false;
        force = false;
        if (coll.gameObject.tag == "Breakable")
        {
            BreakableScript breakable = coll.gameObject.GetComponent<BreakableScript>();
            if (breakable == null)
            {
                DLog.LogError("Bad script");
                return;
            }

            breakable.Damage(coll.transform.position, 100);

        } else if (coll.gameObject.tag == "Enemy")
        {
            DLog.Log("Mayhem hit: " + coll.gameObject.name);

            Damage damage = coll.gameObject.GetComponent<Damage>();
            if (damage != null)
            {
                damage.ReceiveDamage(3);
                done = true;
            }
            Rigidbody2D rb = coll.rigidbody;

            if (rb != null)
            {
                // Pushes the enemy away from this object with a force of 5000 along the unit
                // direction.
                rb.AddForce((coll.transform.position - transform.position).normalized * 5000);
                force = true;
            }

            
            DLog.Log("Damaging enemy");
            // AttackableMod is the fallback only when no Damage component took the hit, and bosses
            // are skipped.
            if (!done)
            {
                AttackableMod attackable = coll.gameObject.GetComponent<AttackableMod>();
                if (attackable != null && !attackable.isBoss)
                {
                    attackable.ExternalDamage(3, transform.position, false);
                }
            }
        }
    }

    /// <summary>
    /// Turns emission off on every ParticleSystem under parentObj, including one on parentObj
    /// itself; particles already emitted live out their lifetime.
    /// </summary>
    public void StopParticles(GameObject parentObj)
    {

        ParticleSystem[] listOfParticles = parentObj.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in listOfParticles)
        {
            p.enableEmission = false;
        }
    }

    public void StartParticles(GameObject parentObj)
    {

        ParticleSystem[] listOfParticles = parentObj.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in listOfParticles)
        {
            p.enableEmission = true;
        }
    }

    /// <summary>
    /// Swings the camera between +twistLevel and -twistLevel until wobbleActivated is cleared. Each
    /// swing tween lasts twice zoomTimeOut, but the next one starts after zoomTimeOut, so a swing
    /// begins before the last has finished.
    /// </summary>
    IEnumerator<float> CameraWobble()
    {
        wobbleActivated = true;
        Transform camTrans = Camera.main.transform;
        Vector3 twist1 = new Vector3(0f, 0f, twistLevel);
        Vector3 twist2 = new Vector3(0f, 0f, -twistLevel);
        camTrans.DORotate(twist1, zoomTimeOut);
        while (wobbleActivated)
        {
            DLog.Log("Wobblin'");
            camTrans.DORotate(twist2, zoomTimeOut * 2f).SetId(65);
            yield return Timing.WaitForSeconds(zoomTimeOut);
            camTrans.DORotate(twist1, zoomTimeOut * 2f).SetId(66);
            yield return Timing.WaitForSeconds(zoomTimeOut);
        }
    }
}
