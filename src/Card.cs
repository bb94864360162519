/*
 * Lets the object be dragged with the mouse: each drag frame moves it by the pointer's screen
 * movement since the previous frame.
 */
using UnityEngine;

public class Card : MonoBehaviour {
	Vector3 touchDownPos;

	void Start () {
		Debug.Log ("start");
	}
	
	void Update () {
		
	}

	void OnMouseDown(){
		touchDownPos = Input.mousePosition;
		Debug.Log ("down");
	}

	void OnMouseDrag(){
		Vector3 offset = Input.mousePosition - touchDownPos;
		transform.localPosition += offset;
		touchDownPos = Input.mousePosition;
		Debug.Log ("drag");
	}

}
