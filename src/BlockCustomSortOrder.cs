using UnityEngine;

public class BlockCustomSortOrder : MonoBehaviour {

	/// <summary>
	/// Holds only sort settings for other components to read; this script has no behaviour.
	/// </summary>
	public enum BlockSortCompareOrder
	{
		Smallest,
		Biggest
	}

	public BlockSortCompareOrder CompareTo;
	public int Offset;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
