/*
 * Colors the quantity label and, every frame, keeps the type label 5 units to the right of its
 * end. A finish handler on the quantity's TweenScale restarts it forward whenever it ends in
 * reverse.
 */
using UnityEngine;

public class SlotsTableLine : MonoBehaviour {

	public UILabel lblQuantity;
	public UILabel lblType;
	public int defaultQuantity;
    

	// Use this for initialization
	void Start () 
	{
		EventDelegate.Add(lblQuantity.GetComponent<TweenScale>().onFinished, delegate {
            if (lblQuantity.GetComponent<TweenScale>().direction == AnimationOrTween.Direction.Reverse)
            {
                lblQuantity.GetComponent<TweenScale>().PlayForward();
            }
		});

		// NGUI color markup wraps the existing text, and "[-]" ends the color.
		lblQuantity.text = "[05EDFF]" + lblQuantity.text + "[-]";
	}
	
	// Update is called once per frame
	void Update () 
	{
		lblType.transform.localPosition = lblQuantity.transform.localPosition + Vector3.right * (lblQuantity.width + 5);
	}
}
