using UnityEngine;
using System.Collections;

public class DelayDestroyParticle : MonoBehaviour {
	public float delayTime = 2f;
	// Use this for initialization
	void Start () {
		StartCoroutine (DestroyParticle ());
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Removes the whole GameObject delayTime seconds of scaled time after Start.
	/// </summary>
	IEnumerator DestroyParticle(){
		yield return new WaitForSeconds (delayTime);
		Destroy (gameObject);
	}
}
