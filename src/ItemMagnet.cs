/*
 * Flags Items entering its trigger as attracted and clears the flag when they leave; SetPullRange
 * resizes the box to a square of side twice the range, or turns it off when the range is zero or
 * less.
 */
using UnityEngine;

public class ItemMagnet : MonoBehaviour {
	public BoxCollider2D box;
	public float PullRange = 1.5f;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnTriggerEnter2D(Collider2D collider) {
		Item item = collider.GetComponent<Item>();
		if (item != null) {
			item.isAttracted = true;
		}
	}

	void OnTriggerExit2D(Collider2D collider) {
		Item item = collider.GetComponent<Item>();
		if (item != null) {
			item.isAttracted = false;
		}
	}

	public void SetPullRange(float range) {
		PullRange = range;
		if (range <= 0) {
			box.enabled = false;
		}else {
			box.enabled = true;
			box.size = new Vector2(range * 2, range * 2);
		}
	}
}
