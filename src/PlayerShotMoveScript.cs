using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;

public class PlayerShotMoveScript : MonoBehaviour {
	public Transform target;
	private Vector3 targetCoords;				// Coords of the target
	private Vector2 targetDir;				// Directional vector of target location
	public float speed = 5f;
	internal bool flying = true;					// Boolean to control the fixed update
	public Transform spawnFX;						// FX to display on spawn
	
	private Vector2 movement;				// Vector to hold movement to be applied
	
	/// <summary>
	/// Runs each time Pool Boss spawns this shot from the pool, so every per-flight field is reset
	/// here rather than in Start.
	/// </summary>
	private void OnSpawned(){
		flying = true;
		
		// Returns the shot to the pool after 5 seconds even if it never hits anything.
		Timing.RunCoroutine(SafetyDespawn(), gameObject.GetInstanceID());
		
		// Check if this is the intro object or player created
        if (gameObject.tag == "IntroObject") {
            // Moves the shared target transform to the stored aim point before the direction and
            // rotation are derived from it.
            target.position = AbilityMenu.shotTarget;
        }
        else {
            target.position = PlayerControl.shotTarget;
        }
		

		// Set the vector to the targets vector
		targetDir = GetDirection(target);
		
		RotateToTarget(target);

		// Normalizing first keeps the speed constant whatever the distance to the target.
		movement = targetDir.normalized * speed; 
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void FixedUpdate(){
		if(flying){
			// Set the velocity to the movement direction multiplied by the speed
			GetComponent<Rigidbody2D>().velocity = movement;
		}
	}
	
	/// <summary>
	/// A shot that reaches an enemy hits it: its Damage takes the shot and where it landed, its
	/// AttackableMod takes the projectile hit there (a ghost reacts to the "Projectile" tag itself),
	/// and the shot stops and goes back to the pool.
	/// </summary>
	void OnTriggerEnter2D(Collider2D coll){
		if(flying && coll.tag == "Enemy"){
			flying = false;
			Damage dmg = coll.GetComponent<Damage>();
			if(dmg != null){
				dmg.dmgValue = 1;
				dmg.contactPoint = transform.position;
				dmg.hitWithShot = true;
			}
			AttackableMod attackable = coll.GetComponent<AttackableMod>();
			if(attackable != null){
				attackable.ProjectileHit(transform.position);
			}
			Timing.KillCoroutines(gameObject.GetInstanceID());
			PoolBoss.Despawn(transform);
		}
	}
	
	Vector2 GetDirection(Transform targ){
		return targ.position - this.transform.position;
	}
	
	void RotateToTarget(Transform targ){
		Quaternion newRotation = Quaternion.LookRotation(targ.position - transform.position, transform.TransformDirection(Vector3.back));
		// Keeps only the z and w parts so the sprite turns in the 2D plane alone.
		transform.rotation = new Quaternion(0f,0f, newRotation.z, newRotation.w);
		
		PoolBoss.SpawnInPool(spawnFX, transform.position, transform.rotation);
	}
	
	private IEnumerator<float> SafetyDespawn() {
		
		// Measured from spawn, so a shot that is still flying is despawned at 5 seconds.
		yield return Timing.WaitForSeconds(5f);
		PoolBoss.Despawn(transform);
	}
}
