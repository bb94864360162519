/*
 * Lays out the objects in listItems instead of the transform's children, so list order sets cell
 * order. While playing and before Init, it only flags a reposition for later. Items go to column
 * x, row y, swapped when vertical, and wrap after maxPerLine. With maxPerLine 3 the fourth item
 * starts row 1. Skipped inactive items take no cell.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIGrid : UIGrid {
	
	public List<ListItem> listItems;
	
	
	public override void Reposition () {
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

		for (int i = 0; i < listItems.Count; i++)
		{
			Transform t = listItems[i].transform;
			
			if (!NGUITools.GetActive(t.gameObject) && hideInactive) continue;

			float depth = t.localPosition.z;

			Vector3 pos = (arrangement == Arrangement.Horizontal) ?
				new Vector3(cellWidth * x, -cellHeight * y, depth) :
				new Vector3(cellWidth * y, -cellHeight * x, depth);

			if (animateSmoothly && Application.isPlaying)
			{
				SpringPosition sp = SpringPosition.Begin(t.gameObject, pos, 15f);
				sp.updateScrollView = true;
			}
			else t.localPosition = pos;

			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}

		if (keepWithinPanel && mPanel != null) mPanel.ConstrainTargetToBounds(myTrans, true);

		// Notify listeners that the grid has been repositioned
		if (onReposition != null) onReposition();
	}
}
