/*
 * A skill row that shows a level bonus coloured by the skill's position in the upgrade config,
 * plus its icon.
 */
using UnityEngine;
using LitJson;

public class ListItemSkill : ListItemSimple {

	public UISprite skillIcon;
	public UILabel levelText;



	public override void render( JsonData _data )
	{
		// Unlike the base render, null data is accepted and leaves the row unchanged.
		data = _data;

		if (data == null)
			return;

		if (levelText != null )
		{
			if(data.ContainsKey("level")){
				levelText.text = "+" + data["level"];
				// find line by skill ID
				string skillId = (string)data["skillId"];
				// The colour row is the skill's index in upgradeSkillsConfig divided by
				// FormCharacter.skillColumn; with skillColumn 3, index 7 picks colour 2.
				int indx = ExtensionMethods.GetIndexByKey(ConfigManager.upgradeSkillsConfig, skillId);
				levelText.color = UpgradeItemInfo.skillColors[indx/FormCharacter.skillColumn];
			}
		}
		
		if (skillIcon != null && data.ContainsKey("icon") )
		{
			skillIcon.spriteName = (string)data["icon"];
			skillIcon.MakePixelPerfect();
			
		}
	}



}
