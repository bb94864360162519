using UnityEngine;
using LitJson;

public class CraftStatCompareItem : MonoBehaviour {

	public JsonData data;
	public UILabel itemLabel;
	// Use this for initialization
	void Start () {
	
	}
	
	public void RenderData()
	{
		if (data != null) {
			string name=(string)data["statId"];
			int value=(int)data["delta"];
			string text=name+" : ";
			if(value==0){
				text+=value;
			}else{
				// Positive deltas show in green with a plus sign, negative ones in red; zero is
				// left uncoloured.
				text+=value>0?"[7CFC00]+"+value+"[-]":"[FF0000]"+value+"[-]";
			}
			itemLabel.text=text;
		}
	}

	// Update is called once per frame
	void Update () {
	
	}
}
