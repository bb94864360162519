using UnityEngine;

/// <summary>
/// Sets the object's sorting order once in Start; later changes to sortingOrder have no effect.
/// </summary>
public class SortingOrderSimple : MonoBehaviour {
	public int sortingOrder;
	// Use this for initialization
	void Start () {
		gameObject.SetSortingOrder(sortingOrder);
	}
	// Update is called once per frame
	void Update () {
		
	}
}
