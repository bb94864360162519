/*
 * Moves the object sideways at speed times direction per second and destroys it once it is more
 * than one unit beyond either edge of the room.
 */
using UnityEngine;

public class BlackSmoke : MonoBehaviour {
    public float speed;
    public int direction;
	// Use this for initialization
	void Start () {
        Transform sprite = transform.GetChild(0);
        if (direction == -1) {
            // A direction of -1 rotates the first child sprite 180 degrees about z.
            sprite.transform.Rotate(new Vector3(0,0,180));
        }
	}
	
	// Update is called once per frame
	void Update () {
        transform.position += Vector3.right * speed * (float)direction * Time.deltaTime;
        if (transform.position.x < -1 || transform.position.x > Room.instance.roomData.width*Map.blockSize + 1) {
            Destroy(gameObject);
        }
	}
}
