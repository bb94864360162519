/*
 * A raid result row that copies its value text onto a second label, which can fly up after a
 * delay.
 */
using UnityEngine;
using LitJson;

public class ListItemRaidResult : ListItemText2 {

	public UILabel labelFlyUp;

	private bool isFlying = false;

	

	public override void _render(JsonData _data)
	{
		base._render(_data);

		// Values containing "+" hide the fly-up label and are drawn white; the text is copied to
		// it in every case.
		if(labelValue.text.Contains("+") ) {
			labelFlyUp.gameObject.SetActive(false);
			labelValue.color = Color.white;
		}

		labelFlyUp.text = labelValue.text;
		
	}

	/// <summary>
	/// The same delay goes to both the alpha and position tweens so they start together; labelFlyUp
	/// must carry both.
	/// </summary>
	public void StartFlying(float delay = 0) {
		isFlying = true;

		labelFlyUp.GetComponent<TweenAlpha>().delay = delay;
		labelFlyUp.GetComponent<TweenAlpha>().PlayForward();
		labelFlyUp.GetComponent<TweenPosition>().delay = delay;
		labelFlyUp.GetComponent<TweenPosition>().PlayForward();
	}

	
}
