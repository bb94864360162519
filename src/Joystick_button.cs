/*
 * Turns presses and clicks on on-screen buttons into actions on character1, choosing the action by
 * the GameObject's name. OnPress starts and ends jumps, starts the attack and offhand coroutines,
 * and drives left movement through hAxis. OnClick raises a flag that Joystick_action reports once.
 */
using UnityEngine;

public class Joystick_button : MonoBehaviour {

	public static Joystick_button instance;
	public Character character1;

	private bool _joystickAction;

	public float hAxis;
	public float vAxis;

	public bool Joystick_action {
		get {
			// Reading the property consumes the flag: a click makes the next read return true, and
			// later reads return false until another click.
			if (_joystickAction) {
				_joystickAction = false;
				return true;
			}
			return _joystickAction;
		}
		set {
			_joystickAction = value;
		}
	}

	// Use this for initialization
	void Start () {

		instance = this;
	}

	// Update is called once per frame
	void Update () {
	
	}

	void OnClick () {
		if(gameObject.name == "Joystick_action")
		{
			_joystickAction = true;
		}
	}



	void OnPress (bool isPressed)
	{

		if(gameObject.name == "Joystick_jump") {
			if (isPressed)
				character1.StartJump ();
			else
				character1.EndJump();
		}
		if(gameObject.name == "Joystick_attack" && isPressed)
		{
			StartCoroutine(character1.StartAttack());
		}
		if(gameObject.name == "Joystick_skill" && isPressed)
		{
			StartCoroutine(character1.offhandEquipment.StartOffhandAttack());
		}
		if(gameObject.name == "Pad_left")
		{
			// After one press hAxis is -1, so another press without a release falls to the else
			// branch and stops the move.
			if(isPressed && hAxis>-1 ) {
				character1.SetMoveLeft(true);
				hAxis-=1;
			}
			else {
				character1.SetMoveLeft(false);
				hAxis=0;
			}
		}
	}
}
