/*
 * A menu row that cycles through the entries of its JSON data with Move Left and Move Right,
 * wrapping at both ends, and shows the current entry's label. Index changes and toggling fire
 * optional callbacks.
 */
using LitJson;
using UnityEngine;

public class SlideItem : GUIObject
{
	public delegate void OnSelectedIndexChanged();
	public delegate void OnToggle();

	public OnSelectedIndexChanged onSelectedIndexChanged;
	public OnToggle onToggle;
	
	public UILabel labelLabel;
	public UILabel labelLeft;
	public UILabel labelRight;
	public UILabel labelValue;

	bool _isToggled = false;
	protected int _selectedIndex = -1;

	
	
	public override bool OnKeyPressed ()
	{
		// Keys the base handles take precedence.
		bool result = base.OnKeyPressed();

		if (result)
			return true;

		if (KeyManager.GetButtonDown("Move Left"))
		{
			goBack();
			return true;
		}

		if (KeyManager.GetButtonDown("Move Right"))
		{
			goNext();
			return true;
		}

		return false;
	}

	public bool isToggled {
		get{return _isToggled;}
		set{
			_isToggled = value; 

			// The callback runs before renderToggle, so it sees the new flag but the old look.
			if (onToggle != null)
				onToggle();

			renderToggle();
		}
	}
	
	public virtual void renderToggle()
	{
		if (labelValue != null)
		{
			labelValue.color = _isToggled ? GUIManager.COLOR_TEXT_HIGHLIGHT : Color.white;
			labelValue.GetComponent<TweenAlpha>().enabled = _isToggled;
		}
	}
	
	public void render(string label, JsonData jd)
	{
		data = jd;
		labelLabel.text = label;
		labelValue.gameObject.SetActive(data != null);

		if (data != null)
		{
			// The setter refreshes the text and fires onSelectedIndexChanged, so data must hold at
			// least one entry.
			selectedIndex = 0;
		}
	}
	
	public int selectedIndex {
		get{return _selectedIndex;}
		set{
			_selectedIndex = value;
			labelValue.text = data[_selectedIndex]["label"].ToString();

			if (onSelectedIndexChanged != null)
				onSelectedIndexChanged();
		}
	}
	
	public void goBack()
	{
		if (selectedIndex > 0)
		{
			selectedIndex--;
		}
		else
		{
			// With 3 entries, going back from 0 lands on 2, and goNext from 2 returns to 0.
			selectedIndex = data.Count - 1;
		}
	}
	
	public void goNext()
	{
		if (selectedIndex < data.Count - 1)
		{
			selectedIndex++;
		}
		else
		{
			selectedIndex = 0;
		}
	}
}
