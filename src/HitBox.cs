/*
 * Routes trigger contacts from other-team damage triggers to the owning LifeUnit, or bounces
 * moving projectiles away when this box deflects or the unit has a shield. On a hit,
 * OnTriggerEnter2D plays an impact effect through playAnimImpact, hands the damage to lifeUnit,
 * attaches a damage-over-time child for bullets that carry one, and then explodes or destroys the
 * trigger. playAnimImpact builds one particle object per box from its material type on first use
 * and reuses it for later hits.
 */
using UnityEngine;

public class HitBox : MonoBehaviour {
	public LifeUnit lifeUnit;
	public MATERIAL_TYPE materialType;
	BoxCollider2D boxCollider2D;
	public DamageType hitDamageType;
	[HideInInspector]
	public bool isDeflector;
	public string[] specialHitSounds;
	string[] impactSounds;
	public GameObject particle_Impact;
	// Use this for initialization
	void Start () {
	
	}
	public void UpdateEnemyTrait(){
		EnemyTrait enemyTrait = lifeUnit.GetComponent<EnemyTrait>();
		if (enemyTrait != null) {
			isDeflector = enemyTrait.isDeflector;
		}
	}
	// Update is called once per frame
	void Update () {
		if (lifeUnit != null && lifeUnit.died) return;
		// A missing unit turns off this script and its collider, while a unit that is present but
		// disabled sets both back on; nothing changes when there is no Collider2D.
		if (lifeUnit == null || !(lifeUnit.enabled)) {
			if (GetComponent<Collider2D>() != null) {
				enabled = lifeUnit != null;
				GetComponent<Collider2D>().enabled = lifeUnit != null;
			}
		}
	}

	/// <summary>
	/// Deflects when flagged or when this script is disabled; the damageTrigger argument does not
	/// affect the result.
	/// </summary>
	public bool IsDeflector(DamageTrigger damageTrigger){
		if (isDeflector) {
			return true;
		}
		if (!enabled) {
			return true;
		}
		return false;
	}

	void OnTriggerEnter2D(Collider2D collider) {
		
		if (collider == null) {
			return;
		}
		
		DamageTrigger damageTrigger = collider.GetComponent<DamageTrigger>();
		if (damageTrigger != null) {
			if (lifeUnit != null) {
				if (lifeUnit.enabled) {
					// Invisible units ignore the contact entirely, with no effect, sound or
					// damage.
					if (lifeUnit.IsInvisible()) {
						return;
					}
					if (lifeUnit.teamId != damageTrigger.teamId) {
						// A bounce only happens for a trigger with a moving Rigidbody2D; a
						// stationary or bodiless trigger falls through and damages the unit as
						// normal.
						if (IsDeflector(damageTrigger) || lifeUnit.HasShield(this, damageTrigger, transform.position)) {
							if (damageTrigger.GetComponent<Rigidbody2D>() != null && damageTrigger.GetComponent<Rigidbody2D>().velocity != Vector2.zero) {
								Vector2 oldVelocity = damageTrigger.GetComponent<Rigidbody2D>().velocity;
								// The velocity is rebuilt from its angle and old magnitude, so
								// speed is kept and only the direction changes.
								float angle = Mathf.Atan2(oldVelocity.y, oldVelocity.x);
								if (isDeflector) {
									// Deflectors send the projectile roughly back the way it came
									// by adding 150 to 210 degrees, e.g. a shot heading at 0
									// degrees leaves at about 180.
									angle += Random.Range(150 * Mathf.Deg2Rad, 210 * Mathf.Deg2Rad);
								}else {
									// Shields turn it by about a right angle instead, with the
									// sign picked by quadrant: a shot heading down-right (x > 0, y
									// < 0) has a negative product and is turned by minus 70 to 110
									// degrees.
									if (oldVelocity.y * oldVelocity.x < 0) {
										angle -= Random.Range(70 * Mathf.Deg2Rad, 110 * Mathf.Deg2Rad);
									}else {
										angle += Random.Range(70 * Mathf.Deg2Rad, 110 * Mathf.Deg2Rad);
									}
								}
								float newVelX = Mathf.Cos(angle) * oldVelocity.magnitude;
								float newVelY = Mathf.Sin(angle) * oldVelocity.magnitude;
								damageTrigger.GetComponent<Rigidbody2D>().velocity = new Vector2(newVelX, newVelY);
								SoundManager.Play3dSound(gameObject, "Sounds/SFX/impact_invulnerable", true, true, 1, false, true, 50);
								return;
							}
						}
						// Lets the trigger react first; if it disables itself in response, no
						// impact effect or damage is applied.
						damageTrigger.SendMessage("OnCollissHitbox", SendMessageOptions.DontRequireReceiver);
						if (!damageTrigger.enabled) {
							return;
						}
						playAnimImpact(damageTrigger.transform.position);
						lifeUnit.OnHitBoxCollissDamageTrigger(this, damageTrigger, transform.position);

						Bullet bullet = damageTrigger.GetComponent<Bullet>();
						if (bullet != null) {
							if (bullet.DOT_PerSec > 0 && bullet.DOT_Duration > 0) {
								GameObject dot_GO = new GameObject();
								dot_GO.transform.parent = transform;
								DamageOverTime dot = dot_GO.AddComponent<DamageOverTime>();
								// DOT_PerSec is overwritten with damage / 20 before use, so its
								// set value only decides whether a DOT is made; e.g. damage 100
								// gives 5 per second, ticking once a second for DOT_Duration.
								bullet.DOT_PerSec = bullet.damage / 20;
								dot.damagePerSec = bullet.DOT_PerSec;
								dot.activeDuration = bullet.DOT_Duration;
								dot.stepTime = 1;
								dot.textColor = Color.red;
								dot.target = lifeUnit;
							}
							// Sticky bullets are reparented under this box before Explode runs.
							if (bullet.isStuckToTarget) {
								bullet.transform.parent = transform;
							}
							damageTrigger.GetComponent<Bullet>().Explode();
						}
						if (damageTrigger != null) {
							if (damageTrigger.isDestroyOnColliss) {
								Destroy(damageTrigger.gameObject);
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// The argument is a world point, not a direction: LookAt aims the particle at it and the 180
	/// degree Rotate turns it to face away.
	/// </summary>
	public void playAnimImpact(Vector3 direction) {
		// A box with no material of its own takes the unit's; if that is also none, an error is
		// logged and nothing is shown.
		if (materialType == MATERIAL_TYPE.none && lifeUnit != null) {
			materialType = lifeUnit.materialType;
		}
		// Impact sounds are only chosen while building the particle, so a box given a
		// particle_Impact in advance keeps impactSounds null.
		if (particle_Impact == null) {
			switch(materialType) {
			case MATERIAL_TYPE.cotton:
				particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Cotton, true, true);
				impactSounds = new string[]{ "Sounds/SFX/impact"};
				break;
			case MATERIAL_TYPE.electric:
				particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Electric, true, true);
				impactSounds = new string[]{ "Sounds/SFX/impact"};
				break;
			case MATERIAL_TYPE.flesh:
				particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Flesh, true, true);
				impactSounds = new string[]{ "Sounds/SFX/impact_flesh_1", "Sounds/SFX/impact_flesh_2", "Sounds/SFX/impact_flesh_3"};
				break;
			case MATERIAL_TYPE.metal:
				particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Metal, true, true);
				impactSounds = new string[]{ "Sounds/SFX/impact_metal_1", "Sounds/SFX/impact_metal_2", "Sounds/SFX/impact_metal_3"};
				break;
			case MATERIAL_TYPE.plastic:
				particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Plastic, true, true);
				impactSounds = new string[]{ "Sounds/SFX/impact_plastic_1", "Sounds/SFX/impact_plastic_2", "Sounds/SFX/impact_plastic_3"};
				break;
			case MATERIAL_TYPE.shadow:
				particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Shadow, true, true);
				impactSounds = new string[]{ "Sounds/SFX/impact"};
				break;
			case MATERIAL_TYPE.wood:
				particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Wood, true, true);
				impactSounds = new string[]{ "Sounds/SFX/impact"};
				break;
			case MATERIAL_TYPE.none:
				Debug.LogError("Material type is missing: " + gameObject.name);
				return;
			}
			particle_Impact.transform.localRotation = Quaternion.Euler(0, 180, 0);
			particle_Impact.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
		}
		particle_Impact.SetActive(true);
		particle_Impact.transform.LookAt(direction);
		particle_Impact.transform.Rotate(0, 180, 0);
		BoxCollider2D boxCol = gameObject.GetComponent<BoxCollider2D>();
		CircleCollider2D circleCol = gameObject.GetComponent<CircleCollider2D>();
		EdgeCollider2D edgeCol = gameObject.GetComponent<EdgeCollider2D>();
		PolygonCollider2D polyCol = gameObject.GetComponent<PolygonCollider2D>();
		
		if (boxCol != null) {
			particle_Impact.transform.localPosition = new Vector3(boxCol.offset.x, boxCol.offset.y);
			// Pushes the effect back from the collider centre by a third of width plus height;
			// e.g. a 0.6 by 0.9 box gives 0.5.
			particle_Impact.transform.localPosition += -particle_Impact.transform.forward * (boxCol.size.x + boxCol.size.y) / 3;
		}else if (circleCol != null) {
			particle_Impact.transform.localPosition = new Vector3(circleCol.offset.x, circleCol.offset.y);
			particle_Impact.transform.localPosition += -particle_Impact.transform.forward * circleCol.radius;
		}else if (edgeCol != null) {
			
		}else if (polyCol != null) {
			
		}
		particle_Impact.GetComponent<ParticleSystem>().Play();
		// Only team 1 units play a sound: a non-empty specialHitSounds overrides the material
		// sounds, and a null specialHitSounds plays nothing.
		if (lifeUnit != null && lifeUnit.teamId == 1) {
			if (specialHitSounds != null) {
				if (specialHitSounds.Length > 0) {
					SoundManager.Play3dSound(gameObject, specialHitSounds, false, true, 1, false, true, 50);
				}else {
					if (impactSounds != null) {
						SoundManager.Play3dSound(gameObject, impactSounds, false, true, 1, false, true, 50);
					}
				}
			}
		}
	}
}
