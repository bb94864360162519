using UnityEngine;

public class ParticleAnimator : MonoBehaviour {
	

	private double lastTime;

	private ParticleSystem particle;

	void Awake(){
		particle = GetComponent<ParticleSystem> ();
	}

	// Use this for initialization
	void Start () {
		lastTime = Time.realtimeSinceStartup;
	}
	
	// Update is called once per frame
	void Update () {
		// Real time keeps the effect running when Time.timeScale is zero or slowed.
		float deltaTime = Time.realtimeSinceStartup - (float)lastTime;

		// Advances the system manually, without restarting it, by the unscaled time elapsed.
		particle.Simulate(deltaTime, true, false);

		lastTime = Time.realtimeSinceStartup;
	}
}
