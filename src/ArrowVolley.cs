/*
 * Fires a one-off volley. Start spawns twenty arrows at once in a row that begins left of this
 * object, each at a random height and flying down-left at shotAngle.
 */
using UnityEngine;

public class ArrowVolley : MonoBehaviour {
    public GameObject bulletPref;
    public Transform bulletSpawnPos;
    public Transform gunPos;
    public float[] waitTime;
    public int arrowNumber;
    public int[] deltaSpace;
    public float damage;
	public float shotAngle;
	public float speed;
	private float nextFire;
	private float realShotAngle;
    private float startPosX;
    public int teamId = 1;
    private bool isShootable = true;

    // Use this for initialization
    void Start() {
        // Uses integer arithmetic: arrowNumber 5 gives 15 / 2 = 7, so the row starts 7 units left.
        // The int overload of Random.Range gives whole heights from 20 to 29 and excludes
        // deltaSpace[1] from the gap.
        startPosX = transform.position.x - arrowNumber * 3 / 2;
        for (int i = 0; i < 20; i++) {
            InitBullet(new Vector3(startPosX, Random.Range(20, 30), 0f));
            startPosX += Random.Range(deltaSpace[0], deltaSpace[1]);
        }
    }
	
	// Update is called once per frame
	void Update() {
	}

	Bullet InitBullet(Vector3 pos) {
		GameObject bulletObj = (GameObject)Instantiate(bulletPref);
        bulletObj.transform.parent = GameManager.instance.bulletsGroup;
		Bullet bullet = bulletObj.GetComponent<Bullet>();
		bullet.transform.position = pos;
		bullet.teamId = teamId;
		if (bullet.speed == 0f) {
			bullet.speed = 10f;
		}
		bullet.damage = damage;
		bullet.transform.localRotation = Quaternion.Euler(0, 0, shotAngle);
		// Scaling by speed follows normalising the vector; shotAngle 45 gives about (-0.71,
		// -0.71).
		Vector3 direction =  new Vector3(-1f, -Mathf.Tan(Mathf.Deg2Rad * shotAngle), 0f);
		direction = direction.normalized;
		bullet.SetVelocity(direction * speed);
		return bullet;
	}
}
