using UnityEngine;

/// <summary>
/// Keeps the camera on its target (the player unless changed) while tracking, easing toward it
/// with xSmooth and ySmooth and staying within the level's bounds.
/// </summary>
public class FollowCamera : MonoBehaviour {

	public Transform target;
	public bool tracking = true;
	public float xMin;
	public float xMax;
	public float yMin;
	public float yMax;
	public float xSmooth = 8f;
	public float ySmooth = 8f;

	void Start () {
		if (target == null)
			target = GameObject.FindGameObjectWithTag("Player").transform;
	}

	public void ChangeTarget (Transform newTarget) {
		target = newTarget;
	}

	void LateUpdate () {
		if (!tracking || target == null)
			return;
		Vector3 pos = transform.position;
		float x = Mathf.Lerp(pos.x, target.position.x, xSmooth * Time.deltaTime);
		float y = Mathf.Lerp(pos.y, target.position.y, ySmooth * Time.deltaTime);
		transform.position = new Vector3(Mathf.Clamp(x, xMin, xMax), Mathf.Clamp(y, yMin, yMax), pos.z);
	}
}
