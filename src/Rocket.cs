/*
 * A homing projectile. FixedUpdate turns its z rotation into a velocity of that heading times
 * speed. Once prepareTime has run out, Update steers the heading toward the target at up to
 * AngulaVel degrees per second until the target is within lockTargetDistance, then flies straight.
 * It is destroyed when liveTime expires. Trigger contacts with platforms, room bounds, or opposing
 * DamageTriggers or HitBoxes call Explode, which spawns an explosion DamageTrigger carrying this
 * rocket's damage and teamId.
 */
using UnityEngine;

public class Rocket : MonoBehaviour {

	public GameObject explodePref;
	public float AngulaVel = 100;
	public Transform target;
	Vector3 targetPos;
	bool lockTarget = false;
	bool exploded = false;
	public float lockTargetDistance = 4;
	public int teamId = 0;

	public float damage = 100;
	public bool isCollisFlatform = true;
	public bool isCollisDamageTrigger = true;

	public float speed = 10;
	public float prepareTime = 1;
	public float liveTime = 20;

	public string[] fireSounds;

	// Use this for initialization
	void Start () {
		if (fireSounds.Length > 0) {
			SoundManager.Play3dSound (gameObject, fireSounds, true, true, 1f, false, true, 60f, false);
		}
	}
	
	// Update is called once per frame
	void Update () {
		// While velocity is zero, every countdown here pauses too. FixedUpdate gives the rocket a
		// nonzero velocity from the first physics step unless speed is 0.
		if (GetComponent<Rigidbody2D>() == null || GetComponent<Rigidbody2D>().velocity == Vector2.zero) {
			return;
		}

		Vector3 euler = transform.localRotation.eulerAngles;

		if (prepareTime > 0) {
			prepareTime -= Time.deltaTime;
		} else {
			// lockTarget stops steering for good. It is set when there is no target or once within
			// range, and the aim point is one unit above the target.
			if (!lockTarget) {
				if (target == null) {
					lockTarget = true;
				} else {
					targetPos = target.transform.position + Vector3.up;

					float distance = Vector3.Distance (transform.position, target.transform.position + Vector3.up);
					if (distance <= lockTargetDistance) {
						lockTarget = true;
					}
				}
			}

			if (!lockTarget) {
				Vector3 targetVector = targetPos - transform.position;

				// Angle is unsigned, so the sign of the cross product's z picks the turn
				// direction. For example, AngulaVel 100 at a deltaTime of 0.02 allows at most 2
				// degrees per frame.
				float deltaAngle = Vector3.Angle(GetComponent<Rigidbody2D>().velocity, targetVector);
				Vector3 crossProduct = Vector3.Cross(GetComponent<Rigidbody2D>().velocity, targetVector);
				if (deltaAngle < AngulaVel * Time.deltaTime) {
					euler.z += deltaAngle * (crossProduct.z < 0 ? -1 : 1); 
				} else {
					euler.z += AngulaVel * Time.deltaTime * (crossProduct.z < 0 ? -1 : 1); 
				}
	            transform.localRotation = Quaternion.Euler(euler);
			}
		}

		liveTime -= Time.deltaTime;
		if (liveTime < 0) {
			Destroy(gameObject);
		}
	}
	public void SetStartAngle(float startAngle){
		transform.localRotation = Quaternion.Euler(new Vector3(0, 0, startAngle));
	}

	void FixedUpdate(){
		Vector3 euler = transform.localRotation.eulerAngles;
		// Converts degrees to radians; a rotation of 90 gives velocity (0, speed).
		float angle = Mathf.Cos(euler.z * 0.017453292f);
		float angle2 = Mathf.Sin(euler.z * 0.017453292f);
		GetComponent<Rigidbody2D>().velocity = new Vector2(angle, angle2) * speed;
	}

	void SetDirection(Vector3 toPos){

	}

	void Explode(){
		// Guards against several triggers in one frame, since Destroy only takes effect at the end
		// of the frame and transform is still readable below.
		if (exploded) {
			return;
		}
		exploded = true;
		
		Destroy(gameObject);
		GameObject expGO = (GameObject)Instantiate (explodePref);
		expGO.transform.position = transform.position;

		expGO.transform.parent = GameManager.instance.bulletsGroup;

		DamageTrigger dmgTrigger = expGO.GetComponent<DamageTrigger>();
		dmgTrigger.damage = damage;
		dmgTrigger.teamId = teamId;
		// The blast deals damage for 0.1 seconds, and its object is removed after 1 second.
		dmgTrigger.liveTime = 0.1f;

		SoundManager.Play3dSound(expGO, SoundManager.instance.EXPLOSION_SOUNDS, true, true, 1f, false, true, 60f, false);

		Destroy (expGO, 1f);

	}

	/// <summary>
	/// Checks run in order, and the first match explodes. Matching teamId values never trigger an
	/// explosion.
	/// </summary>
	void OnTriggerEnter2D(Collider2D collider){
		if (isCollisFlatform) {
			if (collider.gameObject.layer == LayerMask.NameToLayer ("Flatform") || collider.gameObject.layer == LayerMask.NameToLayer ("RoomBounder")) {
				Explode ();
				return;
			}
		}

		if (isCollisDamageTrigger) {
			DamageTrigger dt = collider.GetComponent<DamageTrigger>();
			if(dt != null && dt.teamId != teamId){
				Explode ();
				return;
			}
		}

		HitBox hitBox = collider.gameObject.GetComponent<HitBox>();
		if (hitBox != null && hitBox.lifeUnit.teamId != teamId) {
			Explode ();
		}

	}
}
