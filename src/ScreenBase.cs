using UnityEngine;

/// <summary>
/// Basic screen class.
/// </summary>
public class ScreenBase : GUIObject {
	/// <summary>
	/// Identifies which SCREEN value this instance represents.
	/// </summary>
	public SCREEN screenName;
	public Vector3 oriScreenPos;

	/// <summary>
	/// Defaults to true, so screens need a floor sprite unless cleared.
	/// </summary>
	public bool isFloorSpriteRequired = true;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

}
