/*
 * Use spawns a clone from the bullet prefab one unit above the character and links its
 * CharacterCloneAI to the CharacterClone on the same object. It then starts a dash in
 * startAttackDirection and sets the clone moving right for 1 or left for -1; any other value sets
 * neither direction.
 */
using UnityEngine;

public class Shadow : ThrowWeapon {
    public Shadow()
    {
        
    }
	// Use this for initialization
	void Start () {
	    type = OffhandEnum.Shadow;
	    base.Start();
	}
	
    
    public GameObject SpawnShadow()
    {
        GameObject obj = (GameObject)Instantiate(bulletPref);
        obj.name = bulletName;
        obj.transform.parent = GameManager.instance.bulletsGroup;
        obj.transform.position = Character.instance.transform.position + Vector3.up;
        obj.transform.localScale = Vector3.one;
        // The link must be set before StartDash is reached through it.
        obj.GetComponent<CharacterCloneAI>().characterClone = obj.GetComponent<CharacterClone>();
        obj.GetComponent<CharacterCloneAI>().characterClone.StartDash(startAttackDirection);
        return obj;
    }

    public override void Use(Transform target)
    {
        if (!IsCanAttack())
        {
            return;
        }
        base.Use(target);
        var obj = SpawnShadow();
        if (startAttackDirection == 1)
        {
            obj.GetComponent<CharacterCloneAI>().characterClone.SetMoveRight(true);
        }
        if (startAttackDirection == -1)
        {
            obj.GetComponent<CharacterCloneAI>().characterClone.SetMoveLeft(true);
        }
    }
}
