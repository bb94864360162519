/*
 * Runs the orb technique from the Technique button in Update rather than from Use. Activation
 * spends useMana, spawns an OrbBullet through InitOrb, keeps it on Buck.instance.center and locks
 * mana regen. After a free period of useMana / manaOverTime seconds it drains manaOverTime per
 * second. Pressing Technique again, or failing a payment, unlocks regen and destroys the orb, and
 * the orb's own disappearance also clears the active state.
 */
using UnityEngine;

public class Orb : ThrowWeapon {
    bool isUsing;
    float freeTime;
    float activeMana;
    float manaOverTime;
    // Use this for initialization
    void Start () {
        type = OffhandEnum.Orb;
        base.Start();
        nonAct = true;
        activeMana = ConfigManager.equipmentsConfig["offhand"]["items"]["Orb"]["useMana"].ToFloat();
    }

    /// <summary>
    /// Configures the orb: damage from the character's offhandDamage, facing from the character's
    /// direction, and sight range and min/max shot interval from config. The prefab's shotTimer
    /// array needs at least two slots. It also loads manaOverTime and sets freeTime, so the free
    /// period used is the one computed here.
    /// </summary>
    public GameObject InitOrb()
    {
        GameObject obj = (GameObject)Instantiate(bulletPref);
        obj.name = bulletName;
        obj.transform.parent = GameManager.instance.bulletsGroup;
        obj.transform.position = Buck.instance.center.position;
        obj.GetComponent<OrbBullet>().SetDirection(Character.instance.direction);
        obj.GetComponent<OrbBullet>().damage = Character.instance.characterStats.offhandDamage;
        obj.GetComponent<OrbBullet>().seeRange = ConfigManager.equipmentsConfig["offhand"]["items"]["Orb"]["seeRange"].ToFloat();
        obj.GetComponent<OrbBullet>().shotTimer[0] = ConfigManager.equipmentsConfig["offhand"]["items"]["Orb"]["shotTimeMin"].ToFloat();
        obj.GetComponent<OrbBullet>().shotTimer[1] = ConfigManager.equipmentsConfig["offhand"]["items"]["Orb"]["shotTimeMax"].ToFloat();
        activeMana = ConfigManager.equipmentsConfig["offhand"]["items"]["Orb"]["useMana"].ToFloat();
        manaOverTime = ConfigManager.equipmentsConfig["offhand"]["items"]["Orb"]["manaOverTime"].ToFloat();
        freeTime = activeMana / manaOverTime;
        obj.transform.localScale = Vector3.one;
        return obj;
    }

    void Update()
    {
        if (so != null)
        {
            if (Buck.instance != null)
            {
                so.transform.position = Buck.instance.center.position;
            }else{
                Destroy(so);                
            }
        }else{
            isUsing = false;
            if (Character.instance != null)
            {
                Character.instance.SetLockManaRegen(false);
            }
        }
        if (isUsing)
        {
            // Unlike Freeze, cancel is checked from the first active frame.
            if (KeyManager.GetButtonDown("Technique") && !Character.instance.lockSkills && GUIManager.instance.selectedGUIObject == null)
            {
                isUsing = false;
                if (Character.instance != null)
                {
                    Character.instance.SetLockManaRegen(false);
                }
                Destroy(so);
                return;
            }
            if (freeTime > 0)
            {
                freeTime -= Time.deltaTime;
            }else{
                // A failed payment zeroes mana and ends the technique.
                if (!Character.instance.lifeUnit.UseMana(manaOverTime * Time.deltaTime))
                {
                    Character.instance.lifeUnit.SetMana(0);
                    isUsing = false;
                    if (Character.instance != null)
                    {
                        Character.instance.SetLockManaRegen(false);
                    }
                    Destroy(so);
                    return;
                }
            }
        }
        else if (KeyManager.GetButtonDown("Technique") && !Character.instance.lockSkills && GUIManager.instance.selectedGUIObject == null && Buck.instance.center != null && Character.instance.lifeUnit.UseMana(activeMana))
        {
            // UseMana comes last in the condition, so mana is spent only after the other checks
            // pass.
            freeTime = activeMana / manaOverTime;
            so = InitOrb();
            isUsing = true;
            if(Character.instance != null)
            {
                Character.instance.SetLockManaRegen(true);
            }
        }
    }

    public override void Use(Transform target)
    {
        //do nothing
    }
}
