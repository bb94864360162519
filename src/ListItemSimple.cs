/*
 * A plain row behaviour that shows a data object's "label" and "value" fields.
 */
using UnityEngine;
using LitJson;

public class ListItemSimple : MonoBehaviour {

	public JsonData data;

	public UILabel labelLabel;
	public UILabel labelValue;


	void Start () 
	{
	
	}
	

	void Update () 
	{
	
	}

	/// <summary>
	/// Data must be non-null and have each key whose label is assigned.
	/// </summary>
	public virtual void render( JsonData _data )
	{
		data = _data;

		if (labelLabel != null)
		{
			labelLabel.text = data["label"].ToString();
		}

		if (labelValue != null)
		{
			labelValue.text = data["value"].ToString();
		}
	}
}
