using UnityEngine;

/// <summary>
/// Animation event hooks that move sprites between sorting layers.
/// </summary>
public class ChangeLayer : MonoBehaviour {

	public SpriteRenderer sword;
	public SpriteRenderer chan1;
	public SpriteRenderer chan2;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	// CHAN & KIA
	// nhay
	public void ChangeLayerSwordUp ()
	{
		// Calls to the Up and Down methods must be paired, or the offset builds up.
		sword.sortingOrder += 10;
	}
	public void ChangeLayerDownSword ()
	{
		sword.sortingOrder -= 10;
		
	}
	//chan1
	public void ChangeLayerUpChan1 ()
	{
			chan1.sortingOrder = 43;
	}
	public void ChangeLayerDownChan1 ()
	{
			chan1.sortingOrder = 39;
	}
	//chan2
	public void ChangeLayerUpChan2 ()
	{
		chan2.sortingOrder = 40;
	}
	public void ChangeLayerDownChan2 ()
	{
		chan2.sortingOrder = 36;
		
	}

		//TAY
		void ChangeLayerDownTay1 ()
		{
			chan2.sortingOrder -= 10;
		}
		void ChangeLayerUpTay1 ()
		{
			chan2.sortingOrder += 10;
		}
}
