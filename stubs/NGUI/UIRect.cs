// Stands in for NGUI's UIRect: the base of widgets and panels (alpha, anchors).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		public Transform target;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();
	float mAlpha = 1f;

	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }
	public virtual float alpha { get { return mAlpha; } set { mAlpha = value; } }

	/// <summary>
	/// Anchors all four sides to go with pixel offsets: a widget takes the target's size plus the
	/// offsets and moves to its centre at once (a widget or the root gives the size).
	/// </summary>
	public void SetAnchor (GameObject go, int left, int bottom, int right, int top)
	{
		Transform t = go.transform;
		leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = t;
		UIWidget me = this as UIWidget;
		UIWidget w = go.GetComponent<UIWidget>();
		UIRoot root = go.GetComponent<UIRoot>();
		if (me == null || (w == null && root == null)) return;
		float h = w != null ? w.height : root.activeHeight;
		float wd = w != null ? w.width : h * Screen.width / Screen.height;
		me.SetDimensions(Mathf.RoundToInt(wd) + right - left, Mathf.RoundToInt(h) + top - bottom);
		transform.position = t.TransformPoint(new Vector3((left + right) * 0.5f, (bottom + top) * 0.5f, 0f));
	}
}
