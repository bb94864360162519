/*
 * Coin pickup. Activation adds gold to the backpack, advances the coin side quest, the Nuts
 * progress stat and the nut achievements, and plays sounds. Its RemoveItem only strips physics,
 * without the base float-and-fade. The missing collider then makes Update fly the coin to the bag
 * and destroy it there. The drop sound plays only for coins collected within the first second
 * after spawning.
 */
using UnityEngine;

public class Coin:Item {

	/// <summary>
	/// Seconds since spawn, only advanced until it reaches maxDropSoundPlayTime.
	/// </summary>
	float timeLasted;
	float maxDropSoundPlayTime = 1f;
	public override void Start() {
		base.Start();
	}

	public override void Update () {

		base.Update ();
		if (timeLasted < maxDropSoundPlayTime) {
			timeLasted +=Time.deltaTime;
		}
		if (GetComponent<Collider2D>() == null){
			var bagPos = GameManager.instance.GetBagPosition();
			// Distance is measured before the move, so destruction happens on the frame after the
			// coin arrives within 0.1 units.
			var dis = Vector3.Distance(bagPos,transform.position);
			// MoveTowards never overshoots; at 120 units per second, a coin 6 units away arrives
			// in about 0.05 s.
			transform.position = Vector3.MoveTowards(transform.position,bagPos,FLY_TO_INV_SPEED*Time.deltaTime);
			if (dis<=0.1f){
				Destroy(gameObject);
			}
			
		}
    }

	public override void OnItemActive(int value){
		GameManager.instance.AddGoldToBackpack(value);
		QuestManager.instance.UpdateSideQuests("Coin","coin",value);

		if (ConfigManager.InventoryPlayerConfig.ContainsKey("ProgressStats")){
			// Adds to the stored Nuts total only when the ProgressStats section exists.
			ConfigManager.InventoryPlayerConfig["ProgressStats"]["Nuts"] = this.value + (int)ConfigManager.InventoryPlayerConfig["ProgressStats"]["Nuts"];
		}
		
		if (ConfigManager.achievementsData["currentAchievements"].ContainsKey( "Collect1000NutsInOnePlayThrough" )){
			AchievementManager.instance.UpdateAchievement("Collect1000NutsInOnePlayThrough",this.value);
		}
		
		if (ConfigManager.achievementsData["currentAchievements"].ContainsKey( "Collect10000Nuts" )){
			AchievementManager.instance.UpdateAchievement("Collect10000Nuts",this.value);
		}

		SoundManager.Play3dSound(gameObject,"Sounds/SFX/coin",false,true,5+value);
		if (timeLasted <= maxDropSoundPlayTime) {
			SoundManager.Play3dSound(gameObject,"Sounds/SFX/drop_coin");
		}
	}

	/// <summary>
	/// Unlike the base class, the coin is not tweened or destroyed here; Update flies it to the
	/// bag.
	/// </summary>
	protected override void RemoveItem() {
		isTriggered = true;
        Destroy(GetComponent<Rigidbody2D>());
        Destroy(GetComponent<Collider2D>());
    }

    protected void OnCollisionEnter2D(Collision2D coll)
    {
    }
}
