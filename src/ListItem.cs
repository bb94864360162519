/*
 * A list entry that writes its selection back to the owning list and lets that list hide or adjust
 * its toggle state.
 */
using UnityEngine;
using LitJson;

public class ListItem : ButtonBase
{
	public ListBase parentList;

	/// <summary>
	/// Toggle rendering is skipped when a ScrollableList parent or the owning list hides item
	/// toggles. Otherwise the list's processItemToggle hook sees the item first. parentList is
	/// looked up on the parent only while unset.
	/// </summary>
	public override void renderToggle()
	{
		if(parent.GetComponent<ScrollableList>() != null && parent.GetComponent<ScrollableList>().hideItemToggle)
			return;

		if(parentList == null)
			parentList = parent.GetComponent<ListBase>();

		if(parentList != null){
			if(parentList.hideItemToggle)
				return;

			if(parentList.processItemToggle != null)
				parentList.processItemToggle(this);
		}
		base.renderToggle();
	}


	public override void OnSelect( bool selected )
	{
		base.OnSelect( selected );
		if (!selected) return;
		
		// Only deselection is ignored, and the index is written only when it differs, which avoids
		// a redundant assignment.
		if (parentList != null && parentList.selectedIndex != listIndex)
		{
			parentList.selectedIndex = listIndex;
		}
	}

}
