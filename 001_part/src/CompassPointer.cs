using UnityEngine;

/// <summary>
/// A pooled pointer that turns toward its target. Each pointer registers once with the
/// UIIndicatorCop, which shows, hides or despawns all pointers together.
/// </summary>
public class CompassPointer : MonoBehaviour {

	public Transform target;
	private UIIndicatorCop cop;
	private SpriteRenderer sr;

	void Awake () {
		sr = GetComponent<SpriteRenderer>();
		cop = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<UIIndicatorCop>();
		cop.AddIndicator(sr);
	}

	void OnDestroy () {
		cop.RemoveIndicator(sr);
	}

	void Update () {
		if (target == null)
			return;
		Vector3 dir = target.position - transform.position;
		transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
	}
}
