/*
 * Falling shard that shatters on reaching a height of 1 or below. Update spawns a ground impact,
 * removes the trail and calls Explosion once. Explosion plays a sound, hides the shard body, shows
 * a one-second effect and flashes the explosion container. About three times in four the shard
 * then freezes in place; otherwise it is removed after 1 s. SetDie, when invoked, fades the
 * impact, drops three items and triggers any StunObject on the shard.
 */
using UnityEngine;
using System;

public class ShardBullet : MonoBehaviour {
	public GameObject shardBody;
	public GameObject explosionContainer;
	public GameObject boxContainer;
    public Vector2 startVelocity;

	private bool isExploded;

	public GameObject impact;
	bool haveImpact;
	public GameObject trail;
	GameObject impact_obj;
	public GameObject explosionEffect;
	private string[] breakSounds = new string[]{"Sounds/SFX/hero_break_01", "Sounds/SFX/hero_break_02", "Sounds/SFX/hero_break_03"};

	// Use this for initialization
	void Start () {
		GetComponent<Rigidbody2D>().velocity = startVelocity;
	}
	
	// Update is called once per frame
	void Update () {
		if(transform.position.y <= 1 && !haveImpact && !isExploded) {
			// The impact is spawned here, before Explosion, so it exists even when no explosion
			// effect is set.
			SpawnImpact();
			Destroy(trail);
			Explosion();
			isExploded = true;
			return;
		}
	}

	void Explosion() {
		if(explosionEffect != null) {
			SoundManager.Play3dSound(gameObject, SoundManager.instance.EXPLOSION_SOUNDS, true, true);
			GameObject e = Instantiate(explosionEffect, transform.position, Quaternion.identity) as GameObject;
			explosionContainer.SetActive(true);
			shardBody.SetActive(false);
			Destroy(boxContainer.GetComponent<DamageTrigger>());
			Destroy(explosionContainer, 0.1f);
			Destroy(e, 1f);
			// Random.value is in [0, 1], so this branch runs about 75% of the time and leaves a
			// stationary shard.
			if(UnityEngine.Random.value < 0.75f) {
				GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
				GetComponent<Rigidbody2D>().gravityScale = 0;
			}
			else {
				Destroy(gameObject, 1f);
			}
		}
	}

	void SetKnockBack() {
	}

	void SetDie() {
		SoundManager.Play3dSound(gameObject, breakSounds, true, true);
		Destroy(impact_obj, 3);
		SpriteRenderer[] renders = impact_obj.GetComponentsInChildren<SpriteRenderer>();
		foreach(SpriteRenderer render in renders) {
			TweenAlphaUnitySprite.Begin(render.gameObject, 3, 0);
		}
		Destroy(gameObject);
		const int count = 3;
		for(int i = 0; i < count; i += 1) {
			GameManager.instance.CreateRandomItem(transform.position + Vector3.up);
		}
		// Unity's Destroy takes effect after the current frame, so the StunObject can still be
		// read after the Destroy call above.
		StunObject stun = GetComponent<StunObject>();
		if(stun != null) {
			stun.SetStunTarget();
		}
	}

	void SpawnImpact() {
		impact_obj = Instantiate(impact, new Vector3(transform.position.x, 0, 0), Quaternion.identity) as GameObject;
		impact_obj.transform.parent = transform.parent;
	}
}
