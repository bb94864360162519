using UnityEngine;

/// <summary>
/// Its Update only tests every 30th frame and takes no action on it.
/// </summary>
public class GarbageCollection : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (Time.frameCount % 30 == 0) {
		}
	}
}
