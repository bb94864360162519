/*
 * Counts a UILabel's number from from to to, writing each frame's value rounded to a whole number.
 */
using System;
using UnityEngine;

public class TweenNumericText : UITweener
{
	[Range(0f, 1f)] public float from = 1f;
	[Range(0f, 1f)] public float to = 1f;

	/// <summary>
	/// Throws FormatException if the label text is not a number.
	/// </summary>
	public float value { get{ return float.Parse(gameObject.GetComponent<UILabel>().text);}
		set {
			
			gameObject.GetComponent<UILabel>().text = Mathf.Round(value).ToString();

		}
	}

	protected override void OnUpdate (float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }


	public override void SetStartToCurrentValue () { from = value; }
	public override void SetEndToCurrentValue () { to = value; }
}
