/*
 * Drives a clone character with a timer-based decision loop instead of player input. Update counts
 * down a think timer, and each tick Think either patrols when no enemy is known or pursues the
 * current target. Pursuit chooses between wall handling, a ranged offhand throw and a melee
 * approach. Two cooldown timers, one for ranged and one for melee, are shared by these choices.
 * Most actions are fired through the character's movement and jump calls. Some are chained with
 * GameManager.StartDelay so that a jump lands before the follow-up attack or second jump.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class CharacterCloneAI : MonoBehaviour
{
    public CharacterClone characterClone;
    float ThinkTime = 0.5f;
    float RangerAttackCooldown = 4f;
    float MeleAttackCooldown = 2f;
    /// <summary>
    /// Melee reach per weapon index; only indices 0 to 4 exist.
    /// </summary>
    float[] MeleAttackRanges = new float[] {5, 5, 5, 8, 8};
    float rangerAttackTime;
    float meleAttackTime;
    /// <summary>
    /// Starts at one second, so the first decision is delayed. After that each interval is
    /// ThinkTime.
    /// </summary>
    float thinkTime = 1f;
    float seeRange = 20f;
    float rangerAttackRange = 10;
    float meleAttackRange = 5;

    int direction;

    public LifeUnit target;
    LifeUnit lifeUnit;
    CharacterEquipmentClone equipment;

    void Start()
    {
        lifeUnit = GetComponent<LifeUnit>();
        equipment = GetComponent<CharacterEquipmentClone>();
        characterClone = GetComponent<CharacterClone>();
        
        // The clone spawns scaled from 0.1 to full size over 0.3 s. Update does nothing until the
        // x scale reaches 1, so the AI waits for this tween.
        meleAttackRange = MeleAttackRanges[equipment.weaponIndex];
        
        TweenScale twScale = gameObject.AddComponent<TweenScale>();
        twScale.from = 0.1f * Vector3.one;
        twScale.to = Vector3.one;
        twScale.ignoreTimeScale = false;
        twScale.duration = 0.3f;
        twScale.PlayForward();               
        EventDelegate.Add (twScale.onFinished, ()=>{
            Destroy(twScale);
        });
    }
    void Think()
    {
        
        //if this player is attacking, don't move
        if (characterClone.attacking || characterClone.offhandAttacking)
        {
            return;
        }

        if (target == null) 
        {
            FindTarget();
            if (target == null)
            {
                //if don't have target, patrol
                MovePartrol();
            }
        }
        else
        {
            //if have target, do stuff
            FollowTarget();
        }
       
 	}

    void MovePartrol()
    {
        // Patrol always presses forward first, then reacts to a wall or a ledge. A wall taller
        // than 10 gives a 25% chance to jump and otherwise turns back. A lower wall is always
        // jumped. A ledge, or a wall with no recorded box, gives a 75% jump and a 25% turn.
        MoveForward();
        if (characterClone.IsOutOfCollider() || characterClone.isFronted)
        {
            if (characterClone.isFronted && characterClone.frontBox!=null && characterClone.frontBox.Length>0)
            {
                if (characterClone.frontBox[0].size.y > 10)
                {
                    if (UnityEngine.Random.value < 0.25f)
                    {
                        characterClone.StartJump();
                    }
                    else
                        TurnAround();
                }
                else characterClone.StartJump();
                
            }
            else if (UnityEngine.Random.value < 0.75f) characterClone.StartJump();
            else TurnAround();
        }
        else
        {
            //small chance to jump platform
            
            if (characterClone.isGrounded && characterClone.GetGroundedCollider().gameObject.layer == LayerMask.NameToLayer("FlatformTrigger") && UnityEngine.Random.value < 0.2f)
            {
                JumpDown();
            }
            //small chance to dash
            if(UnityEngine.Random.value < 0.2f)
            {
                characterClone.StartDash(characterClone.direction);
            }
        }
    }

    void FollowTarget()
    {
        // This value is a plain distance, not a squared one. A target is picked up within 20 units
        // and dropped once 40 or more away.
        float sqrDistance = Vector3.Distance(transform.position, target.transform.position);
        //lost target
        if (sqrDistance >= 2 * seeRange)
        {
            target = null;
            return;
        }
        //attack monster
        float deltaHeight = target.transform.position.y - transform.position.y;
        
        //jump height is 4, add 1 in case jump but not catch thing
        if (characterClone.isFronted || deltaHeight >= 5)
        {
            if (characterClone.isFronted && characterClone.frontBox!=null && characterClone.frontBox.Length >0 && characterClone.frontBox[0].size.y>10)
            {
                TurnAround();
            }
            else UseDoubleJump();
            return;
        }
        else
        {
            float deltaX = target.transform.position.x - transform.position.x;


            //ranger
            if ((rangerAttackTime <= 0) && (Mathf.Abs(deltaX) <= rangerAttackRange) && Mathf.Abs(deltaX) > meleAttackRange)
            {
                UseRangerAttack();
                return;
            }
            
            
            
            //melee attack
            if(meleAttackTime > 0)
            {
                // While melee is cooling down, the clone patrols instead of closing in.
                MovePartrol();
            }
            else
            {
                if (Mathf.Abs(deltaX) <= meleAttackRange)
                {					
                    // Within reach, the clone jumps to a target 3 or more units above and drops
                    // down to one below. Only at a similar height does it strike.
                    if (deltaHeight >= 3)
                    {
                        //try to attack
                        characterClone.StartJump();
                    }
                    else if (deltaHeight < 0)
                    {
                        JumpDown();
                    }
                    else
                    {
						UseMeleAttack();
                    }
                }
                else //move to attack
                {
                    MoveForward ();
                    // Facing is checked after pressing forward, so a clone moving away from its
                    // target turns toward it.
                    if (deltaX > 0 && characterClone.direction == -1 || deltaX < 0 && characterClone.direction == 1)
                    {
                        TurnAround();
                    }
                }
            }
            
        }
        // Reached only by the melee paths, because the earlier branches return first. There is a
        // 30% chance per think to stand up from a crouch.
        if (characterClone.croughing && UnityEngine.Random.value <0.3f)
        {
            characterClone.SetMoveDown(false);
            characterClone.Crough(false);
            Debug.Log("croughing");
        }
        
        
    }

	void UseMeleAttack()
	{
		
		float deltaX = target.transform.position.x - transform.position.x;
		if (deltaX > 0 && characterClone.direction == -1 || deltaX < 0 && characterClone.direction == 1)
		{
			TurnAround();
		}
        // The random roll splits into 50% direct attack, 25% dash toward the facing side and 25%
        // jump with an attack 0.2 s later. The cooldown is set whichever branch runs.
        float r = UnityEngine.Random.value;
        if (r < 0.5f)
        {
            StartCoroutine(characterClone.StartAttack());
        }
        else if (r < 0.75f)
        {
            //use dash
            characterClone.StartDash(characterClone.direction);
        }
        else
        {
            //use jump
            characterClone.StartJump();
            GameManager.instance.StartDelay(0.2f, ()=>{
                StartCoroutine(characterClone.StartAttack());
            });
            
        }
		meleAttackTime = MeleAttackCooldown;
	}

	void UseRangerAttack()
	{ 
		
		float deltaX = target.transform.position.x - transform.position.x;
		if (deltaX > 0 && characterClone.direction == -1 || deltaX < 0 && characterClone.direction == 1)
		{
			TurnAround();
		}
        float deltaHeight = target.transform.position.y - transform.position.y;
        // Against a target more than 3 units above, the throw is delayed 0.2 to 0.4 s after a jump
        // so it leaves from mid-air.
        if (deltaHeight > 3)
        {
            characterClone.StartJump();
            GameManager.instance.StartDelay(UnityEngine.Random.Range(0.2f, 0.4f), ()=>{
                // The throw uses the offhand component created by UpdateStats from equipment slot
                // 5.
                StartCoroutine(characterClone.offhandEquipment.StartOffhandAttack());
                
            });
        }
        else
        {
            StartCoroutine(characterClone.offhandEquipment.StartOffhandAttack());
        }
		
		rangerAttackTime = RangerAttackCooldown;
	}
    void FindTarget()
    {
        
        int mask = (1 << (int) LayerMask.NameToLayer("Character")) | (1 << (int) LayerMask.NameToLayer("Enemy"));

        // Takes the first collider in the returned array that has a LifeUnit on another team.
        Collider2D[] colliders2D = Physics2D.OverlapCircleAll((Vector2) transform.position, seeRange, mask);


        foreach (var collider2D in colliders2D)
        {
            LifeUnit otherLife = collider2D.GetComponent<LifeUnit>();
            if (otherLife != null && otherLife.teamId != lifeUnit.teamId)
            {
                target = otherLife;
                break;
            }
        }
    }

    void TurnAround()
    {
        // Turning is done by pressing the move input opposite to the current direction.
        if (characterClone.direction == 1) characterClone.SetMoveLeft(true);
        else characterClone.SetMoveRight(true);
    }

    void UseDoubleJump()
    {
        characterClone.StartJump();
        // The second jump comes 0.3 to 0.4 s after the first, using the second of the two jumps
        // UpdateStats allows.
        GameManager.instance.StartDelay(UnityEngine.Random.Range(0.3f, 0.4f),()=>{
            characterClone.StartJump();
        });
    }

    void UseGrapple()
    {
        // Repeats every 0.1 s after each jump pair and stops once no wall is in front.
        if (!characterClone.isFronted) return;
        characterClone.StartJump();
        GameManager.instance.StartDelay(UnityEngine.Random.Range(0.3f, 0.4f), ()=>{
            characterClone.StartJump();
            if (characterClone.direction == 1) characterClone.SetMoveRight(true);
            else characterClone.SetMoveLeft(true);
            GameManager.instance.StartDelay(0.1f, UseGrapple);
        });
    }
    
    void JumpDown()
    {
        // Holds down while jumping, then releases down after 0.2 s and resumes forward movement.
        characterClone.SetMoveDown(true);
        characterClone.StartJump();
        GameManager.instance.StartDelay(.2f, new System.Action(()=>{
            characterClone.SetMoveDown(false);
            MoveForward();
        }));
    }

    void MoveForward()
    {
        // Only directions of exactly 1 or -1 produce movement.
        if (characterClone.direction == 1) characterClone.SetMoveRight(true);
        if (characterClone.direction == (-1)) characterClone.SetMoveLeft(true);
    }

    void Update()
    {
        if (transform.localScale.x < 1)
        {
            return;
        }

        if (characterClone.GetKnockbackTime() > 0.05)
        {
            characterClone.StopMoving();
            return;
        }
        
        // A horizontal stop, such as blocked or idle, forces an immediate decision instead of
        // waiting out the timer.
        if (characterClone.GetComponent<Rigidbody2D>().velocity.x == 0)
        {
            thinkTime = 0;
        }
        thinkTime -= Time.deltaTime;
        if (thinkTime < 0)
        {
            thinkTime = ThinkTime;
            Think();
        }

        if (rangerAttackTime > 0) rangerAttackTime -= Time.deltaTime;
        if (meleAttackTime > 0) meleAttackTime -= Time.deltaTime;
    }
}
