/*
 * Draws a floating health bar for a LifeUnit. The bar's width scales with max health, and its fill
 * and colour follow health/healthMax. A red strip fading out marks recent damage. Each frame the
 * bar tracks the unit in screen space and destroys itself once the unit is gone.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour {
	
	
	/// <summary>
	/// Pixels per point of max health, clamped to 30–200: healthMax 50 gives 100, and healthMax 120
	/// gives 240, clamped to 200.
	/// </summary>
	private const int SizePerHealth= 2;
	
	public TweenAlpha tweenAlpha;
	public UISprite bg;
	public UISprite top;
	public float _value;
	public UISprite red;
	
	float fullWidth;
	
	private LifeUnit lifeUnit;
	
	private int size;
	
	UISlider slider;
	
	private BoxCollider2D unitBox;
	
	public bool isHuntedObject = false;
	
	// Use this for initialization
	void Start () 
	{
		slider = GetComponent<UISlider>();
		fullWidth = top.width;
		_value = 1;
		SetHealthBarSize(size);
	}
	
	/// <summary>
	/// The setter clamps below 0 and places the red strip at the new fill edge, sized to the lost
	/// fraction. For example, going from 1 to 0.6 puts red at x = 0.6w − w/2 = 0.1w with fillAmount
	/// 0.4, and it fades over 0.5 seconds after a 0.3-second delay.
	/// </summary>
	public float value
	{
		get
		{
			return _value;
		} 
		set
		{
			float diff = _value;
			_value = value;
			if(_value < 0) _value = 0;

			float damage = -_value + diff;
			if(damage != 0)  
			{
				Vector3 pos = red.transform.localPosition;
				pos.x = red.width*_value + -red.width/2;
				red.transform.localPosition = pos;
				
				red.fillAmount = damage;
				red.alpha = 1;
				
				TweenAlpha tn = TweenAlpha.Begin(red.gameObject, 0.5f, 0);
				tn.delay = 0.3f;
			}
			
			top.fillAmount = _value;
		}
	}
	// Update is called once per frame
	void Update () 
	{
		UpdatePosition();
		Color c = top.color;
		c.a = bg.color.a;
		top.color = c;
	}
	
	public void UpdateHealth()
	{
		if( slider == null) slider = GetComponent<UISlider>();
		// Red starts at the previous slider value, so the drop shows as a fading strip.
		red.fillAmount = slider.value;
		float v = lifeUnit.health / lifeUnit.healthMax;
		slider.value = v;
		// Colour goes from red at 0 to green at 1; v = 0.25 gives (0.75, 0.25, 0).
		top.color = new Color(1-v,v,0);
		red.alpha = 1;
		TweenAlpha tn = TweenAlpha.Begin(red.gameObject, 0.5f, 0);
		tn.delay = 0.3f;
		bg.color = new Color(1,1,1,1);
		tweenAlpha.ResetToBeginning();
		tweenAlpha.PlayForward();
	}
	
	public void SetLifeUnit(LifeUnit lifeUnit)
	{
		this.lifeUnit = lifeUnit;
		SetHealthBarSize(SizePerHealth * (int)lifeUnit.healthMax);
		unitBox = lifeUnit.GetComponent<BoxCollider2D>();
		
		UpdateHealth();
	}
	
	void SetHealthBarSize(int size)
	{
		this.size = size;
		this.size = Mathf.Max(this.size, 30);
		this.size = Mathf.Min(this.size, 200);
		top.SetDimensions(this.size, top.height);
		red.SetDimensions(top.width, top.height);
		bg.SetDimensions(this.size + 7, bg.height);
		top.width = this.size;
	}
	
	void UpdatePosition()
	{
		// Also destroys itself when a haunted-object bar's unit has lost its HauntedObject
		// component.
		if(lifeUnit == null || (isHuntedObject && lifeUnit.gameObject.GetComponent<HauntedObject>() == null))
		{
			Destroy(gameObject);
			return;
		}
		
		Vector3 offset = Vector3.zero;
		
		if(unitBox != null)
		{			
			// Lifts the anchor to 0.7 of the collider's height above its offset.
			offset = new Vector3(unitBox.offset.x, unitBox.offset.y) + Vector3.up * unitBox.size.y * 1.4f / 2;
		}
		else if(isHuntedObject)
		{
			offset = lifeUnit.hitBoxs[0].transform.localPosition + Vector3.up * 2;
		}

		Vector2 pos1 = (Vector2)Camera.main.WorldToScreenPoint(lifeUnit.transform.position + offset);
		float h = GameManager.instance.uiRoot.manualHeight;
		if (GameManager.instance.uiRoot.scalingStyle == UIRoot.Scaling.Flexible) 
		{
			h = Screen.height;	
		}
		// Both axes are divided by Screen.height because the UI is scaled by height; x then moves
		// left by half the bar width to centre the bar.
		float x1 = pos1.y / Screen.height * h;
		float x2 = pos1.x / Screen.height * h;
		x2 -= size / 2f;

		transform.localPosition = new Vector3(x2, x1, 0);
	}
	
	void OnDisable()
	{
		
	}
}
