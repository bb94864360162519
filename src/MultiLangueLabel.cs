using UnityEngine;

public class MultiLangueLabel : MonoBehaviour {
	 UILabel label;
	public string textId;
	// Use this for initialization
	void Start () {
		label = GetComponent<UILabel>();
		// Without a textId the label keeps the text set on the UILabel.
		if(textId != null)
		{
			label.text = ConfigManager.GetGUIString(textId);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
