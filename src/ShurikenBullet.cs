/*
 * Homing projectile: it flies straight at speed 15 in its throw direction, then, between 0.5 and 2
 * seconds after launch, steers toward a point one unit above its target at the same speed. Hitting
 * a platform or room bound strips its physics and spinning child and removes it a second later.
 */
using UnityEngine;

public class ShurikenBullet : MonoBehaviour {
	private const float StraighTime = 0.5f;
	private const float Speed = 15f;
	private const float DeltaVelocityY = 180f;
	private const float FollowTime = 2f;

	public Transform target;
	public int direction;

	private float throwTime;	
	private float updateTime;
	// Use this for initialization
	void Start () {
		GetComponent<Rigidbody2D>().velocity = new Vector2(Speed * direction, 0f);
	}
	
	// Update is called once per frame
	void Update () {		
		if (GetComponent<Rigidbody2D>() == null){
			return;
		}
		updateTime -= Time.deltaTime;

		throwTime += Time.deltaTime;
		if (throwTime > StraighTime && throwTime < FollowTime && target != null)
		{			
			var targetPos = target.position + Vector3.up;
			Vector3 origRotationEuler = new Vector3(0,0, Mathf.Atan2(GetComponent<Rigidbody2D>().velocity.y, GetComponent<Rigidbody2D>().velocity.x) * Mathf.Rad2Deg);
			var direction = targetPos - transform.position;
			direction.z = 0;
			Quaternion targetRotation = Quaternion.FromToRotation(Vector3.right, direction);
			Vector3 aimEuler = targetRotation.eulerAngles;
			Vector3 rotDelta = aimEuler - origRotationEuler;
			// Atan2 gives the current heading in -180..180 while eulerAngles gives 0..360;
			// subtracting 360 from a delta of 180 or more makes it turn the shorter way.
			if (rotDelta.z >= DeltaVelocityY)
				rotDelta -= new Vector3(0,0,360);
			aimEuler = origRotationEuler + rotDelta;
			Vector3 aimedEuler = Vector3.Lerp(origRotationEuler,aimEuler, 
				Time.deltaTime / (Mathf.Abs(aimEuler.z - origRotationEuler.z) / DeltaVelocityY) );
			GetComponent<Rigidbody2D>().velocity  = new Vector2(Mathf.Cos(aimedEuler.z * Mathf.Deg2Rad), Mathf.Sin(aimedEuler.z * Mathf.Deg2Rad)) * Speed;
		}
	}

	void OnTriggerEnter2D(Collider2D collider2D){
		if (collider2D.gameObject.layer == LayerMask.NameToLayer ("Flatform") ||
			collider2D.gameObject.layer == LayerMask.NameToLayer ("RoomBounder"))
		{
			Destroy(GetComponent<Rigidbody2D>());
			Destroy(GetComponent<Collider2D>());
			Destroy(GetComponentInChildren<RotateAround>());
			Destroy(gameObject, 1f);
		}
	}

	public void OnCollissHitbox(){
		if (GetComponent<Collider2D>().gameObject.layer == LayerMask.NameToLayer ("Enemy"))
		{
			target = null;
		}
	}
}
