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
      
    }

}
