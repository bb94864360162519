/*
 * A bounce pad: an object named Character that enters while airborne and falling replays the scale
 * tween and is launched upward at twice its jump speed.
 */
using UnityEngine;

public class Spring : MonoBehaviour {

	public TweenScale twScale;
	// Use this for initialization
	void Start () {
		if (twScale != null) {
			twScale.enabled = false;
		}
	}

	void OnTriggerEnter2D(Collider2D collider){
		if (collider.name == "Character" && !Character.instance.isGrounded && Character.instance.velocityY < 0) {
			twScale.ResetToBeginning();
			twScale.PlayForward();
			twScale.enabled = true;
			Character.instance.SetVelocityY(Character.instance.jumpSpeed * 2);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
