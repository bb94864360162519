/*
 * Lays out a list of craftable items as a tree around the origin and animates it. renderPage
 * renders the items through the base list and finds the roots: items whose ingredients, ignoring
 * "Nuts" and misc types, are not in the list. It places the roots on fixed 150-unit offsets,
 * selects the first root found, and one frame later shows every item and turns arrows on. While
 * not closing, each Update places every item next to its ingredient items, draws an arrow to it,
 * and slides the list so the selected item drifts to the centre. PlayAnimClose removes the arrows,
 * pulls the items to the centre outward from the selection, then runs the given callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class ListCraftTree : ListBase
{
	/// <summary>
	/// Set from the start of the close animation until it finishes; while set, Update stops
	/// repositioning items, and clearing it stops the close loop at its next step.
	/// </summary>
	public bool closing = false;
	private bool showDelay = false;
	private System.Action OnCloseComplete;
	private float lastFrameScrollViewX = 0f;

	/// <summary>
	/// Holds the last pressed direction and is cleared only when that same key is released, so
	/// releasing an older key does not cancel a newer hold.
	/// </summary>
	public int holdDirection = 0; //0: none // 1: right, -1: left // 2: up, -2: down 
	/// <summary>
	/// Counted down with RealTime.deltaTime. A press restarts it at 0.6; each time it runs out, one
	/// HoldDirect move is made and it restarts at 0.1, so a held key repeats about ten times a
	/// second after the first 0.6 seconds.
	/// </summary>
	public float activeHoldKeyDelay = 0.5f;

	/// <summary>
	/// One arrow per target item, keyed by the item it points to; an item with several ingredients
	/// in the list keeps one arrow, placed for whichever ingredient was handled last that frame.
	/// </summary>
	private Dictionary<ListItemCraftTree, Transform> listArrow = new Dictionary<ListItemCraftTree, Transform>();

	public GameObject arrowPref;

	/// <summary>
	/// Arrows are only drawn while this is set: PlayAnimShowCards turns it on and RemoveArrows
	/// turns it off.
	/// </summary>
	private bool updateArrow = false;

	public override void firstTimeInit()
	{
		base.firstTimeInit();
		// Adds _applySelectedIndex to the base list's applySelectedIndex delegate alongside any
		// handlers already on it.
		applySelectedIndex += _applySelectedIndex;
	}

	/// <summary>
	/// Puts the arrow for a link at the midpoint of the two items and turns it along the line
	/// between them. Vector3.Angle only returns 0 to 180 degrees, so the sign comes from dif.y: a
	/// target 150 straight below gives dif (0,-150), angle 90, flipped to -90.
	/// </summary>
	void UpdateArrow(ListItemCraftTree from, ListItemCraftTree to)
	{
		if (!updateArrow) return;
		
		Transform arrow;
		if (listArrow.ContainsKey(to))
		{
			arrow = listArrow[to];
		}
		else
		{
			// First link to this target: creates the arrow under this list at unit scale and keeps
			// it for reuse and for RemoveArrows.
			GameObject goArrow = (GameObject)Instantiate(arrowPref);
			goArrow.transform.parent = transform;
			goArrow.transform.localScale = Vector3.one;
			arrow = goArrow.transform;
			listArrow.Add(to, arrow);
		}

		arrow.localPosition = (from.transform.localPosition + to.transform.localPosition) * 0.5f;

		Vector3 dif = to.transform.localPosition - from.transform.localPosition;
		float angle = Vector3.Angle(dif, Vector3.right);
		if (dif.y < 0) angle = -angle;
		arrow.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));


	}

	/// <summary>
	/// Recomputes every non-root position each frame from the current positions of its ingredient
	/// items, skipping Nuts and misc types as renderPage does. Each ingredient found in the list
	/// moves the item one step along the offset from GetAdjacentDirect, so with several ingredients
	/// present the last one wins.
	/// </summary>
	void UpdateItemsPos()
	{
		for (int i = items.Count - 1; i >= 0; i--)
		{
			string itemId = (string)items[i].data["itemId"];
			string type = (string)items[i].data["type"];
			JsonData craftingNeeded = ConfigManager.craftingConfig[type][itemId];
			ListItem rootItem = null;
			foreach (string _id in craftingNeeded.Keys)
			{
				if (_id == "Nuts") continue;
				JsonData iconData = ConfigManager.GetInvCardDataById(_id);
				if (iconData["type"].ToString() == "misc") continue;
				rootItem = GetListItemById(_id);
				if (rootItem == null) continue;
				ListItemCraftTree root = (ListItemCraftTree)rootItem;
				ListItemCraftTree item = (ListItemCraftTree)items[i];
				int newDirection;
				Vector3 dPos = root.GetAdjacentDirect(out newDirection);
				// Two ids get their own placement: GoldenSword goes on the opposite side of its
				// ingredient, and IronAxe uses the offset turned a quarter turn anticlockwise. For
				// example, dPos (150,0) gives root - (0,-150) = root + (0,150).
				if (itemId == "GoldenSword")
				{
					item.transform.localPosition = root.transform.localPosition - dPos;
				}
				else if (itemId == "IronAxe")
				{
					item.transform.localPosition = root.transform.localPosition - new Vector3(dPos.y, -dPos.x, 0);
				}
				else
				{
					item.transform.localPosition = root.transform.localPosition + dPos;
				}
				// A direct child of a root takes the direction GetAdjacentDirect reports; deeper
				// items copy their ingredient's directionIndex, so each branch keeps the direction
				// chosen at its first step.
				if (root.isRoot)
				{
					if (item.directionIndex != newDirection) {
						item.directionIndex = newDirection;
					}
				}
				else if (item.directionIndex != root.directionIndex)
				{
					((ListItemCraftTree)items[i]).directionIndex = root.directionIndex;
				}
				UpdateArrow(root, item);
			}

		}

		// Resets adjacentNumber on every item once all positions are set, so it starts from 0 next
		// frame.
		foreach (ListItemCraftTree item in items)
		{
			item.adjacentNumber = 0;
		}
	}

	/// <summary>
	/// Moves the whole list toward the negated position of the selected item, so the selection
	/// drifts to the list's origin. Lerp with deltaTime*5 closes that share of the remaining gap
	/// each frame, about 8% at 60 fps. Outside the Base room RealTime.deltaTime is used instead of
	/// Time.deltaTime.
	/// </summary>
	void UpdatePointerMovement()
	{
		if (this.items != null && this.selectedIndex >= 0)
		{
			Vector3 _desPos = new Vector3(-items[selectedIndex].transform.localPosition.x, -items[selectedIndex].transform.localPosition.y, 0);
			if (Room.instance == null || Room.instance.roomData.name != "Base")
			{
				transform.localPosition = Vector3.Lerp(transform.localPosition, _desPos, RealTime.deltaTime * 5);
			}
			else
			{
				transform.localPosition = Vector3.Lerp(transform.localPosition, _desPos, Time.deltaTime * 5);
			}
		}
	}

	protected override void Update()
	{
		base.Update();
		// Layout and centring pause while closing, so they do not undo the close tweens that pull
		// items to the centre.
		if(!closing){
			UpdateItemsPos();
			UpdatePointerMovement();
		}
		// Delete closes the tree with no callback.
		if (Input.GetKeyDown(KeyCode.Delete))
		{
			PlayAnimClose(null);
		}

		// A press makes its direction the held one and restarts the 0.6 second wait before
		// auto-repeat.
		if (KeyManager.GetButtonDown("Move Left"))
		{
			holdDirection = -1;
			activeHoldKeyDelay = 0.6f;
		}
		if (KeyManager.GetButtonDown("Move Right"))
		{
			holdDirection = 1;
			activeHoldKeyDelay = 0.6f;
		}
		if (KeyManager.GetButtonDown("Up"))
		{
			holdDirection = 2;
			activeHoldKeyDelay = 0.6f;
		}
		if (KeyManager.GetButtonDown("Down"))
		{
			holdDirection = -2;
			activeHoldKeyDelay = 0.6f;
		}

		if (KeyManager.GetButtonUp("Move Right") && holdDirection == 1)
		{
			holdDirection = 0;
		}
		if (KeyManager.GetButtonUp("Move Left") && holdDirection == -1)
		{
			holdDirection = 0;
		}
		if (KeyManager.GetButtonUp("Up") && holdDirection == 2)
		{
			holdDirection = 0;
		}
		if (KeyManager.GetButtonUp("Down") && holdDirection == -2)
		{
			holdDirection = 0;
		}

		if (activeHoldKeyDelay > 0)
		{
			activeHoldKeyDelay -= RealTime.deltaTime;
			if (activeHoldKeyDelay <= 0)
			{
				// Left and right pass (0, -1) and (0, 1) to HoldDirect, while up and down pass (1,
				// 0) and (-1, 0).
				if (holdDirection == 1) { HoldDirect(0, 1); }
				if (holdDirection == -1) { HoldDirect(0, -1); }
				if (holdDirection == 2) { HoldDirect(1, 0); }
				if (holdDirection == -2) { HoldDirect(-1, 0); }
				activeHoldKeyDelay = 0.1f;
			}
		}
	}
	/// <summary>
	/// Lifts the new selection and drops the old one, changing only depth. The old item tweens back
	/// to z 0 and gets its renderPage sort offset index*10 again. The new item is unrotated, gets
	/// sort offset 1000 to draw above the others, and tweens to z -100 over 0.3 seconds.
	/// </summary>
	void _applySelectedIndex(int newIndex, int oldIndex = -1)
	{
		if (items.Count == 0) return;
		if (oldIndex >= 0)
		{
			TweenPosition tScale = items[oldIndex].gameObject.GetOrAddComponent<TweenPosition>();
			tScale.duration = 0.3f;
			tScale.from = this.items[oldIndex].transform.localPosition;
			tScale.to = new Vector3(this.items[oldIndex].transform.localPosition.x, this.items[oldIndex].transform.localPosition.y, 0);

			tScale.ResetToBeginning();
			tScale.PlayForward();


			items[oldIndex].setSortOrderOffset(oldIndex * 10);
		}
		if (newIndex >= 0 && items.Count > newIndex)
		{

			//need to reset selected over item rotation to zero degree
			items[newIndex].transform.rotation = Quaternion.Euler(Vector3.zero);
			items[newIndex].setSortOrderOffset(1000);


			TweenPosition tScale = items[newIndex].gameObject.GetOrAddComponent<TweenPosition>();
			tScale.duration = 0.3f;
			tScale.from = this.items[newIndex].transform.localPosition;
			tScale.to = new Vector3(this.items[newIndex].transform.localPosition.x, this.items[newIndex].transform.localPosition.y, -100);

			tScale.ResetToBeginning();
			tScale.PlayForward();
		}
	}

	/// <summary>
	/// Linear search on the itemId field, returning the first match or null; an id listed twice
	/// always resolves to the earlier item.
	/// </summary>
	public ListItem GetListItemById(string itemId)
	{
		foreach (ListItem item in items)
		{
			if (item.data["itemId"].ToString() == itemId)
				return item;
		}

		return null;
	}

	/// <summary>
	/// Items are walked from the end: each is hidden until PlayAnimShowCards, named by index and
	/// label, and given sort offset 10*i. An item is a root when none of its counted ingredients is
	/// in the list. Roots get directionIndex 0, 1, 2, 3, 0, … in the order found. The first root
	/// found, which has the highest index, becomes the selection.
	/// </summary>
	public override void renderPage(JsonData pData, int updateStart = -1, int updateLength = 0)
	{
		base.renderPage(pData, updateStart, updateLength);
		List<ListItemCraftTree> rootItemList = new List<ListItemCraftTree>();
		int originSelectedIndex = -1;
		for (int i = items.Count - 1; i >= 0; i--)
		{
			items[i].setSortOrderOffset(10 * i);
			items[i].name = i.ToString() + " " + items[i].data["label"].ToString();
			((ListItemCraftTree)items[i]).ShowItem(false);

			string itemId = (string)items[i].data["itemId"];
			string type = (string)items[i].data["type"];
			JsonData craftingNeeded = ConfigManager.craftingConfig[type][itemId];
			bool isRoot = true;
			foreach (string _id in craftingNeeded.Keys)
			{
				if (_id == "Nuts") continue;
				JsonData iconData = ConfigManager.GetInvCardDataById(_id);
				if (iconData["type"].ToString() == "misc") continue;
				if (GetListItemById(_id) != null) isRoot = false;
			}
			if (isRoot)
			{
				ListItemCraftTree rootItem = (ListItemCraftTree)items[i];
				rootItem.directionIndex = rootItemList.Count % 4;
				rootItemList.Add(rootItem);
				rootItem.isRoot = true;
				if (originSelectedIndex < 0)
				{
					originSelectedIndex = i;
				}
			}
		}

		// Roots sit 150 units out: right, left, down, up, then alternately further down and up.
		// From the fifth root, deltaY = ceil((i-3)/2)+1, so i=4 sits at (0,-300), i=5 at (0,300)
		// and i=6 at (0,-450). Two ids get an extra diagonal shift of 150 on each axis.
		if (rootItemList.Count > 1)
		{
			for (int i = 0; i < rootItemList.Count; i++)
			{
				if (i == 0)
				{
					rootItemList[i].transform.localPosition = Vector3.right * 150;
				}
				else if (i == 1)
				{
					rootItemList[i].transform.localPosition = Vector3.left * 150;
				}
				else if (i == 2)
				{
					rootItemList[i].transform.localPosition = Vector3.down * 150;
				}
				else if (i == 3)
				{
					rootItemList[i].transform.localPosition = Vector3.up * 150;
				}
				else if (i >= 4)
				{
					int deltaY = Mathf.CeilToInt((i - 3) / 2f) + 1;
					Vector3 _pos = (i % 2 == 0 ? Vector3.down : Vector3.up) * 150 * deltaY; ;
					if (rootItemList[i].data["itemId"].ToString() == "SmallTransistorT25")
					{
						_pos = _pos + (Vector3.right + Vector3.up) * 150;
					}
					else if (rootItemList[i].data["itemId"].ToString() == "MicrochipM1")
					{
						_pos = _pos + (Vector3.left + Vector3.down) * 150;
					}
					rootItemList[i].transform.localPosition = _pos;
				}
			}
		}
		else if (rootItemList.Count == 1)
		{
			// A single root sits at the centre; with no root nothing is placed here.
			rootItemList[0].transform.localPosition = Vector3.zero;
		}

		// Becomes -1 when no item qualifies as a root.
		selectedIndex = originSelectedIndex;

		showDelay = true;

		// Items are revealed and arrows enabled one frame after rendering.
		AddCallbackDelayFrame(1, PlayAnimShowCards);
	}

	public void PlayAnimShowCards()
	{
		if (items == null) return;
		updateArrow = true;
		for (int i = 0; i < items.Count; i++)
		{
			((ListItemCraftTree)items[i]).ShowItem(true);
			
		}
	}

	private IEnumerator DelayAnimShowCard()
	{
		if (closing)
		{
			closing = false;
			if (showDelay)
			{
				if (OnCloseComplete != null)
					OnCloseComplete();
				OnCloseComplete = null;
				yield return false;
			}
			OnCloseComplete = null;
		}
		if (showDelay)
		{
			showDelay = false;
		}
		for (int i = 0; i < items.Count; i++)
		{
			if (closing)
			{
				yield break;
			}

			((ListItemCraftTree)items[i]).ShowItem(true);
			if (items[i].gameObject.activeSelf)
			{
				TweenPosition twnPos = items[i].GetComponent<TweenPosition>();
				twnPos.from = items[i].transform.localPosition + Vector3.up * 100;
				twnPos.to = items[i].transform.localPosition;


				twnPos.duration = 0.4f;

				twnPos.ResetToBeginning();
				twnPos.PlayForward();
				yield return new WaitForSeconds(0.02f);
			}
		}
		updateArrow = true;
	}


	/// <summary>
	/// A later call before the close ends replaces the stored callback.
	/// </summary>
	public void PlayAnimClose(System.Action onComplete)
	{
		OnCloseComplete = onComplete;
		StartCoroutine(PlayAnimCloseDelay(0.3f));

	}

	/// <summary>
	/// Pulls visible items to the centre in rings around the selection: step i tweens the items at
	/// selectedIndex-i and selectedIndex+i to x,y 0, keeping z. Each tween lasts delayTime*i/2
	/// seconds, capped at 0.2. With 0.3 the selection snaps at once, its neighbours take 0.15 and
	/// all farther items 0.2. The loop ends at the first step where both indices are out of range
	/// or have alpha 0.
	/// </summary>
	private IEnumerator PlayAnimCloseDelay(float delayTime)
	{
		// With no selection, the rings start from the first item.
		if (selectedIndex == -1) selectedIndex = 0;
		RemoveArrows();

		closing = true;
		float time = 0;
		for (int i = 0; i < items.Count; i++)
		{
			if (!closing)
			{
				yield break;
			}

			bool needBreak = true;
			for (int delta = -1; delta <= 1; delta += 2)
			{
				int index = selectedIndex + i * delta;
				if (index < 0 || index >= items.Count)
				{
					continue;
				}
				if (items[index].widget.alpha == 0)
				{
					continue;
				}

				needBreak = false;
				time = delayTime * Mathf.Abs(i * delta) / 2;
				if (time > 0.2f) time = 0.2f;
				Vector3 toPos = Vector3.zero;
				toPos.z = items[index].transform.localPosition.z;

				TweenPosition.Begin(items[index].gameObject, time, toPos);
			}
			if (needBreak) //items sau selectedIndex đã bị ẩn
			{
				break;
			}
		}
		// Waits for the last and longest tween time before finishing. Outside the Base room the
		// wait goes to GameManager's realtime delay and the coroutine ends at once; in Base it
		// uses WaitForSeconds. The callback runs only if closing is still set, and both are
		// cleared either way.
		if (Room.instance == null || Room.instance.roomData.name != "Base")
		{
			GameManager.instance.StartDelayRealtime(time, () =>
			{
				if (closing)
				{
					if (OnCloseComplete != null)
						OnCloseComplete();

				}
				OnCloseComplete = null;
				closing = false;
				return;
			});
			yield return null;
		}
		else
		{
			yield return new WaitForSeconds(time);
			if (closing)
			{
				if (OnCloseComplete != null)
					OnCloseComplete();
			}
			OnCloseComplete = null;
			closing = false;
		}
	}

	/// <summary>
	/// Turns arrow drawing off before destroying the arrows, so UpdateArrow cannot create new ones
	/// afterwards.
	/// </summary>
	private void RemoveArrows()
	{
		updateArrow = false;
		foreach(Transform t in listArrow.Values)
		{
			Destroy(t.gameObject);
		}
		listArrow.Clear();
	}
}
