/*
 * Moves a blast bullet horizontally and keeps its rotation aligned with its velocity. It explodes
 * on a platform or room-bound layer, or when OnCollissHitbox is called.
 */
using UnityEngine;

public class BlastBullet : BaseBullet {
	public DamageTrigger explodeDamageTrigger;
	public int direction;
	public float Speed = 10f;

	// Use this for initialization
	void Start () {
		float roration = 0;
		if (direction == -1) {
			roration = Mathf.PI;
		}
		UpdateRotatiron(roration);
		GetComponent<Rigidbody2D>().velocity = Speed * new Vector2(direction, 0);
		
	}
	public void UpdateRotatiron(float roration){
		// Quaternion.EulerAngles takes radians, so PI turns the bullet 180 degrees.
		transform.transform.localRotation = Quaternion.EulerAngles(new Vector3(0,0,roration));
	}
	
	
	// Update is called once per frame
	void Update () {
		if (GetComponent<Rigidbody2D>() == null) {
			return;
		}
		
		// Atan2 gives the travel angle in radians: velocity (-10, 0) yields PI, facing left.
		float roration = Mathf.Atan2(GetComponent<Rigidbody2D>().velocity.y, GetComponent<Rigidbody2D>().velocity.x);
		UpdateRotatiron(roration);
		
	}

	void Explode(){
		Destroy(projectile);
		// Removing the body and collider stops motion and further trigger hits, and Update then
		// returns early. impactContainer's collider lasts only 0.1 s, and the whole object is
		// destroyed after 2 s.
		Destroy(GetComponent<Rigidbody2D>());
		Destroy(GetComponent<Collider2D>());
		
		impactContainer.SetActive(true);
		Destroy(impactContainer.GetComponent<Collider2D>(),0.1f);
		Destroy(gameObject,2);
	}
	void OnTriggerEnter2D (Collider2D collider2D){
		if(collider2D.gameObject.layer == LayerMask.NameToLayer("Flatform") || collider2D.gameObject.layer == LayerMask.NameToLayer("RoomBounder")) {
			Explode();
			return;
		}
	}
	public void OnCollissHitbox(){
		Explode();
	}
}
