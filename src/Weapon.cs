using UnityEngine;

/// <summary>
/// Empty component; its Start and Update do nothing.
/// </summary>
public class Weapon : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
