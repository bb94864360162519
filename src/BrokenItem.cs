/*
 * Breakable scenery that shatters when a team-0 damage trigger touches it. Explode hides the main
 * sprite, activates the child tile sprites and gives each one a velocity away from the blast
 * point. It then drops loot, possibly a key and pending quest items, and updates room and
 * achievement counters. Explode relies on the spriteRenderer and brokenTiles that Start fills.
 * Destroying the Collider2D is the signal Update reads to move and fade the tiles and then remove
 * the object. GetSprite is a separate static cache for item sprites loaded from Resources.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;

public class BrokenItem : MonoBehaviour {

	/// <summary>
	/// Shared by all instances and never cleared. A name that fails to load is stored as null and
	/// is not retried, because ContainsKey then succeeds.
	/// </summary>
	public static Dictionary<string,Sprite> spriteDic = new Dictionary<string, Sprite>();
	/// <summary>
	/// Anything other than NONE makes InitCoins create exactly this item instead of rolling for
	/// materials or a random item.
	/// </summary>
	public ItemEnum itemType;
	SpriteRenderer spriteRenderer;
	/// <summary>
	/// Overwritten in Start with each child's SpriteRenderer in child order, so index i here
	/// matches explodeVelocities[i].
	/// </summary>
	public SpriteRenderer[] brokenTiles;
	/// <summary>
	/// Filled only in Explode, one entry per broken tile; Update indexes it in step with
	/// brokenTiles.
	/// </summary>
	Vector3[] explodeVelocities;

	/// <summary>
	/// Seconds between the explosion and destruction. Alpha falls by 1 per second, so a sprite
	/// starting at alpha 1 is still near 0.85 when it is destroyed.
	/// </summary>
	float destroyTime = 0.15f;

	void Start(){
		spriteRenderer = GetComponent<SpriteRenderer>();
		
		Vector3 size = spriteRenderer.bounds.size;
		brokenTiles = new SpriteRenderer[transform.childCount];
		for (int i = 0; i<brokenTiles.Length; i++){
			// Each child is expected to carry a SpriteRenderer, because Update and Explode use
			// every entry without a null check.
			brokenTiles[i] = transform.GetChild(i).GetComponent<SpriteRenderer>();
		}
	}

	void Update(){
		// A missing collider means Explode has run. Destroy is deferred to the end of the frame,
		// so the fade begins on the following frame.
		if (GetComponent<Collider2D>()==null){
			destroyTime-=Time.deltaTime;
			if (destroyTime<0){
				Destroy(gameObject);
			}
			// The main sprite is disabled, but its color still holds the running fade; every tile
			// copies it so all pieces fade together.
			Color color = spriteRenderer.color;
			color.a -= 1*Time.deltaTime;
			spriteRenderer.color = color;
			int i=0;
			foreach (SpriteRenderer brokenTile in brokenTiles){
				brokenTile.transform.position += explodeVelocities[i]*Time.deltaTime;
				brokenTile.color = color;
				i++;
			}
		}
	}

	/// <summary>
	/// pos is the blast origin; the tiles fly away from it.
	/// </summary>
	void Explode(Vector3 pos){
		if (EventManager.instance.onBreakableItemBroken != null) {
			EventManager.instance.onBreakableItemBroken(this);	
		}

        spriteRenderer.enabled = false;

		explodeVelocities = new Vector3[brokenTiles.Length];
		// Direction from the blast point to this item, flattened to the XY plane.
		Vector3 vec = transform.position - pos;
		vec.z = 0;
		// The z angle of the rotation that maps vec onto +X is minus vec's own angle. Negating the
		// sine below turns it back, so before the spread is added each tile's velocity points
		// along vec.
		Vector3 targetEuler = Quaternion.FromToRotation(vec,Vector3.right).eulerAngles;
		for (int i = 0;i<explodeVelocities.Length;i++){
			// Integer Random.Range excludes its maximum, so the spread is -80 to 79 degrees.
			// Example: vec along +X with an offset of 30 gives about (17.3, -10), speed 20.
			Vector3 rotationEuler = (targetEuler+UnityEngine.Random.Range(-80,80)*Vector3.forward);
			float vY = -Mathf.Sin(rotationEuler.z*Mathf.Deg2Rad)*20;
			float vX = Mathf.Cos(rotationEuler.z*Mathf.Deg2Rad)*20;
			explodeVelocities[i] = new Vector3(vX,vY,0);
			brokenTiles[i].gameObject.SetActive(true);
		}
		// Reads the BoxCollider2D size before the next line schedules the collider's removal.
		InitCoins(GetComponent<BoxCollider2D>().size);
		Destroy(GetComponent<Collider2D>());
		Destroy(GetComponent<Rigidbody2D>());

        //drop key after break breakableItem
        if (Room.instance.roomData.spawnByItemCount > 0)
        {
            //the fewer breakables remain, the higher the chance to drop the key
            int keyFlag = UnityEngine.Random.Range(0, Room.instance.currentItemsCount);
            // Integer Range excludes the maximum, so the chance is 1 in currentItemsCount. With 4
            // breakables left it is 1/4; with 1 left a key always drops.
            if (keyFlag == 0)
            {

                //CreateKey
                GameManager.instance.CreateItem(transform.position, ItemEnum.KEY);
                // Zeroing the counter stops any later breakable in this room from dropping another
                // key.
                Room.instance.roomData.spawnByItemCount = 0;
            }
        }

	    if (Room.instance.roomData.questItems.Count>0) {
	        var i = 0;
	        // The index is advanced by hand because Remove shifts the next item into slot i;
	        // continue then rolls that item without skipping it. Each pending quest item rolls
	        // independently at 1 in currentItemsCount.
	        while (i<Room.instance.roomData.questItems.Count) {
                string itemId = Room.instance.roomData.questItems[i];
	            int dropFlag = UnityEngine.Random.Range(0, Room.instance.currentItemsCount);
                if (dropFlag==0) {
                    GameManager.instance.CreateItem(transform.position, itemId);
                    Room.instance.roomData.questItems.Remove(itemId);
                    continue;
                }
	            i++;
	        }
	    }
	    // Decremented only after the rolls, so this breakable still counts itself in the odds.
	    Room.instance.currentItemsCount--;

        //playSound
        SoundManager.Play3dSound(gameObject, new string[] { "Sounds/SFX/breakable_1", "Sounds/SFX/breakable_2" });
       
		// Achievement progress is sent only when the key is present in the current achievements
		// data.
		if (ConfigManager.achievementsData["currentAchievements"].ContainsKey( "Break100BreakableInOnePlayThrough" )){
			AchievementManager.instance.UpdateAchievement("Break100BreakableInOnePlayThrough",1);
		}
		
		if (ConfigManager.achievementsData["currentAchievements"].ContainsKey( "Break300Breakables" )){
			AchievementManager.instance.UpdateAchievement("Break300Breakables",1);
		}
	}

	/// <summary>
	/// Only team-0 damage triggers break it. The blast origin is taken 1.5 units above the
	/// character, not at the trigger.
	/// </summary>
	void OnTriggerEnter2D(Collider2D collider){
        DamageTrigger dtrigger = collider.GetComponent<DamageTrigger>();
		if (dtrigger!=null){
			if (dtrigger.teamId == 0){
                Explode(Character.instance.transform.position+Vector3.up*1.5f);
			}
		}
    }

	/// <summary>
	/// size is used only to offset the random item below the centre.
	/// </summary>
	void InitCoins(Vector2 size){
        if (itemType != ItemEnum.NONE)
        {
            GameManager.instance.CreateItem(transform.position, itemType);
        }
        else
        {
            //random material
            var rdFlag = PseudoRandom.instance.GetRandomChange("BrokenItem_CoinDropChance", 50);
            // The 50 goes to PseudoRandom under its own key, in the same form Coffer uses for its
            // percentage rates.
            if (rdFlag)
            {
                // objectRate is a [min, max] pair for the per-level material multiplier.
                JsonData matObj = ConfigManager.brokenItemsConfig["coin"]["objectRate"];
                float pendingDropMat = UnityEngine.Random.Range(matObj[0].ToFloat(), matObj[1].ToFloat());
                float mat = (GameManager.instance.room.GetComponent<Room>().roomData.level + 1) * pendingDropMat;
                // Example: room level 2 and a rolled 1.4 give 3 × 1.4 = 4.2, which rounds up to 5
                // materials.
                int dropMat = (int)System.Math.Ceiling(mat);
                //dropMaterial
                GameManager.instance.DropMaterials(gameObject.transform.position, dropMat, ConfigManager.MaterialDropRateConfig["breakable"]);
		
            }else{
                // The random item spawns a third of the collider height below the centre.
                GameManager.instance.CreateRandomItem(transform.position+-Vector3.up*size.y/3);

            }
        }
    }

	public static Sprite GetSprite(string name){
		if (spriteDic.ContainsKey(name))
			return spriteDic[name];
		Sprite iconSprite2 =  Resources.Load("Sprites/Items/"+name, typeof(Sprite)) as Sprite;
		spriteDic[name] = iconSprite2;
		return iconSprite2;
	}
	
	void OnDestroy(){

	}
	
}
