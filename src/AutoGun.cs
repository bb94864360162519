/*
 * Fires volleys of bullets on a timer. Update counts attackTime down, fires shotTurnBulletCount
 * shots spaced 1/attackSpeed apart, then rests about shotTurnDelay seconds before refilling. Each
 * shot starts one coroutine per bullet, spreading them by delay and deltaAngle from a startAngle
 * that turns at rorateSpeed degrees per second.
 */
using UnityEngine;

public class AutoGun : MonoBehaviour
{
	public GameObject muzzlePref;
	public GameObject bulletPref;

	int direction = 1;

	public bool died;
	public float delay;
	public int bulletCount = 1;
	public float deltaAngle;
	public float gravityScale;
	public int  teamId;
	public float bulletSpeed;
	public int bulletDamage;


	public float startAngle;
	public float rorateSpeed;
	public float attackSpeed;
	public float shotTurnDelay = 5f;
	public int shotTurnBulletCount = 5;
	private float attackTime; 
	private int curBulletCount ;
	
	public string[] soundPaths;


	void Start ()
	{
		curBulletCount = shotTurnBulletCount;
		attackTime = shotTurnDelay;
	}


	public void SetDirection(int direction) {
		this.direction = direction;
	}
	
	void Update ()
	{ 
		attackTime -= Time.deltaTime;
		if (attackTime <= 0)
		{  
			if (curBulletCount>0)
			{
				// attackSpeed is shots per second: 2 gives 0.5 s between shots.
				attackTime = 1f/attackSpeed;
				Shot ();
				curBulletCount--;
			}
			else
			{
				// Once the volley is spent, attackTime keeps falling; passing -shotTurnDelay
				// refills the count, and the next frame fires. With attackSpeed 2 and
				// shotTurnDelay 5, about 5.5 s pass between volleys.
				if(attackTime<-shotTurnDelay) 
				{
					attackTime=0;
					curBulletCount=shotTurnBulletCount;
				}
			}
		}
		
		startAngle += rorateSpeed * Time.deltaTime;
	}
	
	private void Shot()
	{
		float _delay = 0;
		float angle = startAngle;
		if(muzzlePref != null)
		{
			GameObject muzzle = Instantiate(muzzlePref) as GameObject;
			muzzle.transform.parent = transform;
			muzzle.transform.localPosition = Vector3.zero;
		}
		if(soundPaths.Length>0){
			SoundManager.Play3dSound(gameObject , soundPaths , true , true , 0.25f, false, true, 60, false);
		}
		// Example: bulletCount 3, delay 0.1 and deltaAngle 15 from startAngle 0 spawn at 0, 15 and
		// 30 degrees, 0.1 s apart.
		for(int i = 0; i < bulletCount; i ++) {
			StartCoroutine(SpawnBullet(_delay, angle));
			_delay += delay;
			angle += deltaAngle;
		}
	}
	
	private System.Collections.IEnumerator SpawnBullet(float delay, float angle)
	{
		// died is checked only before the wait, so bullets already waiting still spawn.
		if (died)
			yield break;
		
		yield return new WaitForSeconds(delay);
		
		if(direction == -1) {
			// Mirrors across the vertical axis, so 30 degrees becomes 150; direction is read after
			// the wait.
			angle = 180 - angle;
		}
		GameObject bulletObj = Instantiate(bulletPref) as GameObject;
		bulletObj.transform.parent = GameManager.instance.bulletsGroup.transform;
		Bullet bullet = bulletObj.GetComponent<Bullet>();
		
		bullet.transform.position = transform.position;
		bullet.teamId = teamId;
		bullet.speed = bulletSpeed;
		bullet.damage = bulletDamage;
		bullet.GetComponent<Rigidbody2D>().gravityScale = gravityScale;
		float vY = Mathf.Sin (angle * Mathf.Deg2Rad) * bulletSpeed;
		float vX = Mathf.Cos (angle * Mathf.Deg2Rad) * bulletSpeed;
		bullet.SetVelocity(new Vector2(vX, vY));
		
		Vector3 ang = bullet.transform.localRotation.eulerAngles;
		ang.z = Mathf.Atan2(vY, vX) * Mathf.Rad2Deg;
		bullet.transform.localRotation = Quaternion.Euler(ang);
	}
}
