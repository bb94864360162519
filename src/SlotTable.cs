using UnityEngine;

public class SlotTable : MonoBehaviour 
{
	public Transform linesGroup;

	float LINE_H = 30;

	void Start()
	{
		for(int i=0; i<linesGroup.childCount; i++)
		{
			// Stacks paytable lines downward, 30 units apart.
			linesGroup.GetChild(i).localPosition = Vector3.down * LINE_H * i;
		}
	}

	public TweenPosition twPosTable;
	public TweenRotation twRotArrows;
	bool hide;

	void Update()
	{
        // Each press toggles the paytable. It slides out with reverse tweens and back in with
        // forward ones.
        if(KeyManager.GetButtonDown("Interact") || (Joystick_button.instance != null && Joystick_button.instance.Joystick_action)) // Hide
		{
			hide = !hide;

			if(hide)
			{
				twPosTable.PlayReverse();
				twRotArrows.PlayReverse();
			}
			else
			{
				twPosTable.PlayForward();
				twRotArrows.PlayForward();
			}
		}
	}
}
