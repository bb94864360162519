/*
 * Lets an enemy pick a special attack at random. An external call to CheckAttack gates on cooldown
 * and a percent chance, collects each enabled attack whose range test passes, and starts one.
 * StartAttack faces and stores the target, stops movement, fires the animator and sets a windup
 * timer plus a 3-second cooldown. When the windup expires, Update calls ApplyAttack, which spawns
 * the attack and sets a second timer. When that runs out, EndAttack clears attacking.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpecialAttacking : MonoBehaviour{

	public bool attacking = false;

	public bool isBeamer = false;
	public GameObject beamPref; private GameObject beamBullet;
	public Transform bulletSpawnPos;  
	public float beamTime = 2f;
	public float prepareBeamTime = 1f;

	public bool isTelekinis = false;
	public GameObject telekinsisBulletPef;
	private Vector3 spawnBulletPos;

	public bool isTelekinisUp = false;
	public GameObject telekinsisUpBulletPef;

	private Animator animator;
	private EnemyMovement enemyMovement;

	private SpecialAttackEnum currentAttackType;
	private float cooldownTime = 0f;
	private float time = 0;
	private GameObject target;

	/// <summary>
	/// Percent chance per check. For example, at 50 a roll of 0.7 scaled to 70 exceeds it and the
	/// check fails.
	/// </summary>
	public float useRatePercen = 50;
	private List<SpecialAttackEnum> attacksList = new List<SpecialAttackEnum>();

    // Use this for initialization
    void Start () {
		animator = GetComponentInChildren<Animator>();
		enemyMovement = GetComponent<EnemyMovement>();
    }
	
	// Update is called once per frame
	void Update () {
		if (cooldownTime > 0) {
			cooldownTime -= Time.deltaTime;
		}

		// time drives two stages: a pending attack type marks the windup, and None marks the
		// active stage that ends the attack.
		if (time > 0) {
			time -= Time.deltaTime;
			if(time <= 0){
				if (currentAttackType != SpecialAttackEnum.None){
					ApplyAttack();
					currentAttackType = SpecialAttackEnum.None;
				}
				else{
					EndAttack();
				}
			}
		}
	}

	public bool CheckAttack(GameObject target){
		if (cooldownTime > 0) {
			return false;
		}

		if (Random.Range(0, 1f) * 100 > useRatePercen) {
			return false;
		}

		attacksList.Clear ();

		// target must be non-null, since its position is read for every enabled attack.
		if (isBeamer && IsCanAttack (SpecialAttackEnum.Beam, target.transform.position)) {
			attacksList.Add (SpecialAttackEnum.Beam);
		}

		if (isTelekinis && IsCanAttack (SpecialAttackEnum.Telekines, target.transform.position)) {
			attacksList.Add (SpecialAttackEnum.Telekines);
		}

		if (isTelekinisUp && IsCanAttack (SpecialAttackEnum.TelekinesUp, target.transform.position)) {
			attacksList.Add (SpecialAttackEnum.TelekinesUp);
		}

		if (attacksList.Count > 0) {
			this.target = target;
			int index = Random.Range(0, attacksList.Count);
			StartAttack(attacksList[index]);
			return true;
		}

		return false;
	}

	private void StartAttack(SpecialAttackEnum attackType){
		enemyMovement.LookAtPos(target.transform.position);
		currentAttackType = attackType;
		if (animator != null) {
			animator.SetTrigger("specialAttack");
			animator.SetInteger("attackId", (int)attackType);
		}
		enemyMovement.Stop();

		switch (currentAttackType) {
		case SpecialAttackEnum.Beam:
			time = prepareBeamTime;
			break;
		case SpecialAttackEnum.Telekines:
			time = 0.3f;
			// Positions are captured at start, so a target that moves during the 0.3-second windup
			// is not followed.
			spawnBulletPos = target.transform.position + Vector3.up * 20f;
			break;
		case SpecialAttackEnum.TelekinesUp:
			time = 0.3f;
			spawnBulletPos = target.transform.position;
			break;
		default:
			break;
		}

		cooldownTime = 3f;

		attacking = true;
    }

    private void ApplyAttack(){
		switch (currentAttackType) {
		case SpecialAttackEnum.Beam:
			time = beamTime;
			SpawnBeam();
			break;
		case SpecialAttackEnum.Telekines:
			time = 0.3f;
			SpawnTelekenisis(spawnBulletPos);
			break;
		case SpecialAttackEnum.TelekinesUp:
			time = 0.3f;
			SpawnTelekenisUp(spawnBulletPos);
			break;
		default:
			break;
		}
	}

	private void EndAttack(){
		attacking = false;
		if (isBeamer) {
			animator.SetBool ("beam", false);
		}
	}

	/// <summary>
	/// Beam needs a horizontal gap strictly between 4 and 12, with the spawn point from target.y -
	/// 4 up to target.y + 2. Both telekinesis attacks need a gap strictly between 3 and 12.
	/// TelekinesUp also needs a world y of at most 1.
	/// </summary>
	private bool IsCanAttack(SpecialAttackEnum attackType, Vector3 targetPos){
		float deltaX = Mathf.Abs(transform.position.x - targetPos.x);
		switch ((SpecialAttackEnum)attackType) {
		case SpecialAttackEnum.Beam:
			if (deltaX > 4f && deltaX < 12 && bulletSpawnPos.position.y <= targetPos.y + 2f && bulletSpawnPos.position.y >= targetPos.y - 4f) {
				return true;
			} else {
				return false;
			}

		case SpecialAttackEnum.Telekines:
			if (deltaX <= 3f || deltaX >= 12f) {
				return false;
			}
			break;
		case SpecialAttackEnum.TelekinesUp:
			if (deltaX <= 3f || deltaX >= 12f) {
				return false;
			}

			if(targetPos.y > 1f){
				return false;
			}

			break;
		default:
			break;
		}

		return true;
	}

	public void SpawnBeam(){
        beamBullet = (GameObject)Instantiate (beamPref);
		beamBullet.transform.parent = GameManager.instance.bulletsGroup;
		beamBullet.transform.localPosition = bulletSpawnPos.position;
		beamBullet.transform.localScale = Vector3.one;
		HeroLazerBeam bulletComponent = beamBullet.GetComponent<HeroLazerBeam>();
		bulletComponent.spawnPos = bulletSpawnPos;
		// The beam's lifetime equals the time set in ApplyAttack, so EndAttack runs as the beam
		// ends.
		bulletComponent.liveTime = beamTime;
		bulletComponent.direction = enemyMovement.direction;
		animator.SetBool ("beam", true);
	}

	private void SpawnTelekenisis(Vector3 spawnBulletPos){
		GameObject bulletGO = (GameObject)Instantiate (telekinsisBulletPef);
		bulletGO.transform.parent = GameManager.instance.bulletsGroup;
		bulletGO.transform.position = spawnBulletPos;
		BrickBullet brickBullet = bulletGO.GetComponent<BrickBullet>();
    }

	private void SpawnTelekenisUp(Vector3 spawnBulletPos){
		GameObject bulletGO = (GameObject)Instantiate (telekinsisUpBulletPef);
		bulletGO.transform.parent = GameManager.instance.bulletsGroup;
		bulletGO.transform.position = spawnBulletPos;
	}
}
