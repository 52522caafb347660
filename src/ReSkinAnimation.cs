using UnityEngine;
using LitJson;
using DarkTonic.MasterAudio;

public class ReSkinAnimation : MonoBehaviour {

    public string spriteSheetName;
    public SpriteRenderer sRenderer;
    
    private Sprite[] subSprites;
    private string spriteName;
    private Sprite newSprite;

    /// <summary>
    /// Loads the skin frames once from the "Characters/" resource folder.
    /// </summary>
    void Start() {
        subSprites = Resources.LoadAll<Sprite>("Characters/" + spriteSheetName);
    }

    // Update is called once per frame
    void LateUpdate() {
        // Swaps the frame the animator has just set for the skin's frame of the same name; a frame the
        // sheet doesn't hold is left as it is.
        if (sRenderer != null && sRenderer.sprite != null) {
            spriteName = sRenderer.sprite.name;
            newSprite = System.Array.Find(subSprites, item => item.name == spriteName);
            if (newSprite != null) {
                sRenderer.sprite = newSprite;
            }
        }
    }

}
