/*
 * Dropped material pickup: Active tries to add itemId to the backpack and shows a formatted
 * "backpack full" notice on failure. On success RemoveItem strips the Rigidbody2D and Collider2D,
 * after which Update flies the item toward the bag and destroys it on arrival, while OnItemActive
 * updates quests, achievements and tutorials and plays the pickup sound.
 */
using UnityEngine;

public class ItemDrop : Item {
	public string itemId;
	
	private float timeLasted = 0;
	private float maxDropSoundPlayTime = 1;
    public override void Start()
    {
        base.Start();
    }
	// Update is called once per frame
	public override void Update () {
        base.Update();
		if (timeLasted < maxDropSoundPlayTime) {
			timeLasted += Time.deltaTime;
		}

		// A missing collider marks an item already collected, since RemoveItem destroys it.
		if (GetComponent<Collider2D>() == null) {
			Vector3 backpackPos = GameManager.instance.GetBagPosition();
			float dist = Vector3.Distance(backpackPos, transform.position);
			transform.position = Vector3.MoveTowards(transform.position, backpackPos, FLY_TO_INV_SPEED * Time.deltaTime);
			// dist is measured before this frame's move, so the object is destroyed on the frame
			// after it comes within 0.1 of the bag.
			if (dist < 0.1f) {
				Destroy(gameObject);
			}
		}
	}
	public override void Active () {
        bool added = GameManager.instance.AddMaterialToBackpack(itemId);
        if (!added)
        {
            // The notice template is formatted with the material's display name.
            string noti = (string) ConfigManager.DescConfig["materials"]["backpackFully"];
            string materialName = ConfigManager.GetDisplayItemName(itemId);
            noti = string.Format(noti, materialName);
            GameManager.instance.CreateBackpackFullyTextUp(itemId, noti, Character.instance.transform.position, Color.yellow);
            return;
        }
        else
        {
            RemoveItem();
            OnItemActive(value);
        }
	}
	
	public override void OnItemActive(int value) {
		QuestManager.instance.UpdateSideQuests(itemId, "material", (float) 1, string.Empty);
		QuestManager.instance.UpdateActionCollection(itemId, value);

        if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("CollectMaterial1000Times"))
        {
            AchievementManager.instance.UpdateAchievement("CollectMaterial1000Times", 1);
        }

        if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("CollectAllTypesOfMaterial"))
        {
            string method = itemId;
            // Each material id is recorded once, so the progress passed on is the count of
            // distinct materials collected.
            if (!ConfigManager.InventoryPlayerConfig["CollectedMaterial"].ContainsString(method))
            {
                ConfigManager.InventoryPlayerConfig["CollectedMaterial"].Add(method);
                ConfigManager.SaveAchievementsData();
            }
            int numberOfMaterials = ConfigManager.InventoryPlayerConfig["CollectedMaterial"].Count;
            AchievementManager.instance.UpdateAchievement("CollectAllTypesOfMaterial", 1, numberOfMaterials);            
        }

        if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("Backpack"))
        {
            TutorialManager.instance.InitTutorial("backPack");
        }
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/material", false, true, 1f);
	}

    protected override void RemoveItem()
    {
        isTriggered = true;
        Destroy(GetComponent<Rigidbody2D>());
        Destroy(GetComponent<Collider2D>());
    }
}
