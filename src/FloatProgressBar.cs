/*
 * NGUI bar whose fill width follows progress and which each frame moves itself above a target box
 * collider. Setting progress redraws at once; e.g. progress 0.5 with maxFillWidth 100 gives width
 * 50.
 */
using UnityEngine;

public class FloatProgressBar : MonoBehaviour {
	public BoxCollider2D targetBox;
	public UISprite spriteFill;
	public float maxFillWidth = 100;
	private float _progress = 0;

	public float progress {
		set{
			_progress = value;
			UpdateVisual ();
		}
		get{return _progress;}
	}



	public virtual void UpdateVisual(){
		spriteFill.width = Mathf.FloorToInt (_progress * maxFillWidth);
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		UpdatePosition ();
	}

	void UpdatePosition(){
		if (targetBox == null)
						return;
		// Screen point of the top centre of the box: its position, plus collider offset, plus half
		// its height.
		Vector2 scrPos = Camera.main.WorldToScreenPoint (targetBox.transform.position+new Vector3(targetBox.offset.x, targetBox.offset.y)+Vector3.up*targetBox.size.y/2);
		float screenH = GameManager.instance.uiRoot.manualHeight;
		if (GameManager.instance.uiRoot.scalingStyle == UIRoot.Scaling.Flexible) {
			screenH = Screen.height;
		}
		// Pixels become UI units by the ratio of UI height to screen height, used for both axes; x
		// is then shifted by the widget's bounds centre.
		float y = scrPos.y / (float)Screen.height * screenH;
		float x = scrPos.x / (float)Screen.height * screenH;
		x -= NGUIMath.CalculateRelativeWidgetBounds(transform).center.x;
		transform.localPosition = new Vector3(x,y);
	}
}
