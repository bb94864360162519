/*
 * Each frame places this object at x = -half of relatedChild's width (width 200 gives -100),
 * writing only when the position differs.
 */
using UnityEngine;

public class CenterGroupUI : MonoBehaviour {

	public UIWidget relatedChild;
	void Start () {
	
	}
	
	void Update () {
	
		if (transform.localPosition != Vector3.left * relatedChild.width * 0.5f)
			transform.localPosition = Vector3.left * relatedChild.width * 0.5f;
	}
}
