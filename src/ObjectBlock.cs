/*
 * Loads a block prefab from Resources, instantiates it and attaches an ObjectBlock that records
 * the block id and its room's name. fetchData then fills width and height from the ConfigManager
 * logic table. Either factory logs an error and returns null when the asset path doesn't resolve.
 */
using UnityEngine;
using LitJson;

public class ObjectBlock : MonoBehaviour {
	public string roomId;
	public string blockThemeType;
	public int width;
	public int height;
	public string blockId;
	public int [] cellPosition= new int[]{-1,-1};

	void Start () {
	    
	}
	
	void Update () {
	    
	}

	public static ObjectBlock getForegroundBlockById (string id, RoomData roomData) {
		GameObject blockPrefab = null;
		string path = "Environments/BlockForeground/" + id;
		Object myBlockAsset = Resources.Load(path);
		if (myBlockAsset == null) {
			Debug.LogError("getBlockById:: NULL block " + id);
			return null;
		}
		blockPrefab = (GameObject)Instantiate(myBlockAsset);
		ObjectBlock objectBlock = blockPrefab.AddComponent<ObjectBlock>();
		objectBlock.blockId = id;
		objectBlock.roomId = roomData.name;

		objectBlock.fetchData();
		return objectBlock;

	}

	/// <summary>
	/// A logical block loads from the logic folder plus id, or the test folder when testingMap is
	/// set. Otherwise the path is room folder + childPath + id, so id "A" in room "Lab" with no
	/// childPath gives "Environments/Blocks/Lab/A".
	/// </summary>
	public static ObjectBlock getBlockById (string id, RoomData roomData, bool isLogical = false, string childPath = "") {
		GameObject blockPrefab = null;
		string lilPath = CheatManager.testingMap? "Environments/BlockLogicTest/":"Environments/BlockLogic/";
		string path = (isLogical ? lilPath : "Environments/Blocks/" + roomData.name + "/" + childPath)+id;
		Object myBlockAsset = Resources.Load(path);
		if (myBlockAsset == null) {
			Debug.LogError("getBlockById:: NULL block " + id + " at path : " + path);
			return null;
		}
		blockPrefab = (GameObject)Instantiate(myBlockAsset);
		ObjectBlock objectBlock = blockPrefab.AddComponent<ObjectBlock>();
		objectBlock.blockId = id;
		objectBlock.roomId = roomData.name;

		objectBlock.fetchData();
		return objectBlock;
	}

	// after this, blockData will be in object
	public void fetchData() {
		if (blockId == null){
			return;
		}
		JsonData block = null;
		if(ConfigManager.ObjectBlockConfigLogic.ContainsKey(blockId)){
			block = ConfigManager.ObjectBlockConfigLogic[blockId];
		}
		if (block != null) {
			width = (int) block["width"];
			height = (int) block["height"];
		}

	}
}
