using UnityEngine;

/// <summary>
/// Keeps track of the big-heart drops: which areas have already given their heart this game, and
/// whether the next potion or heart comes from a boss.
/// </summary>
public class SpawnCop : MonoBehaviour
{
	public bool forestHeart;
	public bool townHeart;
	public bool dungHeart;
	public bool throneHeart;
	public bool fromBoss;
}
