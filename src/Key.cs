/*
 * Key pickup worth 1 that adds to the player's keys via GameManager, updates side-quest and
 * achievement progress, and plays a drop sound on each collision.
 */
using UnityEngine;

public class Key:Item {

    public override void Start() {
        base.Start();
        value = 1;
        // Integer Range gives -20 to 19; the force is applied at world point (0, 1, 0), so it can
        // also spin the key.
        this.GetComponent<Rigidbody2D>().AddForceAtPosition(new Vector2(UnityEngine.Random.Range(-20, 20), 0), Vector3.up);
    }

    public override void OnItemActive(int value){
		GameManager.instance.OnGetAKey(value);
		QuestManager.instance.UpdateSideQuests(name,"item",this.value);
		if (ConfigManager.achievementsData["currentAchievements"].ContainsKey( "PickUp50Keys" )){
			AchievementManager.instance.UpdateAchievement("PickUp50Keys",this.value);
		}

	}
    
	protected void OnCollisionEnter2D(Collision2D coll)
    {
            SoundManager.Play3dSound(gameObject,"Sounds/SFX/drop_key",true,true,1,false,true,60);
    }
}
