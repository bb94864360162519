/*
 * Button built on GUIObject that fills its label and icon from JsonData. It also keeps an optional
 * toggle state and grows while pressed. firstTimeInit hooks the click listener and adds _render to
 * the render delegate. Callers therefore display data by invoking render(data), which also reaches
 * subclass overrides of _render.
 */
using UnityEngine;
using LitJson;

public class ButtonBase : GUIObject {

    public delegate void Render(JsonData _data);

    public int pressedWidthOffset = 0;
    public int pressedHeightOffset = 0;

    public UILabel label;
    public UISprite icon;
    public UILabel topLabel;

    public Render render;

    public bool isToggledOnPress = false;
	private bool _isToggled = false;

	public float scaleRate = 1;
    public bool useBaseToggleLabelColor = false;
    public bool autoPixelPerfect = true;
    public bool inactiveLabelWhenDataNull = true;
    public bool isToggleable = true;

	public bool isToggled {
		get {
			return _isToggled;
		}
		set {
            // When the button is not toggleable, the assignment is ignored and no re-render
            // happens.
            if(isToggleable == false) {
                return;
            }
			_isToggled = value;
			renderToggle();
		}
	}

	public virtual void renderToggle() {
        if(!useBaseToggleLabelColor) return;
        if (label != null) {
			label.color = _isToggled ? GUIManager.COLOR_TEXT_HIGHLIGHT : Color.white;
		}
	}

	public override void firstTimeInit () {
		base.firstTimeInit ();
		UIEventListener.Get (this.gameObject).onClick += onClick;
		render += _render;
	}
        
	public virtual void _render(JsonData _data) {
		// Data is stored before the null check, so rendering null also clears the stored data
		// before hiding the visuals.
		data = _data;
		if (data == null) {
			clearAll ();
			return;
		}
        if (label != null) {
            // A missing "label" key hides the label rather than leaving old text visible.
            if (data.ContainsKey("label")) {
                label.text = data["label"].ToString();
                label.gameObject.SetActive(true);
            } else {
                label.gameObject.SetActive(false);
            }
        }
        if (icon != null) {
            if (data.ContainsKey("icon")) {
                string iconName = data["icon"].ToString();
                icon.spriteName = iconName;
                icon.gameObject.SetActive(true);
                if (autoPixelPerfect) {
                    icon.MakePixelPerfect();
                }
                // Scaling is applied to the icon's current size. For example, a 64 px
                // pixel-perfect icon with scaleRate 0.5 becomes 32 px.
                icon.width = Mathf.RoundToInt(icon.width * scaleRate);
                icon.height = Mathf.RoundToInt(icon.height * scaleRate);
            } else {
                icon.gameObject.SetActive(false);
            }
        }
			
	}

	public virtual void clearAll() {
        // Null data hides the label only when inactiveLabelWhenDataNull is set, but it always
        // hides the icon.
        if(inactiveLabelWhenDataNull && label != null) {
		    label.gameObject.SetActive(false);
        }
        if(icon != null) {
            icon.gameObject.SetActive(false);
        }
	}

	protected virtual void onClick(GameObject go) {
		if (isToggledOnPress) { // some button doesn't have isToggled
			isToggled = !_isToggled;
		}
	}

	protected override void onPress (GameObject go, bool state)
	{
		base.onPress (go, state);
		if (state) {
			// The size is computed from oriWidth and oriHeight, not the current size, so repeated
			// presses never accumulate the offsets.
			widget.width = oriWidth + pressedWidthOffset;
			widget.height = oriHeight + pressedHeightOffset;
		} else {
			widget.width = oriWidth;
			widget.height = oriHeight;
		}
	}
}
