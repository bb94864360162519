/*
 * Counts liveTime down to an explosion, or explodes early on touching a DamageTrigger of another
 * team. Explode leaves a 0.1-second DamageTrigger carrying this bomb's damage and team, plus an
 * effect and sound, and removes the bomb.
 */
using UnityEngine;

public class Bomb : MonoBehaviour {
	public GameObject explodePref;
	public GameObject damageTriggerPref;
	public float liveTime;
	public float damage;
	public int teamId;
	bool exploded;
	DamageTrigger damageTrigger;

	// Use this for initialization
	void Start () {
		// Overwrites any Inspector liveTime with 3 seconds.
		liveTime = 3f;
	}
	
	// Update is called once per frame
	void Update () {
		if(exploded)
			return;
		liveTime -= Time.deltaTime;
		if(liveTime < 0)
		{
			Explode();
			exploded = true;
		}
	}

	void Explode()
	{
		if(exploded)
			return;
		// Setting the flag first makes a second call from the timer or a trigger a no-op.
		exploded = true;
		GameObject damageTriggerObject = Instantiate(damageTriggerPref) as GameObject;
		damageTriggerObject.transform.position = transform.position;
		DamageTrigger damageTrigger = damageTriggerObject.GetComponent<DamageTrigger>();
		damageTrigger.damage = damage;
		damageTrigger.teamId = teamId;
		Destroy(damageTriggerObject, 0.1f);
		Destroy(gameObject);
		
		
		// Destroy is deferred to the end of the frame, so the bomb's position is still readable
		// here.
		GameObject explodeEffectObject = Instantiate(explodePref) as GameObject;
		explodeEffectObject.transform.position = transform.position;
		Destroy (explodeEffectObject, 1f);
		SoundManager.Play3dSound(explodeEffectObject, SoundManager.instance.EXPLOSION_SOUNDS, true, true, 1f, false, true, 60, false);
	}

	void OnTriggerEnter2D(Collider2D collider)
	{
		DamageTrigger damageTrigger = collider.GetComponent<DamageTrigger>();
		if(damageTrigger != null && damageTrigger.teamId != teamId)
			Explode();
	}
}
