// Stands in for NGUI's UICamera: the selected object (with OnSelect messages) and the input state the game reads.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification { Always, BasedOnDelta }

	public class MouseOrTouch
	{
		public Vector2 pos;
		public ClickNotification clickNotification;
	}

	static public Camera currentCamera;
	static public RaycastHit lastHit;
	static public MouseOrTouch currentTouch;
	static GameObject mSelected;

	public KeyCode submitKey0;

	/// <summary>
	/// Changing it sends OnSelect(false) to the old object and OnSelect(true) to the new one.
	/// </summary>
	static public GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = value;
			if (old != null) old.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
			if (value != null) value.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
		}
	}
}
