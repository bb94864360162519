/*
 * Dash attack offered only when the target is more than 10 units away horizontally and at y 1 or
 * below. StartAttack sets the dash animation flag and EndAttack clears it. During the apply phase
 * the enemy moves distance units in its facing direction over applyTime.
 */
using UnityEngine;

public class LongCharger : EnemySpecialAttacking {
	public float distance;
	public override void Start () {
		base.Start();
	}

	public override void Update() {
		base.Update();
	}

	public override void ApplyAttack() {
		base.ApplyAttack();
		// Example: distance 15 over an applyTime of 0.5 gives a speed of 30.
		float velocity = distance/applyTime;
		enemyMovement.SetMovingAttack(velocity * enemyMovement.direction * Vector2.right, applyTime);
	}

	public override void StartAttack(GameObject target) {
		base.StartAttack(target);
		animator.SetBool("dash", true);
	}

	public override void EndAttack()
	{
		base.EndAttack();

		animator.SetBool("dash", false);
	}

	public override void PrepareEndAttack() {
		base.PrepareEndAttack();
	}

	//Check can attack
	public override bool IsCanAttack(Vector3 targetPos)
	{
		if(!base.IsCanAttack(targetPos)) {
			return false;
		}

		float distance = Mathf.Abs(transform.position.x - targetPos.x);
		if(distance > 10 && targetPos.y <= 1) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// This override is empty, so a stop request, such as from SetStun, neither ends the dash nor
	/// reaches the base.
	/// </summary>
	public override void StopAttack() {

	}

	void OnTriggerEnter2D(Collider2D collider) {
		// During an active dash, any meteorite bullet the enemy touches is exploded on the spot.
		if(attacking && status == EnemyAttackStatus.ATTACK)
		{
			MeteoriteBullet bullet = collider.GetComponent<MeteoriteBullet>();
			if(bullet) {
				bullet.Explosion();
			}
		}
	}
}
