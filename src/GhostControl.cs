using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Keeps every light whose trigger the ghost is inside right now.
/// </summary>
public class GhostControl : MonoBehaviour {
	public List<LightObject> listLights = new List<LightObject>();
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
				// The Contains check stops one light from being added twice when several of its
				// colliders enter.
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


				if(listLights.Contains(lo))
				{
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
