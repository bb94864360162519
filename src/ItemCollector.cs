using UnityEngine;

/// <summary>
/// No behaviour; all handlers are empty.
/// </summary>
public class ItemCollector : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnDisable() {

	}
}
