// Stands in for NGUI's UIToggle, UIProgressBar and UISlider: values, and onChange when a toggle changes.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool mValue;

	public bool value
	{
		get { return mValue; }
		set
		{
			if (mValue == value) return;
			mValue = value;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UIProgressBar : MonoBehaviour
{
	public float value = 1f;
}

public class UISlider : UIProgressBar { }
