/*
 * Base for an enemy's timed special attack, driven by a single countdown. StartAttack sets time to
 * prepareTime + applyTime + endTime and the status to PREPARE_ATTACK. Update then moves the status
 * through ATTACK, AFTER_ATTACK and NONE as time falls past applyTime + endTime, then endTime, then
 * zero. Subclasses extend ApplyAttack, PrepareEndAttack and EndAttack and call these bases so the
 * status and cooldown stay consistent. IsCanAttack blocks a new attack during a running one or a
 * cooldown. When maxBulletCount is positive, it also blocks once the live bullet count reaches
 * that limit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpecialAttacking : DamageScaler {

	public string applyAttackAnimName;
	public float coolDown;				//Thoi gian hoi chieu
	public float prepareTime;			//Thoi gian cho khi bien hinh
	public float applyTime;         //Thoi gian danh
	public float endTime;           //Thoi gian ket thuc

	public GameObject bulletPref;   //Bullet prefab;
	public int maxBulletCount;      //Max bullet
	public Transform bulletSpawnPos;      //Vi tri sinh ra bullet

	public float cooldownTime;				//time hoi chieu
	public float time;				//time thoi gian tra ve trang thai truoc khi combat

	public bool attacking;

	protected List<GameObject> bullets;

	int bulletIndex;

	protected Animator animator;

	protected EnemyMovement enemyMovement;

	protected EnemyInstance enemyInstance;

	public SpecialAttackEnum attackType;

	public GameObject target;

	public EnemyAttackStatus status;

	public virtual void Start () {
		animator = GetComponentInChildren<Animator>();
		enemyMovement = GetComponent<EnemyMovement>();
		enemyInstance = GetComponent<EnemyInstance>();

		if (maxBulletCount > 0)
		{
			bullets = new List<GameObject>();
		}
	}

	public virtual void Update () {
		// The cooldown ticks every frame, even when no attack is running.
		if(cooldownTime > 0) {
			cooldownTime -= Time.deltaTime;
		}

		if(!attacking) {
			return;
		}


		// Example: with prepare 1, apply 0.5 and end 0.5, time starts at 2. ApplyAttack fires once
		// time drops below 1, PrepareEndAttack below 0.5, and EndAttack at 0 or less.
		if(time <= 0) {
			EndAttack();
		}
		else if(time < endTime && status == EnemyAttackStatus.ATTACK) {
			PrepareEndAttack();
		}
		else if (time < applyTime + endTime && status == EnemyAttackStatus.PREPARE_ATTACK)
		{
			if(!string.IsNullOrEmpty(applyAttackAnimName)) {
				// While an apply animation name is set, the attack waits for the animator's base
				// layer to enter that state. Time keeps counting down during the wait. If the
				// state never arrives, time reaches zero and EndAttack runs without ApplyAttack
				// ever being called.
				if(!animator.GetCurrentAnimatorStateInfo(0).IsName(applyAttackAnimName)) {
					time -= Time.deltaTime;
					return;
				}
			}
			ApplyAttack();
		}
		time -= Time.deltaTime;
	}

	public virtual void OnDie() {
		Destroy(this);
	}

	//Check can attack
	public virtual bool IsCanAttack(Vector3 targetPos)
	{
		if(attacking || cooldownTime > 0) {
			return false;
		}

		if(maxBulletCount > 0) {
			// Destroyed bullets are dropped first, so only live ones count against maxBulletCount.
			UpdateBullets();
			if(bullets.Count >= maxBulletCount) {
				return false;
			}
		}

		return true;

	}

	//Attack
	public virtual void StartAttack(GameObject target) {
		enemyMovement.ignoreMovement = true;
		this.target = target;
		attacking = true;
		time = prepareTime + applyTime + endTime;
		enemyMovement.LookAtPos(target.transform.position);
		if(animator != null) {
			animator.SetTrigger("specialAttack");
			animator.SetInteger("attackId", (int)attackType);
		}
		enemyMovement.Stop();
		status = EnemyAttackStatus.PREPARE_ATTACK;
	}

	public virtual void ApplyAttack() {
		// The cooldown starts when the attack lands, not when it begins.
		cooldownTime = coolDown;
		status = EnemyAttackStatus.ATTACK;
	}

	public virtual void PrepareEndAttack() {
		status = EnemyAttackStatus.AFTER_ATTACK;
	}

	public virtual void EndAttack() {
		attacking = false;
		status = EnemyAttackStatus.NONE;
		// Setting time to -1 keeps the countdown expired until the next StartAttack resets it.
		time = -1;
		enemyMovement.ignoreMovement = false;
	}

	//Lay index chon bullet tiep theo
	public virtual int GetSpawnBulletIndex() {
		// Returns the first null slot among the first maxBulletCount entries, or -1 if none is
		// null. It indexes bullets directly, so the list must hold at least maxBulletCount
		// entries.
		for(int i = 0; i < maxBulletCount; i+= 1) {
			if(bullets[i] == null) {
				return i;
			}
		}

		return -1;
	}

	//Cap nhat danh sach bullets_destroy
	void UpdateBullets() {
		int i = 0;
		// Removes null entries in place. i advances only when nothing was removed, so the element
		// shifted into slot i is also checked.
		while(i < bullets.Count) {
			if(bullets[i] == null) {
				bullets.RemoveAt(i);
			}
			else {
				i += 1;
			}
		}
	}

	public virtual void StopAttack() {
		EndAttack();
	}


}
