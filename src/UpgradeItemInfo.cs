/*
 * An info panel for an upgrade item. It fills one slot per skill with an icon and "+level" text,
 * colored by the skill's config row. It also swaps between the health and cost groups, resetting
 * to health on enable.
 */
using System;
using UnityEngine;
using LitJson;

public class UpgradeItemInfo : MonoBehaviour
{
	/// <summary>
	/// Five row colors, indexed by a skill's config row.
	/// </summary>
	public static Color[] skillColors = new Color[] {Color.green, new Color(0, 0.8235294f, 1), new Color(0.827451f, 0.32156864f, 0.24313726f), Color.yellow, Color.magenta};

	public UISprite icon;
	public UILabel levelText;
	public UILabel healthText;
	public UILabel itemNameText;
	public UILabel costText;

	public UILabel changeText;
	public Transform healthGroup;
	public Transform costGroup;
	public Transform skillsGroup;
	public Transform upgradedIconGroup;

	void Start()
	{

	}

	void Update()
	{
		
	}

	void OnEnable()
	{
		ShowCostGroup (false);
	}

	public void UpdateSkills(JsonData skillData)
	{
		for(int i = 0; i < skillsGroup.childCount; i ++) {
			Transform skill = skillsGroup.GetChild(i); 
			// Slots past the skill count are hidden, and skills past the slot count are not shown.
			if(i >= skillData.Count) {
				skill.gameObject.SetActive (false);
				continue;
			}

			skill.gameObject.SetActive (true);
			string skillName = skillData.GetKeyByIndex (i);
			int level = (int)skillData [skillName];

			UISprite icon = skill.FindChild ("Icon").GetComponent<UISprite> ();
			icon.spriteName = "upgade_skill_icon_" + skillName;
			icon.MakePixelPerfect ();

			UILabel label = skill.FindChild ("LevelText").GetComponent<UILabel> ();
			label.text = "+" + level;

			int skillIndex = ConfigManager.upgradeSkillsConfig.GetIndexByKey (skillName);
			// The row is the config index divided by skillColumn: with 3 columns, index 4 gives
			// row 1, the second color.
			label.color = skillColors [skillIndex / FormCharacter.skillColumn];
		}
	}

	public void ShowCostGroup(bool show) {
		healthGroup.gameObject.SetActive (!show);
		costGroup.gameObject.SetActive (show);
	}
}
