/*
 * Shows a horizontal row of cards in a scroll view. It lifts and centres the selected card, tilts
 * the others at random, and animates cards in and out. renderPage lays items out through the base
 * list and hides them, and one frame later PlayAnimShowCards drops them in one by one through a
 * coroutine. PlayAnimClose slides visible cards onto the selected one, working outward, then runs
 * a callback. The closing and showDelay flags and the stored OnCloseComplete are shared by the
 * show and close coroutines, so a show that starts mid-close ends that close. Update culls far-off
 * items and repeats left/right selection while a move key is held.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public class ListInventory : ListBase
{
	public UILabel emptyText;

	public UIScrollView scrollView;

	public GUICenterOnChild centerOnChild;

	public bool closing;

	/// <summary>
	/// Set by renderPage and cleared when the show coroutine starts; while it is set, a pending
	/// close callback is run as the show begins.
	/// </summary>
	bool showDelay;

	System.Action OnCloseComplete;

	/// <summary>
	/// Absolute scroll x from the previous frame; items are only re-culled when this value changes.
	/// </summary>
	float lastFrameScrollViewX;

	/// <summary>
	/// -1 means left is held, 1 right and 0 none; releasing a key clears this only if it matches
	/// the direction set by the last press.
	/// </summary>
	public int holdDirection;
	/// <summary>
	/// Countdown to the next repeated step; after each step it is rearmed to 0.1 s, so a held key
	/// steps about ten times a second.
	/// </summary>
	public float activeHoldKeyDelay = 0.5f;

	
	public override void firstTimeInit()
	{
		base.firstTimeInit();

		// Hooks the selection handler so the base list's selection changes tween the old and new
		// cards.
		applySelectedIndex += _applySelectedIndex;

		if (scrollView == null)
			scrollView = GetComponentInChildren<UIScrollView>();
	}

	
	protected override void Update()
	{
		base.Update();

		//To fix bugs with button still clickable
		float scrollViewX = Mathf.Abs(scrollView.transform.localPosition.x);
		// Keeps items active within two cell widths beyond either edge. Example: panel 800, cell
		// width 100, scroll x 300 gives a margin of 200, so items whose x lies strictly between
		// -300 and 900 stay active.
		float cellWidth = grid.cellWidth * 2;
		if(lastFrameScrollViewX != scrollViewX && items != null) {
			float panelWidth = (scrollView.panel.width / 2);
			for(int i = 0; i < items.Count; i++) {
				float itemPos = items[i].transform.localPosition.x;
				if(scrollViewX - panelWidth < itemPos + cellWidth && scrollViewX + panelWidth > itemPos - cellWidth)
					items[i].gameObject.SetActive(true);
				else
					items[i].gameObject.SetActive(false);
			}
		}
		
		lastFrameScrollViewX = scrollViewX; 

		//input for delete to close
		if(Input.GetKeyDown(KeyCode.Delete))
			PlayAnimClose(null);


		// A fresh press restarts the repeat timer with a longer 0.6 s first delay.
		if(KeyManager.GetButtonDown("Move Left")){
			holdDirection = -1;
			activeHoldKeyDelay = 0.6f ;
		}
		if(KeyManager.GetButtonDown("Move Right")){
			holdDirection = 1;
			activeHoldKeyDelay = 0.6f ;
		}
		if(KeyManager.GetButtonUp("Move Right") && holdDirection == 1)
			holdDirection = 0;
		if(KeyManager.GetButtonUp("Move Left") && holdDirection == -1)
			holdDirection = 0;

		if(activeHoldKeyDelay > 0){
			activeHoldKeyDelay -= RealTime.deltaTime;
			// When the countdown crosses zero it steps once in the held direction and rearms; with
			// no key held the timer still rearms but nothing moves.
			if(activeHoldKeyDelay <= 0){
				if(holdDirection == 1)
					selectNext(false);
				if(holdDirection == -1)
					selectPrev(false);
				activeHoldKeyDelay = 0.1f;
			}
		}
	}

	/// <summary>
	/// The old card tweens back to y 0 over 0.3 s, gets a new random tilt and sort offset index*10,
	/// matching its layout order. The new card is centred, straightened, drawn above the rest with
	/// offset 1000, and tweened to y 40 and z -100. An oldIndex of -1 skips the restore step.
	/// </summary>
	void _applySelectedIndex(int newIndex, int oldIndex = -1)
	{
		if(items.Count == 0)
			return;

		if(oldIndex >= 0)
		{
			TweenPosition twnPos = items[oldIndex].gameObject.GetOrAddComponent<TweenPosition>();
			twnPos.duration = 0.3f;
			twnPos.from = items[oldIndex].transform.localPosition;
			twnPos.to = new Vector3(items[oldIndex].transform.localPosition.x, 0, 0);
			twnPos.ResetToBeginning();
			twnPos.PlayForward();

			items[oldIndex].transform.rotation = Quaternion.Euler(0, 0, Random.Range(-8f, 8f));
			items[oldIndex].setSortOrderOffset(oldIndex * 10);
		}

		if(newIndex >= 0 && items.Count > newIndex)
		{
			centerOnChild.CenterOn(items[newIndex].transform);
			items[newIndex].transform.rotation = Quaternion.Euler(Vector3.zero);
			items[newIndex].setSortOrderOffset(1000);

			TweenPosition twnPos = items[newIndex].gameObject.GetOrAddComponent<TweenPosition>();
			twnPos.duration = 0.3f;
			twnPos.from = items[newIndex].transform.localPosition;
			twnPos.to = new Vector3(items[newIndex].transform.localPosition.x, 40, -100);
			twnPos.ResetToBeginning();
			twnPos.PlayForward();
		}
	}
	
	public override void renderPage(JsonData pData, int updateStart = -1 , int updateLength = 0)
	{
		// Scroll position and clip offset are reset before the base list lays items out, so the
		// new page starts from the origin.
		scrollView.transform.localPosition = Vector3.zero;
		scrollView.panel.clipOffset = Vector2.zero;

		base.renderPage(pData, updateStart, updateLength);

		for(int i = 0; i < items.Count; i ++)
		{
			// Offset 10*i draws later cards over earlier ones. Each card's data must have a
			// "label" key for its name, and alpha 0 keeps it hidden until the show animation.
			items[i].setSortOrderOffset(10 * i);
			items[i].transform.rotation = Quaternion.Euler(0, 0, Random.Range(-8f, 8f));
			items[i].name = i + " " + items[i].data["label"].ToString();
			items[i].widget.alpha = 0;
		}

		showDelay = true;
		// The show animation starts one frame later; it only tweens items that are active by then.
		AddCallbackDelayFrame(1, PlayAnimShowCards);
	}

	public void PlayAnimShowCards()
	{
		if(items == null)
			return;

		scrollView.transform.localPosition = Vector3.zero;
		scrollView.panel.clipOffset = Vector2.zero;

		for(int i = 0; i < items.Count; i ++)
		{
			items[i].widget.alpha = 0;
		}

		StartCoroutine(DelayAnimShowCard());
	}

	/// <summary>
	/// If a close is running, clearing closing makes the close coroutine stop at its next check.
	/// When the show came from renderPage, the pending close callback runs once and the coroutine
	/// yields a frame; otherwise the callback is dropped.
	/// </summary>
	IEnumerator DelayAnimShowCard()
	{
		if (closing)
		{
			closing = false;

			if (showDelay)
			{
				if (OnCloseComplete != null)
				{
					OnCloseComplete();
					OnCloseComplete = null;
				}

				yield return false;
			}

			OnCloseComplete = null;
		}

		if (showDelay)
		{
			showDelay = false;
		}

		// Each active card becomes visible and drops 100 units onto its place over 0.4 s, with the
		// next starting 0.02 s later. Inactive cards only get alpha 1 and add no delay. A close
		// started meanwhile stops the loop.
		for(int i = 0; i < items.Count; i ++)
		{
			if (closing)
				yield break;

			items[i].widget.alpha = 1;
			if(items[i].gameObject.activeSelf){
				TweenPosition twnPos = items[i].GetComponent<TweenPosition>();

				twnPos.from = items[i].transform.localPosition + Vector3.up * 100;
				twnPos.to = items[i].transform.localPosition;
				twnPos.duration = 0.4f;
				twnPos.ResetToBeginning();
				twnPos.PlayForward();

				yield return new WaitForSeconds(0.02f);
			}
		}
	}

	//only play anim when alpha is 1
	public void PlayAnimClose(System.Action onComplete) {
		// Only one callback is kept; a second call before the first finishes replaces it.
		OnCloseComplete = onComplete;
		StartCoroutine(PlayAnimCloseDelay(0.03f));
	}

	/// <summary>
	/// Step i moves the cards at selectedIndex-i and selectedIndex+i onto the selected card's x and
	/// y, each keeping its own z. The duration is delayTime*i/2, capped at 0.2: with 0.03, step 4
	/// takes 0.06 s and the cap is reached from step 14. The loop stops at the first step where
	/// both cards are out of range or hidden at alpha 0.
	/// </summary>
	IEnumerator PlayAnimCloseDelay(float delayTime) {
		// No selection is treated as the first card.
		if(selectedIndex == - 1) selectedIndex = 0;

		closing = true;

		float time = 0;
		
		for(int i = 0; i < items.Count; i ++) {		
			if(!closing)
				yield break;
			
			bool needBreak = true;

			for(int k = - 1; k <= 1; k += 2){
				int index = selectedIndex + (i * k);
				if(index < 0 || index >= items.Count)
					continue;

				if(items[index].widget.alpha == 0)
					continue;

				needBreak = false;
				Vector3 toPos = items[selectedIndex].transform.localPosition;
				toPos.z = items[index].transform.localPosition.z;

				time = delayTime * Mathf.Abs(i * k) / 2f;
				if(time > 0.2f) time = 0.2f;

				TweenPosition.Begin(items[index].gameObject, time, toPos);
			}
			
			if(needBreak)
				break;
		}
		
		// Waits for the last duration set, which is that of the farthest cards moved.
		yield return new WaitForSeconds(time);
		
		// The callback runs only if no show cancelled the close in between; the state is cleared
		// either way.
		if(closing && OnCloseComplete != null)
			OnCloseComplete ();

		OnCloseComplete = null;
		closing = false;
	}
}
