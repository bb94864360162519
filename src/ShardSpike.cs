/*
 * Spike that shakes below ground and then bursts upward out of the room. Awake stores the starting
 * scale. Start plays a rise sound and runs SpawnShard. SpawnShard sinks the spike to y = -1.47,
 * waits spawnWait seconds and calls spikePhase, while Update jitters it every frame until then.
 * spikePhase spawns the impact, restores the scale, tweens the spike upward and destroys it when
 * the tween finishes. It also shows the explosion, the effect and the shard body. SetDie, when
 * invoked, fades the impact, drops three items and triggers any StunObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShardSpike : MonoBehaviour {
	public GameObject shardBody;
	public GameObject explosionContainer;
	public GameObject boxContainer;
	bool isSpiked;
	public GameObject explosionEffect;
	public GameObject impact;
	bool haveImpact;
	GameObject impact_obj;
	private string[] soundPaths = new string[]{"Sounds/SFX/hero_shard_rise_01", "Sounds/SFX/hero_shard_rise_02", "Sounds/SFX/hero_shard_rise_03"};
	private string[] breakSounds = new string[]{"Sounds/SFX/hero_break_01", "Sounds/SFX/hero_break_02", "Sounds/SFX/hero_break_03"};
	public float spawnWait;
	Vector3 defScale;
	Vector3 theScale;
	Vector3 thePos;
	Vector3 originPosition;
	void Awake() {
		defScale = transform.localScale;
		theScale = transform.localScale;
	}

	void Start() {
		SoundManager.Play3dSound(gameObject, soundPaths, true, true);
		StartCoroutine(SpawnShard());
	}

	void Update() {
		if(!isSpiked) {
			// The spike jitters by up to 0.05 on x and y around thePos until it fires.
			ShakePosition(0.05f);
		}
	}

	void ShakePosition(float delta) {
		// Each frame picks a fresh offset from thePos, not from the last jittered position, so the
		// shake never drifts.
		transform.localPosition = thePos + new Vector3(UnityEngine.Random.Range(-delta, delta), UnityEngine.Random.Range(-delta, delta), 0);
	}

	IEnumerator SpawnShard() {
		prePhase();
		yield return new WaitForSeconds(spawnWait);
		spikePhase();
	}

	void prePhase() {
		thePos = transform.localPosition;
		// Puts the spike below the ground line before it rises.
		thePos.y = -1.47f;
		transform.position = thePos;
	}

	void spikePhase() {
		isSpiked = true;
		SpawnImpact();
		// Restores the scale recorded in Awake.
		transform.localScale = defScale;

		// Rises to 10 above the room height over 2 s. The z passed is thePos.z.
		TweenPosition tween = TweenPosition.Begin(gameObject, 2f, new Vector3(thePos.x, Room.instance.roomData.height * Map.blockSize + 10, thePos.z));
		// The spike destroys itself when the rise tween completes, about 2 s after firing.
		EventDelegate.Add(tween.onFinished, ()=>{Destroy(gameObject);});
		// The explosion sound plays 0.1 s after the spike starts rising.
		GameManager.instance.StartDelay(0.1f, ()=>{
			SoundManager.Play3dSound(gameObject, SoundManager.instance.EXPLOSION_SOUNDS, true, true);
		});
		GameObject e = Instantiate(explosionEffect, transform.position, Quaternion.identity) as GameObject;
		explosionContainer.SetActive(true);
		shardBody.SetActive(true);
		Destroy(explosionContainer, 0.1f);
		Destroy(e, 1f);
	}

	void SetKnockBack() {
	}

	void SetDie() {
		SoundManager.Play3dSound(gameObject, breakSounds, true, true);
		Destroy(impact_obj, 3);
		// This expects spikePhase to have already spawned impact_obj.
		SpriteRenderer[] renders = impact_obj.GetComponentsInChildren<SpriteRenderer>();
		foreach(SpriteRenderer render in renders) {
			TweenAlphaUnitySprite.Begin(render.gameObject, 3, 0);
		}
		Destroy(gameObject);
		const int count = 3;
		for(int i = 0; i < count; i += 1) {
			GameManager.instance.CreateRandomItem(transform.position + Vector3.up);
		}
		// The stun is forwarded only when a StunObject sits on the same object.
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
