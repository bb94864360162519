/*
 * Turns a room light on when the player interacts with it, by adding a light-unit child and
 * raising onTurnOn. The room turns it off again through SetStatus and RemoveLightUnit.
 */
using UnityEngine;

public class TheDarknessLight : InteractObject {
	public GameObject lightUnitPref;
	public delegate void OnTurnOn();
	public OnTurnOn onTurnOn;

	// Use this for initialization
	public override void Start () {
		base.Start();
		displayName = "Light"; 
		// The interaction takes 2 units of time to complete.
		interactTime = 2;
	}
	
	// Update is called once per frame
	public override void Update () {	
		base.Update();
	}

	public override void OnInteractedObjerct (bool interact)
	{	
		base.OnInteractedObjerct(interact);
		Debug.Log("Interacted " + name);
		// The unit is spawned as a child so RemoveLightUnit can find and destroy it later.
		initLightUnit();
		if(onTurnOn != null)
			onTurnOn();
	}

	public void RemoveLightUnit() {
		if(GetComponentInChildren<TDLightUnit>() != null) {
			Destroy(GetComponentInChildren<TDLightUnit>().gameObject);
		}
	}

	GameObject initLightUnit() {
		GameObject obj = (GameObject) GameObject.Instantiate(lightUnitPref);
		obj.transform.parent = transform;
		obj.transform.position = transform.position;
		return obj;
	}

	void OnKnockBack() {

	}

	void OnDie() {
		SetStatus(false);
	}

}
