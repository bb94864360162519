/*
 * Expanding ring fired by the shockwave: its circle trigger grows from radius 0, and whatever it
 * touches on the way is pushed outward. Projectiles are sent away from its center at twice their
 * speed, at least 13, and get team id 0, with any Rocket component paused for half a second.
 * Enemies on the Enemy or EnemyFree layers get a knockback instead.
 */
using UnityEngine;

public class ShockwaveBullet : MonoBehaviour
{
	private CircleCollider2D circleCollider;
	private float speed = 15;
	private float vMin = 13f;

	void Start ()
	{
		SoundManager.Play3dSound (Character.instance.gameObject, "Sounds/SFX/spell_shockwave_01", true, true);
		circleCollider = (CircleCollider2D)GetComponent<Collider2D> ();
		circleCollider.radius = 0;
		DamageTrigger damageTrigger = GetComponent<DamageTrigger> ();
		if (damageTrigger != null)
		{
			damageTrigger.damage = Character.instance.characterStats.offhandDamage;
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if (circleCollider != null && circleCollider.radius < 4)
		{
			// At 15 units per second the radius passes 4 after about 0.27 s; the collider is then
			// removed and the object is destroyed 2 s later.
			circleCollider.radius += Time.deltaTime * speed;
		} else
		{
			Destroy (GetComponent<Collider2D> ());
			Destroy (gameObject, 2f);
		}
	}

	void OnTriggerEnter2D (Collider2D collider)
	{
		var direction = collider.transform.position - transform.position;
		var pushPosition = transform.position + direction.normalized * 10f;
		if (collider.gameObject.layer == LayerMask.NameToLayer ("Bullet"))
		{
			Debug.Log (collider.name);
			if (collider.GetComponent<Rocket> () != null)
			{
				collider.GetComponent<Rocket> ().enabled = false;
				GameManager.instance.StartDelay (0.5f, delegate
				{
					if (collider != null)
					{
						collider.GetComponent<Rocket> ().enabled = true;
					}
				});
			}
			Vector2 newVelocity = direction.normalized * collider.GetComponent<Rigidbody2D> ().velocity.magnitude * 2f;
			if (newVelocity.magnitude < vMin)
			{
				// A bullet at speed 5 would get 10, which is scaled up to 13; one at speed 8
				// leaves at 16.
				newVelocity = newVelocity * vMin / newVelocity.magnitude;
			}
			collider.GetComponent<Rigidbody2D> ().velocity  = newVelocity;
			DamageTrigger damageTrigger = collider.GetComponent<DamageTrigger> ();
			if (damageTrigger != null)
			{
				damageTrigger.teamId = 0;
				
			}
		} else if (collider.gameObject.layer  == LayerMask.NameToLayer ("Enemy") || collider.gameObject.layer  == LayerMask.NameToLayer ("EnemyFree"))
		{
			if (collider.GetComponent<EnemyInstance> () != null)
			{
				collider.GetComponent<EnemyInstance> ().SetKnockBack (pushPosition, 20f);
			
			}
		}
	}


}
