/*
 * Drives a particle system by real elapsed time, so effects keep normal speed while Time.timeScale
 * is lowered. Each spawn restarts the system on the "Player" sorting layer.
 */
using UnityEngine;

public class ParticleTimeScale : MonoBehaviour
{
	private double lastInterval;
	private ParticleSystem pSystem;
	private float deltaTime;

	private void OnSpawned()
	{
		lastInterval = Time.realtimeSinceStartup;
		pSystem = gameObject.GetComponent<ParticleSystem>();
		GetComponent<ParticleSystem> ().GetComponent<Renderer>().sortingLayerName = "Player";

		pSystem.Stop();

		pSystem.Clear();
		pSystem.Play();
	}

	private void Update()
	{
		deltaTime = Time.realtimeSinceStartup - (float)lastInterval;
		// Advances only this system, without restarting it, by the unscaled seconds since the last
		// frame.
		pSystem.Simulate(deltaTime, false, false);
		lastInterval = Time.realtimeSinceStartup;
	}
}
