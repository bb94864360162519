/*
 * Renders JSON entries into a grid by reusing existing children in order and instantiating prefabs
 * only for the extra entries. Surplus children are hidden, then the grid is repositioned. Null
 * data returns before touching the children.
 */
using UnityEngine;
using LitJson;

public class ListBaseSimple : MonoBehaviour {
	public JsonData listData;
	public GameObject itemPrefab;
	public UIGrid grid;
    
	void Start () {
	
	}
	
	void Update () {
	
	}
    
	public void renderList(JsonData _listData){
		listData = _listData;
		if(listData==null) return;
        
		for(int i=0; i<listData.Count; i++){
			ListItemSimple item = null;
			if(i<grid.transform.childCount){
				item = grid.transform.GetChild(i).GetComponent<ListItemSimple>();
				item.gameObject.SetActive(true);
			}
			else item = ExtensionMethods.InstantiatePrefab<ListItemSimple>(grid.gameObject, itemPrefab, true, true);
			item.render(listData[i]);
		}
        

		for(int i=listData.Count; i<grid.transform.childCount; i++){
			grid.transform.GetChild(i).gameObject.SetActive(false);
		}
		grid.Reposition();
	}
}
