/*
 * Shows a pointer toward this object while it is off-screen or more than 2 units from the camera
 * root, with the number of pointers capped by a shared counter on UIIndicatorCop. Becoming
 * invisible spawns a pointer. Becoming visible starts a distance-sampling coroutine that keeps the
 * pointer while the object is far away and removes it once the object is close. `dead` blocks new
 * pointers until OnSpawned clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;

public class UIindicator : MonoBehaviour {

    public Transform pointerPrefab;

    public float distance = 1.0f;

    public bool enablePointer = true;

    /// <summary>
    /// Distance samples per second; the coroutine waits 1/sampleRate seconds between checks.
    /// </summary>
    public int sampleRate = 10;

    [HideInInspector]
    private Transform cameraRoot;

    public Transform pointer;

    public UIIndicatorCop cop;

    private dfFollowObject dffo;

    private bool inPlay;

    private bool indicatorSpawned;

    public bool registeredWithCop;

    CoroutineHandle handle;

    void Awake()
    {
        dead = false;

        // Both lookups need objects with these tags in the scene; each spawned pointer is parented
        // to the camera root.
        cameraRoot = GameObject.FindGameObjectWithTag("CameraRoot").transform;

        cop = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<UIIndicatorCop>();

    }

    void OnSpawned()
    {
        dead = false;
        inPlay = true;
        computedDistance = 0;
        checkingDistance = false;

        // Covers an object that spawns already off-screen, since OnBecameInvisible only reacts to
        // a change in visibility.
        if (!GetComponent<Renderer>().isVisible)
        {
            SpawnIndicator();
        }

    }

    void OnDespawned()
    {
        inPlay = false;
        // Marking dead here stops a running distance check from spawning a new pointer for an
        // object that is no longer in play.
        OnDeath();
    }

    void OnBecameInvisible()
    {
        if (inPlay)
            SpawnIndicator();
    }

    void OnBecameVisible()
    {
        // Prevents a second distance coroutine from starting while one is already running.
        if (!checkingDistance)
        {
            handle = Timing.RunCoroutine(CheckDistance().CancelWith(gameObject));
        }
    }
    
    public void SpawnIndicator()
    {
        // The shared count rises before the pool is asked for a pointer.
        if (!indicatorSpawned && cop.count < cop.maxIndicators && enablePointer && !dead)
        {
            cop.count++;

            //Spawn the pointer
            pointer = PoolBoss.Spawn(pointerPrefab, cameraRoot.position, Quaternion.identity, cameraRoot);

            if (pointer != null)
            {
                CompassPointer pointerScript = pointer.GetComponent<CompassPointer>();

                pointerScript.target = transform;
                pointerScript.distance = distance;

                indicatorSpawned = true;
            }
        }
    }

    public void DespawnIndicator()
    {
        // The guard keeps cop.count from dropping for a pointer that was never spawned.
        if (indicatorSpawned)
        {
            cop.count--;
            PoolBoss.Despawn(pointer);
            indicatorSpawned = false;
        }
    }


    #region Distance checking

    bool dead;

    internal float computedDistance;

    internal bool checkingDistance;
    IEnumerator<float> CheckDistance()
    {
        checkingDistance = true;

        while (true)
        {

            computedDistance = (transform.position - cameraRoot.position).magnitude;

            // At 3 units the pointer is kept or created; at 1.5 units it is removed and sampling
            // stops.
            if (computedDistance > 2)
            {
                checkingDistance = true;

                SpawnIndicator();
            }
            else
            {
                checkingDistance = false;

                DespawnIndicator();

                // Ending the coroutine through its stored handle lets the next OnBecameVisible
                // start a fresh one.
                Timing.KillCoroutines(handle);
            }
            yield return Timing.WaitForSeconds((1f / sampleRate));
        }
    }
    #endregion

    #region Event messages

    public void OnDeath()
    {
        dead = true;
        DespawnIndicator();
    }
    #endregion

}
