/*
 * Presents a bestiary with one tab per enemy: killed enemies first with their own icons, unkilled
 * ones after as question marks. Selecting a tab drives applySelectedIndex_listButtons, which
 * animates the tabs and fills the info panel with either RenderMonsterInfo or placeholders.
 * RenderMonsterInfo lists the rooms where the enemy appears, shows its possible drops and its
 * preloaded 3D model, and turns damage, health and speed into one-to-five star ratings. Models are
 * collected once from enemyModelGroup's children and keyed by child name.
 */
using UnityEngine;
using System.Collections.Generic;

using LitJson;

public class ScreenMonsterCollection : ScreenBase
{
	public ListBase listTabs;
	public UILabel lbMonsterName;
	public UILabel lbAppearRoom;
	
	public UIGrid possibleMatGroup;
	public PossibleMaterialItem[] possibleItems;
	
	public Transform enemyModelGroup;
	/// <summary>
	/// Keyed by child GameObject name, which must equal the enemy id used by RenderMonsterInfo.
	/// </summary>
	Dictionary<string, GameObject> enemyModels = new Dictionary<string, GameObject>();
	
	/// <summary>
	/// The model now on display, hidden before another is shown.
	/// </summary>
	GameObject currentEnemyModel;
	 
	/// <summary>
	/// Each star array is indexed 0–4, so it needs at least five entries.
	/// </summary>
	public GameObject[] damageStars;
	public GameObject[] healthStars;
	public GameObject[] speedStars;
	
	public override void firstTimeInit()
	{
		base.firstTimeInit();		
		
		listTabs.onToggleItem = onToggleItem_listButtons;
		listTabs.applySelectedIndex = applySelectedIndex_listButtons;
		
		LoadEnemyModels();
	} 
	 
	void LoadEnemyModels ()
	{
		for (int i=0; i<enemyModelGroup.childCount; i++)
		{
			Transform enemy = enemyModelGroup.GetChild(i);
			// Unscaled time lets the model animations play while Time.timeScale is zero. Add
			// throws if two children share a name.
			enemy.GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
			enemyModels.Add(enemy.name, enemy.gameObject);
		}
	}
	
	protected override void OnEnable()
	{ 
		base.OnEnable();
		
		JsonData listData = new JsonData();

		// Two passes over the same enemy list place all killed enemies before all unkilled ones,
		// each group keeping the config order.
		for (int i=0; i<ConfigManager.gameProgressConfig["enemies"].Count; i++) {
			string enemyId = (string) ConfigManager.gameProgressConfig["enemies"][i];

			if (ConfigManager.InventoryPlayerConfig["KilledEnemy"].ContainsString(enemyId)) {
				JsonData itemData = new JsonData();
				itemData["enemyId"] = enemyId;
				itemData["icon"] = "enemy_"+enemyId;
				itemData["killed"] = true;
				listData.Add(itemData);
			}
		}

		for (int i=0; i<ConfigManager.gameProgressConfig["enemies"].Count; i++) {
			string enemyId = (string) ConfigManager.gameProgressConfig["enemies"][i];

			if ( ! ConfigManager.InventoryPlayerConfig["KilledEnemy"].ContainsString(enemyId) ) {
				JsonData itemData = new JsonData();
				itemData["enemyId"] = enemyId;
				itemData["icon"] = "questionmark";
				itemData["killed"] = false;
				listData.Add(itemData);
			}
		}

		listTabs.renderList(listData);
		// Tab 0 is selected on every opening, so the panel always starts with the first entry.
		listTabs.selectedIndex = 0;
		listTabs.forceToSelectedItem = true;
		

		GUIManager.instance.selectedGUIObject = listTabs;
	}
	
	void PrevPage()
	{
		SoundManager.Play3dSound(gameObject, "Sounds/SFX/GUI_SFX/UI_move");
	}
	
	void NextPage()
	{
		SoundManager.Play3dSound(gameObject, "Sounds/SFX/GUI_SFX/gui_move");
	}
	
	void applySelectedIndex_listButtons(int newIndex, int oldIndex=-1)
	{
		if (oldIndex >= 0)
		{			
			((TweenScale)listTabs.items[oldIndex].gameObject.GetComponent(typeof(TweenScale))).enabled = true;
			((TweenScale)listTabs.items[oldIndex].gameObject.GetComponent(typeof(TweenScale))).PlayReverse();
		}
		
		if (newIndex >= 0)
		{
			((TweenScale)listTabs.items[newIndex].gameObject.GetComponent(typeof(TweenScale))).enabled = true;
			((TweenScale)listTabs.items[newIndex].gameObject.GetComponent(typeof(TweenScale))).PlayForward();
			// The tab's "killed" flag decides whether the real data or the placeholders are shown.
			if ((bool) listTabs.items[newIndex].data["killed"] == true) {
				RenderMonsterInfo((string) listTabs.items[newIndex].data["enemyId"]);
			} else {
				RenderUnkilledMonsterInfo();
			}
		}
	}

	void RenderUnkilledMonsterInfo ()
	{
		lbMonsterName.text = "???";
		lbAppearRoom.text = "???";
		
		for (int i=0; i<possibleItems.Length; i++)
		{
			// Every drop slot is shown as a question mark, and all stars are hidden.
			possibleItems[i].lbMatName.text = "?";
			possibleItems[i].matSprite.spriteName = "questionmark";
			possibleItems[i].gameObject.SetActive(true);
		}
		
		possibleMatGroup.repositionNow = true;
		
		if (currentEnemyModel != null) {
			currentEnemyModel.SetActive(false);
		}
		
		for (int i=0; i<5; i++)
		{
			damageStars[i].SetActive(false);
			healthStars[i].SetActive(false);
			speedStars[i].SetActive(false);
		}
	}
	
	void RenderMonsterInfo (string monsterName)
	{
		Debug.Log("INFO " + monsterName);
		
		lbMonsterName.text = monsterName.ToUpperFirstLetterWithSpaces();
		
		JsonData enemiesData = ConfigManager.gameProgressConfig["enemies"];
		JsonData roomsData = ConfigManager.gameProgressConfig["rooms"];
		
		int monsterIndex = -1;

		
		// The enemy's position in the enemies list is the column to read in each room's array
		// below.
		for (int i=0; i<enemiesData.Count; i++) {
			if (enemiesData[i].ToString() == monsterName) {
				monsterIndex = i;
				break;
			}
		}
		
		string appearRoomsText = string.Empty;
		for (int i=0; i<10; i++) {
			string key = roomsData.GetKeyByIndex(i);

			int qty = (int) roomsData[key][monsterIndex];
			// Lists a room only if its count for this enemy is at least 3. Each name is wrapped in
			// that room's color tag from Map.instance.roomColors.
			if (qty >= 3) {
				Debug.Log(key);
				appearRoomsText += "["+Map.instance.roomColors[key]+"]" + 
									ConfigManager.GetGUIString(key) + 
									"[-]   ";
			}
		}
		
		lbAppearRoom.text = appearRoomsText;
		
		int realIndex = 0;
		
		JsonData matData = ConfigManager.MaterialDropRateConfig["enemy"][monsterName];
		
		// Non-null drop entries are packed to the front of possibleItems via realIndex. The loop
		// after this hides the unused slots.
		for (int i=0; i<matData.Count; i++)
		{
			if (matData[i] != null)
			{
				string matName = (string) matData[i];
				possibleItems[realIndex].lbMatName.text = ConfigManager.GetGUIString(matName);
				possibleItems[realIndex].matSprite.spriteName = matName;
				possibleItems[realIndex].gameObject.SetActive(true);
				realIndex++;
			}
			else
			{
				possibleItems[i].gameObject.SetActive(false);
			}
		}
		
		for (int i=realIndex; i<possibleItems.Length; i++)
		{
			possibleItems[i].gameObject.SetActive(false);
		}
		
		possibleMatGroup.repositionNow = true;
		
		if (currentEnemyModel != null) {
			currentEnemyModel.SetActive(false);
		}
		currentEnemyModel = enemyModels[monsterName];
		currentEnemyModel.SetActive(true);
		
		// Certain enemies get animator parameters set so the display pose matches their moving or
		// grounded animation.
		if (monsterName.In("TennisBall", "Clown", "WindUpFrog", "MatryoshkaMother") == true) {
			currentEnemyModel.GetComponent<Animator>().SetFloat("velocityX", 2);
		}
		if (monsterName.In("NinjaMini", "WindUpFrog") == true) {
			currentEnemyModel.GetComponent<Animator>().SetBool("isGrounded", true);
		}
		
		float damage = ConfigManager.enemiesConfig[monsterName]["damage"].ToFloat();
		float health = ConfigManager.enemiesConfig[monsterName]["health"].ToFloat();
		float speed = ConfigManager.enemiesConfig[monsterName]["speed"].ToFloat();
		
		// Each stat maps to a level and turns on that many stars. For example, damage 20 gives 3,
		// health 50 gives 4, speed 4.5 gives 4 and speed 5 gives 5.
		int damageLv = GetDamageLevel(damage);
		int healthLv = GetHealthLevel(health);
		int speedLv = GetSpeedLevel(speed);
		
		for (int i = 0; i < 5; i++)
		{
			damageStars[i].SetActive(i < damageLv);
			healthStars[i].SetActive(i < healthLv);
			speedStars[i].SetActive(i < speedLv);
		}
	}
	
	int GetDamageLevel (float value)
	{
		if (value <= 10)
			return 1;
		if (value <= 17)
			return 2;
		if (value <= 25)
			return 3;
		if (value <= 33)
			return 4;
		
		return 5;
	}
	
	int GetHealthLevel (float value)
	{
		if (value <= 15)
			return 1;
		if (value <= 30)
			return 2;
		if (value <= 45)
			return 3;
		if (value <= 60)
			return 4;
		
		return 5;
	}
	
	int GetSpeedLevel (float value)
	{
		if (value <= 1)
			return 1;
		if (value <= 2)
			return 2;
		if (value <= 3)
			return 3;
		// Strict < here, unlike the <= tests above, so exactly 5 is rated 5.
		if (value < 5)
			return 4;
		
		return 5;
	}
	
    void onToggleItem_listButtons(int index, int oldIndex)
	{
	}
	
	void Start ()
	{
	
	}
	
	void Update ()
	{
		// The Inventory and Map keys only play page sounds; no page state changes.
		if (KeyManager.GetButtonDown("Inventory"))
		{
			PrevPage();
		}
		
		if (KeyManager.GetButtonDown("Map"))
		{
			NextPage();
		}
	}
}
