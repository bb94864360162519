/*
 * A wheel button that adds upgrade level pips to the base rendering.
 */
using UnityEngine;
using LitJson;

public class UpgradeItemButton : CharWheelButton
{
	public UpgradeItemButton ()
	{
	}

	public override void OnSelect (bool selected)
	{
		base.OnSelect (selected);
	}

	public  override void firstTimeInit ()
	{ 
		base.firstTimeInit ();
	}

	public override void _render(JsonData _data)
	{
		base._render(_data);
		int maxLevel = (int)data ["levelCount"];
		int curLevel = (int)data ["level"];

		Transform LevelGroup = transform.FindChild ("LevelGroup/Grid");
		// Pips below level use the enabled sprite and those from levelCount on are hidden.
		// levelCount 3 and level 1 with 5 pips give one enabled, two disabled and two hidden.
		for(int i = 0; i < LevelGroup.childCount; i ++) {
			UISprite sprite = LevelGroup.GetChild (i).GetComponent<UISprite> ();
			sprite.spriteName = i < curLevel ? "upgrade_level_enabled" : "upgrade_level_disabled";
			bool show = i < maxLevel;
			sprite.gameObject.SetActive (show);
		}
	}
}
