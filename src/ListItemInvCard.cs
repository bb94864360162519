/*
 * An inventory card that turns an item's data into card art, a type badge, mana costs, a
 * description, up to two main stats, a skills sub-list and a star row. _render fills most parts
 * only when their widget is assigned and hides a part when its data key is missing. Icon atlas and
 * card art depend on the blueprint flag and the item type, and showing a new card removes its id
 * from ConfigManager's new-item sets.
 */
using UnityEngine;
using LitJson;

public class ListItemInvCard : ListItem {

	public UISprite spriteNew;
	public UISprite background;

	public ListBaseSimple listStats;

	public UISprite spriteStat1;
	public UISprite spriteStat2;
	public UILabel labelStat1;
	public UILabel labelStat2;
	public UILabel labelDesc;
	public UISprite spriteTypeBG;
	public UISprite spriteTypeIcon;
	public GameObject starContainer;
	public UISprite[] stars;

	public UISprite spriteBackface;
	
	public bool isCraftInv;

	public UILabel manaCostText;
	public UILabel manaPerSCostText;
	public GameObject manaCostGroup;
	public GameObject manaPerSCostGroup;

	
	public override void firstTimeInit()
	{
		base.firstTimeInit();

		// Stars are collected once from the child sprites of starContainer, so stars[i] is the
		// i-th sprite found.
		if (starContainer != null)
			stars = starContainer.GetComponentsInChildren<UISprite>();
	}



	public override void _render(JsonData _data)
	{
		base._render(_data);

		if (data == null)
			return;

		string type = data["type"].ToString();

		// isCraftInv keeps its previous value when the key is absent.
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
	    
		if( spriteNew != null )
		{
			if( data.ContainsKey( "isNew" ) )
			{
				bool isNew = data["isNew"].ToBool();
				spriteNew.gameObject.SetActive( isNew );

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

		// Misc items hide the type badge; any other type gets an EquipSlot_ sprite built from its
		// type.
		bool miscItem = type == "misc";

		if (spriteTypeBG != null)
			spriteTypeBG.gameObject.SetActive( !miscItem );

		if (spriteTypeIcon != null)
			spriteTypeIcon.gameObject.SetActive( !miscItem );

		if (!miscItem && spriteTypeIcon != null)
			spriteTypeIcon.spriteName = "EquipSlot_" + type.ToUpperFirstLetter();


		// Blueprint art takes priority over type. Helmet, armor, gloves and boots share the Armor
		// art, and every other type uses front and back sprite names built from itself.
		if (isCraftInv)
		{
			if (spriteBackface != null)
				spriteBackface.spriteName = "InvCardBack_Blueprint";

			if (background != null)
				background.spriteName = "InvCardFront_Blueprint";
		}
		else if(type.In(new string[]{"helmet", "armor", "gloves", "boots"})){

			if (spriteBackface != null)
				spriteBackface.spriteName = "InvCardBack_Armor";

			if (background != null)
				background.spriteName = "InvCardFront_Armor";
		}else{

			if (spriteBackface != null)
				spriteBackface.spriteName = "InvCardBack_" + type.ToUpperFirstLetter();
	
			if (background != null)
				background.spriteName = "InvCardFront_" + type.ToUpperFirstLetter();
		}
		

		// The cost labels are written whenever their keys exist, even if no group is assigned, so
		// manaCostText and manaPerSCostText must be set for such items.
		if(data.ContainsKey("useMana")){
			if(manaCostGroup != null){
				manaCostGroup.gameObject.SetActive(true);
			}
			manaCostText.text = string.Empty + data["useMana"];
		}else{
			if(manaCostGroup != null){
				manaCostGroup.gameObject.SetActive(false);
			}
		}

		if(data.ContainsKey("manaOverTime")){
			if(manaPerSCostGroup != null){
				manaPerSCostGroup.gameObject.SetActive(true);
			}
			manaPerSCostText.text = string.Empty + data["manaOverTime"];
		}else{
			if(manaPerSCostGroup != null){
				manaPerSCostGroup.gameObject.SetActive(false);
			}
		}

		if (labelDesc != null )
		{
			if (data.ContainsKey("desc") )
			{
				labelDesc.gameObject.SetActive(true);
				labelDesc.text = data["desc"].ToString();
			}else{
				labelDesc.gameObject.SetActive(false);
			}
	    }


		if (spriteStat1 != null && labelStat1 != null )
		{
			if (data.ContainsKey("mainStatName"))
			{
				spriteStat1.gameObject.SetActive( true );
				labelStat1.gameObject.SetActive( true );

				// The stat icon is named after the stat and resized by MakePixelPerfect; a value
				// key must exist whenever the matching name key does.
				spriteStat1.spriteName = "InvCardStat_" + data["mainStatName"].ToString();
	    		spriteStat1.MakePixelPerfect();

				labelStat1.text = data["mainStatValue"].ToString();
			}
			else
			{
				spriteStat1.gameObject.SetActive( false );
				labelStat1.gameObject.SetActive( false );
			}
		}


		
		if (spriteStat2 != null && labelStat2 != null )
		{
			if (data.ContainsKey("mainStat2Name"))
			{
				spriteStat2.gameObject.SetActive( true );
				labelStat2.gameObject.SetActive( true );

				spriteStat2.spriteName = "InvCardStat_" + data["mainStat2Name"].ToString();
				spriteStat2.MakePixelPerfect();
				
				labelStat2.text = data["mainStat2Value"].ToString();
			}
			else
			{
				spriteStat2.gameObject.SetActive( false );
				labelStat2.gameObject.SetActive( false );
			}
		}

		if (listStats != null)
		{
			if (data.ContainsKey("skills"))
			{
				listStats.gameObject.SetActive( true );

				// Builds one entry per skill with skillId, icon name and level, in the order of
				// the skills object's keys, and renders them into listStats.
				JsonData newData = new JsonData();
				for(int i = 0; i < data["skills"].Count; i ++){
					string skillId = data["skills"].GetKeyByIndex(i);
					int skillLevel = (int)data["skills"][skillId];
					string ccc = ConfigManager.itemColorsHex[type];
					if(isCraftInv)
						ccc = ConfigManager.itemColorsHex_Blueprint;

					JsonData jd = new JsonData ();
					jd["skillId"] = skillId;
					jd["icon"] = "upgade_skill_icon_" + skillId;
					jd["level"] = skillLevel;
					newData.Add (jd);	
				}
				listStats.renderList (newData);
			}
			else
			{
				listStats.gameObject.SetActive( false );
			}
		}

		if (stars != null)
		{
			if( data.ContainsKey("stars") ) 
			{
				starContainer.SetActive(true);
				// Shows the first starCount stars and hides the rest: 3 with five sprites leaves
				// stars 0–2 visible, and a count above the array size shows all.
				int starCount = data["stars"].ToInt();
				for( int i = 0; i < stars.Length; i ++ )
				{
					stars[i].gameObject.SetActive(i < starCount);
				}
			}
			else
			{
				starContainer.SetActive(false);
			}
		}
	}




	public override void clearAll()
	{
		base.clearAll();
	}

	protected override void Update()
	{
		base.Update();
	}
}
