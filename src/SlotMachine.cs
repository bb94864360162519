/*
 * Slot machine: finishing the interaction counts toward the "SlotMachine" side quest and spawns a
 * SlotMachineUI panel that is given a reference back to this machine. Each frame, the machine
 * shows a guide when the character is within 5 units and resets its status once the panel is gone.
 */
using UnityEngine;

public class SlotMachine : InteractObject 
{
	public GameObject slotMachineUIPref;
	public GameObject slotMachineUIObj;

	public override void Start()
	{
		transform.parent = Room.instance.activitiesGroup;
		GameManager.instance.CreateIconInMap(Room.instance.roomData, "Icon_SlotMachine", transform.position);
		base.Start();
		displayName = ConfigManager.GetGUIString("SlotMachine");
		interactTime = ConfigManager.activitiesConfig["SlotMachine"]["interactTime"].ToFloat();
	}

	public override void Update()
	{
		UpdateGuide();

		base.Update();
		// Once the spawned panel has been destroyed, the interacted status is cleared so the
		// machine can be used again.
		if (slotMachineUIObj == null && isInteracted)
		{
			SetStatus(false);
		}
	}

	public override void OnInteractedObjerct(bool interact)
	{
		base.OnInteractedObjerct(interact);
		Debug.Log("Interacted " + name);
		QuestManager.instance.UpdateSideQuests("SlotMachine", "activity", 1f, string.Empty);
		slotMachineUIObj = InitSlotMachineUI();
	}

	private GameObject InitSlotMachineUI()
	{
		GameObject slotMachineUI_obj = GameObject.Instantiate(slotMachineUIPref);
		// The panel is parented under the in-game UI at its origin with unit scale.
		slotMachineUI_obj.transform.parent = UIIngame.instance.transform;
		slotMachineUI_obj.transform.localPosition = Vector3.zero;
		slotMachineUI_obj.transform.localScale = Vector3.one;

		slotMachineUI_obj.GetComponent<SlotMachineUI>().machineInstance = this;

		return slotMachineUI_obj;
	}

	private void UpdateGuide()
	{
		if (Vector3.Distance(transform.position, Character.instance.transform.position) < 5f && Buck.instance != null)
		{
			Buck.instance.ObjectGuide("SlotMachine", gameObject);
		}
	}
}
