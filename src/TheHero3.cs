/*
 * Starts the boss health bar with a next event of 0. SetDie switches the theme music to Base,
 * updates the SlayTheHero quest and the boss hunt, and shows the died talk two seconds later.
 */
using UnityEngine;

public class TheHero3 : BossBase
{
	void Start () {
        InitBossHealthBar();
        GameManager.instance.bossHealthBar.SetNextEvent(0);
	}
	
	void Update () {
	
	}

    public void SetDie() {
        StartCoroutine(SoundManager.instance.UpdateThemeMusic("Base"));
        QuestManager.instance.UpdateSideQuests("SlayTheHero","boss",1,string.Empty);
        QuestManager.instance.UpdateActionHuntingBoss(mainBossName);
        GameManager.instance.StartDelay(2f,delegate {
            ShowDiedTalk(mainBossName);
        });
    }
}
