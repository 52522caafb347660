using UnityEngine;

public class MarkerPosition : MonoBehaviour {

	public Transform target;
	Vector3 result;
	Transform player;
	public Transform parent;

	// Use this for initialization
	void Start () {
		DLog.Log ("Starting marker");
		// Needs an object tagged Player in the scene at Start, otherwise .transform throws.
		player = GameObject.FindGameObjectWithTag ("Player").transform;
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 dir = target.position - player.position;
		float angle = Mathf.Atan2 (dir.y, dir.x) * Mathf.Rad2Deg;
		// The angle of the player-to-target direction is measured from +x, plus 45 degrees. A
		// target straight above gives 90 + 45 = 135.
		transform.localEulerAngles = new Vector3 (0, 0, angle + 45f);
			
	}
}
