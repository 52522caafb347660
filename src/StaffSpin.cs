using UnityEngine;

/// <summary>
/// The staff a dying boss lets go of: once StartSpin is called it turns about z, speed degrees a
/// second.
/// </summary>
public class StaffSpin : MonoBehaviour
{
	public float speed = 540f;

	private bool spinning;

	void Update()
	{
		if (spinning)
		{
			transform.Rotate(0f, 0f, speed * Time.deltaTime);
		}
	}

	public void StartSpin()
	{
		spinning = true;
	}
}
