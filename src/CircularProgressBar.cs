/*
 * Stores a progress value and copies it into the bar sprite's fillAmount, so 0.5 fills half the
 * circle.
 */
using UnityEngine;

public class CircularProgressBar : GUIObject {
    public UISprite bar;

	private float _progress;
	public float progress {
		get {
			return _progress;
		}
		set {
			_progress = value;
			bar.fillAmount = _progress;
		}
	}
}
