/*
 * Fades out the emission of every child particle system. Awake records each system's starting
 * rate, and after startFading each frame subtracts a share of that starting rate so it reaches
 * zero over the given duration, then stops the system.
 */
using UnityEngine;

public class ParticleFadeEmiRate : MonoBehaviour {

	public ParticleSystem[] pSystems;
	public float[] pSystemsEmitRate;

	private bool isFading = false;
	private float duration = 1f;

	void Awake(){
		pSystems = gameObject.GetComponentsInChildren<ParticleSystem> (true);

		if (pSystems != null) {
			pSystemsEmitRate = new float[pSystems.Length];
			for (int i = 0; i < pSystems.Length; i++) {
				
				pSystemsEmitRate [i] = pSystems [i].emissionRate;
			}
		}
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if (isFading && pSystems != null) {

			for (int i=0; i<pSystems.Length; i++) {
				// For example, with a start rate of 20 and a duration of 2 at 60 fps, each frame
				// removes about 0.17.
				float rate = pSystems [i].emissionRate - pSystemsEmitRate [i] * (Time.deltaTime / duration);
				if (rate < 0) {
					rate = 0;
					pSystems [i].Stop ();
				}

				pSystems [i].emissionRate = rate;
			}
		}
	}

	public void startFading(float duration){
		isFading = true;
		this.duration = duration;
	}
}
