/*
 * Shows one icon per rat hole as a selectable list on the full minimap. Each icon is placed from
 * its hole's world position plus its room offset, and a draggable group is panned so the selected
 * icon slides toward the current hole's icon. OnEnable locks the character controller and
 * registers the list as the selected GUI object; OnDisable undoes both. Confirming a selection
 * copies it into toggledIndex. The toggle handler then moves the player to that hole, records the
 * rat hole tutorial flag and closes the menu and full minimap.
 */
using UnityEngine;
using LitJson;

public class RatHoleIconList : ListBase
{
	public Transform pointerTrans;
	public int crLocalIndex;

	void Start()
	{
		// crLocalIndex is the index of the hole the player is currently at, so the list starts
		// there.
		selectedIndex = crLocalIndex;
	}

	void OnEnable()
	{
		CharController.instance.ClearInput();
		// Each enable raises the controller lock count once, and OnDisable lowers it once, so the
		// two must stay paired.
		CharController.instance.IncreaseLockControllerCount();
		GUIManager.instance.selectedGUIObject = this;
		initMenu();
		// Overrides the first-item selection made by selectFirstIndex inside initMenu, so the list
		// opens on the current hole.
		selectedIndex = crLocalIndex;
		showMenu();
		UpdateRatHolePosition(GameManager.instance.ratHoleGroup.GetComponent<RatHoleGroup>());
		// The pointer is hidden for an empty list because Update reads items[selectedIndex] only
		// while the pointer is active.
		if (items.Count > 0)
		{
			pointerTrans.gameObject.SetActive(true);
		}
		else
		{
			pointerTrans.gameObject.SetActive(false);
		}
	}

	void OnDisable()
	{
		CharController.instance.DecreaseLockControllerCount();
		GUIManager.instance.selectedGUIObject = null;
		// Resetting to -1 means nothing is toggled when the menu next opens.
		toggledIndex = -1;
	}

	public void showMenu(bool isShown = true)
	{
		gameObject.SetActive(isShown);
	}

	public void initMenu()
	{
		// The list hooks are pointed at this class's handlers before the list is rendered.
		applySelectedIndex = applySelectedIndex_listMenu;
		applyToggledIndex = applyToggledIndex_listMenu;
		onToggleItem = onToggleItem_listMenu;

		renderList(GetRatHoleList(GameManager.instance.ratHoleGroup.GetComponent<RatHoleGroup>()));
		selectFirstIndex();
	}

	public void onToggleItem_listMenu(int index, int oldIndex)
	{
		// -1 means nothing is toggled, and picking the current hole does nothing, so the menu
		// stays open without moving the player.
		if (toggledIndex == -1 || toggledIndex == crLocalIndex)
		{
			return;
		}
		GameManager.instance.ratHoleGroup.GetComponent<RatHoleGroup>().MoveToRatHole(toggledIndex);
		// save config to display tutorial icon;
		if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("UseRatHole"))
		{
			ConfigManager.InventoryPlayerConfig["guidedObjects"].Add("UseRatHole");
		}
		showMenu(false);
		GameManager.instance.showingFillMiniMap = false;
		GameManager.instance.UpdateShowingFullMiniMap();
	}

	public void applyToggledIndex_listMenu(int newIndex, int oldIndex = -1)
	{
		if (oldIndex >= 0)
		{
			items[oldIndex].transform.localScale = Vector3.one;
		}
		// The newly toggled icon is enlarged 1.5x only if it has a UIToggle child, and the
		// previous one is reset to normal size.
		if (newIndex >= 0 && items[newIndex].GetComponentInChildren<UIToggle>() != null)
		{
			items[newIndex].transform.localScale = Vector3.one * 1.5f;
		}
	}

	public void applySelectedIndex_listMenu(int newIndex, int oldIndex = -1)
	{
		// Skipping the toggled index keeps a selection change from shrinking the toggled icon.
		if (oldIndex >= 0 && oldIndex != toggledIndex && items.Count > 0)
		{
			items[oldIndex].transform.localScale = Vector3.one;
		}
		if (newIndex >= 0 && newIndex != toggledIndex && items.Count > 0)
		{
			items[newIndex].transform.localScale = Vector3.one * 1.5f;
		}
	}

	public JsonData GetRatHoleList(RatHoleGroup ratHoleGroup)
	{
		// Entries are empty because only the count matters, giving one list item per hole; three
		// holes give a three-element array.
		JsonData ratHoleList = JsonMapper.ToObject("[]");
		for (int i = 0; i < ratHoleGroup.listRatHole.Count; i++)
		{
			JsonData iconData = new JsonData();
			ratHoleList.Add(iconData);
		}

		return ratHoleList;
	}

	public void UpdateRatHolePosition(RatHoleGroup ratHoleGroup)
	{
		if (ratHoleGroup.listRatHole.Count > 0)
		{
			for (int i = 0; i < ratHoleGroup.listRatHole.Count; i++)
			{
				// For example, a hole at (2,1,0) in room (3,0) with blockSize 10 gives an icon at
				// (32,1,0). items needs at least as many entries as listRatHole.
				items[i].transform.localPosition = ratHoleGroup.listRatHole[i].transform.position + new Vector3(ratHoleGroup.listRatHole[i].roomData.posX, ratHoleGroup.listRatHole[i].roomData.posY, 0) * Map.blockSize;
			}
		}
	}

	void Update()
	{
		UpdateRatHolePosition(GameManager.instance.ratHoleGroup.GetComponent<RatHoleGroup>());
		if (pointerTrans.gameObject.activeSelf)
		{
			pointerTrans.position = items[selectedIndex].transform.position;
		}

		if (selectedIndex >= 0)
		{
			Vector3 crPosition = items[crLocalIndex].transform.localPosition;
			// Pans so the selected icon lands where the current hole's icon sits, covering 5 ×
			// deltaTime of the remaining distance each frame.
			GUIManager.instance.draggableGroup.localPosition = Vector3.Slerp(GUIManager.instance.draggableGroup.localPosition,
				-items[selectedIndex].transform.localPosition + crPosition, 5f * RealTime.deltaTime);
		}
	}

	public override bool OnKeyPressed()
	{
		if (KeyManager.GetButtonDown("Technique") || Input.GetKeyDown(KeyCode.Escape) || KeyManager.GetButtonDown("Pause"))
		{
			GameManager.instance.showingFillMiniMap = false;
			GameManager.instance.UpdateShowingFullMiniMap();
			showMenu(false);
			return true;
		}
		else if (
		KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause")
		)
		{
			if (selectedIndex >= 0)
			{
				// Jump confirms by copying the highlighted index into toggledIndex.
				toggledIndex = selectedIndex;
			}
			return true;
		}
		else if (
		KeyManager.GetButtonDown("Interact")
		)
		{
			// Interact flips the visibility of the full minimap's icon board.
			GameManager.instance.fullMiniMapGroup.GetComponent<MiniMapLarge>().IconBoard.SetActive(!GameManager.instance.fullMiniMapGroup.GetComponent<MiniMapLarge>().IconBoard.activeSelf);
			return true;
		}
		// Other keys go to base navigation, and every path returns true.
		base.OnKeyPressed();
		return true;
	}
}
