using UnityEngine;

/// <summary>
/// The testing bot: while AppOptions.enableBotStat is on it picks the enemy nearest the player as
/// enemyTarget and puts targetPoint one sword's reach from it on the player's side, so the orbiting
/// sword sweeps it; PlayerControl steers the player there.
/// </summary>
public class TestingBot : MonoBehaviour
{
	public static GameObject enemyTarget;
	public static Vector3 targetPoint;

	void Update()
	{
		if (!AppOptions.enableBotStat)
		{
			return;
		}
		Vector3 player = GameObject.FindGameObjectWithTag("Player").transform.position;
		enemyTarget = null;
		float nearest = Mathf.Infinity;
		foreach (GameObject enemy in GameObject.FindGameObjectsWithTag("Enemy"))
		{
			float d = Vector2.Distance(enemy.transform.position, player);
			if (d < nearest)
			{
				nearest = d;
				enemyTarget = enemy;
			}
		}
		if (enemyTarget != null)
		{
			float reach = GameObject.FindGameObjectWithTag("Weapon").GetComponent<WeaponStats>().radius;
			Vector3 enemyPos = enemyTarget.transform.position;
			Vector2 away = ((Vector2)(player - enemyPos)).normalized;
			targetPoint = enemyPos + (Vector3)(away * reach);
		}
	}
}
