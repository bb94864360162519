// Stands in for NGUI's helpers NGUITools, NGUIMath and RealTime.
using UnityEngine;

public static class NGUITools
{
	static public bool GetActive (Behaviour mb) { return mb != null && mb.enabled && mb.gameObject.activeInHierarchy; }

	static public bool GetActive (GameObject go) { return go != null && go.activeInHierarchy; }

	static public T FindInParents<T> (GameObject go) where T : Component
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	static public T AddMissingComponent<T> (GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		return comp != null ? comp : go.AddComponent<T>();
	}
}

public static class NGUIMath
{
	static public int RepeatIndex (int val, int max)
	{
		if (max < 1) return 0;
		val %= max;
		return val < 0 ? val + max : val;
	}

	static public Bounds CalculateRelativeWidgetBounds (Transform trans) { return CalculateRelativeWidgetBounds(trans, trans); }

	/// <summary>
	/// Bounds, in relativeTo's space, of the active widgets under content (each a centred rectangle
	/// of its width and height); empty at the origin if there is none.
	/// </summary>
	static public Bounds CalculateRelativeWidgetBounds (Transform relativeTo, Transform content)
	{
		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		for (int i = 0; i < widgets.Length; i++)
		{
			Transform wt = widgets[i].transform;
			float w = widgets[i].width * 0.5f;
			float h = widgets[i].height * 0.5f;
			for (int c = 0; c < 4; c++)
			{
				Vector3 p = relativeTo.InverseTransformPoint(wt.TransformPoint(new Vector3(c < 2 ? -w : w, c % 2 == 0 ? -h : h, 0f)));
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}

	/// <summary>
	/// One frame of a spring from from toward to; it lands on to once within a hundredth.
	/// </summary>
	static public Vector3 SpringLerp (Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		Vector3 v = Vector3.Lerp(from, to, Mathf.Min(1f, strength * deltaTime));
		return Vector3.Distance(v, to) < 0.01f ? to : v;
	}
}

public static class RealTime
{
	/// <summary>
	/// This frame's unscaled delta: the UI keeps running when Time.timeScale is 0.
	/// </summary>
	static public float deltaTime { get { return StandIn.unscaledDeltaTime; } }
}
