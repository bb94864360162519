/*
 * Completing the interaction sets haveSafePassword, which unlocks every Safe's interaction, then
 * shows the password guide and plays the passcode sound.
 */
using UnityEngine;

public class SafePassword : InteractObject
{
	public override void Start()
	{
		transform.parent = Room.instance.activitiesGroup;
		base.Start();
		displayName = ConfigManager.GetGUIString("SafePassword");
		interactTime = ConfigManager.activitiesConfig["SafePassword"]["interactTime"].ToFloat();
	}

	public override void Update()
	{
		base.Update();
	}

	public override void OnInteractedObjerct(bool interact)
	{
		base.OnInteractedObjerct(interact);
		Character.instance.haveSafePassword = true;
		CutSceneScreen.instance.PlayGuide(ConfigManager.DescConfig["guideObjects"]["SafePassword"], null);
		SoundManager.Play3dSound(gameObject, "Sounds/SFX/passcode", false, true, 1f, false, true, 60f);
	}
}
