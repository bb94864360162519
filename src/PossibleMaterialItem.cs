using UnityEngine;
using LitJson;

public class PossibleMaterialItem : MonoBehaviour {

	public UILabel lbMatName;
	public UISprite matSprite;
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}
}
