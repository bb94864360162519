/*
 * Special attack that lifts the enemy far above its target and then drops it onto the target's
 * predicted x. Start begins an attack on the player right away. ApplyAttack turns off the collider
 * and gravity and climbs for 2 s. A delayed FlyDown then moves the enemy over the predicted
 * landing point and sends it down at velocityDown. During the descent time is pinned at 100, so
 * the base countdown cannot close the attack until a second delay sets time to endTime.
 * PrepareEndAttack then restores the collider, gravity and flyer state.
 */
using UnityEngine;

public class FlyAttacker : EnemySpecialAttacking {
	float defaultGravityScale;
	public bool defaultFlyer;

	public float velocityUp = 20;
	public float velocityDown = 50;
	public float upTime = 2;
	private bool isFlyingDown = false;
	private string[] flyUpSounds = new string[]{"Sounds/SFX/hero_charge"};
	private string[] flyDownSounds = new string[]{"Sounds/SFX/hero_fly_down_01", "Sounds/SFX/hero_fly_down_02"};

	public override void Start () {
		target = Character.instance.gameObject;
		base.Start();
		defaultGravityScale = GetComponent<Rigidbody2D>().gravityScale;

		// The attack starts as soon as the component starts, with no IsCanAttack check.
		StartAttack(Character.instance.gameObject);
	}

	public override void Update() {
		base.Update();
		if(GetComponent<Rigidbody2D>() != null)
			animator.SetFloat("velocityY", GetComponent<Rigidbody2D>().velocity.y);

		// While falling and still off screen, the x is re-aimed every frame so the drop keeps
		// tracking the player until it comes into view.
		if(isFlyingDown == true && !CheckOnScreen(transform.position)) {
			Vector3 targetPosition = transform.position;
			// Predicts the player's x after the fall, minus 0.1 s. Example: 20 above the target
			// with velocityDown 50 gives 0.4 - 0.1 = 0.3 s, so a player moving at 10 per second is
			// led by 3 units.
			targetPosition.x = target.transform.position.x + Character.instance.GetComponent<Rigidbody2D>().velocity.x * (((transform.position.y - target.transform.position.y)/velocityDown) - 0.1f);
			if(targetPosition.x < 1) targetPosition.x = 1;
			// Clamps the x to between 1 and the room width minus 1, keeping the drop inside the
			// room.
			if(targetPosition.x > (Room.instance.roomData.width * Map.blockSize) - 1) targetPosition.x = (Room.instance.roomData.width * Map.blockSize) - 1;
			transform.position = targetPosition;
		}
	}

	public override void ApplyAttack() {
		if (!enabled)
        {
            Debug.Log("die roi con gi");
            return;
        }
		SoundManager.Play3dSound(gameObject, flyUpSounds, true, true);
		base.ApplyAttack();
		// The peak is 50 above the target but at least 10 above the enemy. Example: target at y 0
		// and enemy at y 5 gives a peak of 50, so velocityUp = 45 / 2 = 22.5.
		float distance = target.transform.position.y + 50;
		if(distance < transform.position.y + 10) distance = transform.position.y + 10;
		upTime = 2; 
		velocityUp = (distance - transform.position.y) / upTime;
		if(upTime < 0) upTime = 0;
		enemyMovement.SetMovingAttack(Vector2.up * velocityUp, upTime);
		enemyMovement.GetComponent<Collider2D>().enabled = false;
		GetComponent<Rigidbody2D>().gravityScale = 0;
		enemyMovement.isFlyer = true;
		animator.SetBool("flyAttack", true);

		// FlyDown runs 0.1 s after the fixed climb time.
		GameManager.instance.StartDelay(upTime + 0.1f, ()=>{
			FlyDown();
		});
	}

	void FlyDown() {
		if(!enabled)
        {
            Debug.Log("die roi con gi");
            return;
        }
		SoundManager.Play3dSound(gameObject, flyDownSounds, true, true);
		float normalY = transform.position.y;
		// The fall time is the current height divided by velocityDown, the time needed to reach y
		// = 0. For example, y 50 at speed 50 takes 1 s.
		float downTime = normalY / velocityDown;
		Vector3 targetPosition = transform.position;
		targetPosition.x = target.transform.position.x + Character.instance.GetComponent<Rigidbody2D>().velocity.x * (((transform.position.y - target.transform.position.y)/velocityDown) - 0.1f);
		if(targetPosition.x < 1) targetPosition.x = 1;
		if(targetPosition.x > (Room.instance.roomData.width * Map.blockSize) - 1) targetPosition.x = (Room.instance.roomData.width * Map.blockSize) - 1;
		// A stunned enemy just falls under gravity instead. isFlyingDown stays false and time is
		// not pinned.
		if(enemyInstance.stunning) {
			GetComponent<Rigidbody2D>().gravityScale = 1;
		}
		else {
			isFlyingDown = true;
			// Holding time at 100 keeps the base Update in the ATTACK phase for the whole fall.
			// Setting time to endTime afterwards makes the next frame call PrepareEndAttack.
			time = 100;
			transform.position = targetPosition;
			enemyMovement.SetMovingAttack(-Vector2.up * velocityDown, downTime);
			time = 100;
			GameManager.instance.StartDelay(downTime, ()=>{
				time = endTime;
				isFlyingDown = false;
			});
			
		}
	}

	public override void StartAttack(GameObject target) {
		base.StartAttack(target);
	}

	public override void EndAttack()
	{
		base.EndAttack();
	}

	public override void PrepareEndAttack()
	{
		base.PrepareEndAttack();
		animator.SetBool("flyAttack", false);
		enemyMovement.GetComponent<Collider2D>().enabled = true;
		// Restores from enemyMovement.defaultFlyer, not from this class's defaultFlyer field.
		enemyMovement.isFlyer = enemyMovement.defaultFlyer;
		GetComponent<Rigidbody2D>().gravityScale = defaultGravityScale;
	}

	//Check can attack
	public override bool IsCanAttack(Vector3 targetPos)
	{
		if(!base.IsCanAttack(targetPos)) {
			return false;
		}

		float distance = Mathf.Abs(transform.position.x - targetPos.x);
		// Only offered when the target is within 12 units horizontally.
		if(distance < 12) {
			return true;
		}

		return false;
	}

	public override void StopAttack() {
		Debug.Log("stopFlyAtk");
		enemyMovement.Stop();
		base.StopAttack();
		// Gravity is set to 1 here, not to the saved defaultGravityScale.
		GetComponent<Rigidbody2D>().gravityScale = 1;
	}

	private bool CheckOnScreen(Vector3 pos) {
		Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
		// Counts as on screen only when strictly inside the screen rectangle, so points on the
		// edge count as off screen.
		if(screenPos.x > 0 && screenPos.x < Screen.width && screenPos.y > 0 && screenPos.y < Screen.height) {
			return true;
		}
		return false;
	}
}
