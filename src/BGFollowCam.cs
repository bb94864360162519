/*
 * Moves a background object each frame to a scaled copy of the foreground camera's position, which
 * gives a parallax offset.
 */
using UnityEngine;

public class BGFollowCam : MonoBehaviour {

    Transform cameraTransform;
    public float speedX;
    public float speedY;

	// Use this for initialization
	void Start (){
        cameraTransform = GameObject.Find("Foreground Camera").transform;
	}
	
	// Update is called once per frame
	void Update (){
        Vector3 temp = new Vector3(0.0f, 0.0f, 0.0f);
        // Example: camera x 80 and speedX 4 give (80 - 60) / 4 = 5. Larger speeds move the
        // background less.
        temp.x = (cameraTransform.position.x - 60) / speedX;
        temp.y = (cameraTransform.position.y - 10) / speedY;
        gameObject.transform.position = temp;
    }
}
