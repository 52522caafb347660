/*
 * Returns each spawned pickup effect to its pool one second after it is spawned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class ItemPickupEffect : MonoBehaviour
{
    void OnSpawned() {
        Timing.RunCoroutine(DespawnAfterWait());
    }

    IEnumerator<float> DespawnAfterWait() {
        yield return Timing.WaitForSeconds(1f);
        PoolBoss.Despawn(transform);
    }
}
