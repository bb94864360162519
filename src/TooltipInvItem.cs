/*
 * Adds a main stat, named through DescConfig stats, and an optional stat list to the base tooltip.
 */
using UnityEngine;
using LitJson;

public class TooltipInvItem : TooltipBase {

	public UILabel labelDamageValue;
	public UILabel labelDamageLabel;
	public ListBase listStats;

	public override void ProcessData ()
	{
		base.ProcessData ();

		if (data.ContainsKey("mainStatName"))
		{
			// mainStatValue must be present whenever mainStatName is.
			labelDamageLabel.text = ConfigManager.DescConfig["stats"][data["mainStatName"].ToString()].ToString();
			labelDamageValue.text = data["mainStatValue"].ToString();
		}

		if (listStats != null && data.ContainsKey("stats"))
			listStats.renderList(data["stats"]);
	}
}
