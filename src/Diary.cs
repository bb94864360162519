/*
 * Animates a diary prop open and closed as the object named Character enters or leaves its
 * trigger, and opens the diary screen on interaction. Update moves the animator's isOpen flag
 * toward the trigger state and waits after each change.
 */
using UnityEngine;
using LitJson;

public class Diary : InteractiveObject
{		
	private Animator animator;
	private bool isOpen = false;
	private float delayCount = 0;
	/// <summary>
	/// Seconds to wait after each animator change before another can start. If the Character leaves
	/// during this wait, the close is applied only once the 0.94 s have run out.
	/// </summary>
	private float delayTime = 0.94f;

	protected override void Awake ()
	{
		base.Awake ();
	}

	protected override void Start ()
	{
		base.Start ();

		animator = GetComponent<Animator>();
	}

	protected override void OnTriggerEnter2D (Collider2D collider)
	{
		if (collider.name == "Character")
		{
			isOpen = true;
		}
		base.OnTriggerEnter2D (collider);
	}

	public override void OnTriggerExit2D (Collider2D collider)
	{			
		if (collider.name == "Character")
		{
			isOpen = false;
		}
		base.OnTriggerExit2D (collider);
	}

	public override void OnInteract ()
	{
		base.OnInteract ();

		GUIManager.instance.showScreen (SCREEN.Diary);
	}

	protected override void Update ()
	{
		base.Update ();

		if (delayCount > 0)
		{
			delayCount -= Time.deltaTime;
		}
		else
		{
			if (isOpen)
			{
				if (!animator.GetBool("isOpen"))
				{
					animator.SetBool("isOpen", true);

					delayCount = delayTime;
				}
			}
			else
			{
				if (animator.GetBool("isOpen"))
				{
					animator.SetBool("isOpen", false);

					delayCount = delayTime;
				}
			}
		}
	}
}
