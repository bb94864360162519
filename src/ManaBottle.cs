/*
 * Mana pickup that restores a percentage of maximum mana, never less than 5 points.
 */
using UnityEngine;

public class ManaBottle:Item {

    public override void Start() {
        base.Start();
        SoundManager.Play3dSound(gameObject,"Sounds/SFX/drop_MP");
	}
	
	public override void OnItemActive(int value){
        // Example: value 10 with manaMax 40 gives floor(4) = 4, which the minimum then raises to
        // 5.
        value = Mathf.FloorToInt(value / 100f * Character.instance.lifeUnit.manaMax);
        //magic value to make it relatively valuable
        if (value < 5) {
            value = 5;
        }
        Character.instance.lifeUnit.IncreaseMana(value);
		Character.instance.lifeUnit.playAnimRecharge();
		QuestManager.instance.UpdateSideQuests(name,"item",this.value);

		SoundManager.Play3dSound(gameObject,"Sounds/SFX/energy");
	}
}
