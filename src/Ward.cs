/*
 * Offhand ward: Use places a WardBullet a configured skill range ahead of the character in the
 * attack's start direction, at a standable spot near there kept inside the room. It then fills the
 * ward's life time, damage, sight range and minimum and maximum shot timer from the offhand
 * config.
 */
using UnityEngine;

public class Ward : ThrowWeapon
{
	private GameObject bulletObj;
	private float WARD_RANGE = 10;
	private float WARD_RADIUS = 5;

	void Start ()
	{
		type = OffhandEnum.Ward;
		base.Start ();
		// The configured skillRange replaces the default of 10 before any spawn uses it.
		WARD_RANGE = ConfigManager.equipmentsConfig ["offhand"] ["items"] ["Ward"] ["skillRange"].ToFloat ();
	}

	public void SpawnSnakeWard ()
	{
		Vector3 snakeWardSpawnPos = Character.instance.transform.position + Vector3.right * WARD_RANGE * startAttackDirection;
		Vector3 standPoint = Character.instance.GetStandablePosition (snakeWardSpawnPos, 2f, WARD_RADIUS);
		if (standPoint.x < 0)
			standPoint.x = 0;
		if (standPoint.y < 0)
			standPoint.y = 0;
		// Room width and height are scaled by 10 here, so a room of width 3 caps x at 30; both
		// axes are also floored at 0.
		if (standPoint.x > Room.instance.roomData.width * 10)
			standPoint.x  = Room.instance.roomData.width * 10;
		if (standPoint.y > Room.instance.roomData.height * 10)
			standPoint.y  = Room.instance.roomData.height * 10;
		bulletObj = InitSnakeWard(standPoint);
		
	}

	public GameObject InitSnakeWard (Vector3 pos)
	{
		GameObject obj = Instantiate (bulletPref) as GameObject;
		obj.name = bulletName;
		obj.transform.parent = GameManager.instance.bulletsGroup;
		obj.transform.position = pos;
		// Local scale is reset after parenting to the bullets group, before the direction flips it.
		obj.transform.localScale = Vector3.one;
		obj.GetComponent<WardBullet> ().SetDirection (startAttackDirection);

		obj.GetComponent<WardBullet> ().lifeTime = ConfigManager.equipmentsConfig ["offhand"] ["items"] ["Ward"] ["lifeTime"].ToFloat ();
		obj.GetComponent<WardBullet> ().damage = Character.instance.characterStats.offhandDamage;
		obj.GetComponent<WardBullet> ().seeRange = ConfigManager.equipmentsConfig ["offhand"] ["items"] ["Ward"] ["seeRange"].ToFloat ();

		// shotTimer holds the minimum shot time at index 0 and the maximum at index 1.
		obj.GetComponent<WardBullet> ().shotTimer [0] = ConfigManager.equipmentsConfig ["offhand"] ["items"] ["Ward"] ["shotTimeMin"].ToFloat ();
		obj.GetComponent<WardBullet> ().shotTimer [1] = ConfigManager.equipmentsConfig ["offhand"] ["items"] ["Ward"] ["shotTimeMax"].ToFloat ();

		return obj;
	}

	// Update is called once per frame
	public override void Update ()
	{
		base.Update ();
	}

	public override void Use (Transform target)
	{
		if (!IsCanAttack ())
			return;
		base.Use (target);
		SpawnSnakeWard ();
	}
}
