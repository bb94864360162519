/*
 * Drives a multi-stage boss through Flying, Falling, Walking and Bunker states, each with its own
 * child group of weapons that is switched on as the boss enters that stage. Update checks the
 * current status every frame. While flying, the boss patrols between two x bounds; while falling,
 * it waits on two-second timers before gravity turns on and again after it lands; while walking,
 * it starts moving once the idle animation plays. In the Bunker stage the boss dies when the
 * bunker group holds exactly four children. OnWingsDestroyed, called from outside, advances Flying
 * to Falling and Walking to Bunker. OnFoundTarget hands the current target to the weapons of
 * whichever group matches the status.
 */
using UnityEngine;

public class BattleShip : BossBase
{
    private GameObject target;
    private BattleShipStatus status;
    /// <summary>
    /// Countdown in seconds used twice in the Falling stage: first as a hover delay before gravity
    /// turns on, then as a settle delay after landing.
    /// </summary>
    private float explodingTime = 0f;
    public GameObject flyingGroup;
    public GameObject walkingGroup;
    public GameObject bunkerGroup;
    private Animator animator;
    /// <summary>
    /// Once set, Update returns at once, so the boss does nothing more while the delayed Destroy is
    /// pending.
    /// </summary>
    private bool died = false;
    public float flySpeed = 5f;
    public float walkSpeed = 5f;
    private float seeRange = 30f;
    /// <summary>
    /// Start calls ChangeDirection, which flips this from 1 to -1, so the first patrol heads left.
    /// </summary>
    private int movingDirection = 1; // -1 left, 1 right
    /// <summary>
    /// X bounds of the patrol. IsTurnArough reports a turn only once the boss has passed the bound
    /// it is moving toward.
    /// </summary>
    private float leftX = 25f;
    private float righX = 100f;

	// Use this for initialization
	void Start ()
    {
        // The Animator sits on a child object; OnFoundTarget also hands it to the flying group's
        // LungerShooter.
        animator = GetComponentInChildren<Animator>();
        status = BattleShipStatus.Flying;
        SetEnableFlyingGroup();

        InitBossHealthBar();

        // Sets movingDirection to -1 and the starting horizontal velocity to -flySpeed.
        ChangeDirection();
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (died)
            return;
        
        if (status == BattleShipStatus.Bunker)
        {
            // The boss ends only when the bunker group's transform has exactly four children; the
            // whole boss is then destroyed four seconds later.
            if (bunkerGroup.transform.childCount == 4)
            {
                died = true;
                if (walkingGroup != null)
                    Destroy(walkingGroup.gameObject);
                Destroy(gameObject, 4f);
            }
        }

        // The search repeats every frame until a target is set through OnFoundTarget.
        if (target == null)
            FindTarget();

        if (status == BattleShipStatus.Flying)
        {
            // Turns happen only past the bounds and ChangeDirection keeps the speed at flySpeed,
            // so the boss moves back and forth between leftX and righX.
            if (IsTurnArough())
                ChangeDirection();
        }
        if (status == BattleShipStatus.Falling)
        {
            // Zero gravity means the boss is still hovering after OnWingsDestroyed set
            // explodingTime to 2. When that runs out, gravity becomes 2 and the timer restarts at
            // 2 for the landing phase.
            if (GetComponent<Rigidbody2D>().gravityScale == 0f)
            {
                if (explodingTime > 0f)
                {
                    explodingTime -= Time.deltaTime;
                    if (explodingTime <= 0f)
                    {
                        GetComponent<Rigidbody2D>().gravityScale = 2f;
                        explodingTime = 2f;
                    }
                }
            }
            else
            {
                // Zero vertical velocity counts as resting. After the second 2-second countdown
                // the animator gets isGrounded and the status becomes Walking.
                if (GetComponent<Rigidbody2D>().velocity.y == 0f)
                {
                    if (explodingTime > 0f)
                    {
                        explodingTime -= Time.deltaTime;
                        if (explodingTime <= 0f)
                        {
                            animator.SetBool("isGrounded", true);
                            status = BattleShipStatus.Walking;
                        }
                    }
                }
            }
        }
        if (status == BattleShipStatus.Walking)
        {
            // The boss stands still until animator layer 0 reaches the "B.b_idle" state. It then
            // walks at walkSpeed in movingDirection and switches on the walking weapons the first
            // time.
            if (GetComponent<Rigidbody2D>().velocity.x == 0f)
            {
                AnimatorStateInfo animatorState = animator.GetCurrentAnimatorStateInfo(0);
                if (animatorState.nameHash == Animator.StringToHash("B.b_idle"))
                {
                    SetVelocityX(walkSpeed * movingDirection);
                    if (walkingGroup.activeSelf == false)
                        SetEnableWalkingGroup();
                }
            }
            else
            {
                if (IsTurnArough())
                {
                }
            }
            // Feeds the signed horizontal speed to the animator every frame of the Walking stage.
            animator.SetFloat("velocityX", GetComponent<Rigidbody2D>().velocity.x);
        }
	}

    private void FindTarget()
    {
        // Only colliders on the "Character" layer within seeRange (30 units) of the boss are
        // considered.
        int layerMask = 1 << LayerMask.NameToLayer("Character");
        Collider2D[] colls = Physics2D.OverlapCircleAll(transform.position, seeRange, layerMask);
        foreach (Collider2D coll in colls)
        {
            // Each collider found calls OnFoundTarget, so when there are several, the last one in
            // the array becomes the target.
            OnFoundTarget(coll.gameObject);
        }
    }

    private void SetEnableWalkingGroup()
    {
        walkingGroup.SetActive(true);
        // Resends the stored target so the newly active walking weapons receive it; status is
        // already Walking when Update calls this.
        OnFoundTarget(target);
    }

    private void SetEnableFlyingGroup()
    {
        flyingGroup.SetActive(true);
    }

    private void EnableBunkerGroup()
    {
        bunkerGroup.SetActive(true);
        // Called after status becomes Bunker, so OnFoundTarget arms the bunker group's weapons.
        OnFoundTarget(target);
    }

    /// <summary>
    /// Stores the target and arms only the group for the current status. In Flying, the flying
    /// group must hold a LungerShooter and an EnemySpawner, and that lunger is given the boss's own
    /// animator. In Walking and Bunker, each lunger uses the Animator on its own gunJntRotate.
    /// Spawners in the armed group are enabled here.
    /// </summary>
    protected void OnFoundTarget(GameObject target)
    {
        this.target = target;

        // set target
        if (status == BattleShipStatus.Flying)
        {
            MissibleShooter[] shooters = flyingGroup.GetComponentsInChildren<MissibleShooter>();
            LungerShooter lunger = flyingGroup.GetComponentInChildren<LungerShooter>();
            BattleShipWings wings = flyingGroup.GetComponentInChildren<BattleShipWings>();
            EnemySpawner spawner = flyingGroup.GetComponentInChildren<EnemySpawner>();

            lunger.animator = animator;
            foreach (MissibleShooter shooter in shooters)
            {
                shooter.SetTarget(this.target);
            }
            lunger.SetTarget(this.target);

            spawner.enabled = true;
        }

        if (status == BattleShipStatus.Walking)
        {
            LungerShooter[] lungers = walkingGroup.GetComponentsInChildren<LungerShooter>();
            foreach (LungerShooter lunger in lungers)
            {
                lunger.animator = lunger.gunJntRotate.GetComponent<Animator>();
                lunger.SetTarget(this.target);
            }
            MissibleShooter[] shooters = walkingGroup.GetComponentsInChildren<MissibleShooter>();
            foreach (MissibleShooter shooter in shooters)
            {
                shooter.SetTarget(this.target);
            }
            EnemySpawner[] spawners = walkingGroup.GetComponentsInChildren<EnemySpawner>();
            foreach (EnemySpawner spawner in spawners)
            {
                spawner.enabled = true;
            }
        }

        if (status == BattleShipStatus.Bunker)
        {
            LungerShooter[] lungers = bunkerGroup.GetComponentsInChildren<LungerShooter>();
            foreach (LungerShooter lunger in lungers)
            {
                lunger.animator = lunger.gunJntRotate.GetComponent<Animator>();
                lunger.SetTarget(this.target);
            }
            MissibleShooter[] shooters = bunkerGroup.GetComponentsInChildren<MissibleShooter>();
            foreach (MissibleShooter shooter in shooters)
            {
                shooter.SetTarget(this.target);
            }
            EnemySpawner[] spawners = bunkerGroup.GetComponentsInChildren<EnemySpawner>();
            foreach (EnemySpawner spawner in spawners)
            {
                spawner.enabled = true;
            }
        }
    }

    private void ChangeDirection()
    {
        // Multiplying by -1 keeps the value at -1 or 1. Only the x component of velocity is
        // replaced, so vertical motion carries on.
        movingDirection *= -1;

        Vector2 velocity = GetComponent<Rigidbody2D>().velocity;
        velocity.x = flySpeed * movingDirection;
        GetComponent<Rigidbody2D>().velocity = velocity;
    }

    private void SetVelocityX(float vX)
    {
        // Replaces only the x component so any vertical velocity from gravity continues.
        Vector2 velocity = GetComponent<Rigidbody2D>().velocity;
        velocity.x = vX;
        GetComponent<Rigidbody2D>().velocity = velocity;
    }

    /// <summary>
    /// True only past the bound ahead of the boss. Moving right at x 101 turns, since 101 &gt; 100,
    /// but moving right at x 20 does not.
    /// </summary>
    private bool IsTurnArough()
    {
        if (movingDirection == 1)
        {
            if (transform.position.x > righX)
                return true;
        }
        else if (movingDirection == -1)
        {
            if (transform.position.x < leftX)
                return true;
        }
        return false;
    }

    public void OnWingsDestroyed()
    {
        // In Flying, the boss stops, plays "toA1", starts the 2-second hover timer and destroys
        // the flying group. In Walking, it stops, plays "toC" and enables the bunker group before
        // destroying the walking group.
        if (status == BattleShipStatus.Flying)
        {
            animator.SetTrigger("toA1");
            status = BattleShipStatus.Falling;
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            explodingTime = 2f;
            Destroy(flyingGroup.gameObject);
        }
        else if (status == BattleShipStatus.Walking)
        {
            animator.SetTrigger("toC");
            status = BattleShipStatus.Bunker;
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            EnableBunkerGroup();
            Destroy(walkingGroup.gameObject);
        }
        else if (status == BattleShipStatus.Bunker)
        {
            
        }
    }
}
