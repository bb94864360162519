/*
 * Flies a dart along angle (degrees counterclockwise from the positive x axis) at Speed and turns
 * it to face its velocity each frame. Touching the Flatform or RoomBounder layer removes its
 * Rigidbody2D and Collider2D so it sticks, then removes it after one second. OnCollissHitbox stops
 * it instead and removes it after 0.05 seconds.
 */
using UnityEngine;

public class DartBullet : MonoBehaviour
{
	public float angle;
	private float throwTime;
	private float updateTime;
	public float Speed = 15f;
	// Use this for initialization
	void Start ()
	{
		transform.Rotate(new Vector3(0f,0f,angle));
		
		var sin = Mathf.Sin(Mathf.Deg2Rad * angle);
		var cos = Mathf.Cos(Mathf.Deg2Rad * angle); 


		// For angle 90 and Speed 15 this gives velocity (0, 15).
		GetComponent<Rigidbody2D>().velocity = Speed * new Vector2(cos,sin);
	}

	void Update ()
	{
		// After a wall hit the Rigidbody2D is gone, so rotation stops and the stuck dart keeps its
		// last facing.
		if (GetComponent<Rigidbody2D>() == null)
		{
			return;	
		}
		updateTime-=Time.deltaTime;
		UpdateRotatiron();
	}

	public void UpdateRotatiron()
	{
		float angle = Mathf.Atan2(GetComponent<Rigidbody2D>().velocity.y, GetComponent<Rigidbody2D>().velocity.x);
		transform.transform.localRotation = Quaternion.EulerAngles(new Vector3(0,0,angle));
	}

	void OnTriggerEnter2D (Collider2D collider2D)
	{
		if (collider2D.gameObject.layer == LayerMask.NameToLayer("Flatform") || collider2D.gameObject.layer == LayerMask.NameToLayer("RoomBounder"))
		{
			Destroy(GetComponent<Rigidbody2D>());
			Destroy(GetComponent<Collider2D>());
			Destroy(gameObject,1f);
		}
	}

	public void OnCollissHitbox()
	{
		GetComponent<Rigidbody2D>().velocity = Vector2.zero;		
		Destroy(gameObject, 0.05f);
	}
}
