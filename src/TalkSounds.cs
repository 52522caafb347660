/*
 * Routes a call-sound request to the assigned store, preferring the plain store over the traps
 * store; disableSounds silences both.
 */
using UnityEngine;

public class TalkSounds : MonoBehaviour {
	public OldManStore oldManStore;
	public OldManStoreTraps oldManStoreTraps;

	public bool disableSounds;

	public void CallSounds() {
		if (oldManStore != null && !disableSounds) {
			oldManStore.PlayCallSound();
		}
		else if (oldManStoreTraps != null && !disableSounds) {
			oldManStoreTraps.PlayCallSound();
		}
	}
}
