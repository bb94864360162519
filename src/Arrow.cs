/*
 * Keeps a projectile's sprite facing along its flight by setting its z rotation from the
 * Rigidbody2D velocity each frame, and switches on its smoke trail whenever it is inactive.
 */
using UnityEngine;

public class Arrow : MonoBehaviour {

	public GameObject smokeTrail;
	
 	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (smokeTrail != null && !smokeTrail.activeSelf)
			   smokeTrail.SetActive (true);

		// With no Rigidbody2D or a zero velocity the last rotation is kept.
		if (GetComponent<Rigidbody2D> () == null || GetComponent<Rigidbody2D> ().velocity == Vector2.zero)
			return;

		Vector3 ang = transform.localRotation.eulerAngles;
		Vector3 dir = transform.position + new Vector3 (GetComponent<Rigidbody2D>().velocity.x, GetComponent<Rigidbody2D>().velocity.y, 0);

		// Example: velocity (1, 1) gives 45 degrees.
		ang.z = Mathf.Atan2 (GetComponent<Rigidbody2D>().velocity.y, GetComponent<Rigidbody2D>().velocity.x) * Mathf.Rad2Deg;
		transform.localRotation = Quaternion.Euler(ang);
	}
	
}
