/*
 * Drives a fired projectile. On its first frame it plays fire sounds, passes its team and damage
 * to a child DamageTrigger, applies the stored velocity to its Rigidbody2D and shows a muzzle
 * effect turned along that velocity. Each frame it counts down liveTime and rotates the bullet to
 * follow the current velocity. A timeout, a platform or boundary hit, or a HitBox of another team
 * calls Explode. Explode runs once: it leaves an impact effect behind, strips the physics parts
 * and destroys the object after destroyTime.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
	public Transform parent;//the gameObject spawns the particle need to be attached to. 
	public float speed;
	public float damage;
	public float critD;
	public float critC;
	public int teamId;
	public Vector3 velocity;
	SpriteRenderer sprite;

	public float DOT_PerSec; //damage per second for enemies stay on the explosion position.  
	public float DOT_Duration;

	public ParticleSystem particleToFadeOnExplode; //it could be other thing
	public bool isStuckToTarget;
	Vector2 startPos;

	public	string[] fireSounds;
	public	string[] explosionSounds;

	GameObject particle_Muzzle;
	public GameObject particle_Muzzle_Prefab; // if changed .. need another optimize
	GameObject particle_Impact;
	public GameObject particle_Impact_Prefab; // if changed .. need another optimize

	//flags
	bool isExploded = false;

	public float destroyTime = 1;
	public float liveTime = 5; //If exceed the time, the bullet will auto explode

	//For Archer, set to false
	public bool isCollisFlatform = true;

	//For optimize 
	public bool hasMuzzle = true;
	public bool hasImpact = true;

	void	Start()
	{
		if(fireSounds.Length > 0)
		{
			SoundManager.Play3dSound(gameObject, fireSounds, true, true, 1f, false, true, 50f, false);
		}
		
		startPos = new	Vector2( transform.position.x ,	transform.position.y );
		
		// Destroy with a delay of zero or less would remove the object at once, so the delay is
		// raised to at least 0.01.
		if(destroyTime <= 0)
			destroyTime = 0.01f;
		
		
		sprite = GetComponentInChildren<SpriteRenderer>();
		
		ParticleSystem[] ps = GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem particle in ps)
			particle.GetComponent<Renderer>().sortingLayerName = "Foreground";
		
		DamageTrigger damage = GetComponentInChildren<DamageTrigger>();
		if(damage != null)
		{
			damage.teamId = teamId;
			// The child trigger gets the damage truncated to int, so 12.9 becomes 12.
			damage.damage = (int)this.damage;
		}
		// Only the velocity held at Start is applied, so SetVelocity must run before Start; a
		// later call only changes the field.
		GetComponent<Rigidbody2D>().velocity = new Vector2(velocity.x, velocity.y);


		if( hasMuzzle )
		{
			//muzzle particle
			if(particle_Muzzle == null)
			{
				if(particle_Muzzle_Prefab == null)
				{
					particle_Muzzle_Prefab = Prefabs.instance.particle_RifleBullet_Muzzle;
				}
				particle_Muzzle = ExtensionMethods.InstantiatePrefab(this.gameObject, particle_Muzzle_Prefab, true, true);
				particle_Muzzle.transform.localRotation = Quaternion.Euler(Vector3.zero);
				
				if(!parent)//could be assigned by the gun.
				{
					parent = transform.parent;
				}
				
				particle_Muzzle.transform.parent = parent;
				
				particle_Muzzle.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);//GUIManager.SORTING_ORDER_BULLET
			}
			particle_Muzzle.transform.position = this.transform.position;
			particle_Muzzle.SetActive(true);
			particle_Muzzle.GetComponent<ParticleSystem>().Play();
			
			// Vector3.Angle gives 0 to 180 degrees from the left axis. Upward shots are flipped to
			// 360 minus that angle, then 180 is added. Example: velocity (0,1) gives 90, becomes
			// 270, plus 180 is 450, which equals 90 degrees.
			float rotationMuzzle = Vector3.Angle(GetComponent<Rigidbody2D>().velocity,Vector3.left);
			if(GetComponent<Rigidbody2D>().velocity.y > 0)
			{
				rotationMuzzle = 360 - rotationMuzzle;
			}
			particle_Muzzle.transform.localRotation = Quaternion.Euler(new Vector3(0,0,rotationMuzzle + 180));
		}

	}

	public void SetVelocity(Vector3 velocity)
	{
		this.velocity = velocity;
	}


	public void UpdateRotatiron(float roration)
	{
		// Quaternion.EulerAngles takes radians, which matches the Atan2 value that Update passes.
		transform.transform.localRotation = (Quaternion.EulerAngles(new Vector3(0,0,roration)));
	}

	public virtual void Update()
	{
		liveTime -= Time.deltaTime;	
		if(liveTime < 0)
		{
			Explode();
			return;
		}

		if(GetComponent<Rigidbody2D>() == null)
		{
			return;
		}
		
		float angle = Mathf.Atan2(GetComponent<Rigidbody2D>().velocity.y,GetComponent<Rigidbody2D>().velocity.x);
		UpdateRotatiron(angle);
	}


	public void Explode()
	{
		if(isExploded)
			return;
		isExploded = true;

		//Impact Particle
		if( hasImpact )
		{
			if(particle_Impact == null)
			{
				if(particle_Impact_Prefab == null)
				{
					if(name.Contains("TankBullet"))
					{
						// Random.Range with integer bounds excludes the maximum, so this picks
						// entry 0 or 1.
						particle_Impact_Prefab = Prefabs.instance.particle_TankBullet_Impact[UnityEngine.Random.Range(0, 2)];
					}
					else
					{
						particle_Impact_Prefab = Prefabs.instance.particle_RifleBullet_Impact;
					}
				}
				particle_Impact = ExtensionMethods.InstantiatePrefab(this.gameObject, particle_Impact_Prefab, true, true);
				// The effect is parented to the bullet's parent, not the bullet, so it outlives
				// the bullet's destruction.
				particle_Impact.transform.parent = transform.parent;
				
				particle_Impact.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
				if(name.Contains("TankBullet"))
				{
					// Tank shells turn the impact into a brief area hit: a trigger circle of
					// radius 2.25 with the bullet's damage, its team and a knockback of 5, alive
					// for 0.1 seconds.
					var collider = particle_Impact.AddComponent<CircleCollider2D>();
					collider.isTrigger = true;
					collider.radius = 2.25f;
					var dmgTrigger = particle_Impact.AddComponent<DamageTrigger>();
					dmgTrigger.teamId = teamId;
					dmgTrigger.damage = damage;
					dmgTrigger.knockB = 5;
					dmgTrigger.liveTime = 0.1f;
				}
			}
			particle_Impact.SetActive(true);
			particle_Impact.GetComponent<ParticleSystem>().Play();
			
			if(explosionSounds.Length > 0)
			{
				SoundManager.Play3dSound(particle_Impact, explosionSounds, true, true, 1f, false, true, 50f, false);
			}
		}

		//ParticleToFade
		if(particleToFadeOnExplode != null)
		{
			ParticleFadeEmiRate particleFade =  particleToFadeOnExplode.GetComponent<ParticleFadeEmiRate>();
			if(particleFade != null)
			{
				particleFade.startFading(destroyTime);
			}
			particleToFadeOnExplode.transform.parent = transform.parent;
		}

		if(gameObject.GetComponent<Arrow>() != null)
		{
			SoundManager.Play3dSound(gameObject, "Sounds/SFX/impact_arrow", true, true, 1f, false, true, 50f, false);
		}

		// Removing the body, this script and the collider stops motion, Update and further hits.
		// The object itself stays for destroyTime so its attached effects can finish.
		Destroy(GetComponent<Rigidbody2D>());
		Destroy(this);
		Destroy(GetComponent<Collider2D>());

		Destroy(this.gameObject, destroyTime);
	}

	void OnTriggerEnter2D(Collider2D collider)
	{
		if(collider == null || collider.gameObject == null)
		{
			return;
		}
		// Skips the platform that contains startPos, so a shot spawned inside a platform does not
		// explode at once.
		if(isCollisFlatform &&
		   collider.gameObject.layer == LayerMask.NameToLayer("Flatform") &&
		   collider.OverlapPoint(startPos))
		{
			return;
		}
		// When isCollisFlatform is false, platforms and boundaries fall through to the HitBox
		// check.
		if(isCollisFlatform && (collider.gameObject.layer == LayerMask.NameToLayer("Flatform") || collider.gameObject.layer == LayerMask.NameToLayer("RoomBounder")))
		{
			Explode();
		}
		else if(GetComponent<DamageTrigger>() == null)
		{
			// A bullet that carries its own DamageTrigger never explodes on units.
			HitBox hitBox = collider.GetComponent<HitBox>();
			if(hitBox != null && hitBox.lifeUnit.teamId != teamId)
			{
				Explode();
			}
		}
	}
}
