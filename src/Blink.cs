/*
 * Offhand skill that teleports the player character sideways by a configured range in the
 * direction the attack started in. Use checks readiness, plays a sound, and finds a landing point
 * near the target spot with the character's standable-position search, clamped to the room bounds.
 * It then hides the character behind the in-particle effect, moves it 0.2 s later and plays the
 * out-particle effect. After a further 0.3 s the animation is shown again. AddDisappearFX raises
 * the control lock and the delayed callback in AddAppearFX lowers it, so the two must stay paired.
 */
using UnityEngine;

public class Blink : ThrowWeapon
{
	GameObject particle_Blink_in;
	GameObject particle_Blink_out;
	/// <summary>
	/// The default of 10 is replaced in Start by the "skillRange" value from the offhand config for
	/// Blink.
	/// </summary>
	float BLINK_RANGE = 10;
	/// <summary>
	/// Passed to GetStandablePosition as the radius searched around the intended landing point.
	/// </summary>
	float BLINK_RADIUS = 5;
	string[] attackSounds = new string[] {
		"Sounds/SFX/spell_ward_shoot01",
		"Sounds/SFX/spell_ward_shoot02",
		"Sounds/SFX/spell_ward_shoot03",
	};

	public override void Start () {
		type = OffhandEnum.Blink;
		base.Start ();
		BLINK_RANGE = ConfigManager.equipmentsConfig ["offhand"] ["items"] ["Blink"] ["skillRange"].ToFloat ();

		// Both effects are created once, parented to this weapon at its local origin, drawn at the
		// bullet sorting order and left inactive until a blink plays them.
		particle_Blink_in = gameObject.InstantiatePrefab (Prefabs.instance.particle_Blink_in) as GameObject;
		particle_Blink_in.transform.parent = transform;
		particle_Blink_in.transform.localPosition = Vector3.zero;
		particle_Blink_in.SetSortingOrder (GUIManager.SORTING_ORDER_BULLET);
		particle_Blink_in.SetActive (false);

		particle_Blink_out = gameObject.InstantiatePrefab (Prefabs.instance.particle_Blink_out) as GameObject;
		particle_Blink_out.transform.parent = transform;
		particle_Blink_out.transform.localPosition = Vector3.zero;
		particle_Blink_out.SetSortingOrder (GUIManager.SORTING_ORDER_BULLET);
		particle_Blink_out.SetActive (false);
		
	}

	/// <summary>
	/// Plays the out-effect and, 0.3 s later, releases the control lock taken in AddDisappearFX and
	/// shows the "Animation" child again.
	/// </summary>
	void AddAppearFX(GameObject obj){
		particle_Blink_out.SetActive (true);
		var ps = particle_Blink_out.GetComponent<ParticleSystem> ();
		ps.Play (true);
		GameManager.instance.StartDelay (0.3f, delegate {
			CharController.instance.DecreaseLockControllerCount();
			transform.FindChild("Animation").gameObject.SetActive(true);
		});
	}
	/// <summary>
	/// Locks player control by raising a counter, hides the "Animation" child and plays the
	/// in-effect; the lock stays until AddAppearFX's delayed callback runs.
	/// </summary>
	void AddDisappearFX(GameObject obj){
		CharController.instance.IncreaseLockControllerCount();
		transform.FindChild("Animation").gameObject.SetActive(false);
		particle_Blink_in.SetActive (true);
		var ps = particle_Blink_in.GetComponent<ParticleSystem> ();
		ps.Play (true);
	}
	public override void Use(Transform target)
	{
		if(!IsCanAttack()) return;
		base.Use(target);
		SoundManager.Play3dSound(gameObject, attackSounds,true, true);
		int direction = startAttackDirection;
		// Example: the character at x = 20 with range 10 and direction -1 gives a target x of 10.
		Vector3 blinkPos = Character.instance.transform.position + Vector3.right * BLINK_RANGE * direction;
		Vector3 possiblePos = Character.instance.transform.position;
		// In a room named "Ventilation", possiblePos keeps the current position, so the character
		// reappears where it stood.
		if(Room.instance.roomData.name != "Ventilation"){
			possiblePos = Character.instance.GetStandablePosition(blinkPos,2, BLINK_RADIUS);
			if(possiblePos.x <0)possiblePos.x = 0;
			if(possiblePos.y <0)possiblePos.y = 0;
			// The upper bounds are room width and height times 10; for example, width 4 caps x at
			// 40.
			if(possiblePos.x > Room.instance.roomData.width*10)possiblePos.x = Room.instance.roomData.width*10;
			if(possiblePos.y > Room.instance.roomData.height*10)possiblePos.y = Room.instance.roomData.height*10;
		}

		AddDisappearFX (Character.instance.gameObject);
		// The move waits 0.2 s so the disappear effect plays first; the closure uses possiblePos
		// as computed above.
		GameManager.instance.StartDelay (0.2f, delegate {
			Character.instance.SetStartPosition(possiblePos);
			AddAppearFX(Character.instance.gameObject);
		});
	}
	
}
