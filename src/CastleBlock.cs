/*
 * A tower block that switches its own spawn doors on when activated at Level1 and off when
 * deactivated. Its skill lowers the static TheTower.cooldownReduction to 0.5 and pushes that value
 * into every spawn door of the tower while a buff effect is shown. CastleShot and MagicCrystal
 * also divide their timers by that same static factor, so the buff speeds them up as well.
 */
using UnityEngine;

public class CastleBlock : TowerBlock {

	public SpawnDoor[] spawners;
	public GameObject buffPref;
	public Transform buffParticleSpawnPos;
	GameObject buffParticle;
	// Use this for initialization
	public override void Start () {
		base.Start();
	}
	
	// Update is called once per frame
	public virtual void Update () {
		base.Update();
	}
    public override void Active(TowerComponentLevel currentLevel)
    {
        base.Active(currentLevel);
        // Spawners are switched on only at Level1; at other levels they are left as they are.
        if (currentLevel == TowerComponentLevel.Level1)
        {
            foreach (var spawner in spawners)
            {
                spawner.gameObject.SetActive(true);
            }
        }
    }
	public override void Deactive()
    {
        base.Deactive(); 
        foreach (var spawner in spawners)
        {
            spawner.gameObject.SetActive(false);
        }
    }
    public override void ActiveSkill()
    {
        base.ActiveSkill();
        SoundManager.Play3dSound(this.gameObject, "Sounds/SFX/trumpet", true, true, 1, false, true, 60, false);
        // SpawnDoor subtracts deltaTime / cooldownRate, so 0.5 makes its timer run twice as fast,
        // e.g. a 4 s wait passes in 2 s.
        TheTower.cooldownReduction = 0.5f;
        foreach (var item in tower.spawnDoors)
        {
            item.cooldownRate = TheTower.cooldownReduction;
        }
        // The instance is kept in buffParticle so InactiveSkill can destroy it.
        buffParticle = (GameObject)GameObject.Instantiate(buffPref);
        buffParticle.transform.parent = GameManager.instance.bulletsGroup;
        buffParticle.transform.position = buffParticleSpawnPos.position;
    }
    public override void InactiveSkill()
    {
        base.InactiveSkill();
        // The neutral factor of 1 makes every timer that divides by it run at normal speed again.
        TheTower.cooldownReduction = 1;
        foreach (var item in tower.spawnDoors)
        {
            item.cooldownRate = TheTower.cooldownReduction;
        }
        Destroy(buffParticle);
    }
}
