/*
 * Adds a second value column to ListItemText2, rendered from the "value2" key with its own label
 * and button sprite. It makes the same choice between text, localized text and sprite as the first
 * value, after the base render has handled the first value.
 */
using LitJson;
using System;
using UnityEngine;

public class ListItemText3 : ListItemText2
{
	public UILabel labelValue2;
	/// <summary>
	/// A separate static from the base class's prefab field, loaded from the same resource path.
	/// </summary>
	protected static GameObject buttonImagePref2;
	private UISprite buttonImage2;

	public override void _render(JsonData _data)
	{
		base._render(_data);
		if (this.data == null)
		{
			return;
		}
		// Unlike the first value, there is no greater-than-zero check, and the label is
		// reactivated only on the localized-text path.
		if (this.labelValue2 != null && this.data.ContainsKey("value2"))
		{
			if (_data.ContainsKey("isLocalizeKey") && _data["isLocalizeKey"].ToBool())
			{
				bool flag = (!_data.ContainsKey("useButtonImage")) ? false : _data["useButtonImage"].ToBool();
				string text = this.data["value2"].ToString();
				if (!flag || text == "[]")
				{
					this.labelValue2.text = ConfigManager.GetGUIString(this.data["value2"].ToString());
					this.labelValue2.gameObject.SetActive(true);
					if (this.buttonImage2 != null)
					{
						this.buttonImage2.gameObject.SetActive(false);
					}
				}
				else
				{
					this.labelValue2.gameObject.SetActive(false);
					if (this.buttonImage2 != null)
					{
						this.buttonImage2.gameObject.SetActive(true);
					}
					// Same trimming as the first value: the outer characters are removed, and
					// colons are dropped from D-Pad and Analog names.
					if (text.Contains("["))
					{
						text = text.Substring(1, text.Length - 2);
						if (text.Contains("D-Pad") || text.Contains("Analog"))
						{
							text = text.Replace(":", string.Empty);
						}
					}
					this.UpdateButtonImage2(text, this.labelValue2.transform.localPosition);
				}
			}
			else
			{
				this.labelValue2.text = this.data["value2"].ToString();
			}
			if (this.data.ContainsKey("color"))
			{
				this.labelValue2.text = string.Concat(new object[]
				{
					"[",
					this.data["color"],
					"]",
					this.labelValue2.text,
					"[-]"
				});
			}
		}
	}

	/// <summary>
	/// Copy of UpdateButtonImage that targets buttonImage2, so one row can show two sprites, each
	/// at its own label's position.
	/// </summary>
	protected string UpdateButtonImage2(string keyCode, Vector3 pos)
	{
		if (keyCode.Contains("Right Analog Click"))
		{
			keyCode = "Right Analog";
		}
		if (keyCode.Contains("Left Analog Click"))
		{
			keyCode = "Left Analog";
		}
		if (this.buttonImage2 == null)
		{
			if (buttonImagePref2 == null)
			{
				buttonImagePref2 = (Resources.Load("GUI/ButtonImage") as GameObject);
			}
			GameObject gameObject = UnityEngine.Object.Instantiate(buttonImagePref2) as GameObject;
			gameObject.transform.parent = base.transform;
			gameObject.transform.localPosition = pos;
			gameObject.transform.localScale = Vector3.one;
            this.buttonImage2 = gameObject.GetComponent<UISprite>();
		}
		this.buttonImage2.spriteName = keyCode;
		this.buttonImage2.MakePixelPerfect();
		this.buttonImage2.SetSizePercent(ListItemText2.buttonImageRatio);
		return keyCode;
	}
}
