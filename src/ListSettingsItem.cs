/*
 * A settings row that cycles through the entries of its data's "values" list and shows the chosen
 * one as text or as a checkbox. The chosen index is written back into the row's data under
 * "value", so the data carries the current choice.
 */
using LitJson;
using System;
using UnityEngine;

public class ListSettingsItem : ListItemText2
{
	public GUICheckBox checkBox;
	public GameObject groupSlide;
	private bool _isCheckBox;
	/// <summary>
	/// Stays -1 until the first render sets it from the data.
	/// </summary>
	protected int _selectedIndex = -1;

	public bool isCheckBox
	{
		get
		{
			return this._isCheckBox;
		}
		set
		{
			this._isCheckBox = value;
			this.checkBox.gameObject.SetActive(this._isCheckBox);
			this.labelValue.gameObject.SetActive(!this._isCheckBox);
		}
	}

	public void refresh()
	{
		this.render(this.data);
	}

	/// <summary>
	/// A forcedValue of -1 uses isToggled, 0 forces off, and any positive value forces on. On
	/// highlights the checkbox or the label and enables its alpha tween.
	/// </summary>
	public void playToggledAnim(int forcedValue = -1)
	{
		bool toggled = this.isToggled;
		if (forcedValue >= 0)
		{
			toggled = (forcedValue != 0);
		}
		if (this._isCheckBox)
		{
			this.checkBox.GetComponent<UISprite>().color = ((!toggled) ? Color.white : GUIManager.COLOR_TEXT_HIGHLIGHT);
			this.checkBox.GetComponent<TweenAlpha>().enabled = toggled;
		}
		else
		{
			this.labelValue.GetComponent<TweenAlpha>().enabled = toggled;
			this.labelValue.color = ((!toggled) ? Color.white : GUIManager.COLOR_TEXT_HIGHLIGHT);
		}
	}

	public override void _render(JsonData _data)
	{
		base._render(_data);
		this.labelValue.gameObject.SetActive(!(this.data == null));
		if (this.data == null)
		{
			return;
		}
		// Reset first, so that a reused row which held checkbox data goes back to showing text.
		this.isCheckBox = false;
		if (this.data["values"].Count == 2 && this.data["values"][0].ToString().ToLower().In(new string[]
		{
			"true",
			"false"
		}))
		{
			this.isCheckBox = true;
		}
		this.selectedIndex = (int)this.data["value"];
	}

	public int selectedIndex
	{
		get
		{
			return this._selectedIndex;
		}
		set
		{
			this._selectedIndex = value;
			// Written back so that refresh and any later reader of the data see the new choice.
			this.data["value"] = this._selectedIndex;
			if (!this._isCheckBox)
			{
				this.labelValue.text = this.data["values"][this._selectedIndex].ToString();
			}
			else
			{
				this.checkBox.isChecked = (bool)this.data["values"][this._selectedIndex];
			}
		}
	}

	/// <summary>
	/// Wraps around: with three values, going back from 0 lands on 2, and goNext from 2 lands on 0.
	/// </summary>
	public void goBack()
	{
		if (this.selectedIndex > 0)
		{
			this.selectedIndex--;
		}
		else
		{
			this.selectedIndex = this.data["values"].Count - 1;
		}
	}

	public void goNext()
	{
		if (this.selectedIndex < this.data["values"].Count - 1)
		{
			this.selectedIndex++;
		}
		else
		{
			this.selectedIndex = 0;
		}
	}
}
