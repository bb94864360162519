// Stands in for NGUI's UIGrid, UICenterOnChild, SpringPosition and SpringPanel: layout and springs on the engine's frames.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public delegate void OnReposition ();

	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool animateSmoothly = false;
	public bool hideInactive = true;
	public bool keepWithinPanel = false;
	public OnReposition onReposition;

	protected bool mReposition = false;
	protected UIPanel mPanel;
	protected bool mInitDone = false;

	public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }

	protected virtual void Init ()
	{
		mInitDone = true;
		mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
	}

	void Start ()
	{
		if (!mInitDone) Init();
		bool smooth = animateSmoothly;
		animateSmoothly = false;
		Reposition();
		animateSmoothly = smooth;
		enabled = false;
	}

	void Update ()
	{
		if (mReposition) Reposition();
		enabled = false;
	}

	/// <summary>
	/// Places the children in child order, maxPerLine to a line (0: one line), cellWidth by
	/// cellHeight apart, rows going down.
	/// </summary>
	public virtual void Reposition ()
	{
		if (Application.isPlaying && !mInitDone && NGUITools.GetActive(this))
		{
			mReposition = true;
			return;
		}
		if (!mInitDone) Init();
		mReposition = false;

		Transform myTrans = transform;
		int x = 0;
		int y = 0;
		for (int i = 0; i < myTrans.childCount; i++)
		{
			Transform t = myTrans.GetChild(i);
			if (!NGUITools.GetActive(t.gameObject) && hideInactive) continue;
			float depth = t.localPosition.z;
			Vector3 pos = (arrangement == Arrangement.Horizontal) ?
				new Vector3(cellWidth * x, -cellHeight * y, depth) :
				new Vector3(cellWidth * y, -cellHeight * x, depth);
			if (animateSmoothly && Application.isPlaying) SpringPosition.Begin(t.gameObject, pos, 15f).updateScrollView = true;
			else t.localPosition = pos;
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
		if (keepWithinPanel && mPanel != null) mPanel.ConstrainTargetToBounds(myTrans, true);
		if (onReposition != null) onReposition();
	}
}

/// <summary>
/// Centres only when CenterOn is called; NGUI's UICenterOnChild also recentres on the nearest child
/// when enabled and after a drag ends.
/// </summary>
public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;

	/// <summary>
	/// Springs the scroll view above so that target sits at the centre of its clip region.
	/// </summary>
	public void CenterOn (Transform target)
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (target == null || sv == null) return;
		UIPanel p = sv.panel;
		Vector4 r = p.finalClipRegion;
		Transform pt = p.cachedTransform;
		Vector3 offset = pt.InverseTransformPoint(target.position) - new Vector3(r.x, r.y, 0f);
		if (!sv.canMoveHorizontally) offset.x = 0f;
		if (!sv.canMoveVertically) offset.y = 0f;
		offset.z = 0f;
		SpringPanel.Begin(p.cachedGameObject, pt.localPosition - offset, springStrength);
	}
}

public class SpringPosition : MonoBehaviour
{
	/// <summary>
	/// Kept but never read in this stub, unlike NGUI, where it makes each spring step update the
	/// scroll view's scroll bars.
	/// </summary>
	public bool updateScrollView;
	Vector3 mTarget;
	float mStrength;

	void Update ()
	{
		transform.localPosition = NGUIMath.SpringLerp(transform.localPosition, mTarget, mStrength, RealTime.deltaTime);
		if (transform.localPosition == mTarget) enabled = false;
	}

	static public SpringPosition Begin (GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = NGUITools.AddMissingComponent<SpringPosition>(go);
		sp.mTarget = pos;
		sp.mStrength = strength;
		sp.enabled = true;
		return sp;
	}
}

public class SpringPanel : MonoBehaviour
{
	Vector3 mTarget;
	float mStrength;

	/// <summary>
	/// Moves the panel; its clip offset moves back as much, so the clip region stays in place.
	/// </summary>
	void Update ()
	{
		UIPanel panel = GetComponent<UIPanel>();
		Vector3 before = transform.localPosition;
		transform.localPosition = NGUIMath.SpringLerp(before, mTarget, mStrength, RealTime.deltaTime);
		Vector3 moved = transform.localPosition - before;
		panel.clipOffset -= new Vector2(moved.x, moved.y);
		if (transform.localPosition == mTarget) enabled = false;
	}

	static public SpringPanel Begin (GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = NGUITools.AddMissingComponent<SpringPanel>(go);
		sp.mTarget = pos;
		sp.mStrength = strength;
		sp.enabled = true;
		return sp;
	}
}
