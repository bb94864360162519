using UnityEngine;

/// <summary>
/// Has no behaviour; it acts only as a marker component.
/// </summary>
public class KeyObject : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
