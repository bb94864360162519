/*
 * Damages a LifeUnit in ticks every stepTime seconds and shows each hit as text above it. Once
 * activeDuration is used up, it removes only this component.
 */
using UnityEngine;

public class DamageOverTime : MonoBehaviour {
	public GameObject sender;
	public Color textColor;
	public float damagePerSec;
	public float activeDuration;
	private float time;
	public LifeUnit target;
	public float stepTime = 0.5f;
	// Use this for initialization
	void Start () {

		if(target == null)
		{
			target = gameObject.GetComponent<LifeUnit>();
		}
		time = stepTime;
	}
	
	// Update is called once per frame
	void Update () {
		if(time > 0)
		{
			time -= Time.deltaTime;
		} 
		else 
		{
			time = stepTime;
			if(target != null)
			{
				// At least 1 per tick: damagePerSec 4 with a 0.5 s step deals 2, while
				// damagePerSec 1 gives 0.5 and is raised to 1.
				float damageAmount = damagePerSec * stepTime;
				if(damageAmount <= 1)
					damageAmount = 1;
				target.OnAttacked(damageAmount);
				GameManager.instance.CreateTextUp(Mathf.RoundToInt(damageAmount).ToString(), target.transform.position + Vector3.up * 2, textColor);
			}
			activeDuration -= stepTime;
			if(activeDuration <= 0)
			{
				Destroy(this);
			}
		}
	}
}
