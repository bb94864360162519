/*
 * Holds a CharTriggerType value set on the object and has no behavior.
 */
using UnityEngine;

public class CharTrigger : MonoBehaviour {

	public CharTriggerType type;

	void Start () {
	
	}
	

	void Update () {
	
	}
}
