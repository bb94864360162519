/*
 * Drives a thrown chakram. It leaves at Speed in the throw direction while constant deceleration a
 * pulls against it. After time = Speed / a.x seconds it homes in on the thrower's hand, speeding
 * up by 5 per second. It is destroyed on reaching the hand or after 5 s.
 */
using UnityEngine;

public class ChakramBullet : MonoBehaviour {

	public float Speed = 20;
	public float ForwardTime = 1;
	public Vector2 a = new Vector2(10, 0);
	public Transform charHand;
	public int direction;
	float throwTime = 0;
	ChakramBulletStatus status;

	RotateAround rotate;
	float time;
	bool follow = false;
	void Start () {
		GetComponent<Rigidbody2D>().velocity = Vector2.right*Speed*direction;
		status = ChakramBulletStatus.Forward;
		rotate = GetComponentInChildren<RotateAround>();
		rotate.rotateSpeed = rotate.rotateSpeed * direction;
		// With the defaults Speed 20 and a.x 10, the outbound phase lasts 2 s, which is when the
		// deceleration brings horizontal velocity to zero.
		time = Speed / a.x;
	  SoundManager.Play3dSound(this.gameObject, "Sounds/SFX/chakram");
	}
	void SetStatus(ChakramBulletStatus status){
		this.status = status;
	}
	void Update () {
		// Once the Rigidbody2D has been destroyed, Update does nothing more.
		if(GetComponent<Rigidbody2D>() == null) return;
		throwTime += Time.deltaTime;
		// Deceleration acts opposite to the throw direction, so it works for both facings.
		GetComponent<Rigidbody2D>().velocity += a * Time.deltaTime *(-direction);
		

		Vector3 realHandPos = charHand.position;
		// Both positions have z set to 0 so the distance check works in the 2D plane.
		realHandPos.z = 0;

		Vector3 pos = transform.position;;
		pos.z = 0;
		if(throwTime > time ){
			if(!follow) SoundManager.Play3dSound(this.gameObject, "Sounds/SFX/chakram_back");
			follow = true;
			Speed += 5 * Time.deltaTime;
			transform.position = Vector3.MoveTowards(transform.position, realHandPos, Speed* Time.deltaTime);
			
			float distance = Vector3.Distance(pos, realHandPos);
			// Within 0.3 units of the hand, the return sound plays and the chakram is removed.
			if(distance < 0.3f){
			  SoundManager.Play3dSound(Character.instance.gameObject, "Sounds/SFX/chakram_return");
				Destroy(GetComponent<Rigidbody2D>());
				Destroy(GetComponent<Collider2D>());
				Destroy(this);
				Destroy(rotate);
				transform.parent = charHand;
				Destroy(gameObject);
			}
			if(throwTime > 2.2f* time){
				
				if(!follow)
				{
					if(distance >= 4){
						follow = true;
						a = Vector2.zero;
					}
				}else{
					// After 2.2 times the outbound time, velocity is also pointed straight at the
					// hand at the current Speed.
					GetComponent<Rigidbody2D>().velocity = ((realHandPos - pos).normalized)*Speed;
				}

			}
		}
		// Removes the chakram after 5 s even if it never reached the hand.
		if(throwTime > 5){
			Destroy(gameObject);
		}
	}
	
}
