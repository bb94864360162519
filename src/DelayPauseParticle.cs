using UnityEngine;
using System.Collections;

public class DelayPauseParticle : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		StartCoroutine (pauseParticle ());
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	/// <summary>
	/// Stops emission 15 seconds after Start and keeps the object. Needs a ParticleSystem on the
	/// same GameObject.
	/// </summary>
	IEnumerator pauseParticle(){
		yield return new WaitForSeconds (15);
		gameObject.GetComponent<ParticleSystem>().Stop();
	}
}
