/*
 * Damages a player by 1 each time they enter the spike trigger and knocks them away from the
 * spikes; it has no cooldown.
 */
using UnityEngine;
using MEC;

public class SpikeDamageTrigger : MonoBehaviour {

	/// <summary>
	/// With the code default of 0, no push is applied.
	/// </summary>
	public float hitForce;
	public int nameKey;

	void OnTriggerEnter2D(Collider2D coll){

		if (coll.transform.tag == "Player") {
			Vector3 hitDirection = transform.position - coll.transform.position;
			coll.gameObject.GetComponent<HealthScript>().Damage (1);
			coll.gameObject.GetComponent<PlayerHealth>().hit = true;
			coll.gameObject.GetComponent<PlayerHealth>().projectileHit = true;
			coll.gameObject.GetComponent<PlayerHealth>().killNameKey = nameKey;
			if(coll.gameObject.GetComponent<Rigidbody2D>() != null){
				coll.gameObject.GetComponent<Rigidbody2D>().AddForce(-hitDirection.normalized * hitForce);
			}
		}	
	}
}
