/*
 * Offhand that throws one returning chakram. Use spawns the bullet at the character's offhand
 * projectile point, passes it the facing direction and the throw hand it flies back to, and sets
 * its damage trigger from this weapon's stats and team.
 */
using UnityEngine;

public class Chakram : ThrowWeapon
{
	public Transform charHand;
	public override void Start(){
		type = OffhandEnum.Chakram;
		base.Start();
		charHand = character.animator.transform.FindChild("ThrowHand");
		isSingleBullet = true;
	}

	public override void Use(Transform target)
	{
		if(!IsCanAttack()) return;
		base.Use(target);
		int direction = startAttackDirection;
		so = Instantiate(bulletPref) as GameObject;
		so.transform.parent = GameManager.instance.bulletsGroup;
		so.transform.position = character.offhandProjectilePos.transform.position;
		ChakramBullet chakram = so.GetComponent<ChakramBullet>();
		chakram.direction = direction;
		chakram.charHand = charHand;
		
		DamageTrigger damageTrigger = so.GetComponent<DamageTrigger>();
		UpdateBulletDamageTrigger(damageTrigger);
		damageTrigger.teamId =  lifeUnit.teamId;
	}
	
}
