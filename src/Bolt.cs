/*
 * Offhand that fires a bolt from the character's skill hand and needs a target. Use checks
 * readiness and runs the base use, then SpawnBullet creates the bolt, attaches it to the hand at
 * its local origin, passes it the target and sets its damage trigger from this weapon's stats and
 * team.
 */
using UnityEngine;

public class Bolt : ThrowWeapon
{
	public Transform charHand;
	public float angle = 0;
	public override void Start(){
		type = OffhandEnum.Bolt;
		base.Start();
		charHand = character.transform.FindChild("Animation/SkillHand");
		isTargetRequired = true;
	}
		
	public override void Use(Transform target)
	{
		if(!IsCanAttack()) return;
		base.Use(target);
		SpawnBullet(target);
	}

	void SpawnBullet(Transform target){
		GameObject obj = Instantiate(bulletPref) as GameObject;
		obj.transform.parent = GameManager.instance.bulletsGroup;
		// The last parent assignment wins, so the bolt follows the moving hand.
		obj.transform.parent = charHand.transform;
		obj.transform.localPosition = Vector3.zero;
		BoltBullet bolt = obj.GetComponent<BoltBullet>();
		if(target != null) {
			bolt.target = target;
		}
		else {
			bolt.delta = character.GetDirection()*0*Vector3.right;
		}
		DamageTrigger damageTrigger = obj.GetComponentInChildren<DamageTrigger>();
		UpdateBulletDamageTrigger(damageTrigger);
		damageTrigger.teamId = lifeUnit.teamId;
	}
	
}
