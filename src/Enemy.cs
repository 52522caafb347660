using UnityEngine;

/// <summary>
/// Base of the enemies' root components. EnemyID numbers a boss in the boss-kill event, the same
/// number the endless spawner keeps in its boss list.
/// </summary>
public class Enemy : MonoBehaviour
{
	public enum EnemyID
	{
		Lich = 3
	}
}
