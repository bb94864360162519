using UnityEngine;

/// <summary>
/// Only holds the goal label reference and has no behaviour of its own.
/// </summary>
public class ChallengeGoalsCount : MonoBehaviour {

	public UILabel goalLabel;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
