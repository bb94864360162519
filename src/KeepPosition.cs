using UnityEngine;

/// <summary>
/// Moves this object to the target's world position every frame; rotation and scale are left
/// unchanged.
/// </summary>
public class KeepPosition : MonoBehaviour {
    public Transform target;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (target != null && target.position != transform.position) {
			transform.position = target.position;
		}
	}
}
