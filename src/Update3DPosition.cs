using UnityEngine;

/// <summary>
/// Each frame copies the target's x and y, with z set to 0.
/// </summary>
public class Update3DPosition : MonoBehaviour {
	public Transform target;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		transform.position = new Vector3(target.position.x, target.position.y);
	}
}
