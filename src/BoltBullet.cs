/*
 * Short-lived beam that stretches a particle from its origin to a target point each frame. The
 * object lives 0.2 s, and its physics body and collider are removed after 0.1 s, so hits can only
 * register in that first window.
 */
using UnityEngine;

public class BoltBullet : MonoBehaviour {

	Character character;
	public ParticleSystem particle;
	public GameObject particleImpact;
	public Transform target;
	DamageTrigger damageTrigger;
	public Vector3 delta;
	Vector3 targetPos;

	ParticleSystemRenderer particleRenderer;
	
	void Start () {
		damageTrigger = GetComponentInChildren<DamageTrigger>();
		particleRenderer = particle.GetComponent<Renderer>() as ParticleSystemRenderer;
		Destroy(GetComponent<Rigidbody2D>(), 0.1f);
		Destroy(GetComponent<Collider2D>(), 0.1f);
		Destroy(gameObject, 0.2f);
	}
	void Update(){
		if (target != null) {
			if(target.GetComponent<Collider2D>() != null)targetPos = ThrowWeapon.GetTargetCenter(target);
		}else {
			// Without a target, the end point is the current position plus delta.
			targetPos = transform.position + delta;
		}
		particle.transform.LookAt(targetPos);
		particle.transform.Rotate(new Vector3 (180, 0, 0));

		// The stretch is distance divided by start size, times 1.2; for example, distance 6 and
		// start size 2 give 3.6.
		particleRenderer.lengthScale = Vector3.Distance(particle.transform.position, targetPos) / particle.startSize * 1.2f;
		particleImpact.gameObject.transform.position = targetPos;
		
		
	}
	
}
