/*
 * Keeps a checked flag and shows or hides the optional checkSprite to match whenever isChecked is
 * set.
 */
using UnityEngine;

public class GUICheckBox : MonoBehaviour {
	
	void Start () {
	
	}
	
	void Update () {
	
	}

	public bool isChecked {
		get {
			return _isChecked;
		}
		set {
			_isChecked = value;
			if (checkSprite != null) {
				checkSprite.gameObject.SetActive( _isChecked );
			}
		}
	}

	private bool _isChecked = false;
	public UISprite checkSprite;
}
