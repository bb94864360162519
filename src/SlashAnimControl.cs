/*
 * Each LateUpdate counts how many steps of 1/samplesPerSecond fit into the frame time, capped at
 * 0.066 s, and stores that count in ittCount.
 */
using UnityEngine;
using System.Collections.Generic;		// List<T>

public class SlashAnimControl : MonoBehaviour {
	protected Character character;
	protected float t = .033f;
	float tempT = 0f;
	public float animationIncrement = .003f;
	public int samplesPerSecond = 300; // t * samples per second = displayFPS
	public int sectionNumber;
	public int ittCount;
	
	void Awake () {
		character = gameObject.GetComponent<Character>();
	}
	
	// Use this for initialization
	void Start () {
	}
	// Update is called once per frame
	void Update () {
	}
	protected virtual void LateUpdate() {
		animationIncrement = 1f / samplesPerSecond;
		t = Mathf.Clamp(Time.deltaTime, 0f, 0.066f);

		Quaternion quatOrig = Quaternion.Inverse(character.weaponContainer.transform.rotation);
		
		RunAnimations();
	}
	private void RunAnimations() {
		if (t > 0f)
        {
			ittCount = 0;
			// The overshoot stays in tempT for the next frame; e.g. at 300 samples and t 0.025, 8
			// steps reach 0.0267, leaving 0.0017.
			while (tempT < t) {
				tempT += animationIncrement;
				ittCount++;
			}
			tempT -= t;
		}
	}
}
