using UnityEngine;

public class SlotsRewardQuantity : MonoBehaviour {

	public int defaultQuantity;
	public UILabel lblCoinAmount;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Integer math, so the division truncates: defaultQuantity 25 with a coin label of "10"
		// shows 2, not 2.5. The coin label must hold a plain integer or int.Parse throws every
		// frame.
		GetComponent<UILabel>().text = ((defaultQuantity * int.Parse(lblCoinAmount.text)) / 100).ToString();
	}
}
