/*
 * Extends ListBase so that each item i gets sort order baseOrder + i * 10. After each render, it
 * reads the item height from the prefab and has Update shift the container so the list aligns to
 * the bottom.
 */
using UnityEngine;
using LitJson;
public class ListCraftMats : ListBase {
	public UILabel labelQuantity;
	
	public float itemHeight = 260;
	
	public int baseOrder=0;
	
	public override void renderPage (JsonData pData, int updateStart=-1, int updateLength=0)
	{
		base.renderPage (pData, updateStart, updateLength);
		
		itemHeight = itemPrefab.GetComponent<UIWidget>().height;
		isReposNextFrame = true;
		
		if(items!=null){
			for(int i=0; i<items.Count; i++){
				items[i].setSortOrderOffset(baseOrder + (i * 10));
			}
		}
	}

	bool isReposNextFrame = false;
	
	protected override void Update ()
	{
		base.Update ();
		
		//offset itemContainer position, bottom align
		if(isReposNextFrame){
			if(itemContainer!=null && items!=null && items.Count>0 && items[items.Count-1]!=null) {
				// Example: with the last item at local y -520 and a height of 260, the container
				// moves to y 520 + 130 = 650.
				itemContainer.transform.localPosition  = new Vector3(0, -items[items.Count-1].transform.localPosition.y + itemHeight/2f, 0);
			}
		}
	}
}
