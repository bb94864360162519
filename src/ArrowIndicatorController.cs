/*
 * Creates arrow indicators from a prefab as children of this object and fills in their target,
 * icon sprite, height and destroyOnFound fields. It keeps one dictionary entry per target so the
 * arrow can be removed later. Start publishes this component as the static instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArrowIndicatorController : MonoBehaviour {

	public GameObject arrowPref;
	

	/// <summary>
	/// Keyed by target: adding a second arrow for the same target overwrites the entry, and the
	/// earlier arrow keeps running without an entry.
	/// </summary>
	Dictionary<Transform , ArrowIndicator> indicatorDic = new Dictionary<Transform, ArrowIndicator>();

	public static ArrowIndicatorController instance;
	void Start () {
		instance = this;
	}

	void Update () {
	
	}

	public GameObject AddArrowIndicatorByTarget(Transform target , string iconName , float HEIGHT, bool destroyOnFound){
		var arrow = Instantiate(arrowPref) as GameObject;
		arrow.GetComponent<ArrowIndicator>().targetTrans = target;
		arrow.GetComponent<ArrowIndicator>().targetIcon.spriteName = iconName;
		arrow.GetComponent<ArrowIndicator>().ARROW_HEIGHT = HEIGHT;
		arrow.GetComponent<ArrowIndicator>().destroyOnFound = destroyOnFound;
		// Reparents the arrow first, then resets its scale so it takes on the controller's UI
		// scale.
		arrow.transform.parent = transform;
		arrow.transform.localScale = Vector3.one;
		indicatorDic[arrow.GetComponent<ArrowIndicator>().targetTrans] = arrow.GetComponent<ArrowIndicator>();
		return arrow;
	}

	public GameObject AddArrowIndicatorByTarget(Transform target , string iconName , float HEIGHT){
		// Same as the overload above, with destroyOnFound off.
		return AddArrowIndicatorByTarget(target,iconName,HEIGHT,false);
	}

	/// <summary>
	/// Destroys the arrow's GameObject; the dictionary entry is left in place.
	/// </summary>
	public void RemoveArrowIndicator(Transform target){
		if (indicatorDic[target] != null)
			Destroy (indicatorDic[target].gameObject);
	}
}
