/*
 * Gives an AI-driven character its own setup, death handling, stat loading and two terrain probes.
 * The AI queries these probes while moving it around. Start caches the components and the shadow
 * sprite that the other methods use. UpdateStats rebuilds movement limits, the offhand thrower and
 * the equipment visuals from the current stats and equipment slots. SetDie and OnDestroy both
 * clean up the shadow. The shadow is parented to the game manager rather than to this object, so
 * it has to be removed explicitly.
 */
using UnityEngine;

public class CharacterClone : Character 
{
    public int weaponIndex;
    public float maxHeight;
    public bool IsOutOfCollider()
    {
        // Returns true when nothing solid lies just below the front edge, meaning a ledge is
        // ahead. The probe starts half a collider width past the centre in the facing direction,
        // plus a fixed 0.2. It then casts 0.5 units down from the character's bottom against
        // platforms, trigger platforms and room bounds.
        Vector3 playerSize = boxCollider2D.size;
        int groundLayerMask = (1 << LayerMask.NameToLayer("Flatform")) 
            | (1 << LayerMask.NameToLayer("FlatformTrigger")) 
            | (1 << LayerMask.NameToLayer("RoomBounder"));
        
        Vector3 origin = new Vector3(transform.position.x 
                                     + (playerSize.x / 2) * direction + .2f,
                                     GetCharacterBottomY());
        RaycastHit2D raycast2D = Physics2D.Raycast(
                                                   origin,
                                                   Vector3.down,
                                                   0.5f,
                                                   groundLayerMask);
        return !(true && raycast2D.collider != null);
    }
    

    //MAIN METHODS
    void Start()
    {
        lifeUnit = GetComponent<LifeUnit>();
        boxCollider2D = GetComponent<Collider2D>() as BoxCollider2D;
        animator = GetComponentInChildren<Animator>();
        renderers = GetComponentsInChildren<Renderer>();
        characterEquiment = GetComponent<CharacterEquipment>();
        blopShadow = (GameObject.Instantiate(GameManager.instance.blopShadowPref)as GameObject).GetComponent<SpriteRenderer>();
        blopShadow.transform.parent = GameManager.instance.transform;
        // A value of -1 marks both weapon delay timers as not running.
        activeWeaponDelayTime = inactiveWeaponDelayTime = -1;
        footstepInterval = ConfigManager.AnimationConfig["footstepInterval"].ToFloat();
        Debug.Log("char start");
    }
    /// <summary>
    /// Knockback here only refreshes the health bar, creating it first if it does not exist yet.
    /// </summary>
    public void SetKnockBack()
    {
        if (lifeUnit.healthBar ==null)
        {
            lifeUnit.InitHealthBar();
        }
        if(lifeUnit.healthBar!=null)
        {
            lifeUnit.healthBar.UpdateHealth();
        }
        
    }
       
    public override void SetDie()
    {
        Debug.Log("dieeeeeeeee");
        died = true;
        // A long knockback time keeps the AI frozen, because it stops moving whenever knockback
        // exceeds 0.05.
        knockBackTime = 10f;
        animator.SetTrigger("die");
        Destroy(blopShadow.gameObject);

        GameObject deadPoof = GameObject.Instantiate(poofParticlePref)as GameObject;
        deadPoof.transform.parent = GameManager.instance.bulletsGroup;
        deadPoof.transform.position = transform.position + Vector3.up * 1.5f;
        playAnimDie();

        // Destruction is queued for three seconds later, and the object is hidden at once.
        Destroy(gameObject, 3);
        gameObject.SetActive(false);
    }
    
    public BoxCollider2D GetGroundedCollider()
    {
        return flatformCollider;
    }
    public bool CheckJumperFront()
    {
        BoxCollider2D collider = (BoxCollider2D) GetComponent<Collider2D>();
        Vector3 playerSize = collider.size;
        // Derives the airtime of a jump to maxHeight from t = sqrt(2h/g). For example, h = 4 with
        // an effective gravity of 20 gives t ≈ 0.63 s. At speed 8 the probe then sits about 5
        // units beyond the front edge.
        float maxJumpTime = Mathf.Sqrt(2 * maxHeight / (- Physics2D.gravity.y * DefaultGravityScale));
        float maxJumpForwardDistance = maxJumpTime * lifeUnit.speed;
        Vector3 origin = new Vector3(transform.position.x 
                                     + (playerSize.x / 2 + maxJumpForwardDistance) * direction,
                                     GetCharacterBottomY() + .01f);
        int groundLayerMask = (1 << LayerMask.NameToLayer("Flatform"));
        // Casts upward one collider height from just above the feet, so only a Flatform box within
        // that reach counts as something to jump onto.
        RaycastHit2D raycast2D = Physics2D.Raycast(origin, Vector3.up, collider.size.y, groundLayerMask);
        if (raycast2D.collider != null && raycast2D.collider is BoxCollider2D)
        {
            return true;
        }
        return false;
    }
    public override void playAnimDie()
    {
        // The death sound plays on every call, but the particle effect is spawned only once.
        SoundManager.Play3dSound(gameObject,"Sounds/SFX/death", false,true, 1f, false, true,50,false);
        if (goParticleDie != null)
        {
            return;
        }
        goParticleDie = GameObject.Instantiate(prefabParticleDie);
        goParticleDie.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
        // The particle object lives exactly as long as its particles' start lifetime.
        restartDelay = goParticleDie.GetComponent<ParticleSystem>().startLifetime;
        Destroy(goParticleDie, restartDelay);
        goParticleDie.transform.parent = GameManager.instance.bulletsGroup;
        goParticleDie.transform.position = transform.position;

        
    }
    
    public override void  UpdateStats()
    {
        lifeUnit.speed = characterStats.speed;
        lifeUnit.hpRegenRate = characterStats.regenHP;
        lifeUnit.manaRegenRate = characterStats.regenMP;
        lifeUnit.armor = characterStats.armor;
        // Maximum health is fixed at 150 instead of coming from stats. Double jump, dash and
        // grapple are forced on, so JumpCountMax becomes 2 and DashCountMax becomes 1.
        lifeUnit.SetHealthMax((float)150);
        characterEquiment.totalEquipmentStats["doubleJump"] = 1;
        characterEquiment.totalEquipmentStats["dash"] = 1;
        characterEquiment.totalEquipmentStats["grapple"] = 1;
        lifeUnit.SetManaMax(characterStats.mana);
        JumpCountMax = 1 + characterEquiment.totalEquipmentStats["doubleJump"].ToInt();
        Debug.Log(JumpCountMax);
        DashCountMax = 0+ characterEquiment.totalEquipmentStats["dash"].ToInt();
        if (offhandEquipment != null)
        {
            // Any previous offhand component is removed before slot 5 is read again, so re-running
            // stats never stacks throwers.
            Destroy(offhandEquipment);
        }
        if (string.IsNullOrEmpty(characterEquiment.currentEquipIds[5]))
        {
            offhandEquipment = null;
        } else
        {
            string bulletName = characterEquiment.currentEquipIds[5];
            string scriptName = ConfigManager.instance.GetOffhandScriptByName(bulletName);
            // The offhand behaviour is a component type whose name comes from config for the item
            // id in slot 5.
            offhandEquipment = gameObject.AddComponent(System.Type.GetType(scriptName)) as ThrowWeapon;
            offhandEquipment.bulletName = bulletName;
            
        }


        Debug.Log("visual " + characterEquiment.currentEquipIds[(int)EquipType.weapon]);
        // Equipment slots are passed in the order 0, 5, 3, 2, 6, 1, 7 that loadEquipmentVisual
        // expects.
        loadEquipmentVisual(characterEquiment.currentEquipIds[0],
                            characterEquiment.currentEquipIds[5],
                            characterEquiment.currentEquipIds[3],
                            characterEquiment.currentEquipIds[2],
                            characterEquiment.currentEquipIds[6],
                            characterEquiment.currentEquipIds[1],
                            characterEquiment.currentEquipIds[7]
                            );

        model = transform.FindChild("Animation");
        weaponObj = model.FindChild("Weapon").gameObject;
        offhandObj = model.FindChild("Offhand").gameObject;
        // Weapon and offhand models start hidden.
        offhandObj.SetActive(false);
        weaponObj.SetActive(false);
        string type = ConfigManager.GetEquipmentConfig(characterEquiment.currentEquipIds[(int)EquipType.weapon])["weaponType"].ToString();
    }
    void OnDestroy()
    {
        // The shadow may already have been destroyed in SetDie; the null check covers that case.
        if (blopShadow != null)
        {
            Destroy(blopShadow.gameObject);
        }
    }
    
}
