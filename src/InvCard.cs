/*
 * Fills an inventory card from its JsonData: it picks the atlas and the card face sprites from the
 * item type and the blueprint flag, then shows or hides the new badge, type icon, two main stats,
 * skill icons, stars and mana costs. Each part is hidden when its key is absent from the data.
 * firstTimeInit caches the star sprites so that ProcessData can show the first N of them.
 */
using UnityEngine;
using LitJson;
using System.Linq;

public class InvCard : TooltipBase {
    public UISprite spriteNew;
    public ListBaseSimple listStats;
    public UISprite spriteIcon;
    public UISprite spriteStat1;
    public UISprite spriteStat2;
    public UILabel labelStat1;
    public UILabel labelStat2;
    public UISprite spriteTypeBG;
    public UISprite spriteTypeIcon;
    public GameObject starContainer;

    public UISprite[] stars;

    public UISprite spriteBackface;

    public bool isCraftInv;





    public override void firstTimeInit () {
		base.firstTimeInit();
		// Passing true includes inactive sprites, so stars hidden by an earlier card are still
		// found.
		stars = starContainer.GetComponentsInChildren<UISprite>(true);
    }
    protected override void Start () {
        base.Start();
    }
    

    public UILabel manaCostText;
    public UILabel manaPerSCostText;
    public GameObject manaCostGroup;
    public GameObject manaPerSCostGroup;
    public override void ProcessData () {
		base.ProcessData();
        // With no data the card keeps whatever it last showed.
        if (data == null) {
            return;
        }
        var invType = data["type"].ToString();
        // Overwritten only when the key is present; otherwise the earlier value, from the
        // inspector or an earlier data set, stays.
        if (data.ContainsKey("isCraftInv")) {
            isCraftInv = data["isCraftInv"].ToBool();
        }
        if (isCraftInv) {
            if (spriteIcon != null) {
                spriteIcon.atlas = GUIManager.instance.atlasBlueprint;
            }
        } else {
            if (spriteIcon != null) {
                spriteIcon.atlas = GUIManager.instance.atlasWeapon;
            }
        }
        
        if (data.ContainsKey("isNew")) {
			spriteNew.gameObject.SetActive(data["isNew"].ToBool());
		} else {
            spriteNew.gameObject.SetActive(false);
		}

        // "misc" items show no type background or slot icon.
        bool isTypeMisc = invType == "misc";
        if (spriteTypeBG != null) {
            spriteTypeBG.gameObject.SetActive(!isTypeMisc);
        }
        if (spriteTypeIcon != null) {
            spriteTypeIcon.gameObject.SetActive(!isTypeMisc);
        }
        if (!isTypeMisc) {
            if (spriteTypeIcon != null) {
                spriteTypeIcon.spriteName = ("EquipSlot_" + invType.ToUpperFirstLetter());
            }
        }

        if (isCraftInv) {
            spriteBackface.spriteName = "InvCardBack_Blueprint";
            background.spriteName = "InvCardFront_Blueprint";
        } else {
            string backName;
            string frontName;
            // The four armour slots share the armour card faces, and every other type uses faces
            // named after the type.
            if (new string[] { "helmet", "armor", "gloves", "boots" }.Contains(invType)) {
                backName = "InvCardBack_Armor";
                frontName = "InvCardFront_Armor";
            } else {
                backName = "InvCardBack_" + invType.ToUpperFirstLetter();
                frontName = "InvCardFront_" + invType.ToUpperFirstLetter();
            }
            spriteBackface.spriteName = backName;
            background.spriteName = frontName;
        }

        // MakePixelPerfect resizes the sprite to its native size after the sprite name changes.
        if (data.ContainsKey("icon")) {
			spriteIcon.gameObject.SetActive(true);
			spriteIcon.spriteName = data["icon"].ToString();
			spriteIcon.MakePixelPerfect();
		} else {
            spriteIcon.gameObject.SetActive(false);
        }

		if (data.ContainsKey("mainStatName")) {
			spriteStat1.gameObject.SetActive(true);
			labelStat1.gameObject.SetActive(true);
			spriteStat1.spriteName = "InvCardStat_" + data["mainStatName"].ToString();
			spriteStat1.MakePixelPerfect();
			// A mainStatValue entry is read whenever mainStatName is present; the same holds for
			// the second stat.
			labelStat1.text = data["mainStatValue"].ToString();
		} else {
			spriteStat1.gameObject.SetActive(false);
			labelStat1.gameObject.SetActive(false);
		}

		if (data.ContainsKey("mainStat2Name")) {
			spriteStat2.gameObject.SetActive(true);
			labelStat2.gameObject.SetActive(true);
			spriteStat2.spriteName = "InvCardStat_" + data["mainStat2Name"].ToString();
			spriteStat2.MakePixelPerfect();
			labelStat2.text = data["mainStat2Value"].ToString();
		} else {
			spriteStat2.gameObject.SetActive(false);
			labelStat2.gameObject.SetActive(false);
		}
        if (data.ContainsKey("skills")) {
            listStats.gameObject.SetActive(true);
            var listDataSkilLevels = new JsonData();
            // The skills entry maps skill ids to levels, and each entry becomes one icon row for
            // listStats.
            for (int i = 0; i < data["skills"].Count; i++) {
                var skillId = data["skills"].GetKeyByIndex(i);
                var skillLevel = (int)data["skills"][skillId];
                var color = ConfigManager.itemColorsHex[invType];
                if (isCraftInv) {
                    color = ConfigManager.itemColorsHex_Blueprint;
                }
                JsonData skillIconData = new JsonData();
                skillIconData["skillId"] = skillId;
                skillIconData["icon"] = "upgade_skill_icon_" + skillId;
                skillIconData["level"] = skillLevel;
                listDataSkilLevels.Add(skillIconData);
            }
            listStats.renderList(listDataSkilLevels);
            // Overrides the grid's own layout with three columns, where x = 15 + column * 65 and y
            // = -20 - row * 50. Index 4 lands in column 1, row 1, at (80, -70).
            for (int i = 0; i < listStats.grid.transform.childCount; i++) {
                Vector3 position = Vector3.zero;
                position.x = 15 + (i % 3) * 65;
                position.y = -20 + (i / 3) * -50;
                listStats.grid.transform.GetChild(i).localPosition = position;
            }
        } else {
            listStats.gameObject.SetActive(false);
        }
        if (data.ContainsKey("stars")) {
			starContainer.SetActive(true);
			// This local count shadows the stars field, which holds the sprites. With a count of 3
			// and five sprites, sprites 0 to 2 are shown and 3 to 4 are hidden.
			var stars = data["stars"].ToInt();
			for (int i = 0; i < this.stars.Length; i++) {
				var curSprite = this.stars[i];
				if (i < stars) {
					curSprite.gameObject.SetActive(true);
				} else {
					curSprite.gameObject.SetActive(false);
				}
			}
		} else {
            starContainer.SetActive(false);
        }


        if (data.ContainsKey("useMana")) {
            if (manaCostGroup != null) {
                manaCostGroup.gameObject.SetActive(true);
            }
            // The text is written even when the group is null, so the label itself must be
            // assigned.
            manaCostText.text = string.Empty + data["useMana"];
        } else if (manaCostGroup != null) {
            manaCostGroup.gameObject.SetActive(false);
        }

        if (data.ContainsKey("manaOverTime")) {
            if (manaPerSCostGroup != null) {
                manaPerSCostGroup.gameObject.SetActive(true);
            }
            manaPerSCostText.text = string.Empty + data["manaOverTime"];
        } else if (manaPerSCostGroup != null) {
            manaPerSCostGroup.gameObject.SetActive(false);
        }
    }


	protected override void Update () {
        base.Update();
	}
}
