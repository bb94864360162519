/*
 * Drives a falling projectile that explodes once it drops to a height of 1 or below. Start gives
 * it startVelocity. Update destroys the trail and calls Explosion. Explosion plays a sound, spawns
 * a ground impact and a one-second effect, flashes the explosion container for 0.1 s, strips the
 * damage trigger and freezes the body in place. SetDie, when invoked, fades out the impact,
 * removes the projectile and drops three random items.
 */
using UnityEngine;

public class BrickBullet : MonoBehaviour {

	public GameObject explosionContainer;
	public GameObject boxContainer;
    public Vector2 startVelocity;

	private bool isExploded;

	public GameObject impact;
	public GameObject explosionEffect;
	public GameObject trail;
	bool haveImpact;
	GameObject impact_obj;

	// Use this for initialization
	void Start () {
		GetComponent<Rigidbody2D>().velocity = startVelocity;
	}
	
	// Update is called once per frame
	void Update () {
		// isExploded is set only inside Explosion, and this check is what keeps the explosion from
		// running more than once.
		if(transform.position.y <= 1 && !isExploded) {
			Destroy(trail);
			Explosion();
			return;
		}
	}

	void Explosion() {
		if(explosionEffect != null) {
			SoundManager.Play3dSound(gameObject, SoundManager.instance.EXPLOSION_SOUNDS, true, true);
			isExploded = true;
			SpawnImpact();
			GameObject e = Instantiate(explosionEffect, transform.position, Quaternion.identity) as GameObject;
			explosionContainer.SetActive(true);
			Destroy(boxContainer.GetComponent<DamageTrigger>());
			Destroy(explosionContainer, 0.1f);
			Destroy(e, 1f);
			GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
			GetComponent<Rigidbody2D>().gravityScale = 0;
			// Lifts a bullet that sank below ground back up to y = 0. For example, at y = -0.3 it
			// moves up by 0.3.
			if(transform.position.y < 0) {
				transform.position += Vector3.up * (0 - transform.position.y);
			}
		}
	}

	void SetKnockBack() {
	}

	void SetDie() {
		SoundManager.Play3dSound(gameObject, SoundManager.instance.EXPLOSION_SOUNDS, true, true);
		Destroy(impact_obj, 3);
		if(impact_obj != null) {
			SpriteRenderer[] renders = impact_obj.GetComponentsInChildren<SpriteRenderer>();
			foreach(SpriteRenderer render in renders) {
				// Each child sprite fades to zero alpha over 3 s, the same delay as the impact
				// object's scheduled destroy.
				TweenAlphaUnitySprite.Begin(render.gameObject, 3, 0);
			}
		}
		Destroy(gameObject);
		const int count = 3;
		for(int i = 0; i < count; i += 1) {
			GameManager.instance.CreateRandomItem(transform.position + Vector3.up);
		}
	}

	void SpawnImpact() {
		// The impact sits 0.2 left of the bullet on the ground line y = 0. It is parented to the
		// bullet's parent, so destroying the bullet does not take it along.
		impact_obj = Instantiate(impact, new Vector3(transform.position.x - 0.2f, 0, 0), Quaternion.identity) as GameObject;
		impact_obj.transform.parent = transform.parent;
	}
}
