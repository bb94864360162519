/*
 * A list inside an NGUI scroll view that springs the view just far enough to bring a chosen row
 * into the clipped area. firstTimeInit records the scroll view's starting position, and
 * makeVisible uses it as the top of the visible band.
 */
using UnityEngine;

public class ScrollableList : ListBase
{
	private UIScrollView _scrollView;

	public Vector3 oriScrollViewPos;

	/// <summary>
	/// bandHeight is the clip height minus both soft edges and one row, so clip 400, softness 10
	/// and cell 50 give 330. The row's estimated y is -index times cellHeight plus the view's y.
	/// Above the start position the row is aligned to the top; within 330 below it nothing moves;
	/// further down it is aligned to the bottom of the band.
	/// </summary>
	public override void makeVisible(int index)
	{
        float bandHeight = this.scrollView.panel.finalClipRegion.w - this.scrollView.panel.clipSoftness.y * 2f - this.grid.cellHeight;
        Vector3 b = Vector3.zero;
		Vector3 a = new Vector3(0f, (float)(-(float)index) * this.grid.cellHeight + this.scrollView.transform.localPosition.y, 0f);
		if (a.y > this.oriScrollViewPos.y)
		{
			b = -this.items[index].transform.localPosition + this.oriScrollViewPos;
		}
		else
		{
			if (a.y >= this.oriScrollViewPos.y - bandHeight)
			{
				return;
			}
			b = -this.items[index].transform.localPosition + this.oriScrollViewPos;
			b.y -= bandHeight;
		}
		// On axes the view cannot scroll along, the panel keeps its current coordinate.
		if (!this.scrollView.canMoveHorizontally)
		{
			b.x = this.scrollView.panel.cachedTransform.localPosition.x;
		}
		if (!this.scrollView.canMoveVertically)
		{
			b.y = this.scrollView.panel.cachedTransform.localPosition.y;
		}
		SpringPanel.Begin(this.scrollView.panel.cachedGameObject, b, 6f);
	}

	public UIScrollView scrollView
	{
		get
		{
			if (this._scrollView == null)
			{
				this._scrollView = base.gameObject.GetComponentInChildren<UIScrollView>();
			}
			return this._scrollView;
		}
        set
        {
            _scrollView = value;
        }
	}

	public override void firstTimeInit()
	{
		base.firstTimeInit();
		this.oriScrollViewPos = this.scrollView.transform.localPosition;
	}

	public override void clearList()
	{
		base.clearList();
		if (this.items != null)
		{
			this.scrollView.ResetPosition();
		}
	}

	/// <summary>
	/// Anchoring both sides to the scroll view makes each row's width follow the scroll view.
	/// </summary>
	public override void processRenderItem(ListItem item)
	{
		item.widget.leftAnchor.target = this.scrollView.transform;
		item.widget.rightAnchor.target = this.scrollView.transform;
	}
}
