/*
 * Wall-mounted turret. At start it loads the bullet prefab and takes its settings from JSON given
 * through SetData, or otherwise only its hazard level from ConfigManager. It then swaps in a gun
 * visual under the rotating joint and turns the joint to shotAngle. Every fireTime seconds Update
 * starts a coroutine firing bulletCount bullets bulletDelay apart, each tinted by hazard level.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public class WallGun : MonoBehaviour {
	public GameObject bulletPref;
	public Transform bulletSpawnPos;
	public  float damage = 0f;
	public int bulletCount = 0;
	public float fireTime = 1f;
	private float shotTime = 0f;
	public float shotAngle = 90f;
	public float bulletDelay = 0.1f;
	public bool needRePos = true;
	private JsonData data;
	public Transform jntRotate;
	public int hazardLevel;

	private int teamId = 1;

	void Start () {
		bulletPref = Resources.Load ("Enemies/WallGunBullet") as GameObject;
		if (bulletPref == null) {
			Debug.LogError("Missiong enemy prefab WallGunBullet");
		}
		if(bulletPref.GetComponent<Collider2D>()==null) {
			Debug.LogError ("Missiong enemy component WallGunBullet");
		}

		if (data == null) {
			hazardLevel = ConfigManager.instance.GetHazardLevel(transform, name);
		}else {
			hazardLevel = (int)data ["hazardLevel"];
			damage = (float)(double)data["damage"];
			shotAngle = (float)(double)data["shotAngle"];
			bulletCount = (int)data["bulletCount"];
			bulletDelay = (float)(double)data["bulletDelay"];
			fireTime = (float)(double)data["fireTime"];
			needRePos = data["needRePos"].ToBool();
		}

		// Removes the joint's existing first child before the new visual is attached.
		if (jntRotate.childCount > 0) {
			Destroy(jntRotate.GetChild(0).gameObject);
		}

		var visRes = Resources.Load<GameObject>("Activities/WallGunVisual");

		if (visRes == null) {
			Debug.LogError("Missing prefab");
		} else {
			var vis = GameObject.Instantiate(visRes) as GameObject;

			vis.transform.parent = this.jntRotate;
			vis.transform.localPosition = new Vector3(0.5f,0,0);
			vis.transform.localRotation = Quaternion.Euler(new Vector3(0,0,-90));

			// Nudges the visual along the joint's x axis for angles 90 and 270, the latter only
			// when needRePos is set.
			if (shotAngle == 90f) {
				vis.transform.localPosition += Vector3.right * 0.1f; // moves gun char
			}


			if (shotAngle == 270f&&needRePos ==true) {
				vis.transform.localPosition -= Vector3.right*0.75f; // moves gun char
			
			}
			// Bullets spawn from the visual's position.
			bulletSpawnPos= vis.transform;
		}
		shotTime = fireTime;
		jntRotate.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, shotAngle));
		// The ConfigManager damage for the level replaces any damage read from JSON.
		damage = ConfigManager.instance.GetHazardDamageByLevel (name, hazardLevel);
	}

	/// <summary>
	/// Start reads data once, so this takes effect only if called before Start runs.
	/// </summary>
	public void SetData(JsonData data){
		this.data = data;
	}

	Bullet InitBullet(Vector3 pos, float angle){
		GameObject bullet = Instantiate (bulletPref) as GameObject;
		bullet.transform.parent = GameManager.instance.bulletsGroup;
		Bullet bt = bullet.GetComponent<Bullet> ();
		bt.transform.position = pos;
		bt.teamId = teamId;
		bt.parent = GameManager.instance.bulletsGroup;
		// A prefab speed of zero defaults to 10 units.
		if (bt.speed == 0f) {
			bt.speed = 10f;
		}
		bt.damage = damage;
		// 0.017453292 converts degrees to radians; e.g. angle 90 gives direction about (0,1), so
		// speed 10 yields velocity (0,10).
		float sinV = Mathf.Sin (0.017453292f * angle);
		float cosV = Mathf.Cos (0.017453292f * angle);
		Vector3 rot = bt.transform.localRotation.eulerAngles;
		rot.z = -angle;
		bt.transform.localRotation = Quaternion.Euler (rot);

		Vector3 vel = new Vector3 (cosV, sinV, 0f).normalized * bt.speed;

		DamageTrigger[] triggers = GetComponentsInChildren<DamageTrigger> (true);

		var rends = bt.GetComponentsInChildren<SpriteRenderer>(true);
		
		foreach (var rend in rends) {
			rend.color = ConfigManager.instance.GetHazardColor(hazardLevel);
		}

		bt.SetVelocity (vel);
		return bt;
	}

	IEnumerator ShotBullets(){
		for (int i = 0; i < bulletCount; i++) {
			InitBullet (bulletSpawnPos.position, shotAngle);
			yield return new WaitForSeconds(bulletDelay);
		}
	}

	void Update () {
		// With fireTime zero or below, shotTime never rises above 0 and nothing fires. The timer
		// restarts as each volley begins, so volleys overlap when bulletCount times bulletDelay
		// exceeds fireTime.
		if (shotTime > 0f) {
			shotTime -= Time.deltaTime;
			if (shotTime <= 0f) {
				StartCoroutine(ShotBullets());
				shotTime = fireTime;
			}
		}
	}
}
