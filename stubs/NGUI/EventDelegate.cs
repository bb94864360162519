// Stands in for NGUI's EventDelegate and UIEventListener: callbacks kept and called.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback ();

	Callback mCallback;

	public EventDelegate (Callback call) { mCallback = call; }

	/// <summary>
	/// Adds callback unless an equal one is already in the list (then that one is returned).
	/// </summary>
	static public EventDelegate Add (List<EventDelegate> list, Callback callback)
	{
		for (int i = 0; i < list.Count; i++)
			if (list[i].mCallback == callback) return list[i];
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	static public bool Remove (List<EventDelegate> list, Callback callback)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].mCallback != callback) continue;
			list.RemoveAt(i);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Calls the list as it stands now: delegates added by the callbacks wait for the next time.
	/// </summary>
	static public void Execute (List<EventDelegate> list)
	{
		EventDelegate[] dels = list.ToArray();
		for (int i = 0; i < dels.Length; i++)
			if (dels[i].mCallback != null) dels[i].mCallback();
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate (GameObject go);
	public delegate void BoolDelegate (GameObject go, bool state);
	public delegate void VectorDelegate (GameObject go, Vector2 delta);

	public VoidDelegate onClick;
	public BoolDelegate onSelect;
	public BoolDelegate onPress;
	public VectorDelegate onDrag;

	void OnClick () { if (onClick != null) onClick(gameObject); }
	void OnSelect (bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
	void OnPress (bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnDrag (Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }

	static public UIEventListener Get (GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}
}
