using UnityEngine;

/// <summary>
/// Adds one door, then regenerates the room each time Space is pressed.
/// </summary>
public class TestManager : MonoBehaviour {

    public RoomGen room;
	// Use this for initialization
	void Awake () {
        room.addDoor(8, 0);
	}

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        if(Input.GetKeyDown(KeyCode.Space))
            StartCoroutine(room.generate());
	}
}
