/*
 * Main menu screen with Start, Options and Exit entries. On first init it builds the entries,
 * loads the base environment behind the menu and dims the camera. On each enable it hides in-game
 * UI and restores the menu selection and music. Menu toggles open the game-slot screen, open the
 * settings screen with its form focused, or quit; the highlighted entry is drawn in a larger font.
 */
using UnityEngine;
using LitJson;

public class ScreenStart : ScreenBase
{
	public UISprite backgroundDim;
	public UITexture logo;
	public ListBase listMenu;
	public UILabel labelCopyRight;
	public UILabel labelVersion;
	public static ScreenStart instance;
	bool isFirstGame;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

	public void updateFirstGameStatus(bool _isFirstGame = false)
	{
		listMenu.renderListFromLabels(
			ConfigManager.GetGUIString("ScrStart_StartGame"),
            ConfigManager.GetGUIString("ScrStart_Options"),
			ConfigManager.GetGUIString("ScrStart_ExitGame"));
	}
	
	
	public override void firstTimeInit()
	{
		base.firstTimeInit();
		
		// Anchors the dim sprite to the UI root with zero margins so it covers the whole screen.
		backgroundDim.SetAnchor(Object.FindObjectOfType<UIRoot>().gameObject, 0, 0, 0, 0);
		
		listMenu.hideItemToggle = true;
			
		listMenu.applySelectedIndex = applySelectedIndex_listMenu;
		listMenu.onToggleItem = onToggleItem_listMenu;

		updateFirstGameStatus(ConfigManager.isFirstGame);
		
		// Start Base
		GameObject baseGO = Resources.Load("Environments/Blocks/Base/Base") as GameObject;
		
		// The instantiated base is stored in GUIManager.baseTemp for other code to reach.
		GUIManager.baseTemp = Instantiate(baseGO) as GameObject;
		
		CameraController.instance.tweenTintColor.enabled = false;
		CameraController.instance.tintColor.enabled = true;
		CameraController.instance.tintColor.color = 0.25f;
		
		labelVersion.text = ConfigManager.BUILD_NUMBER_VERSION;
	}
	
	public void onToggleItem_listMenu(int index, int oldIndex)
	{
		// Switches on listMenu.toggledIndex rather than on the index argument, shifted by one when
		// isFirstGame is set.
		int realIndex = listMenu.toggledIndex + (isFirstGame ? 1 : 0);
		
		switch (realIndex)
		{
			case 0:
			    GUIManager.instance.showScreen(SCREEN.GameSlot);
				break;
			
			case 4:
				if (isFirstGame == true) {
					ConfigManager.InventoryPlayerConfig["hasSaveFile"] = true;
					ConfigManager.savePlayerInventory();
					GUIManager.instance.OnContinueGameSelected();
				} else {
					FormPopUp.show(ConfigManager.DescConfig["system"]["NewGame"].ToString(), "OK", "CANCEL", GUIManager.instance.onNewGameAnswer);
				}
				
				break;
			
			case 1:
				GUIManager.instance.showScreen(SCREEN.Setting);
				// Opening settings also gives keyboard focus to the settings form and its current
				// list.
				GUIManager.instance.selectedGUIObject = ScreenSetting.instance.formSettings.currentList;
				GUIManager.instance.selectedForm = ScreenSetting.instance.formSettings;
				break;
			
			case 2:
				Application.Quit();
				break;
		}
	}

	protected override void OnEnable ()
	{
        base.OnEnable();

        if (UIIngame.instance != null) {
            UIIngame.instance.gameObject.SetActive(false);
		}
		
		// Selection of the menu is deferred to the next frame through GUIManager.
		GUIManager.instance.selectOnNextFrameObject = listMenu;
		
		if (GUIManager.instance.listMenu.gameObject.activeSelf)
		{
			GUIManager.instance.listMenu.gameObject.SetActive(false);
		}
		
		listMenu.selectFirstIndex();
		
		SoundManager.instance.OnPlayerMoveToRoom("MainMenu");
	}
	
	protected override void OnDisable ()
	{
        base.OnDisable();

	}
	
	public void applySelectedIndex_listMenu(int newIndex, int oldIndex=-1)
	{		
		if (oldIndex >= 0)
		{
			// The highlighted entry is drawn at size 30 and the previous one goes back to 20.
			listMenu.items[oldIndex].label.fontSize = 20;
		}
		
		if (newIndex >= 0)
		{
			listMenu.items[newIndex].label.fontSize = 30;
		}
	}
}
