/*
 * An entry in a crafting tree that picks a blueprint or weapon atlas for its icon, marks new
 * items, and shows owned items fully and others dimmed. It also hands out offsets to neighbouring
 * slots. _render reads flags from the data, caches the widget and clears a shown item's id from
 * ConfigManager's new-item sets. ShowItem then uses isOwned and that cached widget.
 * GetAdjacentDirect returns a fixed sequence of neighbour offsets and advances a per-item counter
 * on each call.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class ListItemCraftTree : ListItem {

	public UISprite spriteNew;
	public UISprite background;
	public UISprite foreground;

	public bool isCraftInv;
	public bool isOwned;
	public bool isRoot;

	/// <summary>
	/// Cached in _render, so ShowItem does nothing before the first render.
	/// </summary>
	private UIWidget uiWidget;


	/// <summary>
	/// Heading used by GetAdjacentDirect: its first call returns right for 0, left for 1, down for
	/// 2 and up for 3.
	/// </summary>
	public int directionIndex;
	public int adjacentNumber;

	/// <summary>
	/// Shared grid spacing in local units, used for every neighbour offset.
	/// </summary>
	public static float space = 150;

	public override void firstTimeInit()
	{
		base.firstTimeInit();
	}

	public override void _render(JsonData _data)
	{
		base._render(_data);

		if (data == null)
			return;

		string type = data["type"].ToString();

		//find whether is owned
		if (data.ContainsKey("Owned")){
			isOwned = data["Owned"].ToBool();
		}

		if (data.ContainsKey("isCraftInv"))
			isCraftInv = data["isCraftInv"].ToBool();

		if (isCraftInv)
		{

			if(icon != null)
				icon.atlas = GUIManager.instance.atlasBlueprint;
		}
		else
		{

			if(icon != null)
				icon.atlas = GUIManager.instance.atlasWeapon;
		}

		// The foreground is shown only for blueprint entries and must be assigned.
		foreground.gameObject.SetActive( isCraftInv );
		uiWidget = GetComponent<UIWidget>( );
	    
		if( spriteNew != null )
		{
			if( data.ContainsKey( "isNew" ) )
			{
				bool isNew = data["isNew"].ToBool();
				spriteNew.gameObject.SetActive( isNew );

				// Showing a new entry removes its itemId from ConfigManager's new-blueprint or
				// new-item collection, matching the entry's kind.
				if( isNew ){
					if( isCraftInv )
						ConfigManager.instance.newBlueprints.Remove((string)data["itemId"]);
					else
						ConfigManager.instance.newItems.Remove((string)data["itemId"]);
				}
			}
			else
			{
				spriteNew.gameObject.SetActive( false );
			}
		}
		
		bool miscItem = type == "misc";
	}

	public override void clearAll()
	{
		base.clearAll();
	}

	protected override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// Shown owned items get alpha 1, shown unowned items 0.3, and hidden ones 0. Alpha is only
	/// written when it differs.
	/// </summary>
	public void ShowItem(bool show){
		if(uiWidget != null) {
			if(show){
				if(isOwned){
					if(uiWidget.alpha != 1)
						uiWidget.alpha = 1;
				}else{
					if(uiWidget.alpha != 0.3f)
						uiWidget.alpha = 0.3f;
				}
			}else{
				if(uiWidget.alpha != 0)
					uiWidget.alpha = 0;
			}
		}
	}

	/// <summary>
	/// Each call gives the next offset relative to directionIndex and advances adjacentNumber:
	/// ahead, then a side turn, the other side, back, then two diagonals. Example: space 150 and
	/// directionIndex 0 give (150,0,0) with direct 0, then (0,-150,0) with direct 2, and the fifth
	/// call gives (150,150,0) with direct 3. The sixth result also adds the item's own local
	/// position. From the seventh call, or for a directionIndex outside 0–3, it returns zero with
	/// direct equal to directionIndex.
	/// </summary>
	public Vector3 GetAdjacentDirect(out int direct){
		if (adjacentNumber == 0) {
			adjacentNumber++;
			if(directionIndex == 0){
				direct = 0;
				return Vector3.right * space;
			}
			if(directionIndex == 1){
				direct = 1;
				return Vector3.left * space;
			}
			if(directionIndex == 2){
				direct = 2;
				return Vector3.down * space;
			}
			if(directionIndex == 3){
				direct = 3;
				return Vector3.up * space;
			}
		} else if (adjacentNumber == 1) {
			adjacentNumber++;
			if(directionIndex == 0){
				direct = 2;
				return Vector3.down * space;
			}
			if(directionIndex == 1){
				direct = 3;
				return Vector3.up * space;
			}
			if(directionIndex == 2){
				direct = 1;
				return Vector3.left * space;
			}
			if(directionIndex == 3){
				direct = 0;
				return Vector3.right * space;
			}
		} else if (adjacentNumber == 2) {
			adjacentNumber++;
			if(directionIndex == 0){
				direct = 3;
				return Vector3.up * space;
			}
			if(directionIndex == 1){
				direct = 2;
				return Vector3.down * space;
			}
			if(directionIndex == 2){
				direct = 0;
				return Vector3.right * space;
			}
			if(directionIndex == 3){
				direct = 1;
				return Vector3.left * space;
			}
		} else if (adjacentNumber == 3) {
			adjacentNumber++;
			if(directionIndex == 0){
				direct = 1;
				return Vector3.left * space;
			}
			if(directionIndex == 1){
				direct = 0;
				return Vector3.right * space;
			}
			if(directionIndex == 2){
				direct = 3;
				return Vector3.up * space;
			}
			if(directionIndex == 3){
				direct = 2;
				return Vector3.down * space;
			}
		} else if (adjacentNumber == 4) {
			adjacentNumber++;
			if(directionIndex == 0){
				direct = 3;
				return (Vector3.right * space) + (Vector3.up * space);
			}
			if(directionIndex == 1){
				direct = 2;
				return (Vector3.left * space) + (Vector3.down * space);
			}
			if(directionIndex == 2){
				direct = 0;
				return (Vector3.down * space) + (Vector3.right * space);
			}
			if(directionIndex == 3){
				direct = 1;
				return (Vector3.up * space) + (Vector3.left * space);
			}
		} else if (adjacentNumber == 5) {
			adjacentNumber++;
			if(directionIndex == 0){
				direct = 0;
				return transform.localPosition + (Vector3.right * space) + (Vector3.down * space);
			}
			if(directionIndex == 1){
				direct = 1;
				return transform.localPosition + (Vector3.left * space) + (Vector3.up * space);
			}
			if(directionIndex == 2){
				direct = 2;
				return transform.localPosition + (Vector3.down * space) + (Vector3.left * space);
			}
			if(directionIndex == 3){
				direct = 3;
				return transform.localPosition + (Vector3.up * space) + (Vector3.right * space);
			}
		}
		direct = directionIndex;
		return Vector3.zero;
	}
	
}
