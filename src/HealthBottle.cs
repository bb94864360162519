/*
 * Health pickup that restores a percentage of maximum health and reports itself to side quests as
 * DuctTape.
 */
using UnityEngine;

public class HealthBottle:Item {
    
	public override void Start() {
		base.Start();
		name = "DuctTape";
		SoundManager.Play3dSound(gameObject, "Sounds/SFX/drop_HP");
	}
	
	public override void OnItemActive(int value){
        // value is a percentage: 25 with healthMax 130 gives floor(32.5) = 32.
        value = Mathf.FloorToInt(value/100f*Character.instance.lifeUnit.healthMax);
		Character.instance.lifeUnit.IncreaseHealth(value);
		Character.instance.lifeUnit.playAnimHeal();
		QuestManager.instance.UpdateSideQuests(name,"item",this.value);

		SoundManager.Play3dSound(gameObject,"Sounds/SFX/health");
	}
}
