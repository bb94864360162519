/*
 * Kills a character who falls through the hole opened at this spot. Once the character is inside
 * the trigger, dropping 10 units below the rift locks controls and plays the fall animation.
 * Dropping 30 below calls SetDie.
 */
using UnityEngine;

public class DarkRift : MonoBehaviour
{
	private bool isInside;
	private bool isFell;

	private void Start() {
		this.transform.parent = Room.instance.activitiesGroup;
		// Centers the hole 2.5 units to the right of this object.
		Room.instance.createHole(transform.position+Vector3.right*2.5f,5);
	}

	private void Update() {
		if(this.isInside) {
			float distance = Character.instance.transform.position.y - this.transform.position.y;
			if(distance < -10 && !this.isFell)
			{
				Debug.Log("fall");
				CharController.instance.ClearInput();
				CharController.instance.IncreaseLockControllerCount();
				Character.instance.animator.SetBool("fall2",true);
				this.isFell = true;
				if(ConfigManager.achievementsData["currentAchievements"].ContainsKey("DeathByADarkRiftForThe1stTime")) AchievementManager.instance.UpdateAchievement("DeathByADarkRiftForThe1stTime",1);
			}
			if(distance < -30 && !Character.instance.died) // death
			{
				Debug.Log("die");
				Character.instance.SetDie();
			}
		}
	}

	private void OnTriggerEnter2D(Collider2D collider) {
		if(collider.name == "Character") {
			this.isInside = true;
		}
	}

	private void OnTriggerExit2D(Collider2D collider) {
		if(collider.name == "Character") {
			// Leaving through the bottom keeps isInside set, so the fall and death checks keep
			// running as the character drops.
			if(Character.instance.transform.position.y - this.transform.position.y >= 0f) {
				this.isInside = false;
			}
		}
	}
}
