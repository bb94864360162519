/*
 * A cell of a crafting map grid whose toggle animates its width and whose selection updates the
 * owning map list.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;


public class ListItemCraftingMap : ButtonBase {

	public UISprite background;
	public ListCraftingMap parentList;

	public int gridX;
	public int gridY;

	public TweenWidth twnWidth;

	/// <summary>
	/// One GameObject per other cell, keyed by that cell.
	/// </summary>
	public Dictionary<ListItemCraftingMap, GameObject> visualLinks = new Dictionary<ListItemCraftingMap, GameObject>();
   
	/// <summary>
	/// A toggled cell plays the width tween forward and an untoggled one plays it in reverse,
	/// before the base toggle rendering.
	/// </summary>
	public override void renderToggle( )
	{
		if(isToggled)
			twnWidth.PlayForward();
		else
			twnWidth.PlayReverse();

		base.renderToggle();
	}


	public override void OnSelect( bool selected )
	{
		base.OnSelect( selected );
		
		// The index is written on deselection too, and parentList must be assigned.
		if (parentList.selectedIndex != listIndex)
		{
			parentList.selectedIndex = listIndex;
		}
	}

}
