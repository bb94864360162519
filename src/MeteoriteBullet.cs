/*
 * Projectile that lands and leaves a burning area. Start sets its velocity. When it reaches y 0 or
 * below, Update calls Active once. Active plays a landing sound and clamps the height at no lower
 * than -0.5. It spawns the ground impact and a 3 s effect and flashes the explosion container for
 * 0.1 s. It keeps the burn container for 15 s and removes the damage trigger and the rigidbody, so
 * the projectile stays where it landed. Explosion, which LongCharger's dash calls, removes the
 * projectile outright with an effect.
 */
using UnityEngine;

public class MeteoriteBullet : MonoBehaviour {

	public GameObject explosionContainer;
	public GameObject boxContainer;
	public GameObject burnContainer;
    public Vector2 startVelocity;

	private bool isExploded;

	public GameObject impact;
	bool haveImpact;
	public GameObject trail;
	public GameObject firewall;
	GameObject impact_obj;
	public GameObject explosionEffect;

	// Use this for initialization
	void Start () {
		GetComponent<Rigidbody2D>().velocity = startVelocity;
	}
	
	// Update is called once per frame
	void Update () {
		if(transform.position.y <= 0 && !isExploded && !haveImpact) {
			Destroy(trail);
			Active();
			// isExploded is set after Active, so this landing branch runs at most once.
			isExploded = true;
			return;
		}
	}

	void Active() {
		SoundManager.Play3dSound(gameObject, "Sounds/SFX/hero_land_fire", true, true);
		if (transform.position.y < -0.5f) {
			transform.position = new Vector3(transform.position.x, -0.5f, transform.position.z);
		}

		SpawnImpact();
		GameObject e = Instantiate(explosionEffect, transform.position, Quaternion.identity) as GameObject;
		Destroy(e, 3);
		explosionContainer.SetActive(true);
		Destroy(explosionContainer, 0.1f);
		burnContainer.SetActive(true);
		Destroy(burnContainer, 15f);
		Destroy(boxContainer.GetComponent<DamageTrigger>());
		// Removing the Rigidbody2D stops all further motion, leaving the projectile fixed at its
		// landing point.
		Destroy(GetComponent<Rigidbody2D>());
	}

	public void Explosion() {
		if(explosionEffect != null) {
			GameObject e = Instantiate(explosionEffect, transform.position, Quaternion.identity) as GameObject;
			Destroy(e, 3);
			Destroy(gameObject);
		}
	}

	void SetKnockBack() {
	}

	void SetDie() {
		SoundManager.Play3dSound(gameObject, SoundManager.instance.EXPLOSION_SOUNDS, true, true);
		Destroy(impact_obj, 3);
		// This expects Active to have already spawned impact_obj.
		SpriteRenderer[] renders = impact_obj.GetComponentsInChildren<SpriteRenderer>();
		foreach(SpriteRenderer render in renders) {
			TweenAlphaUnitySprite.Begin(render.gameObject, 3, 0);
		}
		Destroy(gameObject);
		const int count = 3;
		for(int i = 0; i < count; i += 1) {
			GameManager.instance.CreateRandomItem(transform.position + Vector3.up);
		}
	}

	void SpawnImpact() {
		// The impact sits at the bullet's x on y = 0, parented to the bullet's parent so it
		// survives the bullet.
		impact_obj = Instantiate(impact, new Vector3(transform.position.x, 0, 0), Quaternion.identity) as GameObject;
		impact_obj.transform.parent = transform.parent;
	}
}
