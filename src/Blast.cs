/*
 * Casts the blast spell: Use checks the attack gate, plays the cast sound on the caster, spawns a
 * BlastBullet at the throw hand and prepares its two damage triggers. UpdateTimeScaleDelayStart
 * sets the attack start ratio from the clip name and replaces the 0.6 set in Start.
 */
using UnityEngine;

public class Blast : ThrowWeapon {
	public float angle;
	
	Transform charHand;

	// Use this for initialization
	public override void Start () {
		type=OffhandEnum.Blast;
		
		base.Start ();
		startAttackTimeRatio = 0.6f;
		charHand = character.weaponGroup.transform.FindChild("ThrowHandPos");
	}

	#region implemented abstract members of BaseWeapon
	protected override void UpdateTimeScaleDelayStart (string clipName)
	{
		if (clipName.Contains ("jump"))
			startAttackTimeRatio = 1.3f;
		else if (clipName.Contains("run"))
			startAttackTimeRatio = 1.1f;
		else
			startAttackTimeRatio = 0.3f;
	}
	public override void Use (Transform target){
		if (!IsCanAttack ()) {
			return;
		}
		base.Use (target);

		SoundManager.Play3dSound(gameObject, "Sounds/SFX/spell_blast", true, true, 1f, false, true, 50f, false);

		int direction = startAttackDirection;
		
		GameObject impactWeaponObj = (GameObject)Instantiate(bulletPref);
		impactWeaponObj.transform.parent = GameManager.instance.bulletsGroup;
		impactWeaponObj.transform.position = charHand.position;
		
		BlastBullet bullet = impactWeaponObj.GetComponent<BlastBullet>();
		bullet.direction = direction;
		// The bullet body only gets the team here; the explosion trigger below also gets the
		// weapon's damage through UpdateBulletDamageTrigger and starts out inactive.
		bullet.GetComponent<DamageTrigger>().teamId = lifeUnit.teamId;

		DamageTrigger dmgTrigger = bullet.explodeDamageTrigger;
		UpdateBulletDamageTrigger (dmgTrigger);
		dmgTrigger.gameObject.SetActive(false);
		dmgTrigger.teamId = lifeUnit.teamId;
	}

	#endregion
}
