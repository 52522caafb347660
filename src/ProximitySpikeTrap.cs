/*
 * Extends spikes when a player enters the trigger and retracts them when the player leaves,
 * playing a sound on each change.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using MEC;

public class ProximitySpikeTrap : MonoBehaviour {

	public Animator anim;
    [SoundGroupAttribute]
    public string spikesOutSound;
    [SoundGroupAttribute]
    public string spikesInSound;
	/// <summary>
	/// Prevents a second enter from replaying the out sound and trigger while the spikes are
	/// already up.
	/// </summary>
	bool triggered;
	public float upPeriod = 2f;
	
	void OnTriggerEnter2D(Collider2D coll){
		if (coll.transform.tag == "Player" && !triggered) {
			MasterAudio.PlaySound3DAtTransformAndForget(spikesOutSound, transform);
			triggered = true;
			anim.SetTrigger("SpikeTriggered");
        }
	}
	
	void OnTriggerExit2D(Collider2D coll){
		if (coll.transform.tag == "Player" && triggered) {
			MasterAudio.PlaySound3DAtTransformAndForget(spikesInSound, transform);
			triggered = false;
			anim.SetTrigger("SpikeReset");
        }	
	}
}
