/*
 * Shakes the camera once at Start, weakening the shake with distance from the main audio listener.
 */
using UnityEngine;

public class ShakeCamOnAwake : MonoBehaviour {
	public float duration = 0.3f;
	public float shakeAmount = 0.4f;
	public float decreaseFactor = 1.0f;
	public bool isDistanceBased = true;
	public float maxDistance = 20;
	// Use this for initialization
	void Start () {
		if(isDistanceBased) {
			// Linear falloff on X and Y: distance 5 of 20 keeps 75%, so 0.4 becomes 0.3.
			shakeAmount *= (maxDistance - (Vector2.Distance(transform.position, SoundManager.instance.mainAudioListener.transform.position))) / maxDistance;
			if(shakeAmount < 0) shakeAmount = 0;
		}
		CameraController.instance.Shake(duration, shakeAmount, decreaseFactor);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
