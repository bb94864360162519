/*
 * Each frame sets the renderer material's _BumpAmt to distortion scaled by the time left, so it
 * falls linearly to zero at duration.
 */
using UnityEngine;

public class HeatDistortFadeOut : MonoBehaviour {
	public float duration = 1.0f;

	public float distortion = 64.0f;

	private float _elapsedTime = 0.0f;

	private float _normalizedTime = 0.0f;

	void Start () {
	
	}

	void Update () {
		_elapsedTime += Time.deltaTime;
		_normalizedTime = _elapsedTime / duration;
		
		GetComponent<Renderer>().material.SetFloat("_BumpAmt", (1.0f - _normalizedTime) * distortion);
	}
}
