/*
 * Each frame, enables this room's minimap widgets when the full map is shown, or when any bound
 * point, taken from parent space to world space, lies inside the first MiniMap's bounding box.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomMiniMapIcon : MonoBehaviour {
	public RoomData roomData;
	UIWidget[] widgets;
	public List<Vector2> boundPoints = new List<Vector2>();
	// Use this for initialization
	void Start () {
		widgets = GetComponentsInChildren<UIWidget>();
	}
	void Update () {
		foreach(UIWidget widget in widgets)
		{
			widget.enabled = IsVisible();
		}
	}

	public bool IsVisible()
	{
		if(GameManager.instance.showingFillMiniMap)
		{
			return true; 
		}
		foreach(Vector2 point in boundPoints)
		{
			Vector3 mappedPoint = transform.parent.TransformPoint(point);
			if(MiniMap.instances[0].boundingBox.Contains(mappedPoint))
			{
				return true;
			}
		}
		return false;
	}
}
