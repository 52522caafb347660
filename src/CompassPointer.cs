using UnityEngine;

/// <summary>
/// A pooled pointer that stands distance from its parent's centre toward its target and turns to
/// it. Each pointer registers once with the UIIndicatorCop, which shows, hides or despawns all
/// pointers together; a spawned pointer takes the cop's current show or hide.
/// </summary>
public class CompassPointer : MonoBehaviour {

	public Transform target;
	public float distance;
	private UIIndicatorCop cop;
	private SpriteRenderer sr;

	void Awake () {
		sr = GetComponent<SpriteRenderer>();
		cop = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<UIIndicatorCop>();
		cop.AddIndicator(sr);
	}

	void OnSpawned () {
		sr.enabled = cop.bShowIndicators;
	}

	void OnDestroy () {
		cop.RemoveIndicator(sr);
	}

	void Update () {
		if (target == null)
			return;
		Vector2 dir = target.position - transform.parent.position;
		transform.localPosition = dir.normalized * distance;
		transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
	}
}
