using UnityEngine;

/// <summary>
/// The "game" scene's manager objects, as the scene holds them: only the references that their
/// Awake and Start read. Objects are built inactive, given their references, then activated, so
/// that Awake sees them as Unity's loaded scene does. ConfigManager comes first: every Start reads
/// the configs it loads.
/// </summary>
public static class GameScene
{
	public static void Build()
	{
		GameObject configObject = new GameObject("ConfigManager");
		configObject.SetActive(false);
		configObject.AddComponent<ConfigManager>();

		GameObject managerObject = new GameObject("GameManager");
		managerObject.SetActive(false);
		GameManager gameManager = managerObject.AddComponent<GameManager>();
		gameManager.questManager = managerObject.AddComponent<QuestManager>();
		gameManager.questManager.enabled = false;
		gameManager.constructionManager = managerObject.AddComponent<ConstructionManager>();
		gameManager.constructionManager.enabled = false;

		GameObject steamManagerPref = StandIn.NewPrefab("SteamManager");
		steamManagerPref.AddComponent<SteamManager>();
		gameManager.steamManagerPref = steamManagerPref;

		GameObject ingameObject = new GameObject("UIIngame");
		ingameObject.SetActive(false);
		UIIngame ingame = ingameObject.AddComponent<UIIngame>();
		ingame.goldLabel = NewChild(ingameObject, "Gold").AddComponent<UILabel>();
		ingame.goldLabel.text = "0";
		ingame.goldLabelPlus = NewChild(ingameObject, "GoldPlus").AddComponent<UILabel>();
		ingame.navMapControllerGroup = NewChild(ingameObject, "NavMapController");
		ingame.navMapKeyBoardGroup = NewChild(ingameObject, "NavMapKeyBoard");
		gameManager.uIIngame = ingame;

		GameObject keyManagerObject = new GameObject("KeyManager");
		keyManagerObject.SetActive(false);
		keyManagerObject.AddComponent<KeyManager>();
		keyManagerObject.AddComponent<KeyMap>();

		configObject.SetActive(true);
		managerObject.SetActive(true);
		ingameObject.SetActive(true);
		keyManagerObject.SetActive(true);
	}

	static GameObject NewChild(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}
}
