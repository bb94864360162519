/*
 * Keeps listLights as the LightObjects whose Lighting-layer colliders currently overlap this
 * object's trigger.
 */
using UnityEngine;
using System.Collections.Generic;
public class GhostControl : MonoBehaviour {
	public List<LightObject> listLights = new List<LightObject>();
	private Dictionary<LightObject,int> colliderCounts = new Dictionary<LightObject,int>();
	// Use this for initialization
	void Start () {

	}

    void OnTriggerEnter2D(Collider2D collider)
	{
		if(collider.gameObject.layer==LayerMask.NameToLayer("Lighting"))
		{
			LightObject lo=collider.gameObject.GetComponent<LightObject>();
			if(lo!=null)
			{
				// Enters are counted per light, because several colliders on one light can each
				// enter; TryGetValue leaves count at 0 for a new light.
				int count;
				colliderCounts.TryGetValue(lo, out count);
				colliderCounts[lo]=count+1;
				if(!listLights.Contains(lo))
				{
					listLights.Add(lo);

				}
			}

		}
	}
	void OnTriggerExit2D(Collider2D collider)
	{
		if(collider.gameObject.layer==LayerMask.NameToLayer("Lighting"))
		{
			LightObject lo=collider.gameObject.GetComponent<LightObject>();
			if(lo!=null)
			{


				int count;
				colliderCounts.TryGetValue(lo, out count);
				colliderCounts[lo]=count-1;
				// count holds the value before this exit: a light that entered twice stays after
				// its first exit and is removed after its second.
				if(count<=1)
				{
					colliderCounts.Remove(lo);
					listLights.Remove(lo);
				}
			}

		}
	}
	// Update is called once per frame
	void Update () {

	}
    void FixedUpdate() {

	}

}
