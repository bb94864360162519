using UnityEngine;
/// <summary>
/// Holds size and orientation flags only; it has no behaviour of its own.
/// </summary>
public class Edge : MonoBehaviour {
	public Vector2 size;
	public bool isFloor=true;
	public bool isUp=true;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
