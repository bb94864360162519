/*
 * A save-slot entry. A filled slot shows the night number and last play date; an empty slot shows
 * an empty marker and, if listed as corrupted, a notice.
 */
using UnityEngine;
using System;
using LitJson;

public class ListItemGameSlot : ListItem {


	public UILabel nightText;
	public UILabel nightLabel;
	public UILabel dateText;
	public UILabel slotText;
	public UILabel dataCorrutedText;

	
	public override void renderToggle()
	{
		if(parent.GetComponent<ScrollableList>() != null && parent.GetComponent<ScrollableList>().hideItemToggle)
			return;

		base.renderToggle();
	}

	public override void firstTimeInit()
	{
		base.firstTimeInit();
	}

	public override void _render(JsonData _data)
	{
		// Data is assigned directly without calling the base _render.
		data = _data;

		if( data != null ){
			nightText.text = string.Empty + data["night"];
			nightLabel.gameObject.SetActive(true);

			if(data.ContainsKey("lastTimePlay")){
				string lastTimePlay = (string)data["lastTimePlay"];
				// DateTime.Parse uses the current culture and throws on text it cannot parse.
				DateTime lastTime = DateTime.Parse(lastTimePlay);
				dateText.text = GetDateDisplay(lastTime);
			}else{
				dateText.text = string.Empty;
			}
		}else{
			nightText.text = string.Empty;
			dateText.text = "(" + ConfigManager.GetGUIString("empty") + ")";
			nightLabel.gameObject.SetActive(false);
			// Corruption is looked up by slot index; this method only ever turns the notice on.
			if(ConfigManager.GameDatasCorrupted.Contains(listIndex)){
				dataCorrutedText.gameObject.SetActive(true);
				dataCorrutedText.text = (string)ConfigManager.DescConfig["settings"]["DataCorrupted"];
			}
		}
		slotText.text = ConfigManager.GetGUIString("GAME")  + " " + (listIndex + 1); // should be stuff like GAME 1, GAME 2, GAME 3 etc.
		icon.spriteName = "game_slots_bg_deselected";

		// Sets the widget's alpha to its TweenAlpha's start value; both components must be on this
		// object.
		base.gameObject.GetComponent<UIWidget>().alpha = base.gameObject.GetComponent<TweenAlpha>().from;
	}

	/// <summary>
	/// Month names come from GUI strings keyed "Month" plus 1–12. Month 3, day 5 gives key "Month3"
	/// followed by " 5, " and the year.
	/// </summary>
	private string GetDateDisplay(DateTime dateTime){

		return ConfigManager.GetGUIString("Month"+dateTime.Month) + " " + dateTime.Day + ", " + dateTime.Year;
	}

	public override void OnSelect( bool selected )
	{
		base.OnSelect( selected );
		
		if (!selected)
			return;
	}
}
