/*
 * Flies a Rigidbody2D projectile along its own z rotation and, after a short prepare delay, turns
 * it toward a target until it explodes. FixedUpdate sets the velocity from the current angle and
 * speed each physics step. Update changes that angle a limited amount per frame. The spawner sets
 * the start angle, target, prepareTime and lockTargetDistance, and can set onFinish to react to
 * the explosion.
 */
using UnityEngine;

public class TDSplitPart : MonoBehaviour {

	public GameObject explodePref;
	public float AngulaVel = 300f;
	public Transform target;
	private Vector3 targetPos;
	private bool lockTarget;
	public float lockTargetDistance = 4f;
	public delegate void OnFinish();
	public OnFinish onFinish;
	public float speed = 10;
	public float prepareTime = 1;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Steering needs a velocity to measure the angle from, so nothing runs until FixedUpdate
		// has set one.
		if(GetComponent<Rigidbody2D>() == null || GetComponent<Rigidbody2D>().velocity == Vector2.zero) return;


		Vector3 rotateVec = transform.localRotation.eulerAngles;
		if(prepareTime > 0) {
			prepareTime -= Time.deltaTime;
		} else {
			if(!lockTarget) {
				if(target == null) {
					lockTarget = true;
				} else {
					targetPos = target.transform.position + Vector3.up;	
					float d = Vector3.Distance(transform.position, target.transform.position + Vector3.up);
					// Once locked, this block is skipped for good: the part stops turning and
					// flies straight. With a lock distance of 0, steering continues until the 0.5
					// explode check fires.
					if(d <= lockTargetDistance ) {
						lockTarget = true;
					} 

					if(d <= 0.5f) {
						Explode();
					} 

					if(speed < 20) {
						speed += 5 * Time.deltaTime;
					}
				}

				AngulaVel += 10 * Time.deltaTime;
				Vector3 TargetDir = targetPos - transform.position;
				float a1 = Vector3.Angle(GetComponent<Rigidbody2D>().velocity, TargetDir);
				Vector3 cross = Vector3.Cross(GetComponent<Rigidbody2D>().velocity, TargetDir);
				// The turn is capped at AngulaVel*deltaTime degrees, e.g. 300 at 0.02 s gives 6
				// degrees. A smaller remaining angle is closed in one step. The sign of cross.z
				// picks the turning direction.
				if(a1 < AngulaVel * Time.deltaTime ) {
					rotateVec.z += a1 * (cross.z<0?-1:1) ;
				} else {
					rotateVec.z += AngulaVel * Time.deltaTime * (cross.z<0?-1:1);
				}
				
				transform.localRotation = Quaternion.Euler(rotateVec);
			} 
		}
	}

	public void SetStartAngle(float startAngle ) {
		transform.localRotation = Quaternion.Euler(new Vector3(0, 0, startAngle));	
	}

	void FixedUpdate(){
		Vector3 rotateVec = transform.localRotation.eulerAngles;
		float dirX = Mathf.Cos(rotateVec.z*Mathf.Deg2Rad);
		float dirY = Mathf.Sin(rotateVec.z*Mathf.Deg2Rad);
		
		GetComponent<Rigidbody2D>().velocity = new Vector2 ( dirX, dirY ) * speed;
	}

	void Explode() {
		// Destroy only takes effect at the end of the frame, so transform.position below still
		// gives the part's final position.
		Destroy(gameObject);
		GameObject obj = (GameObject) GameObject.Instantiate(explodePref);
		obj.transform.position = transform.position;
		if(onFinish != null) {
			onFinish();
		}
		Destroy(obj, 2f);
	}

}
