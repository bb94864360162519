using UnityEngine;

/// <summary>
/// Sends "SetStun" to target; a null target does nothing.
/// </summary>
public class StunObject : MonoBehaviour {

	public GameObject target;
	public float time;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void SetStunTarget() {
		if(target == null) {
			return;
		}
		// SendMessage needs a receiver; it logs an error if target has no SetStun method.
		target.SendMessage("SetStun", this);
	}
}
