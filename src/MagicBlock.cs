/*
 * A tower block that switches its eagle spawner on and off with activation. Its skill shields the
 * blocks that tower.GetNearestBlock returns for this block's index, tints them and plays a looping
 * ward sound. InactiveSkill walks the nearBlocks list that ActiveSkill fills and then clears it,
 * so it must follow ActiveSkill.
 */
using UnityEngine;
using System.Collections.Generic;

public class MagicBlock : TowerBlock
{
    public SpawnDoor eagleSpawner;

    List<TowerBlock> nearBlocks;
    private AudioSource defenseSound;
    // Use this for initialization
    public override void Start()
    {
        base.Start();        
    }

    // Update is called once per frame
    public virtual void Update()
    {
        base.Update();
    }
    public override void Active(TowerComponentLevel currentLevel)
    {
        base.Active(currentLevel);
        eagleSpawner.gameObject.SetActive(true);
    }
    public override void Deactive()
    {
        base.Deactive();
        eagleSpawner.gameObject.SetActive(false);
    }
    public override void ActiveSkill()
    {
        base.ActiveSkill();
        defenseSound = SoundManager.Play3dSound(gameObject, "Sounds/SFX/tower_defense_ward", true, true, 1, true, false, 60, false);
        // The list is stored so InactiveSkill removes the shield from exactly the blocks that
        // received it.
        nearBlocks = tower.GetNearestBlock(index);
        foreach (var item in nearBlocks)
        {
            item.GetComponent<LifeUnit>().hasShield = true;
            item.SetFadeMainColor(new Color(1299435 / 1000000f, 201 / 255f, 0, 0.5f), true);
        }
    }
    public override void InactiveSkill()
    {
        base.InactiveSkill();
        if(defenseSound != null){
			defenseSound.Stop();
			GameObject.Destroy(defenseSound.gameObject);
		}
        foreach (var item in nearBlocks)
        {
            // Blocks destroyed while the skill ran are skipped.
            if (item != null)
            {
                LifeUnit tool = item.GetComponent<LifeUnit>();
                if (tool != null)
                {
                    tool.hasShield = false;
                    // A fully transparent colour is passed in place of the shield tint.
                    item.SetFadeMainColor(new Color(1, 1, 1, 0), false);
                }

            }
        }
        nearBlocks.Clear();

    }
}
