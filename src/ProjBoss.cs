using UnityEngine;

/// <summary>
/// Sits on the Scripts2 object and counts the enemy projectiles in flight; casters fire only while
/// fewer than maxProjectiles are out.
/// </summary>
public class ProjBoss : MonoBehaviour
{
	public int maxProjectiles = 4;
	public int activeProjectiles;
}
