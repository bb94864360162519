/*
 * Backpack slot screen. It shows gold and used/total slots from backpackData and fills the grid's
 * slot buttons from the slots list. Selecting a slot shows its item name, and clicking a filled
 * slot twice discards it: the first click shows a prompt, the second removes the entry and
 * redraws. selectedIndex records the focused slot, and Update restores focus to it whenever
 * GUIManager's selection is empty. Technique and Escape call ShowBackpack; Dash also opens the
 * craft inventory.
 */
using UnityEngine;
using LitJson;
using System;
using System.Linq;

public class CharBagUI : GUIObject 
{

	public UILabel goldText;
	public UILabel slotText;
	public UIGrid slotsGrid;
	public ButtonBase[] slots;

	// content
	public GameObject slotsGroup;

	public Transform selectedGroup;
	public UILabel materialName;

	public UILabel discardText;

	public CustomButton btnDiscard;
	public CustomButton btnBlueprint;
	int selectedIndex;

	void Start () 
	{
		// Each button pairs a localised label with the input button that triggers it.
		btnDiscard.actionName = ConfigManager.GetGUIString("DISCARD");
		btnDiscard.buttonName = "Jump";

		btnBlueprint.actionName = ConfigManager.GetGUIString("Blueprint");
		btnBlueprint.buttonName = "Dash";
	}
	/// <summary>
	/// Wires click and select handlers for each slot and registers the escape handler.
	/// </summary>
	public override void firstTimeInit ()
	{
		base.firstTimeInit ();
		foreach(ButtonBase btn in  slots)
		{
			UIEventListener.Get(btn.gameObject).onClick = onClick_btnSlot;
			UIEventListener.Get(btn.gameObject).onSelect = onSelect_btnSlot;
		}
        
		onEscapePressed += _onEscapePressed;

	}
    
	bool _onEscapePressed() {
		GameManager.instance.ShowBackpack();
        return true;
	}

	/// <summary>
	/// Showing focuses the first slot, hiding clears the selection; both then redraw.
	/// </summary>
	public void ShowSlots(bool show)
	{
		slotsGroup.gameObject.SetActive(show);
		if (show)
		{
			GUIManager.instance.selectedGUIObject = slots[0];
		}
		else
		{
			GUIManager.instance.selectedGUIObject = null;
		}

		UpdateData();
	}

	void onPress_btnSlot(GameObject obj , bool pressed)
	{
		Debug.Log(obj + " " + pressed);
	}
	/// <summary>
	/// Deselects every other active slot and records this slot's position in slots as
	/// selectedIndex.
	/// </summary>
	void onSelect_btnSlot(GameObject obj , bool state)
	{
		if (state)
		{
			int index = 0;
			foreach(ButtonBase btn in  slots)
			{
				if (btn.gameObject.activeSelf && btn.gameObject != obj)
				{
					btn.OnSelect(false);
				}
				if (btn.gameObject == obj)
				{
					selectedIndex = index;
				}
				index ++;
			} 
			JsonData data = obj.GetComponent<ButtonBase>().data;
			// Slot data is a JSON object whose first key is the item type; empty slots hide the
			// details group.
			if (data == null)
			{
				selectedGroup.gameObject.SetActive(false);
			}
			else
			{
				selectedGroup.gameObject.SetActive(true);
				string materialType = data.GetKeyByIndex(0);
				JsonData material = ConfigManager.equipmentsConfig["misc"]["items"][materialType];
				materialName.text = ConfigManager.GetDisplayItemName (materialType) ;
			}
			// Any selection hides a pending discard prompt, so the next click starts the two-step
			// discard again.
			discardText.gameObject.SetActive(false);
		}
		else
		{
			// On deselect with nothing focused, the slot reselects itself to keep focus; if a
			// ListMenu holds focus, the backpack is shown instead.
			if (GUIManager.instance.selectedGUIObject == null)
			{
				obj.GetComponent<ButtonBase>().OnSelect(true);
				GUIManager.instance.selectedGUIObject = obj.GetComponent<GUIObject>();
			}else
		    {
				if (GUIManager.instance.selectedGUIObject.name.Contains("ListMenu")){
					GameManager.instance.ShowBackpack();
				}		
			}

		}
	}
	void onClick_btnSlot(GameObject obj)
	{
		JsonData slot = obj.GetComponent<ButtonBase> ().data;
		if (slot == null)
			return;
		string materialType = slot.GetKeyByIndex (0);
		int state = (int)slot [materialType] ["quantity"];

		if (!discardText.gameObject.activeSelf)
		{
			discardText.gameObject.SetActive(true);
			// Prompt is the quantity followed by the item name in red NGUI colour markup, ending
			// with "?".
			discardText.text = string.Empty + state + "[ff0000] " + materialName.text + "[-]?";
			TweenAlpha[] tweenAlphas = selectedGroup.GetComponentsInChildren<TweenAlpha>();
			foreach(TweenAlpha ta in tweenAlphas)
			{
				ta.ResetToBeginning();
				ta.PlayForward();	
			}
		}
		else
		{
			// Finds the slot by its JsonData object; later slots shift down one place.
			int index = ConfigManager.instance.backpackData["slots"].IndexOf(slot);
			ConfigManager.instance.backpackData["slots"].RemoveAt(index);
			selectedGroup.gameObject.SetActive(false);
			UpdateData();
			discardText.gameObject.SetActive(false);
		}

	}

	public override bool OnKeyPressed ()
	{
		return base.OnKeyPressed ();
	}
	void Update () 
	{
		// Restores focus to the last selected slot whenever focus is lost while slots are shown.
		if (slotsGroup.gameObject.activeSelf && GUIManager.instance.selectedGUIObject == null)
		{
			GUIManager.instance.selectedGUIObject = slots[selectedIndex];
		}

		if (KeyManager.GetButtonDown("Technique") && slotsGroup.activeSelf)
		{
			GameManager.instance.ShowBackpack();
		}

		if (KeyManager.GetButtonDown("Dash") && slotsGroup.activeSelf)
		{
			GameManager.instance.ShowBackpack();
			GUIManager.instance.showScreen(SCREEN.CraftInv);
			ScreenCraftInv.instance.renderMainCats();

		}
	}

	public void UpdateData(bool playAnim)
	{
		if (playAnim)
		{
			TweenNumericText numericText = goldText.GetComponent<TweenNumericText>();
			// Counts from the number currently shown in the label to the stored gold.
			numericText.from = int.Parse(goldText.text);
			numericText.to = (int)ConfigManager.instance.backpackData["gold"];
			float difference =  Mathf.Abs(numericText.to - numericText.from);
			// 0.005 seconds per unit of change, clamped to 0.1–2 seconds: 100 to 300 takes 1 s,
			// and a change of 1000 is capped at 2 s.
			numericText.duration = Mathf.Clamp(difference*0.005f,0.1f,2f);
			numericText.ResetToBeginning();
			numericText.PlayForward();
		}
		else
		{
			goldText.text = string.Empty + ConfigManager.instance.backpackData["gold"];
		}

		string slotString = string.Empty + ConfigManager.instance.backpackData["slots"].Count + "/" + ConfigManager.instance.backpackSlotCount;
		slotText.text = slotString;

		slotsGrid.Reposition();

		// Counts are always refreshed; grid contents are redrawn only while the slots are visible.
		if (!slotsGroup.activeSelf)
			return;
		JsonData slotsData = ConfigManager.instance.backpackData["slots"];
		for(int i = 0; i < slotsGrid.transform.childCount;i++)
		{
			Transform slotTrans = slotsGrid.transform.GetChild(i);

			// Children beyond backpackSlotCount are hidden; children within it but past the data
			// count are shown empty.
			if (i >= ConfigManager.instance.backpackSlotCount)
			{
				slotTrans.gameObject.SetActive(false);
				continue;
			}
			else
			{
				slotTrans.gameObject.SetActive(true);
				if (slotsData.Count > i)
				{
					UpdateSlotData(slotTrans , slotsData[i]);
					// Re-selecting the focused slot refreshes its details after the redraw.
					if (i == selectedIndex)
					{
						selectedGroup.gameObject.SetActive(true);
						onSelect_btnSlot(slotTrans.gameObject,true);
					}
				}
				else{
					UpdateSlotData(slotTrans , null);
				}

				// Runs for each active slot, so the group ends at the last active slot's x plus
				// the grid offset plus 120.
				selectedGroup.localPosition = new Vector3(slotsGrid.transform.localPosition.x + slotTrans.localPosition.x + 120,selectedGroup.localPosition.y,0);
			}
		}
	}
	public void UpdateData()
	{
		UpdateData(false);
	}

	/// <summary>
	/// Each slot needs children named "Icon" and "Label"; the icon sprite is the item type and the
	/// label shows the quantity.
	/// </summary>
	void UpdateSlotData(Transform slotTrans , JsonData slotData)
	{
		slotTrans.GetComponent<ButtonBase> ().data = slotData;
		UISprite icon = slotTrans.FindChild ("Icon").GetComponent<UISprite> ();
		UILabel label = slotTrans.FindChild ("Label").GetComponent<UILabel> ();
		if (slotData == null) {
			icon.gameObject.SetActive (false);
			label.gameObject.SetActive (false);

			
		} else {
			icon.gameObject.SetActive (true);
			label.gameObject.SetActive (true);
			string matType = slotData.GetKeyByIndex (0);
			icon.spriteName = matType;
			label.text = string.Empty + (int)slotData [matType] ["quantity"];
		}
	}
}
