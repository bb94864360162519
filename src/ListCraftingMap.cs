/*
 * Builds a navigable map of crafting items on a grid, starting from one root item. RenderMap
 * resets all state and renders the root at the origin. RenderSection then follows the crafting
 * data left, right, top and bottom, creating each unseen item one cell away, recursing into it,
 * and joining each pair with one shared link object. Each item's cell is its offset from the root
 * divided by the cell size, recorded in mapGrid. Direction keys move the selection to a navigation
 * neighbour, and Jump or Pause toggles the selected item, which the view then centres on.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;

public class ListCraftingMap : GUIObject
{
	public delegate void OnSelectedIndexChanged();
	public delegate void OnToggledIndexChanged();

	/// <summary>
	/// Lookup by itemId that also acts as the visited set, stopping RenderSection from rendering an
	/// item twice.
	/// </summary>
	public Dictionary<string, ListItemCraftingMap> itemsWithName;
	/// <summary>
	/// Items in creation order; each item's listIndex is its position here, which selectedIndex and
	/// toggledIndex index into.
	/// </summary>
	public List<ListItemCraftingMap> items;
	/// <summary>
	/// Grid cell to item; a later item landing in the same cell replaces the earlier one.
	/// </summary>
	public Dictionary<Vector2, ListItemCraftingMap> mapGrid;
	public int _selectedIndex = -1;
	int _toggledIndex = -1;


	public UIScrollView scrollView;

	public bool isEditor;

	public OnSelectedIndexChanged onSelectedIndexChanged;
	public List<GameObject> visualCraftLinks;

	public ListItemCraftingMap toggledItem = null;
	public OnToggledIndexChanged onToggledIndexChanged;

	public GameObject itemContainer;
	public GameObject itemPrefab;
	public GameObject craftLinkPrefab;
	public GUICenterOnChild centerOnChild;
	public ListItemCraftingMap mainRootItem;

	/// <summary>
	/// Cell size in local units; neighbours are placed exactly one cell apart.
	/// </summary>
	public float itemWidth = 100;
	public float itemHeight = 100;

	public override void firstTimeInit()
	{
		base.firstTimeInit();
	}

	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Destroys all items and links and resets the lookups, selection and toggle; mapGrid is not
	/// cleared here but is replaced by RenderMap.
	/// </summary>
	public virtual void ClearList()
	{
		mainRootItem = null;
		if (items != null)
		{
			for (int i = 0; i < items.Count; i++)
			{
				Destroy(items[i].gameObject);
			}
		}
		if (visualCraftLinks != null)
		{
			for (int i = 0; i < visualCraftLinks.Count; i++)
			{
				Destroy(visualCraftLinks[i].gameObject);
			}
		}
		items = null;
		itemsWithName = null;
		visualCraftLinks = null;
		_selectedIndex = -1;
		_toggledIndex = -1;
		toggledItem = null;
		if (goSelect != null) goSelect.SetActive(false);

	}

	/// <summary>
	/// Setting shows the select marker only for a value of 0 or more and moves it onto that item,
	/// so any non-negative value must be a valid index into items. onSelectedIndexChanged fires on
	/// every set, even an unchanged one.
	/// </summary>
	public int selectedIndex
	{
		set
		{
			_selectedIndex = value;
			if (goSelect != null)
			{
				showSelect(_selectedIndex >= 0);
				if (_selectedIndex >= 0)
				{
					goSelect.transform.position = items[_selectedIndex].transform.position;
				}
			}

			if (onSelectedIndexChanged != null)
				onSelectedIndexChanged();

		}
		get
		{
			return _selectedIndex;
		}
	}

	/// <summary>
	/// Returns the item's cell relative to mainRootItem, rounded down, and also writes gridX and
	/// gridY: local x -100 with itemWidth 100 gives -1. With no main root it returns (0,0) and
	/// leaves the item untouched, which happens for the root itself because RenderMap sets
	/// mainRootItem after rendering it.
	/// </summary>
	public Vector2 GetItemGridPos(ListItemCraftingMap item)
	{
		if (mainRootItem != null)
		{
			item.gridX = Mathf.FloorToInt((item.transform.localPosition.x - mainRootItem.transform.localPosition.x) / itemWidth);
			item.gridY = Mathf.FloorToInt((item.transform.localPosition.y - mainRootItem.transform.localPosition.y) / itemHeight);
			return new Vector2(item.gridX, item.gridY);
		}
		return Vector2.zero;
	}

	/// <summary>
	/// Depth-first walk of one recipe's four neighbours. A neighbour is only rendered and walked
	/// when its id is unseen, so shared or cyclic references end the recursion. A link is added
	/// only if the neighbour has none to this item yet. With a cell of 100, a left entry of a root
	/// at (0,0) lands at (-100,0).
	/// </summary>
	void RenderSection(ListItemCraftingMap rootItem)
	{
		if (!rootItem.data.ContainsKey("crafting")) return;

		JsonData crafting = rootItem.data["crafting"];

		if (crafting.ContainsKey("left") && crafting["left"] != null)
		{
			string leftItemId = crafting["left"]["itemId"].ToString();

			ListItemCraftingMap leftItem = GetItemById(leftItemId);
			if (leftItem == null)
			{
				leftItem = RenderItem(leftItemId, rootItem.transform.localPosition + itemWidth * Vector3.left);
				RenderSection(leftItem);
			}
			if (!leftItem.visualLinks.ContainsKey(rootItem)) CreateVisualLink(rootItem, leftItem);
		}

		if (crafting.ContainsKey("right") && crafting["right"] != null)
		{
			string rightItemId = crafting["right"]["itemId"].ToString();
			ListItemCraftingMap rightItem = GetItemById(rightItemId);
			if (rightItem == null)
			{
				rightItem = RenderItem(rightItemId, rootItem.transform.localPosition + itemWidth * Vector3.right);
				RenderSection(rightItem);
			}
			if (!rightItem.visualLinks.ContainsKey(rootItem)) CreateVisualLink(rootItem, rightItem);
		}

		if (crafting.ContainsKey("top") && crafting["top"] != null)
		{
			string topItemId = crafting["top"]["itemId"].ToString();
			ListItemCraftingMap topItem = GetItemById(topItemId);
			if (topItem == null)
			{
				topItem = RenderItem(topItemId, rootItem.transform.localPosition + itemHeight * Vector3.up);
				RenderSection(topItem);
			}
			if (!topItem.visualLinks.ContainsKey(rootItem)) CreateVisualLink(rootItem, topItem);
		}

		if (crafting.ContainsKey("bottom") && crafting["bottom"] != null)
		{
			string botItemId = crafting["bottom"]["itemId"].ToString();
			ListItemCraftingMap botItem = GetItemById(botItemId);
			if (botItem == null)
			{
				botItem = RenderItem(botItemId, rootItem.transform.localPosition + itemHeight * Vector3.down);
				RenderSection(botItem);
			}
			if (!botItem.visualLinks.ContainsKey(rootItem)) CreateVisualLink(rootItem, botItem);
		}

	}

	public ListItemCraftingMap GetItemById(string itemId)
	{
		if (itemsWithName.ContainsKey(itemId))
		{
			return itemsWithName[itemId];
		}
		return null;
	}

	/// <summary>
	/// Creates and registers one item at localPos. listIndex is read before the item is appended,
	/// so it equals the item's index in items. Outside the editor, items missing from their type's
	/// craftables config are greyed, labelled ? and cannot be toggled. itemsWithName.Add throws on
	/// an existing id, which is why callers check GetItemById first.
	/// </summary>
	private ListItemCraftingMap RenderItem(string itemId, Vector3 localPos)
	{
		ListItemCraftingMap _item = itemContainer.InstantiatePrefab<ListItemCraftingMap>(itemPrefab);
		_item.name = "Item_" + itemId;
		_item.listIndex = items.Count;

		_item.parent = this;
		_item.parentList = this;


		JsonData iconData = ConfigManager.GetEquipmentConfig(itemId);
		_item.render(iconData);

		if (!isEditor && !ConfigManager.instance.CraftablesConfig[iconData["type"].ToString()].ContainsKey(itemId))
		{
			_item.background.color = Color.grey;
			_item.label.text = "?";
			_item.isToggleable = false;
		}

		_item.transform.localPosition = localPos;
		Vector2 pos = GetItemGridPos(_item);

		mapGrid[pos] = _item;

		data.Add(_item.data);
		items.Add(_item);

		itemsWithName.Add(itemId, _item);
		return _item;
	}

	/// <summary>
	/// Creates one link object and records it on both items, so either end finds it and the pair is
	/// not linked again. The link starts at the source, its sprite width is the local distance
	/// between the items (100 for neighbours at the default cell size), and it is rotated toward
	/// the target.
	/// </summary>
	private GameObject CreateVisualLink(ListItemCraftingMap sourceItem, ListItemCraftingMap targetItem)
	{
		if (visualCraftLinks == null) visualCraftLinks = new List<GameObject>();
		GameObject visualRouteGo = itemContainer.InstantiatePrefab(craftLinkPrefab);
		visualCraftLinks.Add(visualRouteGo);

		if (!sourceItem.visualLinks.ContainsKey(targetItem)) sourceItem.visualLinks.Add(targetItem, visualRouteGo);
		if (!targetItem.visualLinks.ContainsKey(sourceItem)) targetItem.visualLinks.Add(sourceItem, visualRouteGo);

		visualRouteGo.name = "Link_" + sourceItem.data["itemId"].ToString() + "_" + targetItem.data["itemId"].ToString();
		visualRouteGo.transform.position = sourceItem.transform.position;
		visualRouteGo.GetComponentInChildren<UISprite>().width =
				Mathf.RoundToInt(Vector3.Distance(sourceItem.transform.localPosition, targetItem.transform.localPosition));


		Vector3 dif = targetItem.transform.position - visualRouteGo.transform.position;
		Quaternion rotation = Quaternion.LookRotation(dif, Vector3.forward);
		visualRouteGo.transform.rotation = rotation;

		return visualRouteGo;
	}

	/// <summary>
	/// Rebuilds the map from scratch after destroying the previous one.
	/// </summary>
	public void RenderMap(string rootItemId)
	{
		ClearList();
		mapGrid = new Dictionary<Vector2, ListItemCraftingMap>();

		items = new List<ListItemCraftingMap>();
		itemsWithName = new Dictionary<string, ListItemCraftingMap>();

		data = new JsonData();

		// With no id given, the first item of the first crafting type becomes the root.
		if (rootItemId == null && ConfigManager.craftingConfig.Count > 0)
		{
			rootItemId = ConfigManager.craftingConfig[0].GetKeyByIndex(0);
		}

		ListItemCraftingMap rootItem = RenderItem(rootItemId, Vector3.zero);
		mainRootItem = rootItem;

		RenderSection(rootItem);
	}

	/// <summary>
	/// Acts only while enabled with a valid selection. A direction press moves to the current
	/// item's navigation neighbour, plays the move sound and consumes the key; with no neighbour it
	/// falls through. Jump or Pause toggles the selection if it is toggleable and not already
	/// toggled, then still falls through to the base handler.
	/// </summary>
	public override bool OnKeyPressed()
	{
		if (enabled && items != null && items.Count > 0 && selectedIndex >= 0)
		{
			#region Movements
			if (KeyManager.GetButtonDown("Down") || KeyManager.GetButtonDown("Up") || KeyManager.GetButtonDown("Move Left") || KeyManager.GetButtonDown("Move Right"))
			{
				GUIObject nextObj = items[selectedIndex].GetCurrentNavNeighbor(true);
				if (nextObj != null)
				{
					SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_move");
					ListItemCraftingMap nextNavItem = nextObj.GetComponent<ListItemCraftingMap>();
					selectedIndex = nextNavItem.listIndex;
					return true;
				}
			}
			#endregion
			#region toggling
			if (KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause"))
			{
				if (toggledIndex != selectedIndex && items[selectedIndex].isToggleable) toggledIndex = selectedIndex;
			}
			#endregion
		}
		if (base.OnKeyPressed())
			return true;

		return false;
	}

	/// <summary>
	/// Setting untoggles the previous item, toggles the new one and centres the view on it. A value
	/// of -1 centres on nothing and reassigns selectedIndex to itself, so the select marker is
	/// shown and placed again and its callback fires. onToggledIndexChanged fires on every set.
	/// </summary>
	public int toggledIndex
	{
		set
		{
			int oldValue = _toggledIndex;

			if (toggledItem != null)
			{
				toggledItem.isToggled = false;
				toggledItem = null;
			}

			_toggledIndex = value;

			if (_toggledIndex >= 0)
			{
				toggledItem = items[_toggledIndex];
				if (!toggledItem.isToggled) toggledItem.isToggled = true;
				centerOnChild.CenterOn(toggledItem.transform);
			}
			else
				centerOnChild.CenterOn(null);

			if (_toggledIndex < 0 && _selectedIndex >= 0)
			{
				selectedIndex = _selectedIndex;
			}



			if (onToggledIndexChanged != null)
				onToggledIndexChanged();
		}
		get
		{
			return _toggledIndex;
		}
	}

}
