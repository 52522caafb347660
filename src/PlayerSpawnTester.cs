using UnityEngine;

/// <summary>
/// A probe the spawners move onto a candidate spawn point: blocked while a collider on the blocking
/// layers lies within radius of it.
/// </summary>
public class PlayerSpawnTester : MonoBehaviour
{
	public float radius = 0.5f;
	public LayerMask blockingLayers;

	public bool blocked
	{
		get { return Physics2D.OverlapCircle(transform.position, radius, blockingLayers) != null; }
	}
}
