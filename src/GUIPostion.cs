using UnityEngine;

public class GUIPostion : MonoBehaviour {
	public Transform transfrom;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Sets the local position every frame from the world origin, not from the transfrom field,
		// so that field never affects placement.
		transform.localPosition = GameManager.WorldPosToNGUIPos(Vector3.zero);
	}
}
