using UnityEngine;

/// <summary>
/// A pooled pointer that turns toward its target; while spawned it is registered with the
/// UIIndicatorCop, which shows or hides all pointers together.
/// </summary>
public class CompassPointer : MonoBehaviour {

	public Transform target;
	private UIIndicatorCop cop;
	private SpriteRenderer sr;

	void Awake () {
		sr = GetComponent<SpriteRenderer>();
		cop = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<UIIndicatorCop>();
	}

	void OnSpawned () {
		cop.AddIndicator(sr);
	}

	void OnDespawned () {
		cop.RemoveIndicator(sr);
		target = null;
	}

	void Update () {
		if (target == null)
			return;
		Vector3 dir = target.position - transform.position;
		transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
	}
}
