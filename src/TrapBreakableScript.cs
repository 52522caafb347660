using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// The breakable part of a placed trap: a sword hit breaks it (its collider goes off and its
/// sprite hides, with breakFX, and the trap kill is raised for the notices); Setup puts it back
/// whole. spawnSound plays when the trap is placed.
/// </summary>
public class TrapBreakableScript : MonoBehaviour
{
	public Collider2D breakCollider;
	public SpriteRenderer sr;
	public Transform breakFX;
	[SoundGroupAttribute]
	public string spawnSound;
	[SoundGroupAttribute]
	public string breakSound;

	public void Setup()
	{
		breakCollider.enabled = true;
		sr.enabled = true;
	}

	void OnCollisionEnter2D(Collision2D coll)
	{
		if (breakCollider.enabled && coll.contacts[0].collider.tag == "Weapon")
		{
			breakCollider.enabled = false;
			sr.enabled = false;
			MasterAudio.PlaySoundAndForget(breakSound);
			GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>().TrapKilled(1, transform.position);
			if (breakFX != null)
			{
				PoolBoss.SpawnInPool(breakFX, transform.position, Quaternion.identity);
			}
		}
	}
}
