/*
 * Fires one GunBullet per successful Use from the character's offhandProjectilePos, toward the
 * facing captured in startAttackDirection and tilted by angle in degrees below the horizontal.
 */
using UnityEngine;




public class Gun : ThrowWeapon {

    private Transform spawnPos;
    public float angle;
    private float spawnBulletDelay = 0.25f;
	// Use this for initialization
    public override void Start()
    {
        type = OffhandEnum.Gun;
        base.Start();
        spawnPos = character.offhandProjectilePos.transform;
	}

	
    public override void Use(Transform target)
    {
        if (!IsCanAttack())
        {
            return;
        }

        base.Use(target);
        SpawnBullet();
    }

    private void SpawnBullet()
    {
        // dir mirrors both the x velocity and the bullet's rotation.
        int dir = startAttackDirection;
        var obj = (GameObject)Instantiate(bulletPref);
        obj.transform.parent = GameManager.instance.bulletsGroup;
        obj.transform.position = spawnPos.position;

        var bullet = obj.GetComponent<GunBullet>();
        var damageTrigger = obj.GetComponent<DamageTrigger>();
        UpdateBulletDamageTrigger(damageTrigger);

        bullet.parent = character.offhandProjectilePos.transform;
        bullet.teamId = lifeUnit.teamId;
        // A prefab speed of 0 falls back to 10.
        if(bullet.speed == 0){
            bullet.speed = 10;
        }
        bullet.damage = damage;
        // Negating y makes a positive angle point downward. For angle 30 with dir -1: x = -0.866,
        // y = -0.5, and rota.z = 30 + 180 = 210, so the sprite faces left and down.
        var y = -Mathf.Sin(Mathf.Deg2Rad * angle);
        var x = Mathf.Cos(Mathf.Deg2Rad * angle) * dir;

        // rota
        var rota = bullet.transform.localRotation.eulerAngles;
        rota.z = -angle * dir;
        if (dir < 0)
        {
            rota.z += 180;
        }
        bullet.transform.localRotation = Quaternion.Euler(rota);

        var velocity = new Vector3(x, y, 0).normalized * bullet.speed;
        
        bullet.SetVelocity(velocity);

    }
}
