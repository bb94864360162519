/*
 * Final boss stage. It does not call base.Start, so the intro, the engine sound, the random
 * direction and the LifeUnit and animator lookups from TheFortress do not happen here. Its Update
 * is empty, so it neither moves nor flickers. Start collects every weapon child and deactivates
 * it, and Play reactivates them after 3 s and targets the missile shooters at the player. SetDie
 * destroys the weapons, starts explosions and a camera shake, updates quests and kills all
 * enemies; PlayAnimSwitch then removes the boss after the death talks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TheFortress3 : TheFortress
{
    LazerBeamShooter[] lasers;

    public override void Start()
    {

        missileShooters = GetComponentsInChildren<MissibleShooter>();
        enemySpawners = GetComponentsInChildren<EnemySpawner>();
        lungerShooters = GetComponentsInChildren<LungerShooter>();
        lasers = GetComponentsInChildren<LazerBeamShooter>();

        foreach (LazerBeamShooter m in lasers)
        {
            m.gameObject.SetActive(false);
        }

        foreach (MissibleShooter m in missileShooters)
        {
            m.gameObject.SetActive(false);
        }

        foreach (EnemySpawner m in enemySpawners)
        {
            m.gameObject.SetActive(false);
        }

        foreach (LungerShooter m in lungerShooters)
        {
            m.gameObject.SetActive(false);
        }

        foreach (EnemySpawner a in enemySpawners)
        {
            a.enemyLevel = bossLevel;
        }
        InitBossHealthBar();
        // Passes 0 as the next health-bar event, where TheFortress passes full health.
        GameManager.instance.bossHealthBar.SetNextEvent(0);

        StartCoroutine(Play());
    }

    IEnumerator Play()
    {
        yield return new WaitForSeconds(3);

        foreach (LazerBeamShooter m in lasers)
        {
            m.gameObject.SetActive(true);
        }

        foreach (MissibleShooter m in missileShooters)
        {
            m.gameObject.SetActive(true);
            // The missile shooters get their target here, when they become active; Start does not
            // set one.
            m.target = Character.instance.gameObject;
        }

        foreach (EnemySpawner m in enemySpawners)
        {
            m.gameObject.SetActive(true);
        }

        foreach (LungerShooter m in lungerShooters)
        {
            m.gameObject.SetActive(true);
        }
    }

    void Update()
    {
    }

    public override void SetDie()
    {
        // Switches the theme music back to "Base" as soon as the boss dies.
        StartCoroutine(SoundManager.instance.UpdateThemeMusic("Base"));
        foreach (Renderer a in renderers)
        {
            if (a == null)
                continue;
            a.material.color = defaultColor;
        }

        foreach (MissibleShooter m in missileShooters)
        {
            if (m != null)
            {
                Destroy(m.gameObject);
            }
        }
        foreach (EnemySpawner m in enemySpawners)
        {
            if (m != null)
            {
                Destroy(m.gameObject);
            }
        }
        foreach (LungerShooter m in lungerShooters)
        {
            if (m != null)
            {
                Destroy(m.gameObject);
            }
        }
        foreach (LazerBeamShooter m in lasers)
        {
            if (m != null)
            {
                Destroy(m.gameObject);
            }
        }
        PlayExplosionRenderer[] p = GetComponentsInChildren<PlayExplosionRenderer>();
        foreach (PlayExplosionRenderer t in p)
        {
            t.enabled = true;
        }
        // A lighter shake than the first stage's 10.
        CameraController.instance.Shake(3, 0.2f, 1);

        // Unlike TheFortress.SetDie, this path leaves the LifeUnit enabled and does not shake or
        // fall; PlayAnimSwitch removes the boss instead.
        StartCoroutine(PlayAnimSwitch());
        // Quest progress is recorded once per SetDie call.
        QuestManager.instance.UpdateSideQuests("SlayTheFortress", "boss", 1, string.Empty);
        QuestManager.instance.UpdateActionHuntingBoss(mainBossName);

        // Clears the remaining enemies so the fight ends with the boss.
        GameManager.instance.KillAllEnemies();
    }

    protected override IEnumerator PlayAnimSwitch()
    {
        yield return new WaitForSeconds(2);
        BossBase.ShowDiedTalk(mainBossName);
        yield return new WaitForSeconds(2);
        // The boss is destroyed 4 s after death, with the died talk shown before and again right
        // after.
        Destroy(gameObject);
        BossBase.ShowDiedTalk(mainBossName);
    }
}
