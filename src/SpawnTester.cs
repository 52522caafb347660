using UnityEngine;

/// <summary>
/// A probe the bosses put where they mean to land (or a minion to jump): each frame it is blocked
/// while a collider on the blocking layers lies within radius of it. Callers may clear the flag
/// before moving it; a fresh spawn starts unblocked.
/// </summary>
public class SpawnTester : MonoBehaviour
{
	public float radius = 0.5f;
	public LayerMask blockingLayers;
	public bool blocked;

	void OnSpawned()
	{
		blocked = false;
	}

	void Update()
	{
		blocked = Physics2D.OverlapCircle(transform.position, radius, blockingLayers) != null;
	}
}
