/*
 * A list entry with an extra signed bonus label placed just after its main label.
 */
using UnityEngine;
using LitJson;

public class ListItemBonus : ListItem {

	public UILabel labelBonus;

	public override void _render(JsonData _data)
	{
		base._render( _data );

		if (data == null)
		{
			if (labelBonus != null)
				labelBonus.gameObject.SetActive( false );
			return;
		}

		if (labelBonus != null)
		{
			// A missing or zero bonus hides the label; positive values get a plus sign, so 5 shows
			// " +5" and -3 shows " -3".
			if (data.ContainsKey("bonus") && data["bonus"].ToFloat() != 0 )
			{
				float bonus = data["bonus"].ToFloat();
				labelBonus.gameObject.SetActive( true );
				labelBonus.text = bonus > 0 ? " +" + bonus : " " + bonus.ToString();

				// Placed at the main label's position, shifted right by that label's width.
				labelBonus.transform.localPosition = label.transform.localPosition + Vector3.right * label.width;
			}
			else
			{
				labelBonus.gameObject.SetActive( false );
			}

		}
	}
}
