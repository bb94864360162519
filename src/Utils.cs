/*
 * Static helpers for NGUI layout, rounding and single hex digits.
 */
using UnityEngine;
using System.Collections.Generic;


public class Utils : MonoBehaviour {

	private static Dictionary<string, int> sm;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public static void CenterizeToParent(Transform target){
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(target);
		// Moving by minus the bounds centre puts the content's centre on the parent origin,
		// keeping z; for example, centre (20, -10) gives local (-20, 10).
		target.localPosition = new Vector3(-b.center.x, -b.center.y, target.localPosition.z);
	}

	public static float RoundToTwoDecimalPlaces(float val){
		// For example, 3.14159 becomes 314.159, rounds to 314, then becomes 3.14.
		return Mathf.Round(val*100)/100;
	}

	public static float RoundToOneDecimalPlaces(float val){
		return Mathf.Round(val*10)/10;
	}

	#region hack bypass compression types
	public static char GetHex(int integer){
		string hexChars = "0123456789ABCDEF";
		// Valid for 0..15 only, so 11 gives 'B'; any other value throws IndexOutOfRangeException.
		return hexChars[integer];
	}
	public static int HexToInt(char hexChar){
		// Case-insensitive inverse of GetHex: 'b' gives 11, and any non-hex character gives -1.
		switch (hexChar.ToString().ToUpper()) {
		case "0": return 0;
		case "1": return 1;
		case "2": return 2;
		case "3": return 3;
		case "4": return 4;
		case "5": return 5;
		case "6": return 6;
		case "7": return 7;
		case "8": return 8;
		case "9": return 9;
		case "A": return 10;
		case "B": return 11;
		case "C": return 12;
		case "D": return 13;
		case "E": return 14;
		case "F": return 15;
		default: return -1;
		}
	}

	#endregion
}
