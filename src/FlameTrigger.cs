/*
 * Damages a player who touches a flame by 2 and pushes them away from it, with a cooldown that
 * blocks repeat hits within `delayTimer` seconds.
 */
using UnityEngine;
using MEC;

public class FlameTrigger : MonoBehaviour {

	public float fireForce = 500f;
	private float delay;
	public float delayTimer = 1f;
	public int nameKey;


	/// <summary>
	/// `delay` counts up every frame, so it starts at 0 and no hit lands until `delayTimer` has
	/// passed since the component was enabled.
	/// </summary>
	void Update(){
		delay += Time.deltaTime;
	}

	void OnTriggerEnter2D(Collider2D coll){

		if (coll.transform.tag == "Player" && delay > delayTimer) {
			delay = 0f;
			// This vector points from the player to the flame, so negating it below pushes the
			// player away.
			Vector3 hitDirection = transform.position - coll.transform.position;
			coll.gameObject.GetComponent<HealthScript>().Damage (2);
			coll.gameObject.GetComponent<PlayerHealth>().hit = true;
			coll.gameObject.GetComponent<PlayerHealth>().projectileHit = true;
			coll.gameObject.GetComponent<PlayerHealth>().killNameKey = nameKey;
			if(coll.gameObject.GetComponent<Rigidbody2D>() != null){
				coll.gameObject.GetComponent<Rigidbody2D>().AddForce(-hitDirection.normalized * fireForce);
			}
		}	
	}
}
