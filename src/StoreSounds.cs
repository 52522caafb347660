/*
 * Holds the names of six sound groups for store button clicks, purchase results and entering or
 * leaving the store.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class StoreSounds : MonoBehaviour {

	[SoundGroup]
	public string soundButtonClickMinor;
	[SoundGroup]
	public string soundButtonClickMajor;
	[SoundGroup]
	public string soundBuySuccess;
	[SoundGroup]
	public string soundBuyFail;
	[SoundGroup]
	public string soundStoreEnter;
	[SoundGroup]
	public string soundStoreExit;
	
}
