using UnityEngine;

/// <summary>
/// The testing bot: while AppOptions.enableBotStat is on it picks the enemy nearest the player as
/// enemyTarget and puts targetPoint on it, and PlayerControl steers the player there.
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
			targetPoint = enemyTarget.transform.position;
		}
	}
}
