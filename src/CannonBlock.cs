/*
 * Runs a cannon block. Activation shows each side cannon and calls its Active, and deactivation
 * hides them. The repair skill takes nearby blocks from tower.GetNearestBlock and heals each
 * living one at once, then again while usingSkill stays set. When the skill ends, the repair sound
 * stops and the list is cleared.
 */
using UnityEngine;
using System.Collections.Generic;
public class CannonBlock : TowerBlock {
    public float hpPerSecond = 15;
    public GameObject reparePref;
    public CannonGunSide[] cannons;
    private float time;
    private List<TowerBlock> nearBlocks;
    private AudioSource repairSound;
	// Use this for initialization
	public override void Start() {
        base.Start();
	   
	}

	// Update is called once per frame
	public virtual void Update() {
        base.Update();
        // time counts down only while the skill runs. RegenHP resets it to 2, so hpPerSecond is
        // added once every 2 seconds, for example 15 every 2 seconds by default.
        if (usingSkill) {
            if (time <= 0) {
                RegenHP();
            } else {
                time -= Time.deltaTime;
            }
        }
	}

    public override void Active(TowerComponentLevel currentLevel)
    {
        base.Active(currentLevel);
        foreach(CannonGunSide cannon in cannons)
        {
            cannon.gameObject.SetActive(true);
            cannon.Active();
        }
       
    }

    public override void Deactive()
    {
        base.Deactive();
        foreach (CannonGunSide cannon in cannons) {
            cannon.gameObject.SetActive(false);
        }

    }

    public override void ActiveSkill()
    {
        base.ActiveSkill();

        // The returned AudioSource is kept so InactiveSkill can stop it and destroy its
        // GameObject.
        repairSound = SoundManager.Play3dSound(gameObject, "Sounds/SFX/tower_repair", true, true, 1, true, false, 60, false);

        nearBlocks = tower.GetNearestBlock(index);
        RegenHP();
    }

    public override void InactiveSkill()
    {
        base.InactiveSkill();
        if (repairSound != null)
        {
            repairSound.Stop();
            Destroy(repairSound.gameObject);
        }


        nearBlocks.Clear();

    }

    void RegenHP() {
        foreach (TowerBlock towerBlock in nearBlocks) {
            LifeUnit life = towerBlock.GetComponent<LifeUnit>();
            // Blocks without a LifeUnit, or already dead, are skipped with no repair effect and no
            // floating text.
            if (life != null && !life.died) {
                life.IncreaseHealth(hpPerSecond);

                GameObject repair = (GameObject)Instantiate(reparePref);
                repair.transform.parent = GameManager.instance.bulletsGroup;
                repair.transform.position = life.transform.position + Vector3.up * 2.5f;
                Destroy(repair, 2f);
                GameManager.instance.CreateTextUp("+" + hpPerSecond, towerBlock.transform.position + Vector3.up * 2, Color.green);
            }
        }
        time = 2f;
    }
}
