using UnityEngine;
public class LevelEditor : MonoBehaviour {
	public int roomWidth;
	public int roomHeight;
	// Use this for initialization
	void Start () {
		// Only logs the name of every GameBlock in the scene.
		GameBlock[] assets=FindObjectsOfType<GameBlock>();
		for(int i=0;i<assets.Length;i++)
		{
			Debug.Log("loadBlockVisualPartsStatic "+assets[i].gameObject.name);
		}
	}
	// Update is called once per frame
	void Update () {
	}
}
