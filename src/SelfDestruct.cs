using UnityEngine;

public class SelfDestruct : MonoBehaviour {
	public float delay = 1.0f;
	public bool immediate = true;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// Counts down in scaled time, so it pauses while timeScale is 0; -1 marks the destroy as
		// done.
		if(delay > 0) {
			delay -= Time.deltaTime;
		}
		else if(delay > -1) {
			delay = -1;
			if(immediate) {
				DestroyImmediate(gameObject);
			}
			else {
				Destroy(gameObject);
			}
		}
	}
}
