/*
 * Runs a mana-costing freeze technique from the Technique button in Update rather than from Use.
 * Activation spends useMana, spawns the bullet object with a FreezeNova child, keeps it on
 * Buck.instance.center and locks mana regen. After freeTime seconds of free upkeep it drains
 * manaOverTime per second. Pressing Technique again, or failing a payment, unfreezes non-boss
 * enemies, unlocks regen and destroys the object.
 */
using UnityEngine;

public class Freeze : ThrowWeapon{
    public GameObject novaPref;
    private GameObject novaObj;
    bool isUsing;
    float freeTime;
    float activeMana;
    float manaOverTime;
	// Use this for initialization
	void Start () {
	    type = OffhandEnum.Freeze;
	    base.Start();
	    nonAct = true;
	    novaPref = Resources.Load("Prefabs/ThrowWeapons/FreezeNova") as GameObject;
	    activeMana = ConfigManager.equipmentsConfig["offhand"]["items"]["Freeze"]["useMana"].ToFloat();
	    manaOverTime = ConfigManager.equipmentsConfig["offhand"]["items"]["Freeze"]["manaOverTime"].ToFloat();
        // For useMana 10 and manaOverTime 2, the first 5 seconds after activation cost nothing.
        freeTime = activeMana/manaOverTime;
	}

    void Update()
    {
        if (so != null)
        {
            if(Buck.instance != null){
                so.transform.position = Buck.instance.center.position;
            }else{
                Destroy(so);                
            }
        }else{
            // Whenever the spawned object is gone, from any cause, the active state is cleared and
            // regen unlocked, so the next frame starts from idle.
            isUsing = false;
            if(Character.instance != null){
                Character.instance.SetLockManaRegen(false);
            }
        }
        if (isUsing)
        {
            // Cancel and upkeep are only checked once the nova child has destroyed itself after
            // expanding, so the expansion can neither be cut short nor drain mana.
            if(novaObj == null){
                if (KeyManager.GetButtonDown("Technique") && !Character.instance.lockSkills && GUIManager.instance.selectedGUIObject == null)
                {
                    FreezeEnemies(false);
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
                }
                else
                {
                    // A failed payment zeroes mana and ends the technique the same way as a manual
                    // cancel.
                    if (!Character.instance.lifeUnit.UseMana(manaOverTime * Time.deltaTime))
                    {
                        Character.instance.lifeUnit.SetMana(0);
                        FreezeEnemies(false);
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
        }else if (KeyManager.GetButtonDown("Technique") && Buck.instance != null && !Character.instance.lockSkills && GUIManager.instance.selectedGUIObject == null && Character.instance.lifeUnit.UseMana(activeMana)){

            // UseMana comes last in the activation condition, so mana is spent only when the other
            // checks pass. Free time is reset here so each activation gets a full free period.
            freeTime = activeMana / manaOverTime;
            SoundManager.Play3dSound(gameObject, "Sounds/SFX/spell_freeze", true);
            so = (GameObject) Instantiate(bulletPref);
            so.name = bulletName;
            so.transform.parent = GameManager.instance.bulletsGroup;
            so.transform.localScale = Vector3.one;
            so.transform.localPosition = Vector3.zero;
            novaObj = (GameObject) Instantiate(novaPref);
            novaObj.transform.parent = so.transform;
            novaObj.transform.localScale = Vector3.one;
            novaObj.transform.localPosition = Vector3.zero;
            isUsing = true;
            if (Character.instance != null)
            {
                Character.instance.SetLockManaRegen(true);
            }
        }
    }

    /// <summary>
    /// Applies isFreeze to every active child of Room.instance.enemiesGroup that has an
    /// EnemyInstance, skipping bosses; inactive children are left as they are.
    /// </summary>
    public void FreezeEnemies(bool isFreeze)
    {
        for (int i = 0; i < Room.instance.enemiesGroup.childCount; i++)
        {
            if(Room.instance.enemiesGroup.GetChild(i).gameObject.activeInHierarchy == false){
                continue;
            }
            var enemieInstance = Room.instance.enemiesGroup.GetChild(i).GetComponent<EnemyInstance>();
            if (enemieInstance != null && !enemieInstance.isBoss)
            {
                enemieInstance.SetFreeze(isFreeze);
            }
        }
    }

    /// <summary>
    /// Activation comes from Update, so Use only logs.
    /// </summary>
    public override void Use(Transform target)
    {
        Debug.Log("do nothing");
    }
}
