/*
 * Re-skins an animated renderer: each LateUpdate finds the frame just shown by its index in
 * sprites and shows the frame at that index in subSprites, which LoadSprites fills from Resources.
 */
using UnityEngine;
using System;
using LitJson;
using DarkTonic.MasterAudio;

public class PlayerSpriteSwap : MonoBehaviour {
	
    int arrayIndex;
	public Sprite[] sprites;
	public Sprite[] subSprites;
	public SpriteRenderer sr;
	public string spriteSheetName;
	
	// Update is called once per frame
	void LateUpdate () {
		if (sr != null) {
			arrayIndex = Array.IndexOf(sprites,sr.sprite);
			if (arrayIndex != -1) {
				// subSprites needs at least as many entries as sprites, in matching order.
				sr.sprite = subSprites[arrayIndex];
			}
			
		}
	}

    public void LoadSprites(string sheetName) {
        subSprites = Resources.LoadAll<Sprite>("Characters/" + sheetName);
    }
}
