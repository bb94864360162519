/*
 * Extends a list row with a value label that can show plain text, localized text, or a button
 * sprite for a control binding, with optional colour markup. _render decides for each row which of
 * these to show. UpdateButtonImage creates the sprite child on first use, from a prefab cached
 * across all rows.
 */
using LitJson;
using System;
using UnityEngine;

public class ListItemText2 : ListItem
{
	public UILabel labelValue;
	public bool ShowOnlyGreaterThanZero;
	public bool hideValue;
	/// <summary>
	/// Static, so the prefab is loaded once and shared by every row.
	/// </summary>
	protected static GameObject buttonImagePref;
	protected static float buttonImageRatio = 0.7f;
	private UISprite buttonImage;

    protected override void Start()
    {
        base.Start();
        if (this.hideValue)
        {
            // Alpha is used rather than deactivation, so the SetActive calls in _render do not
            // make the label visible again.
            this.labelValue.alpha = 0;
        }
    }

	public override void _render(JsonData _data)
	{
		base._render(_data);
		if (this.data == null)
		{
			return;
		}
		if (this.labelValue != null && this.data.ContainsKey("value"))
		{
			if (this.ShowOnlyGreaterThanZero && this.data["value"].ToFloat() <= 0f)
			{
				this.labelValue.gameObject.SetActive(false);
			}
			else
			{
				this.labelValue.gameObject.SetActive(true);
				if (_data.ContainsKey("isLocalizeKey") && _data["isLocalizeKey"].ToBool())
				{
					bool flag = (!_data.ContainsKey("useButtonImage")) ? false : _data["useButtonImage"].ToBool();
					string text = this.data["value"].ToString();
					// A value of "[]" falls back to localized text even when useButtonImage is
					// set.
					if (!flag || text == "[]")
					{
						this.labelValue.text = ConfigManager.GetGUIString(this.data["value"].ToString());
						this.labelValue.gameObject.SetActive(true);
						if (this.buttonImage != null)
						{
							this.buttonImage.gameObject.SetActive(false);
						}
					}
					else
					{
						this.labelValue.gameObject.SetActive(false);
						if (this.buttonImage != null)
						{
							this.buttonImage.gameObject.SetActive(true);
						}
						// Strips the first and last characters and, for D-Pad and Analog names,
						// the colons: "[D-Pad:Up]" becomes "D-PadUp", which is then used as the
						// sprite name.
						if (text.Contains("["))
						{
							text = text.Substring(1, text.Length - 2);
							if (text.Contains("D-Pad") || text.Contains("Analog"))
							{
								text = text.Replace(":", string.Empty);
							}
						}
						this.UpdateButtonImage(text, this.labelValue.transform.localPosition);
					}
				}
				else
				{
					this.labelValue.text = this.data["value"].ToString();
				}
				// Wraps the text in NGUI colour markup of the form [colour]text[-].
				if (this.data.ContainsKey("color"))
				{
					this.labelValue.text = string.Concat(new object[]
					{
						"[",
						this.data["color"],
						"]",
						this.labelValue.text,
						"[-]"
					});
				}
			}
		}
		if (this.label != null && this.data.ContainsKey("color"))
		{
			this.label.text = string.Concat(new object[]
			{
				"[",
				this.data["color"],
				"]",
				this.label.text,
				"[-]"
			});
		}
	}

	public override void clearAll()
	{
		base.clearAll();
		if (this.labelValue != null)
		{
			this.labelValue.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The click variants of the analog sticks share the plain stick sprite. The sprite child is
	/// placed at the label's position, made pixel-perfect and then resized with buttonImageRatio.
	/// The returned string is the sprite name used.
	/// </summary>
	protected string UpdateButtonImage(string keyCode, Vector3 pos)
	{
		if (keyCode.Contains("Right Analog Click"))
		{
			keyCode = "Right Analog";
		}
		if (keyCode.Contains("Left Analog Click"))
		{
			keyCode = "Left Analog";
		}
		if (this.buttonImage == null)
		{
			if (buttonImagePref == null)
			{
				buttonImagePref = (Resources.Load("GUI/ButtonImage") as GameObject);
			}
			GameObject gameObject = UnityEngine.Object.Instantiate(buttonImagePref) as GameObject;
			gameObject.transform.parent = base.transform;
			gameObject.transform.localPosition = pos;
			gameObject.transform.localScale = Vector3.one;
			this.buttonImage = gameObject.GetComponent<UISprite>();
		}
		this.buttonImage.spriteName = keyCode;
		this.buttonImage.MakePixelPerfect();
		this.buttonImage.SetSizePercent(ListItemText2.buttonImageRatio);
		return keyCode;
	}
}
