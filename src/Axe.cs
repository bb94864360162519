/*
 * Throws an axe: Use checks the attack gate, spawns the bullet prefab at the character's throw
 * hand under the shared bullets group, and sets direction, launch angle and damage on it.
 * AxeBullet.Start reads these on the bullet's first frame, so setting them right after Instantiate
 * is in time.
 */
using UnityEngine;

public class Axe : ThrowWeapon {
	public float angle;

	Transform charHand;

	int bulletCount = 1;
	public override void Start () {
		type=OffhandEnum.Axe;
		base.Start ();

		// Looked up once here; Use reads charHand.position, so Start must run before the first
		// throw.
		charHand = character.weaponGroup.transform.FindChild("ThrowHandPos");
	}

	#region implemented abstract members of BaseWeapon
	protected override void UpdateTimeScaleDelayStart (string clipName)
	{
		// A clip name containing both words counts as jump.
		if (clipName.Contains ("jump"))
			startAttackTimeRatio = 1.1f;
		else if (clipName.Contains("run"))
			startAttackTimeRatio = 1.4f;
		else
			startAttackTimeRatio = 0.2f;
	}
	public override void Use (Transform target){
		if (!IsCanAttack ()) {
			return;
		}
		base.Use (target);

		int direction = startAttackDirection;

		GameObject impactWeaponObj = (GameObject)Instantiate(bulletPref);
		impactWeaponObj.transform.parent = GameManager.instance.bulletsGroup;
		impactWeaponObj.transform.position = charHand.position;

		AxeBullet bullet = impactWeaponObj.GetComponent<AxeBullet>();
		bullet.angle = 60f;
		bullet.direction = direction;

		// Mirrors the launch across the vertical: 60 becomes 120 degrees, so the velocity turns
		// from (0.5, 0.87) to (-0.5, 0.87) times Speed.
		if (direction==-1) {
			bullet.angle = 180f-bullet.angle;
		}
		
		DamageTrigger dmgTrigger = impactWeaponObj.GetComponent<DamageTrigger>();
		UpdateBulletDamageTrigger (dmgTrigger);
		dmgTrigger.teamId = lifeUnit.teamId;

		SoundManager.Play3dSound(impactWeaponObj, "Sounds/SFX/axe_throw", true, true, 1f, false, true, 60f, false);
	}

	#endregion

}
