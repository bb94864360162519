// Stands in for NGUI's UIPanel, UIDrawCall, UIRoot, UIAtlas, UISpriteData and UIScrollView: values and layout maths only.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	public int depth;
	public UIDrawCall.Clipping clipping;
	public Vector2 clipOffset;
	public Vector2 clipSoftness;
	public Vector4 baseClipRegion;

	public Vector4 finalClipRegion
	{
		get { return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w); }
	}

	/// <summary>
	/// Always the clip region's width; NGUI's UIPanel gives the screen's width when the panel does
	/// not clip.
	/// </summary>
	public float width { get { return baseClipRegion.z; } }

	/// <summary>
	/// Moves target so that its widgets lie inside the clip region; true if it moved.
	/// </summary>
	public bool ConstrainTargetToBounds (Transform target, bool immediate)
	{
		// immediate is ignored, so target always jumps at once; NGUI's UIPanel springs it there
		// through SpringPosition when immediate is false.
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, target);
		Vector4 r = finalClipRegion;
		Vector3 o = new Vector3(Inside(b.min.x, b.max.x, r.x, r.z), Inside(b.min.y, b.max.y, r.y, r.w), 0f);
		if (o == Vector3.zero) return false;
		target.localPosition += o;
		return true;
	}

	static float Inside (float min, float max, float center, float size)
	{
		float lo = center - size * 0.5f;
		float hi = center + size * 0.5f;
		if (max - min > hi - lo || min < lo) return lo - min;
		return max > hi ? hi - max : 0f;
	}
}

public class UIDrawCall
{
	public enum Clipping { None, AlphaClip }
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling { Flexible, Constrained, PixelPerfect = Flexible }

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualHeight = 720;

	public int activeHeight { get { return scalingStyle == Scaling.Flexible ? Screen.height : manualHeight; } }
}

public class UISpriteData
{
	public string name;
}

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public UISpriteData GetSprite (string name)
	{
		for (int i = 0; i < spriteList.Count; i++)
			if (spriteList[i].name == name) return spriteList[i];
		return null;
	}
}

public class UIScrollView : MonoBehaviour
{
	UIPanel mPanel;

	public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }
	public bool canMoveHorizontally { get { return NGUIMath.CalculateRelativeWidgetBounds(transform).size.x > panel.finalClipRegion.z; } }
	public bool canMoveVertically { get { return NGUIMath.CalculateRelativeWidgetBounds(transform).size.y > panel.finalClipRegion.w; } }

	/// <summary>
	/// Scrolls back so the content's top-left corner meets the clip region's.
	/// </summary>
	public void ResetPosition ()
	{
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform);
		Vector4 r = panel.finalClipRegion;
		Vector3 o = new Vector3(canMoveHorizontally ? r.x - r.z * 0.5f - b.min.x : 0f, canMoveVertically ? r.y + r.w * 0.5f - b.max.y : 0f, 0f);
		transform.localPosition += o;
		panel.clipOffset -= new Vector2(o.x, o.y);
	}
}
