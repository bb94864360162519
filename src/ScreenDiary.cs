/*
 * Shows diary pages from ConfigManager.diaryConfig, with one tab per owner. The player's "diary"
 * entry in the inventory config gives how many pages of each owner can be read. Pages past that
 * count appear as asterisks of the same length. Inventory and Map page back and forward, and the
 * page-number label holds the current page.
 */
using UnityEngine;
using LitJson;

public class ScreenDiary : ScreenBase {
	public ListBase listTabs;
	public UILabel contentLabel;
	public UILabel signatureLabel;
	public UILabel currentPageIndex;
	public UILabel totalPage;
	
	JsonData crDiaryData;
	string[] ownerNames;
	string[] ownerKeys;
	
	public override void firstTimeInit(){
		base.firstTimeInit();
		listTabs.onToggleItem = onToggleItem_listButtons;
		listTabs.applySelectedIndex = applySelectedIndex_listButtons;

		JsonData listData = new JsonData();
		// Parallel arrays in config order, so a tab index maps straight to a diary key.
		ownerNames = new string[ConfigManager.diaryConfig.Count];
		ownerKeys = new string[ConfigManager.diaryConfig.Count];
		for (int i=0; i<ConfigManager.diaryConfig.Count; i++){
			ownerKeys[i] = ConfigManager.diaryConfig.GetKeyByIndex(i);
			ownerNames[i] = ConfigManager.diaryConfig[ownerKeys[i]]["Owner"].ToString();
		}
		listData.ToListDataFromLabels(ownerNames);
		listTabs.renderList(listData);
		
		listTabs.selectedIndex = 0;
		UpdateCurrentDiaryData(ConfigManager.diaryConfig.GetKeyByIndex(0));
		
	}
	
	protected override void OnEnable(){
		base.OnEnable();
		GUIManager.instance.selectedGUIObject = listTabs;
	}
	
	void UpdateCurrentDiaryData(string ownerKey){
		crDiaryData = ConfigManager.diaryConfig[ownerKey];
		int index = 0;
		
		totalPage.text = ""+crDiaryData["Pages"].Count;
		UpdatePageContent(index);
	}
	
	/// <summary>
	/// The index is zero-based and the label shows index+1. An owner missing from the player's
	/// diary data has every page readable. Otherwise, with a stored count of 2, pages 0 and 1 show
	/// and page 2 is masked.
	/// </summary>
	void UpdatePageContent(int index){
		if (index>=0){
			if (!ConfigManager.InventoryPlayerConfig["diary"].ContainsKey(ownerKeys[listTabs.selectedIndex])){
				contentLabel.text = crDiaryData["Pages"][index].ToString();
			}else if (index < ConfigManager.InventoryPlayerConfig["diary"][ownerKeys[listTabs.selectedIndex]].ToInt()){
				contentLabel.text = crDiaryData["Pages"][index].ToString();
			}else{
				string encrytString = string.Empty;
				for (int i=0; i<crDiaryData["Pages"][index].ToString().Length; i++){
					encrytString += "*";
				}
				contentLabel.text = encrytString;
			}
			index++;
			currentPageIndex.text = ""+index;
		}else{
			string encrytString = string.Empty;
			for (int i=0; i<crDiaryData["Pages"][0].ToString().Length; i++){
				encrytString += "*";
			}
			contentLabel.text = encrytString;
			
			currentPageIndex.text = "1";
		}
		
		signatureLabel.text = "- "+ crDiaryData["Owner"].ToString() + " -";
		// Places the signature 50 units right and 20 plus half the content label's height down.
		signatureLabel.transform.localPosition = Vector3.right * 50 + Vector3.down * (20 + contentLabel.height/2);
	}
	
	/// <summary>
	/// Works from the shown number: label "3" gives index 2 and shows zero-based page 1, labelled
	/// 2. At label "1" nothing happens.
	/// </summary>
	void PrevPage(){
		int index = int.Parse(currentPageIndex.text);
		index --;
		if (index > 0){
			SoundManager.Play3dSound(gameObject, "Sounds/SFX/GUI_SFX/UI_move");
			UpdatePageContent(index - 1);
		}
	}
	
	/// <summary>
	/// Label "3" gives index 2, and while 2 is below total minus 1, zero-based page 3, labelled 4,
	/// is shown.
	/// </summary>
	void NextPage(){
		int index = int.Parse(currentPageIndex.text);
		index --;
		if (index < int.Parse(totalPage.text) - 1){
			UpdatePageContent(index + 1);
			SoundManager.Play3dSound(gameObject, "Sounds/SFX/GUI_SFX/gui_move");
		}
	}
	
	void applySelectedIndex_listButtons(int newIndex, int oldIndex = -1){
		if (oldIndex>=0){
			listTabs.items[oldIndex].gameObject.GetComponent<TweenAlpha>().PlayReverse();
		}
		if (newIndex>=0){
			listTabs.items[newIndex].gameObject.GetComponent<TweenAlpha>().PlayForward();
			// Changing tab loads that owner's data and starts at the first page.
			UpdateCurrentDiaryData(ConfigManager.diaryConfig.GetKeyByIndex(newIndex));
		}
	}
	
	void onToggleItem_listButtons(int index, int oldIndex){
		switch (index){
		case 0:
			break;
		case 1:
			break;
		default:
			break;
		}
	}
	
	void Start () {
	
	}
	
	void Update () {
		if (KeyManager.GetButtonDown("Inventory")){
			PrevPage();
		}
		if (KeyManager.GetButtonDown("Map")){
			NextPage();
		}
	}
}
