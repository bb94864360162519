using UnityEngine;
using System.Collections.Generic;

public class QuestCollectionDrop : MonoBehaviour {
	/// <summary>
	/// Per-object, not static, so it gives no global access.
	/// </summary>
	public QuestCollectionDrop instance;
	/// <summary>
	/// Keyed by material name with an integer amount.
	/// </summary>
	public Dictionary<string, int> dropMaterials = new Dictionary<string, int>();

	// Use this for initialization
	void Start () {
		instance = this;
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
