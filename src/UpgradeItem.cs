using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using LitJson;

/// <summary>
/// Shows one upgrade's unlock state: each requirement key's dots light up when the player's upgrade
/// level meets it, and the icon turns active only when all of them do.
/// </summary>
public class UpgradeItem : MonoBehaviour {
	public UILabel[] requirementLevels;
	public UILabel displayLabel;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void SetStatus(bool pass){
		displayLabel.gameObject.SetActive(pass);
	}

	public void UpdateRequirement(JsonData requirement){
		bool allRequirementPassed = true;
		IDictionary dictReqs = (IDictionary)requirement;
		
		foreach(string key in dictReqs.Keys) {
			int req = (int)requirement[key];
			int level = GameData.instance.GetUpgradeLevel(key);
			
			bool pass = (req <= level);
			
			allRequirementPassed = allRequirementPassed && pass;

			// Each key needs a child of the same name. For example, {fire: 2, ice: 1} with levels
			// 3 and 0 gives fire "dot2", ice "dot1" and a locked icon; an empty object gives an
			// active icon.
			UpdateDotSprite(transform.FindChild(key),pass);
		}

		transform.FindChild("Sprite").GetComponent<UISprite>().spriteName =  allRequirementPassed ? "skill_active" : "skill_locked" ;
	}

	void UpdateDotSprite(Transform transform, bool pass){
		UISprite[] dots = transform.GetComponentsInChildren<UISprite>();
		foreach(UISprite dot in dots) {
			dot.spriteName =  pass ? "dot2" : "dot1" ;
		}
	}
}
