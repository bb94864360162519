/*
 * Renders a keyboard-navigable list of ListItem objects from JSON data. The list is rendered
 * either whole or through a window of one page or a few rows. It tracks a selected index and a
 * separately toggled index, both counted over the full data. renderList stores the data and
 * reaches renderPage either directly or through goToPage/goToLine, which copy a slice into
 * pageData first. OnKeyPressed and the per-frame Update turn input into selectNext/selectPrev,
 * page or row scrolling, or neighbor steps, and each of these goes through the selectedIndex
 * setter. ToPageItemIndex and ToListItemIndex convert between full-list indices and positions in
 * items, using itemStartIndex.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using LitJson;

public class ListBase : GUIObject
{
	public bool isLineScrollable = false;
	public bool isItemToggledOnSelect=false;
	public GameObject itemContainer ;
	public GameObject bound;
	public GameObject itemPrefab ;
	public bool isPagedList=false;
	public int itemsPerPage;
	public PageDirection pageDirection = PageDirection.Vertical;
	public JsonData pageData;
	public GameObject scrollArrowPrev;
	public GameObject scrollArrowNext;
	
	public bool isLeftRightAnchored = false;
	public bool isBottomTopAnchored = false;
	public List<ListItem> items;
	public bool hideItemToggle = false;
	public bool isNavLocked = false;
	public bool isItemToggleEnabled = true;
	

	public delegate void OnToggleItem(int index, int oldIndex);
	public OnToggleItem onToggleItem;
	public delegate void OnSelectItem();
	public OnSelectItem onSelectItem;
	public ListItem toggledItem;
	/// <summary>
	/// -1 means nothing is toggled; the setter and setToggledIndexVisually keep toggledItem as the
	/// item for this list index on the current page.
	/// </summary>
	private int _toggledIndex = -1;
	public int toggledIndex {
		get { return this._toggledIndex; }
		// A non-negative value must map to an item on the rendered page, because it is looked up
		// in items. The callbacks receive the new index and the previous one.
		set { 
			int oldIndex = this._toggledIndex;

			if(toggledItem!=null){
				toggledItem.isToggled = false;
				toggledItem = null;
			}
		
			
			this._toggledIndex = value; 
			if(this._toggledIndex>=0){
				toggledItem = this.items[ToPageItemIndex(this._toggledIndex, itemStartIndex)];
				toggledItem.isToggled = true;
			}
			
			if(onToggleItem!=null) onToggleItem(this._toggledIndex, oldIndex);
			if(applyToggledIndex!=null) applyToggledIndex(this._toggledIndex, oldIndex);
		}
	}
	/// <summary>
	/// The window is inclusive: with itemStartIndex 10 and itemsPerPage 5, list indices 10 to 14
	/// count as on the page. Non-paged lists treat every index as visible.
	/// </summary>
	public bool IsListIndexInCurrentPage(int listIndex){
		if(!isPagedList) return true;
		if(listIndex<0) return false;
		
		if(listIndex>=this.itemStartIndex && listIndex<=GetItemEndIndex() ) return true;
		else return false;
	}
	
	/// <summary>
	/// A negative startIndex means the current itemStartIndex. The result is the last index in the
	/// window, inclusive: start 10 with 5 per page gives 14.
	/// </summary>
	public int GetItemEndIndex(int startIndex=-1){
		if(startIndex<0) startIndex = this.itemStartIndex;
		return startIndex + this.itemsPerPage-1;
	}
	
	/// <summary>
	/// Position of the selection inside items for paged lists, or -1 when the selected list index
	/// is off the current page.
	/// </summary>
	public int selectedPageItemIndex = -1;
	public int _selectedIndex = -1;
	public int selectedIndex{
		get {return this._selectedIndex; }
		// Example: with itemsPerPage 5 on page 0, setting 7 calls goToPage(1), which moves
		// itemStartIndex to 5. That gives selectedPageItemIndex 2, and goSelect moves onto
		// items[2].
		set {
			int oldIndex = this._selectedIndex;
			this._selectedIndex = value;
			
			if(this._selectedIndex>=0) {
				makeVisible(this._selectedIndex);
				// Paging renders the new page, which clears _selectedIndex.
				this._selectedIndex = value;
			}
			
			if(isPagedList){
				if(IsListIndexInCurrentPage(this._selectedIndex) )
					selectedPageItemIndex = ToPageItemIndex(this._selectedIndex, this.itemStartIndex);
				else selectedPageItemIndex = -1;
			}
			// Reassigning the same index leaves lastSelectedIndex unchanged, so it keeps the last
			// real change.
			if(oldIndex!=value) {
				lastSelectedIndex = oldIndex;
			}
			
			showSelect(this._selectedIndex>=0);
			
			// The count check stops the highlight move when the page holds fewer items than the
			// computed position.
			if(this._selectedIndex>=0 && goSelect!=null && this.items.Count>ToPageItemIndex(this._selectedIndex, this.itemStartIndex)){
				goSelect.transform.position = items[ToPageItemIndex(this._selectedIndex, this.itemStartIndex)].transform.position;
			}
			if(onSelectItem != null) onSelectItem();
			if(applySelectedIndex!=null) applySelectedIndex(value, oldIndex);
			
			// Runs last, so toggle callbacks see the selection and its callbacks already applied.
			if(isItemToggledOnSelect) this.toggledIndex = _selectedIndex;
		}
	}
	
	/// <summary>
	/// Negative indices pass through unchanged, so -1 keeps meaning "none". Non-paged lists, and
	/// lists with zero items per page, use list indices as item positions.
	/// </summary>
	public int ToPageItemIndex(int listItemIndex, int startIndex ){
		if(listItemIndex<0 || !isPagedList || itemsPerPage==0) return listItemIndex;
		else return (int)(listItemIndex - startIndex );
	}
	
	/// <summary>
	/// Line-scrollable lists shift the window by rows; other paged lists jump to the whole page
	/// that holds the index.
	/// </summary>
	public virtual void makeVisible(int index){
		if(isPagedList && !IsListIndexInCurrentPage(index)){
			if(isLineScrollable) goToLine(index);
			else goToPage(GetPageNumberOfListIndex(index));
		}
	}
	/// <summary>
	/// Example: with 5 per page, list index 12 gives floor(12 / 5) = page 2.
	/// </summary>
	public int GetPageNumberOfListIndex(int listIndex){
		if(!isPagedList || itemsPerPage==0) return 0;
		return Mathf.FloorToInt(listIndex/( (float) itemsPerPage));
	}

	/// <summary>
	/// Same effect as the toggledIndex setter, but only applyToggledIndex is called; onToggleItem
	/// is not.
	/// </summary>
	public void setToggledIndexVisually(int tIndex){
		int oldIndex = _toggledIndex;
		this._toggledIndex = tIndex;
		
		if(toggledItem!=null){
			toggledItem.isToggled = false;
			toggledItem = null;
		}
		
		if(_toggledIndex>=0){
			toggledItem = this.items[ToPageItemIndex(_toggledIndex, itemStartIndex)];
			toggledItem.isToggled = true;
		}

		if(applyToggledIndex!=null) applyToggledIndex(tIndex, oldIndex);
	}
	
	public UIGrid _grid;
	/// <summary>
	/// Found among the children on first access, then cached.
	/// </summary>
	public UIGrid grid{
		get { 
			if(_grid==null) {
				_grid = this.gameObject.GetComponentInChildren<UIGrid>();
			}
			return _grid; }
		set { _grid = value; }
	}
	
	public bool isNavVertical = true;
	public bool isNavHorizontal = false;
	public bool isNavGrid = false;
	public bool isNavFree = false;
	public GUIGrid _guiGrid;
	public GUIGrid guiGrid{
		get { 
			if(_guiGrid==null) {
				_guiGrid = this.gameObject.GetComponentInChildren<GUIGrid>();
			}
			return _guiGrid; }
		set { _guiGrid = value; }
	}
	
	/// <summary>
	/// Holding a horizontal key repeats the move: holdTime is the initial wait, moveDelay the gap
	/// between repeats, and holdDirect is +1 or -1.
	/// </summary>
	public bool holdKeyToContinueNavMove=false;
	float moveDelay=0;
	int holdDirect = 0;
	bool isHoldingKey = false;
	
	public int currentPageIndex = 0;
	public bool renderEmptyPages = false;
	/// <summary>
	/// Full-list index of items[0]. goToPage and goToLine set it; non-paged lists leave it at 0.
	/// </summary>
	public int itemStartIndex = 0;
	public bool useBaseToggleLabelColor = false;
	
	/// <summary>
	/// Set by renderPage when autoCenterize is on, so centering runs in the next Update.
	/// </summary>
	bool centerizeOnNextFrame = false;
	
	public int lastSelectedIndex = -1;
	public bool isShowSelectWithoutBeingFocused = true;
	
	public bool autoCenterize = false;
	
	public delegate void ProcessItemToggle(ListItem item);
	public ProcessItemToggle processItemToggle;
	

	public delegate void ApplySelectedIndex(int newIndex, int oldIndex=-1);
	public ApplySelectedIndex applySelectedIndex;
	public delegate void ApplyToggledIndex(int newIndex, int oldIndex=-1);
	public ApplyToggledIndex applyToggledIndex;
	public bool isScrollList=false;
	
	/// <summary>
	/// When nothing is selected, or focus is required but the list lacks it, the highlight is
	/// hidden and applySelectedIndex reports -1. When the highlight is shown and allowed,
	/// applySelectedIndex reports the current index. The two branches exclude each other.
	/// </summary>
	public override void showSelect(bool isShown){
		base.showSelect(isShown);
		

		if(selectedIndex<0 || (!isShowSelectWithoutBeingFocused && GUIManager.instance.selectedGUIObject!=this) ){
			if(goSelect!=null) goSelect.SetActive(false);
			
			if(applySelectedIndex!=null && _selectedIndex>=0){ 
				applySelectedIndex(-1, _selectedIndex);
			}
		}
		if(isShown && selectedIndex>=0){
			if(GUIManager.instance.selectedGUIObject==this || isShowSelectWithoutBeingFocused ){
				if(applySelectedIndex!=null) applySelectedIndex(_selectedIndex, -1);
			}
		}
	}
	
	public bool forceToSelectedItem=false;
	/// <summary>
	/// The arrows stay hidden until a paged renderPage decides whether each one applies.
	/// </summary>
	public override void firstTimeInit(){
		base.firstTimeInit();
		showSelect(false);
		if(scrollArrowNext!=null) scrollArrowNext.SetActive(false);
		if(scrollArrowPrev!=null) scrollArrowPrev.SetActive(false);
	}
	
	/// <summary>
	/// DestroyImmediate removes the item objects within this call, not at frame end. items is then
	/// null until renderPage creates a new list.
	/// </summary>
	public virtual void clearList(){
		if(items!=null){
			
			for(int i=0; i<items.Count; i++){
				GameObject.DestroyImmediate(items[i].gameObject);
			}
			items = null;
			

		}
		if(goSelect!=null){
			goSelect.SetActive(false);
		}
	}
	
	public void onClick_item(GameObject go){
	}

	/// <summary>
	/// The list only becomes ready for focus keys once it has at least one item.
	/// </summary>
	protected  override bool evaluate_isFocusKeyReady(){
		return items!=null && items.Count>0;
	}
	
	/// <summary>
	/// Returns true when the key is consumed. When isNavLocked is set, direction keys are swallowed
	/// without moving. Unhandled keys fall through to the base class.
	/// </summary>
	public override bool OnKeyPressed()
	{

		if(gameObject.activeInHierarchy){
			if(items!=null && items.Count>0){
				
				// Jump or Pause toggles the selected item, when toggling is enabled.
				if(KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause")){
					if(isItemToggleEnabled && selectedIndex>=0) {
						this.toggledIndex = selectedIndex;
						return true;
					}
				}
				
				if(isNavGrid || isNavFree) {
					
					bool isSelectStepped = false;
					
					if(selectedIndex>=0){
						
						if(KeyManager.GetButtonDown("Down")  || KeyManager.GetButtonDown("Up") || KeyManager.GetButtonDown("Move Left") || KeyManager.GetButtonDown("Move Right")){
							// The selected item finds its own neighbor, and the selection moves to
							// that neighbor's listIndex.
							GUIObject neighbor = items[ToPageItemIndex(selectedIndex, itemStartIndex)].GetCurrentNavNeighbor(true); 
							if(neighbor!=null){
								SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_move", false, true);
								ListItem itemComp = neighbor.GetComponent<ListItem>();
								selectedIndex = itemComp.listIndex;
								isSelectStepped = true;
							}
						}
					}
					
					// A direction key only turns the page or row when no neighbor step happened,
					// so pressing past a page edge moves to the next window.
					if(isPagedList && !isSelectStepped){

						if(pageDirection == PageDirection.Vertical){
							if(KeyManager.GetButtonDown("Down")){
								if(this.isNavLocked) return true;
								if(isLineScrollable) {
									if(scrollNextLine()) return true;
								}
								else if(selectNextPage()) return true;
							}
							if(KeyManager.GetButtonDown("Up")) {
								if(this.isNavLocked) return true;
								if(isLineScrollable){
									if(scrollPrevLine()) return true;
								}
								else if(selectPrevPage()) return true;
							}
						}
						if(pageDirection == PageDirection.Horizontal){
							if(KeyManager.GetButtonDown("Move Right")){
								if(this.isNavLocked) return true;
								if(isLineScrollable) {
									if(scrollNextLine()) return true;
								}
								else if(selectNextPage()) return true;
							}
							if(KeyManager.GetButtonDown("Move Left")) {
								if(this.isNavLocked) return true;
								if(isLineScrollable){
									if(scrollPrevLine()) return true;
								}
								else if(selectPrevPage()) return true;
							}
						}
					}
					
					if(isSelectStepped ) return true;
				}
				else {
					
					if(isNavVertical){
						if(KeyManager.GetButtonDown("Down")){
							if(this.isNavLocked) return true;
							if(selectNext()) return true;
						} 
						else if(KeyManager.GetButtonDown("Up")) {
							if(this.isNavLocked) return true;
							if(selectPrev()) return true;
						}
					}
					
					if(isNavHorizontal){
						if(KeyManager.GetButtonDown("Move Right")){
							if(this.isNavLocked) return true;
							// This starts a hold: after 0.6 s, Update repeats the move every 0.1 s
							// until a horizontal key is released. The hold only has an effect when
							// holdKeyToContinueNavMove is set.
							if(selectNext()) {
								isHoldingKey = true;
								holdDirect =1;
								holdTime = 0.6f;
								return true;
							}
						}
						else if(KeyManager.GetButtonDown("Move Left")){
							if(this.isNavLocked) return true;
							if(selectPrev()) {
								isHoldingKey = true;
								holdDirect =-1;
								holdTime = 0.6f;
								return true;
							}
						}
					}
				}
			}
			
		}
		
		if(base.OnKeyPressed()) return true;
		return false;
	}
	
	/// <summary>
	/// Counts down holdTime first, then moveDelay. When both run out, it repeats the step and
	/// restarts the 0.1 s gap. Uses RealTime.deltaTime.
	/// </summary>
	void UpdateHoldKeyToContinueNavMove(){
		if(holdKeyToContinueNavMove && !isNavLocked){

			if(isHoldingKey){
				if(holdTime>0) holdTime -= RealTime.deltaTime;
				else if(moveDelay>0) moveDelay -= RealTime.deltaTime;
				else {
					if(holdDirect == 1) {
						selectNext();
						moveDelay = 0.1f;
					}
					else if (holdDirect == -1) {
						selectPrev();
						moveDelay = 0.1f;
						
					}
					
				}
				if(KeyManager.GetButtonUp("Move Right") || KeyManager.GetButtonUp("Move Left")  ){
					isHoldingKey = false;
					holdDirect = 0;
				}
			}
		}
		
	}
	
	float holdTime = 0.6f;
	
	/// <summary>
	/// Inverse of ToPageItemIndex: startIndex 10 with position 3 gives 13.
	/// </summary>
	public int ToListItemIndex(int pageItemIndex, int startIndex){
		if(!isPagedList || itemsPerPage==0) return pageItemIndex;
		else return (int)(startIndex + pageItemIndex);
	}

	/// <summary>
	/// -2 means nothing is queued, because -1 is a valid value that clears the selection.
	/// </summary>
	private int queuedSelectNextFrame = -2;
	public bool isAutoSelectFirstIndex = true;
	
	/// <summary>
	/// Moves the selection down one row of grid.maxPerLine, but only while rows remain past the
	/// window. The setter's makeVisible then scrolls through goToLine. Example: start 0, 6 per
	/// page, 10 entries: 0 + 6 &lt; 10, so the move is allowed.
	/// </summary>
	public bool scrollNextLine(){
		if(itemStartIndex + itemsPerPage < data.Count){
			this.selectedIndex += (int)this.grid.maxPerLine;
			
			SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_move", false, true);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Moves up one row only if the window start can move up a full row without going below 0.
	/// </summary>
	public bool scrollPrevLine(){
		if(itemStartIndex - (int)this.grid.maxPerLine >= 0){
			this.selectedIndex -= (int)this.grid.maxPerLine;
			
			SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/gui_move", false, true);
			return true;

		}
		return false;
	}
	
	/// <summary>
	/// Moving forward selects the first item of the new page; selectPrevPage selects the last one.
	/// With isLoop set, the pages wrap around.
	/// </summary>
	public bool selectNextPage(bool isLoop=false){
		int pageCount = GetPageCount();

		if(this.currentPageIndex < pageCount-1){
			goToPage(this.currentPageIndex + 1);
			SelectFirstPageItem();
			return true;
		}
		if(isLoop) {
			goToPage(0);
			SelectFirstPageItem();
			return true;
		}
		return false;
	}
	
	public bool selectPrevPage(bool isLoop=false){
		int pageCount = GetPageCount();
		if(this.currentPageIndex > 0){
			goToPage(this.currentPageIndex - 1);
			SelectLastPageItem();
			return true;
		}
		if(isLoop) {
			goToPage(pageCount-1);
			SelectLastPageItem();
			return true;
		}
		return false;
	}
	
	public void SelectFirstPageItem(){
		this.selectedIndex = ToListItemIndex(0, itemStartIndex);
	}
	public void SelectLastPageItem(){
		// For paged lists pageData.Count equals itemsPerPage, because goToPage pads short pages
		// with null entries.
		this.selectedIndex = ToListItemIndex(this.pageData.Count -1, itemStartIndex);
	}
	
	public bool HoldDirect(int vDirect, int hDirect){
		GUIObject itemResult = items[selectedIndex].findNeighbor(vDirect, hDirect);
		if(itemResult!=null) {
			SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_move", false, true);
			ListItem itemComp = itemResult.GetComponent<ListItem>();
			selectedIndex = itemComp.listIndex;
			return true;

		}
		return false;
	}
	/// <summary>
	/// Bounded by data.Count over the full list, so stepping across a page edge makes the setter
	/// change page. A wrap through isLoop plays no sound.
	/// </summary>
	public bool selectNext(bool isLoop=false){
		if(selectedIndex < data.Count - 1) {
			selectedIndex ++;
			SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_move", false, true);
			return true;
		}
		if(isLoop) {
			selectedIndex =0;
			return true;
		}
		return false;
	}
	
	public bool selectPrev(bool isLoop=false){
		if(selectedIndex>0) {
			SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/UI_move", false, true);
			selectedIndex --;
			return true;
		}
		if(isLoop) {
			selectedIndex = (int) data.Count - 1;
			return true;
		}
		return false;
	}

	public void renderListFromLabels(params string[] labels){
		JsonData listData = new JsonData();
		listData.ToListDataFromLabels(labels);	
		renderList(listData);
	}
	
	/// <summary>
	/// Hook run on each item before it renders. The anchor flags stretch the item's widget to
	/// bound.
	/// </summary>
	public virtual void processRenderItem(ListItem item){
		if(isLeftRightAnchored){
			item.widget.leftAnchor.target = bound.transform;
			item.widget.rightAnchor.target = bound.transform;
		}
		if(isBottomTopAnchored){
			item.widget.topAnchor.target = bound.transform;
			item.widget.bottomAnchor.target = bound.transform;
		}
	}
	
	/// <summary>
	/// A non-paged list renders all the data as one page; a paged list restarts at page 0.
	/// </summary>
	public void renderList(JsonData listData){
		this.data = listData;

		if(!isPagedList) {
			renderPage(data);
		}
		else {
			goToPage(0);
		}
	}
	
	/// <summary>
	/// Example: 11 entries with 5 per page gives ceil(2.2) = 3 pages.
	/// </summary>
	public int GetPageCount(){
		if(data == null || itemsPerPage==0) return 0;
		return Mathf.CeilToInt((float) data.Count / (float)itemsPerPage);
	}
	
	public int GetItemStartIndex(int pageIndex){
		if(data == null || itemsPerPage==0) return 0;
		return itemsPerPage * pageIndex;
	}
	
	/// <summary>
	/// pData always holds itemsPerPage entries, padded with null past the end of the data, so every
	/// page builds the same number of items. If data is null and renderEmptyPages is off, pData
	/// stays null and renderPage only clears the list.
	/// </summary>
	public void goToPage(int pageIndex){
		JsonData pData = null;
		if(data!=null || renderEmptyPages)
		{
			itemStartIndex = GetItemStartIndex(pageIndex);
			pData = JsonMapper.ToObject("[]");
			for(int i=itemStartIndex; i<itemsPerPage+itemStartIndex; i++){
				if(data==null || i > data.Count-1) pData.Add(null);
				else pData.Add(data[i]);
			}
		}
		currentPageIndex = pageIndex;
		//render pData
		renderPage(pData);
	}
	
	/// <summary>
	/// When the target lies within one row of the window, the existing items are reordered with
	/// MoveSection and only the last row (scrolling down) or the first row (scrolling up) is
	/// re-rendered. Otherwise the whole window is rebuilt.
	/// </summary>
	public void goToLine(int listItemIndex){
		JsonData pData = null;
		if(data!=null )
		{
	
			//render next line (below all lines)
			bool isNextLine = listItemIndex >= itemStartIndex + itemsPerPage + grid.maxPerLine ;
			//render prev line (above all lines)
			bool isPrevLine = listItemIndex < itemStartIndex - grid.maxPerLine;
			
			//down next
			bool isScrollNext = listItemIndex >itemStartIndex;
			
			if(!isNextLine && !isPrevLine){
				if(isScrollNext){
					items = new List<ListItem> (items.MoveSection(items.Count, 0, (int)grid.maxPerLine));
				}else {
					items = new List<ListItem> (items.MoveSection(0, items.Count-(int)grid.maxPerLine, (int)grid.maxPerLine));
				}
				
				//re init item list
				
				guiGrid.listItems = items;
				
				guiGrid.Reposition();
				
			}
			// Example with 3 per line and 6 per page (2 lines). Scrolling down to 7: floor(7/3) =
			// 2, and 2 - 2 + 1 = 1 gives start 3, so 7 sits on the bottom row. Scrolling up to 2
			// gives start 0.
			itemStartIndex =  isScrollNext ? ((Mathf.FloorToInt(((float) listItemIndex )/ (float)grid.maxPerLine ) - GetLinesPerPage() + 1) * (int)grid.maxPerLine ) : (Mathf.FloorToInt(((float) listItemIndex )/ (float)grid.maxPerLine ) * (int)grid.maxPerLine );
			
			pData = JsonMapper.ToObject("[]");
			for(int i=itemStartIndex; i<GetItemEndIndex()+1; i++){
				if(i > data.Count-1) pData.Add(null);
				else pData.Add(data[i]);
			}
			//render pData
			if(!isNextLine && !isPrevLine){
				renderPage(pData, isScrollNext ? pData.Count - (int)grid.maxPerLine : 0, (int)grid.maxPerLine);
				
			}
			else {
				
				renderPage(pData, 0, pData.Count);
			}
		}
	}
	
	/// <summary>
	/// Example: 7 per page with 3 per line gives 3 lines.
	/// </summary>
	public int GetLinesPerPage(){
		return Mathf.CeilToInt( (float) itemsPerPage / (float)grid.maxPerLine );
	}
	
	/// <summary>
	/// Selection and toggle fields are cleared directly, so no callbacks fire. A full render
	/// destroys and recreates every item. With updateStart &gt;= 0, the existing items[i] in the
	/// range are reused and re-rendered; updateLength 0 means all of pData.
	/// </summary>
	public virtual void renderPage(JsonData pData, int updateStart = -1, int updateLength=0){
		
		this._toggledIndex = -1;
		this._selectedIndex = -1;
		
		pageData = pData;
		
		bool isUpdatingExistingItems = updateStart>=0;
		if(!isUpdatingExistingItems){
			clearList();
			items = new List<ListItem>();
		}
		
		if(pageData==null || itemPrefab==null) return ;
		if(itemContainer==null) itemContainer = this.grid.gameObject;
		
		if(updateStart<0) updateStart = 0;
		if(updateLength==0) updateLength = pData.Count;
		
		for(int i=updateStart, iLen = updateStart + updateLength; i < iLen; i++) {
			
			// Newly created items pass key handling and selection up to this list.
			ListItem item = (isUpdatingExistingItems) ? (items[i]) : ExtensionMethods.InstantiatePrefab<ListItem>(itemContainer, itemPrefab, true, false);
			if(!isUpdatingExistingItems) {
				item.parentList = this;
				item.isSelectParentOnSelect_ = true;
				item.isKeyHandledOnParent = true;
				if(isNavGrid || isNavFree) item.isKeyNavEnabled=true;
				items.Add(item);
				UIEventListener.Get(item.gameObject).onClick = onClick_item;
				item.parent = this;
			}
			
			item.useBaseToggleLabelColor = useBaseToggleLabelColor;
			
			// The full-list index is the position plus itemStartIndex.
			item.listIndex = ToListItemIndex(i, itemStartIndex );
			
			item.data = pageData[i];
			
			processRenderItem(item);
			
			if(item.render!=null) item.render(item.data);
		}
		
		if(guiGrid!=null){
			guiGrid.listItems = items;
		}
		
		// Free-navigation lists keep their own item positions and skip grid layout.
		if(!isNavFree) grid.Reposition();

		// Each arrow shows only when another page or row exists in its direction.
		if(scrollArrowNext!=null){
			if(data!=null && isPagedList)
			{
				if((!isLineScrollable && currentPageIndex < GetPageCount()-1) ||(isLineScrollable && itemStartIndex + itemsPerPage < data.Count) )
					scrollArrowNext.SetActive(true);
				else scrollArrowNext.SetActive(false);
			}
			else scrollArrowNext.SetActive(false);
		}
		
		if(scrollArrowPrev!=null){
			if(data!=null && isPagedList)
			{
				if((!isLineScrollable && currentPageIndex > 0) || (isLineScrollable && itemStartIndex - ( (int)grid.maxPerLine) >=0 )) 
					scrollArrowPrev.SetActive(true);
				else scrollArrowPrev.SetActive(false);
			}
			else scrollArrowPrev.SetActive(false);
		}
		
		if(autoCenterize){
			centerizeOnNextFrame = true;
		}
	}
	
	/// <summary>
	/// Before Start has run, the selection is queued and applied by the next Update.
	/// </summary>
	public void selectFirstIndex(){
		if(items==null || items.Count==0) return;
		if(!isStarted) {
			this.queuedSelectNextFrame = 0;
			return ;
		}
		
		selectedIndex = 0;
	}

	protected override void Update(){
		
		base.Update();
		
		if(queuedSelectNextFrame>-2) {
			selectedIndex = queuedSelectNextFrame;
			queuedSelectNextFrame = -2;
		}

		if(centerizeOnNextFrame){
			centerizeOnNextFrame = false;
			Utils.CenterizeToParent(itemContainer.transform);
			
			if(items.Count >0 && selectedIndex>=0 && goSelect!=null){
				goSelect.transform.position = items[ToPageItemIndex(_selectedIndex, itemStartIndex)].transform.position;
			}
		}
		
		if(isScrollList){
			UpdateScrollList();
		}
		
		UpdateHoldKeyToContinueNavMove();
	}
	
	public void SetAllItemCollliders(bool enabled){
		BoxCollider[] colliders = gameObject.GetComponentsInChildren<BoxCollider>();
		for(int i=0; i<colliders.Length; i++){
			colliders[i].enabled  = enabled;
		}
	}
	
	/// <summary>
	/// Losing focus hides the highlight unless it may show without focus. Gaining focus with no
	/// selection selects the first item when isAutoSelectFirstIndex is set.
	/// </summary>
	public override void OnSelect (bool selected)
	{
		base.OnSelect (selected);
		if(!selected && !isShowSelectWithoutBeingFocused){
			showSelect(false);
		}
		
		if(isAutoSelectFirstIndex && selected && items!=null && items.Count>0 && selectedIndex<0){
			selectFirstIndex();
		}
	}
	
	/// <summary>
	/// Slides the grid so the selected item's local position moves to the grid origin, at most 50
	/// units per frame. It jumps straight there once when forceToSelectedItem is set.
	/// </summary>
	public void UpdateScrollList(){
		if(selectedIndex>=0){
			Vector3 mpos = -items[selectedIndex].transform.localPosition;
			if(forceToSelectedItem) {
				grid.transform.localPosition = mpos;
				forceToSelectedItem = false;
			}
			else grid.transform.localPosition = Vector3.MoveTowards(grid.transform.localPosition, mpos, 50);
		}
	}
}
