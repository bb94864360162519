/*
 * Reads Map.instance.startRoom at Start; Update has no body.
 */
using UnityEngine;

public class RoomWall : MonoBehaviour {

	void Start () {
	
		RoomData data = Map.instance.startRoom;
		
	}
	
	void Update () {
	
	}
	
}
