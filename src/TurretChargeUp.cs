/*
 * Adds staggered visuals to a charge-up: each charge object is switched on at an even fraction of
 * the duration, alongside a charge sound. Reset hides them all again.
 */
using UnityEngine;
using System.Collections;

public class TurretChargeUp : AttackChargeUp {
    public GameObject[] charges;

    // Use this for initialization
    void Awake () {
	
	}

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public override void startCharging(float duration)
    {
        base.startCharging(duration);

        string soundPath = "Sounds/SFX/monster_laserturret_charge";
        SoundManager.Play3dSound(gameObject, soundPath, true, true, 1f, false, true, 50f, false);
        for (int i = 0; i < charges.Length; i++)
        {
            // With a duration of 1.5 and 3 charges, the delays are 0, 0.5 and 1.0, so the last
            // charge appears before the duration ends.
            StartCoroutine(chargeOne(duration / charges.Length * i, i));
        }
    }

    IEnumerator chargeOne(float delay, int index)
    {
        yield return new WaitForSeconds(delay);
        charges[index].SetActive(true);
    }

    public override void resetCharging()
    {
        base.resetCharging();

        if (charges != null)
        {
            for (int i = 0; i < charges.Length; i++)
            {
                charges[i].SetActive(false);
            }
        }
    }
}
