/*
 * Offhand that throws a fan of three darts from the weapon group's throw-hand point, each with its
 * own damage trigger. UpdateTimeScaleDelayStart sets the attack start ratio from the current clip
 * name: 1.1 for jump clips, 1.4 for run clips and 0.2 otherwise. Jump is checked first.
 */
using LitJson;
using UnityEngine;
using System.Linq;
public class Dart : ThrowWeapon
{
	Transform charHand;
	int bulletCount = 3;
	float angle = 10;
	public override void Start(){
		type = OffhandEnum.Dart;
		base.Start();
		charHand = character.weaponGroup.transform.FindChild("ThrowHandPos");
	}
	protected override void UpdateTimeScaleDelayStart(string clipName)
	{
		if (clipName.Contains ("jump")) {
			startAttackTimeRatio = 1.1f;
		}else if (clipName.Contains ("run")) {
			startAttackTimeRatio = 1.4f;
		}else {
			startAttackTimeRatio = 0.2f;
		}
	}
	
	public override void Use(Transform target)
	{
		if(!IsCanAttack()) return;
		base.Use(target);
		int direction = startAttackDirection;
		SoundManager.Play3dSound(this.gameObject, "Sounds/SFX/dart", true, true);
		for(int i = 0; i < bulletCount; i++)
		{
			GameObject obj = Instantiate(bulletPref) as GameObject;
			obj.transform.parent = GameManager.instance.bulletsGroup;
			obj.transform.position = charHand.position;
			DartBullet dart = obj.GetComponent<DartBullet>();
			// Angles are (i − 1) × 10, giving −10, 0 and 10 degrees; facing left mirrors them to
			// 190, 180 and 170.
			dart.angle = (i-1) * angle;
			if(direction == -1)
				dart.angle = 180 - dart.angle;
			DamageTrigger damageTrigger = obj.GetComponent<DamageTrigger>();
            UpdateBulletDamageTrigger(damageTrigger);
			damageTrigger.teamId = lifeUnit.teamId;
		}
	}
}
