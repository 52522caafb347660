using UnityEngine;

/// <summary>
/// Sits on a level's GameField object; teleportArea is the level's walkable rectangle, in which
/// enemies teleport and the camera roams.
/// </summary>
public class WizardTeleportArea : MonoBehaviour {

	public Rect teleportArea;
}
