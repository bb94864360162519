/*
 * Interactive object that registers itself as the static instance on Awake and opens the build
 * screen when interacted with.
 */
using UnityEngine;

public class BuilderTrigger : InteractiveObject
{
	public static BuilderTrigger instance;

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	public override void OnInteract()
	{
		base.OnInteract();

		GUIManager.instance.showScreen(SCREEN.Build);
	}

	protected override void Update()
	{
		base.Update();
	}
}
