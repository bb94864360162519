/*
 * Implements a safe that opens only while the character holds the safe password. Without the
 * password, pressing Interact at its label plays a wrong-code sound and a guide, and isShowing
 * stops a second guide from starting while one plays. With the password, the base InteractObject
 * flow runs. Finishing the interaction uses up the password, clears the game manager's pass and
 * safe room references, and drops either one item card or materials. Start reparents the safe
 * under the room's activities group and adds a map icon when room data exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class Safe : InteractObject
{
	private bool isShowing = false;
	private AudioSource interactSound;
	private List<string> itemIds = new List<string>();

	public override void Start()
	{
		transform.parent = Room.instance.activitiesGroup;
		base.Start();
		if (Room.instance.roomData != null)
		{
			GameManager.instance.CreateIconInMap(Room.instance.roomData, "Icon_Safe", transform.position);
		}
		
		displayName = ConfigManager.GetGUIString("Safe");
		interactTime = ConfigManager.activitiesConfig["Safe"]["interactTime"].ToFloat();
	}

	public override void Update()
	{
		if (!Character.instance.haveSafePassword)
		{
			// The label position is still kept in place because base.Update is skipped in this
			// branch.
			UpdateTextPosition(openLabelPos);
			// The locked response fires only for this object's open label and while the character
			// is on the ground.
			if (GetComponent<Collider2D>() != null && openLabel != null && openLabel.activeSelf && openLabel == GUIManager.instance.currentOpenLabel && Character.instance.isGrounded)
			{
				if (KeyManager.GetButtonDown("Interact") || Joystick_button.instance != null && Joystick_button.instance.Joystick_action)
				{
					SoundManager.Play3dSound(gameObject, "Sounds/SFX/Safe Lock- wrong code signal", false, true);
					if (!isShowing)
					{
						isShowing = true;
						CutSceneScreen.instance.PlayGuide(ConfigManager.DescConfig["guideObjects"]["Safe"], delegate
						{
							// Clearing the flag when the guide finishes lets the next locked press
							// show it again.
							isShowing = false;
						});
					}
				}
			}
		}
		else
		{
			base.Update();
		}
	}

	public override void OnInteractedObjerct(bool interact)
	{
		base.OnInteractedObjerct(interact);
		SoundManager.Play3dSound(gameObject, "Sounds/SFX/Safe Lock- door open", false, true);
		Debug.Log("Interacted " + name);
		// The password is used up, so another safe needs a new password pickup.
		Character.instance.haveSafePassword = false;
		GameManager.instance.crPassRoom = null;
		GameManager.instance.crSafeRoom = null;
		// Coins are (level + 1) × an int drawn from the configured range, whose upper bound
		// Random.Range excludes. For example, level 2 with range [5,10] gives 3 × 5..9, which is
		// 15..27.
		int coinCount = (GameManager.instance.room.GetComponent<Room>().roomData.level + 1) * Random.Range(ConfigManager.activitiesConfig["Safe"]["cointCount"][0].ToInt(), ConfigManager.activitiesConfig["Safe"]["cointCount"][1].ToInt());
		dropItem(coinCount);
		if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("OpenASafeForThe1stTime"))
		{
			AchievementManager.instance.UpdateAchievement("OpenASafeForThe1stTime", 1, 0);
		}
	}

	public override void OnStartInteract()
	{
		base.OnStartInteract();
		interactSound = SoundManager.Play3dSound(gameObject, "Sounds/SFX/Safe Lock- door unlock", false, true);
	}

	public override void OnStopInteract()
	{
		base.OnStopInteract();
		if (interactSound != null)
		{
			interactSound.Stop();
			// The sound's whole GameObject is destroyed, not only the AudioSource.
			Destroy(interactSound.gameObject);
		}
	}

	#region Drop item
	//! method to drop item cards
	private void dropItem(int coinCount)
	{
		itemIds.Clear();
		string equipmentSelected = ConfigManager.equipmentsConfig.GetKeyByIndex(Random.Range(0, ConfigManager.equipmentsConfig.Count));
		for (int i = 0; i < ConfigManager.equipmentsConfig.Count; i++)
		{
			string key = ConfigManager.equipmentsConfig.GetKeyByIndex(i);
			// A null result means that equipment key has nothing droppable and is left out.
			string itemId = GameManager.instance.GetDropableItemId(key);
			if (itemId != null)
			{
				itemIds.Add(itemId);
			}
		}

		// Materials worth coinCount drop only when no item is droppable; otherwise one random item
		// card drops instead.
		if (itemIds.Count == 0)
		{
			GameManager.instance.DropMaterials(gameObject.transform.position, coinCount, ConfigManager.MaterialDropRateConfig["closet"]);
		}
		else
		{
			itemIds.Shuffle();
			ScrollDrop card = GameManager.instance.CreateItemCard(itemIds[0], transform);
		}
	}
	#endregion
}
