/*
 * Offhand shockwave: when the attack fires, it spawns the shockwave bullet prefab in the bullets
 * group, 1.5 units above the character and 2.54 back along z, and the bullet itself does the
 * pushing.
 */
using UnityEngine;

public class Shockwave : ThrowWeapon
{
	private float SHOCKWAVE_RADIUS = 7f;

	void Start ()
	{
		// type must be set before base.Start, which names the bullet prefab after it when
		// bulletName is null.
		type = OffhandEnum.Shockwave;
		base.Start ();
		startAttackTimeRatio = 0.3f;
	}

	public override void Use (Transform target)
	{
		if (!IsCanAttack ())
			return;
		base.Use (target);
		int attackDirection = startAttackDirection;
		GameObject bullet = Instantiate (bulletPref);
		bullet.transform.parent = GameManager.instance.bulletsGroup;
		bullet.transform.position = Character.instance.transform.position + Vector3.up * 1.5f + Vector3.back * 2.54f;
	}

	private void BlowEnemies (Vector3 originPos, float radius)
	{
		int mask = (1 << LayerMask.NameToLayer ("Enemy")) | (1 << LayerMask.NameToLayer ("EnemyFree")) | (1 << LayerMask.NameToLayer ("EnemySticky")) | (1 << LayerMask.NameToLayer ("Bullet"));
		Collider2D[] colliders = Physics2D.OverlapCircleAll (originPos, radius, mask);
		foreach (Collider2D collider in colliders)
		{
			if (Vector3.Distance (collider.transform.position, originPos) <= radius)
			{
				Vector3 direction = collider.transform.position - originPos;
				var pointPosition = originPos + direction.normalized * radius;
				if (collider.gameObject.layer == LayerMask.NameToLayer ("Bullet"))
				{
					Debug.Log (collider.name);
					// The velocity is the raw offset from the origin, so a bullet 3 units away
					// moves off at speed 3.
					collider.GetComponent<Bullet> ().SetVelocity (direction);
				}
			}
		}
	}
}
