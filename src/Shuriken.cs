/*
 * Offhand shuriken throw: the attack needs a target, picked by a distance search that favours
 * enemies in front. Use spawns a ShurikenBullet at the character's projectile point carrying the
 * throw direction, that target, the offhand stats and the thrower's team. The delay ratios set for
 * jump, run and other clips decide how soon after the prepare time the throw happens.
 */
using UnityEngine;
using System;

public class Shuriken : ThrowWeapon {
	public GameObject target;
	public Transform charHand;

	public override void Start (){
		type = OffhandEnum.Shuriken;
		base.Start();
		isTargetRequired = true;
		Debug.Log(character.name);
		charHand = character.weaponGroup.transform.FindChild("ThrowHandPos");
	}

	protected override void UpdateTimeScaleDelayStart (string clipName)
	{
		if (clipName.Contains ("jump"))
		{
			// The base class schedules Use after attackStartPrepareTime times this ratio, so a
			// standing throw fires at 0.3 of the prepare time and a jumping one at 1.6.
			startAttackTimeRatio = 1.6f;
		} else if (clipName.Contains ("run"))
		{
			startAttackTimeRatio = 1.4f;
		} else
		{
			startAttackTimeRatio = 0.3f;
		}
	}

	public override void Use(Transform target){
		if (!IsCanAttack ())
			return;
		base.Use (target);
		SoundManager.Play3dSound(gameObject, "Sounds/SFX/kunai", true, true, 1, false, true, 60f);
		int attackDirection = startAttackDirection;
		GameObject bullet = Instantiate (bulletPref); 
		bullet.transform.parent = GameManager.instance.bulletsGroup;
		bullet.transform.position = character.offhandProjectilePos.transform.position;
		ShurikenBullet bulletScript = bullet.GetComponent<ShurikenBullet> ();
		bulletScript.direction = attackDirection;
		bulletScript.target = target;
		DamageTrigger damageTrigger = bullet.GetComponent<DamageTrigger> ();
		UpdateBulletDamageTrigger (damageTrigger);
		damageTrigger.teamId = lifeUnit.teamId;
	}

	public override Transform FindClosetTarget ()
	{
		float closetDist = 0;
		int mask = (1 << LayerMask.NameToLayer ("Default"));
		Collider2D[] colliders = Physics2D.OverlapCircleAll (transform.position, range, mask);
		Collider2D closetCollider = null;
		foreach (Collider2D collider in colliders)
		{
			HitBox hitBox = collider.GetComponent<HitBox> ();
			if (hitBox == null || hitBox.lifeUnit == null || hitBox.lifeUnit.teamId == this.lifeUnit.teamId)
				continue;
			if (closetCollider == null)
			{
				closetDist = Vector3.Distance (transform.position, collider.transform.position);
				if ((collider.transform.position.x - transform.position.x) * character.GetDirection () < 0)
				{
					// Enemies behind the facing direction are not skipped but count 4 units
					// farther: one ahead at 6 beats one behind at 3, which scores 7.
					closetDist += 4;
				}
				closetCollider = collider;
			} else
			{
				float dist = Vector3.Distance (transform.position, collider.transform.position);
				if ((collider.transform.position.x - transform.position.x) * character.GetDirection () < 0)
				{
					dist += 4;
				}
				if (dist <= closetDist)
				{
					closetCollider = collider;
					closetDist = dist;
				}
			}
		}
		if (closetCollider == null)
			return null;
		else
			return closetCollider.transform;

	}
}
