/*
 * Health bar whose top fill tracks value. On a drop, a red layer appears at the old fill and its
 * alpha tween fades it out, then the layer is deactivated when the tween finishes.
 */
using UnityEngine;

public class CharacterHealthBar : MonoBehaviour {

	public UISprite top;
	public UILabel valueLabel;
	public UISprite red;

	private TweenAlpha tweenAlpha;
	private float currenTemp;
	
	public float margin = 20;

	protected float _value = 1;
	// Use this for initialization
	void Start () {
		if (red!=null)
			red.alpha = 0;
		// Setting value to 1 sets the initial fill.
		value = 1;

		tweenAlpha = red.GetComponentInChildren<TweenAlpha>();
		EventDelegate.Add(tweenAlpha.onFinished,delegate() {
			tweenAlpha.gameObject.SetActive(false);
		});

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public float value{
		get{
			return _value;
		}
		// Clamps only below zero. Going from 0.8 to 0.5 gives dif 0.3, so red shows 0.8 while top
		// drops to 0.5; increases only move top.
		set{
			float oldValue = _value;
			_value = value;
			if (_value < 0)
			{
				_value = 0;
			}

			float newValue = _value;

			float dif = -newValue + oldValue;
			
			currenTemp = newValue;
			if (dif > 0)
			{
				red.gameObject.SetActive(true);
				red.alpha = 1;

				red.fillAmount = top.fillAmount;

				tweenAlpha.ResetToBeginning();
				tweenAlpha.Play();
			}

			top.fillAmount = newValue;
		}
	}

	void OnTweenFinish(float temp)
	{
		red.fillAmount = temp;
	}
}
