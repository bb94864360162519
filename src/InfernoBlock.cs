/*
 * A tower block that, while active, runs its fire sprays in cycles: they burn for fireTime
 * seconds, stop for fireDelay seconds, then start again. Active starts the sprays, a looping burn
 * sound and, at Level1, the spawn door; Deactive undoes all three. Its skill launches a bomb
 * upward whose ground fire lasts activeSkillDuration. Start copies this block's damage rate into
 * each spray once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InfernoBlock : TowerBlock
{

    public fireSpray[] fires;
    public SpawnDoor spawnDoor;

    public float fireTime = 5;
    public float fireDelay = 2;

    public GameObject fireBombPref;
    public Transform fireBombSpawnPos;
    float fireTimeCount;

	private AudioSource burnLoopAudio;
    // Use this for initialization
    public override void Start()
    {
        base.Start();
        foreach (var item in fires)
        {
            item.damageRate = this.damageRate;
        }
        // The first pause comes after fireTime seconds of active time, since the countdown only
        // runs while actived.
        fireTimeCount = fireTime;
    }
    public virtual void Update()
    {
        base.Update();
        

        if (actived)
        {
            if (fireTimeCount > 0)
            {
                fireTimeCount -= Time.deltaTime;
            }
            if (fireTimeCount <= 0)
            {
                // The next countdown includes the pause because StopFire's wait runs alongside it,
                // so 5 + 2 = 7 seconds covers 2 s off and 5 s burning.
                fireTimeCount = fireTime + fireDelay;
                StartCoroutine(StopFire());

            }
        }
    }


    IEnumerator StopFire()
    {
        foreach (var item in fires)
        {
            item.Reset();
        }
        yield return new WaitForSeconds(fireDelay);
        // Checking again after the wait keeps a block that was deactivated during the pause from
        // restarting its sprays.
        if (actived)
        {
            foreach (var item in fires)
            {
                item.Play();
            }
        }
    }
    public override void Active(TowerComponentLevel currentLevel)
    {
        base.Active(currentLevel);
		// The returned source is kept so Deactive can stop and destroy it.
		burnLoopAudio = SoundManager.Play3dSound(gameObject, "Sounds/SFX/tower_burn_loop", true, true, 0.1f, true, false, 60, false);
        foreach (var item in fires)
        {
            item.Play();
        }
        if (currentLevel == TowerComponentLevel.Level1)
        {
            spawnDoor.gameObject.SetActive(true);
        }
    }
    public override void Deactive()
    {
        base.Deactive();
        // burnLoopAudio is null until Active has stored a source.
        if(burnLoopAudio != null){
			burnLoopAudio.Stop();
			GameObject.Destroy(burnLoopAudio.gameObject);
		}
        foreach (var item in fires)
        {
            item.Reset();
        }
        spawnDoor.gameObject.SetActive(false);
    }
    public override void ActiveSkill()
    {
        base.ActiveSkill();
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/tower_burn_shot", true, true, 1, false, true, 60, false);
        GameObject fireBomb = (GameObject)GameObject.Instantiate(fireBombPref);
        fireBomb.transform.position = fireBombSpawnPos.position;
        // The bomb is thrown straight up at 25 with a random spin; InfernoBomb explodes it when it
        // touches a collider named Bottom.
        fireBomb.GetComponent<Rigidbody2D>().velocity = Vector3.up * 25;
        fireBomb.GetComponent<Rigidbody2D>().angularVelocity = UnityEngine.Random.Range(100f, 120f);
        // The fire left behind by the bomb lasts as long as the skill.
        fireBomb.GetComponent<InfernoBomb>().activeFireTime = activeSkillDuration;
    }
}
