using LitJson;
using UnityEngine;

/// <summary>
/// Holds the three labels of one credits line; a line shows either the title or the name and role.
/// </summary>
public class CreditItem : MonoBehaviour {

	public UILabel lbName;
	public UILabel lbRole;
	public UILabel lbTitle;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
