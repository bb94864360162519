/*
 * A deployed ward that falls until it lands on a flatform, then targets and shoots enemies until
 * its lifetime runs out. FixedUpdate detects the landing through CheckGrounded, which also snaps
 * the ward onto the flatform. After that, FixedUpdate keeps gravity off while the ward is grounded
 * and carries it along with moving flatforms. Update acts only after landing: it picks the nearest
 * enemy, aims the eye, fires on a random timer and drops targets that leave range. When the
 * lifetime ends, it plays the remove sound, triggers the die animation and destroys itself three
 * seconds later.
 */
using UnityEngine;
using System.Collections;

public class WardBullet : MonoBehaviour {
	private string[] attackSounds = {"Sounds/SFX/spell_ward_shoot01","Sounds/SFX/spell_ward_shoot02","Sounds/SFX/spell_ward_shoot03"};
	public	GameObject	bulletPref;

	public Transform bulletSpawnPos;
	public Transform eyeTrans;
	private Vector3 defaultEyePos;
	public Transform eyeCenter;
	private Vector3 eyeCenterPos;

	/// <summary>
	/// Facing sign, 1 for right and -1 for left, multiplied into the bullet's direction and
	/// rotation.
	/// </summary>
	public int		direction = (int)Direct.Right;
	public GameObject target;
	protected BoxCollider2D flatformCollider;

	/// <summary>
	/// Two-element [min, max] range for the random delay between shots.
	/// </summary>
	public	float[]		shotTimer;
	private	float		shotTime;

	/// <summary>
	/// Radius for finding enemies, and the distance from the spawn point beyond which a target is
	/// dropped.
	/// </summary>
	public float seeRange;
	public float damage;

	public float lifeTime;
	/// <summary>
	/// Set on the first landing and never cleared; it gates targeting, shooting and the lifetime
	/// countdown.
	/// </summary>
	private bool startLifeTime;

	float	changeDirTime = 3;
	protected BoxCollider2D	boxCollider2D;

	private Animator anim;

	public	float[]		idleTimer;
	private	float		idleTime;

	private bool isDie;

	private BoxCollider2D crBox2D;

	// Use this for initialization
	void Start () {
		SoundManager.Play3dSound(gameObject,"Sounds/SFX/spell_ward_deploy");
		defaultEyePos = eyeTrans.localPosition;
		// Rest point for aiming: a fixed offset that keeps the eye's own z, so aiming never
		// changes its depth.
		eyeCenterPos = new Vector3(0.03f,-0.05f,0) + (Vector3.forward * eyeTrans.localPosition.z);

		boxCollider2D = GetComponent<Collider2D>() as BoxCollider2D;

		anim			= GetComponentInChildren<Animator>();

		idleTime		= Random.Range(idleTimer[0], idleTimer[1]);
		shotTime 		= Random.Range(shotTimer[0], shotTimer[1]);
	}
	
	void FindTarget() {
		int layerMask = (1 << LayerMask.NameToLayer("Enemy")) | (1 << LayerMask.NameToLayer("EnemyFree")) | (1 << LayerMask.NameToLayer("EnemySticky"));
		Collider2D[] enemyCollider2Ds = Physics2D.OverlapCircleAll(transform.position, seeRange, layerMask);

		// Ends on the closest collider: OnFoundTarget runs for the first one and again for each
		// strictly nearer one, so distances 5, 3 and 4 leave the one at 3.
		if (enemyCollider2Ds.Length > 0) {
			float minDistance = Vector3.Distance(transform.position,enemyCollider2Ds[0].transform.position);
			OnFoundTarget(enemyCollider2Ds[0].gameObject);
			for (int i = 1; i < enemyCollider2Ds.Length; i++) {
				if (Vector3.Distance(transform.position,enemyCollider2Ds[i].transform.position) < minDistance) {
					minDistance = Vector3.Distance(transform.position,enemyCollider2Ds[i].transform.position);
					OnFoundTarget(enemyCollider2Ds[i].gameObject);
				}
			}
		}
	}

	void OnFoundTarget(GameObject target) {
		this.target = target;
		anim.SetBool("attacking",true);
	}

	void ForgetTarget() {
		target = null;
		eyeTrans.localPosition = defaultEyePos;
		anim.SetBool("attacking",false);
	}

	void UpdateChangeIdle() {
		idleTime-= Time.deltaTime;
		if(idleTime < 0) {
			anim.SetTrigger("changeIdle");
			idleTime = Random.Range(idleTimer[0],idleTimer[1]);
		}
	}

	void UpdateShot() {
		shotTime -= Time.deltaTime;
		if(shotTime <= 0) {
			
			SpawnBullet();
			
			shotTime = Random.Range(shotTimer[0], shotTimer[1]);
		}
	}

	IEnumerator SpawnBullets(int count) {
		for (int i = 0; i < count; i++) {
			SpawnBullet();
			yield return new WaitForSeconds(0.25f);
		}
	}

	void SpawnBullet() {
		float angle = 0;
		Vector3 v = Vector3.zero;

		// Aims at the target position shifted by half its box size on both axes.
		if(target.GetComponent<BoxCollider2D>() != null){
			v = new Vector3(target.GetComponent<BoxCollider2D>().size.x * 0.5f,
							target.GetComponent<BoxCollider2D>().size.y * 0.5f,0);
		}
		angle = GetAngleToTarget(target.transform.position + v,bulletSpawnPos);

		// The integer Random.Range excludes its max, so the spread is a whole number of degrees
		// from -6 to 5.
		angle += Random.Range(-6,6);

		InitBullet(bulletSpawnPos.position, angle);
	}


	void UpdateRotateAngle() {
		Vector3 vectorToTarget = target.transform.position + Vector3.up - eyeCenter.position;
		vectorToTarget = vectorToTarget.normalized * 0.1f;
		eyeTrans.localPosition = eyeCenterPos + vectorToTarget;
	}
	
	Bullet InitBullet(Vector3 pos, float angle) {
		SoundManager.Play3dSound(gameObject,attackSounds);
		GameObject go		= GameObject.Instantiate(bulletPref) as GameObject;
		go.transform.parent = GameManager.instance.bulletsGroup;
		
		Bullet bullet		= go.GetComponent<Bullet>();
		bullet.transform.position	 = pos;
		
		bullet.teamId		= 0;
		bullet.parent		= bulletSpawnPos;

		if (bullet.speed == 0) {
			bullet.speed	= 10;
		}
		bullet.damage 		= damage;
		
		// Negative angles point up for both facings: angle -45 gives (0.71, 0.71) with direction 1
		// and (-0.71, 0.71) with direction -1.
		float dirY			= -Mathf.Sin(Mathf.PI* angle/ 180);
		float dirX			= Mathf.Cos(Mathf.PI* angle/ 180)* direction;
		
		
		Vector3 toChange 			= bullet.transform.localRotation.eulerAngles;
		toChange.z					= -angle * direction;
		if (direction  < 0) {
			toChange.z 			+= 180;
		}
		bullet.transform.localRotation = Quaternion.Euler(toChange);

		Vector3 velocity	= new Vector3(dirX, dirY, 0).normalized * bullet.speed;
		
		// Adds the upward speed that cancels gravity's drop over the horizontal flight time: dX 10
		// at x speed 10 gives t 1, and scale 1 with gravity -9.81 adds about 4.9.
		if (bullet.GetComponent<Rigidbody2D>().gravityScale != 0) {
			float dX		= Mathf.Abs(pos.x - target.transform.position.x);
			float t			= Mathf.Abs(dX / velocity.x);
			velocity		= velocity + Vector3.up * t * bullet.GetComponent<Rigidbody2D>().gravityScale * -Physics2D.gravity.y / 2;
		}
		
		bullet.SetVelocity(velocity);
		return bullet;
	}
	

	float GetAngleToTarget(Vector3 targetPos, Transform gunCenter){
		if (gunCenter == null) {
			return 0;
		}
		
		Vector3 vectorToTarget		= targetPos - gunCenter.position;
		
		vectorToTarget.z			= 0;
		
		// Vector3.Angle is unsigned; a positive cross z times direction marks a target above the
		// facing line and negates the angle, so facing right toward (1, 1) gives -45.
		float angle					= Vector3.Angle(GetCurrentDirection(),vectorToTarget);
		
		if (Vector3.Cross(GetCurrentDirection(),vectorToTarget).z * direction > 0)
			angle					= -angle;
		
		return angle;
		
	}

	Vector3 GetCurrentDirection(){
		if(direction == (int)Direct.Right){
			return Vector3.right;
		}
		return Vector3.left;
	}

	public void SetDirection(int direction)
	{
		this.direction = direction;
		
		if (direction == (int)Direct.Right) {
			transform.localScale = new Vector3(1, 1, 1);
		}
		
		else {
			transform.localScale = new Vector3(-1, 1, 1);
		}
	}

	void UpdateDirection() {
		if(target != null) {
			
		}
		else {
			changeDirTime -= Time.deltaTime;
			if(changeDirTime < 0) {
				SetDirection(-direction);
				changeDirTime = Random.Range(3f, 5f);
			}
		}
	}
	
	/// <summary>
	/// Box-casts the collider's width, 1 unit tall, down 5.1 units on the flatform layers; a
	/// landing hit also snaps the ward and zeroes its velocity, so every call can move it.
	/// </summary>
	bool CheckGrounded(Vector2 bottomPos) {
		int layerMask = 1 << LayerMask.NameToLayer("Flatform") | 1 << LayerMask.NameToLayer("RoomBounder") | 1 << LayerMask.NameToLayer("FlatformTrigger");
		Vector2 v = new Vector2(bottomPos.x, bottomPos.y);
		RaycastHit2D[] rays = Physics2D.BoxCastAll(boxCollider2D.offset
        		+ new Vector2(transform.position.x, transform.position.y),
			new Vector2(boxCollider2D.size.x, 1),
			0, -Vector2.up, 5.1f, layerMask);

		for (int i = 0; i < rays.Length; i++) {
			if (rays[i].collider is BoxCollider2D) {
				BoxCollider2D box2D = rays[i].collider as BoxCollider2D;
				// Lands if the ward is not rising and its bottom is at most 0.2 above the top: top
				// 2.0 and bottom 2.15 set transform y to 2.02. Otherwise, a bottom at or above the
				// top returns false; only a rising ward below the top goes on to the next hit.
				float charBottomY = GetCharacterBottomY();
				float flatformTopY = GetTopY(box2D);
				// colide flatform
				if (GetComponent<Rigidbody2D>().velocity.y <= 0 && charBottomY <= (flatformTopY + 0.2f)) {
					transform.position = new Vector3(transform.position.x, flatformTopY + 0.02f, 0);
					GetComponent<Rigidbody2D>().velocity = Vector2.zero;
					flatformCollider = box2D;
					return true;
				} else if (charBottomY >= flatformTopY) {
					return false;
				}
			}
		}
		return false;
	}

	
	/// <summary>
	/// World bottom of the box, ignoring scale: y 1, offset 0.5 and size 2 give 0.5.
	/// </summary>
	float GetCharacterBottomY() {
		return transform.position.y + boxCollider2D.offset.y - boxCollider2D.size.y / 2;
	}
	
	float GetTopY(BoxCollider2D box2D) {
		return box2D.transform.position.y + box2D.offset.y + box2D.size.y / 2;
	}

	void UpdateLifeTime() {
		lifeTime -= Time.deltaTime;
		if(lifeTime <= 0) {
			SoundManager.Play3dSound(Character.instance.gameObject,"Sounds/SFX/spell_ward_remove", true, true, 1f, false,true, 50f);
			// Update returns once isDie is set, so this sequence is issued only once.
			isDie = true;
			anim.SetTrigger("die");
			Destroy(gameObject, 3f);
		}
	}

	void FixedUpdate() {
		if(startLifeTime) {
			if(CheckGrounded(transform.position)) {
				if(GetComponent<Rigidbody2D>().gravityScale != 0) {
					GetComponent<Rigidbody2D>().gravityScale = 0;
					GetComponent<Rigidbody2D>().velocity = Vector2.zero;
				}

				// CheckGrounded just returned true, so flatformCollider is the flatform below;
				// Circle ones move the ward only along x, by velocityX times radius.
				if(flatformCollider.GetComponent<DynamicFlatform>()) {
					DynamicFlatform diflatform = flatformCollider.GetComponent<DynamicFlatform>();
					if(diflatform.type == FlatformType.Horizontal) {
						transform.position += Vector3.right * diflatform.moveSpeed * diflatform.direction * Time.fixedDeltaTime;
					}

					if(diflatform.type == FlatformType.Vertical) {
						transform.position += Vector3.up * diflatform.moveSpeed * diflatform.direction * Time.fixedDeltaTime;
					}

					if(diflatform.type == FlatformType.Circle) {
						transform.position += Vector3.right * diflatform.velocityX * diflatform.radius * Time.fixedDeltaTime;
					}
				}
			}
			
			// If the ward is no longer grounded while gravity is off, gravity returns at scale 1
			// so the ward falls.
			if(!CheckGrounded(transform.position) && GetComponent<Rigidbody2D>().gravityScale == 0) {
				GetComponent<Rigidbody2D>().gravityScale = 1;
			}

		}
		else {
			if(CheckGrounded(transform.position)) {
				startLifeTime = true;
				GetComponent<Rigidbody2D>().velocity = Vector2.zero;
				float flatformTopY = GetTopY(flatformCollider);
			}
		}
	}

	// Update is called once per frame
	void Update () {
		if(isDie) {
			return;
		}
		if(startLifeTime) {
			if(target == null) {
				// A target destroyed elsewhere reads as null without ForgetTarget being called, so
				// the attacking flag and the eye are reset here.
				if(anim.GetBool("attacking")) {
					anim.SetBool("attacking",false);
					eyeTrans.localPosition = defaultEyePos;
				}
				UpdateChangeIdle();
				FindTarget();
			}
			else {
				UpdateRotateAngle();
				eyeTrans.localRotation = Quaternion.Euler(Vector3.down);
				UpdateShot();
				if(Vector3.Distance(target.transform.position, bulletSpawnPos.position) > seeRange) {
					ForgetTarget();
				}
			}
		
			UpdateLifeTime();
		}
	}
}
