/*
 * Moves an enemy by setting its 2D rigidbody velocity each physics step. Other components call
 * public methods that set intent: a horizontal axis, a jump request, a dash, a teleport, a
 * knockback or an attack motion. FixedUpdate first lets CheckIgnoreController run the timed
 * actions, which suppress normal steering while active. It then box-casts for ground and walls,
 * pins a grounded body to the platform top and zeroes its gravity. Update counts down the
 * cooldowns that Jump, Dash, Teleport and the jumping-walker cycle read. Start must run first,
 * since it caches the collider, the layer mask and the default gravity that every probe and
 * restore depends on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;


/// <summary>
/// Several independent behaviour flags select branches: sticky enemies crawl in four directions,
/// flyers skip ground handling and count as always grounded, wavers bob vertically, and non-flying
/// non-sticky enemies get a ground shadow.
/// </summary>
public class EnemyMovement : MonoBehaviour {
    public GameObject centerContainer;
    public LayerMask moveableLayer;
    /// <summary>
    /// Set in Start to half the collider width, so a 2-unit-wide box gives 1; every shadow scale is
    /// multiplied by it.
    /// </summary>
    private float blopScale = 1f;
    private BoxCollider2D boxCollider2D;
    private BoxCollider2D flatformCollider;
    public BoxCollider2D frontCollider;
    public BoxCollider2D rightCollider;
    /// <summary>
    /// While true, CheckGrounded skips colliders on the FlatformTrigger layer. FlyTo sets it, and
    /// the end of an attack clears it.
    /// </summary>
    public bool ignoreTriggerFlatform;
    private BoxCollider2D bottomCollider;
    public Transform model;
    private Animator animator;
    public SpriteRenderer blopShadow;
    public float speed;
	public float speedRate = 1f;

	/// <summary>
	/// Facing sign, +1 for right and -1 for left. FixedUpdate takes the sign of walking velocity
	/// from it, and SetDirection mirrors the model with it.
	/// </summary>
	public int direction = 1;
	public float dashDistance = 5f;
	public float dashSpeed = 10f;
    public bool isGrounded = false;
    public bool isFronted = false;
    public bool isTopped = false;
    public float modelScaleDefault;
	/// <summary>
	/// Only its magnitude is used in FixedUpdate, so it acts as an on/off throttle while direction
	/// supplies the sign.
	/// </summary>
	private int hAxis = 0;
    private int vAxis = 0;
	private bool jumpFlag = false;
	private float jumpVY;
	/// <summary>
	/// Pending gravity scale for the next airborne step. FixedUpdate applies it once and then sets
	/// it to 0, after which defaultGravityScale is used.
	/// </summary>
	private float gravityScale = 1f;
    private int jumpCountCurrent = 0;
    /// <summary>
    /// True when the downward probe ahead of the feet finds nothing. It only matters for the shadow
    /// fade.
    /// </summary>
    public bool isOutOfCollider = false;

    /// <summary>
    /// Remaining dash seconds. While dashPrepareTime is still positive, this value is not reduced
    /// and the body is held still horizontally.
    /// </summary>
    private float dashingTime = 0;
    private float dashPrepareTime = 0;
    /// <summary>
    /// Dash cooldown, set to 2 s by CancelDash and counted down in Update; Dash refuses while it is
    /// positive.
    /// </summary>
    private float dashDelayTime = 0;
    private float attackDelayTime = 0;

    /// <summary>
    /// Counts down inside CheckIgnoreController. While it is positive, normal steering is
    /// suppressed and the knockback velocity is left alone.
    /// </summary>
    private float knockBackTime = 0;
    private Vector2 knockBackVel;
    /// <summary>
    /// Point of the hit, which some enemies turn to face when the knockback ends.
    /// </summary>
    private Vector3 knockBackPosition;
    private bool applyKnockBack = false;
    
	/// <summary>
	/// Set to 0.5–0.6 s on the first landing after a jump. Jump and IsCanJump refuse while it is
	/// positive, so jumps cannot chain instantly.
	/// </summary>
	private float jumpRelaxTime = 0f;
    private float attackingTime = 0;
    /// <summary>
    /// Reapplied every step during an attack while flying, so gravity and collisions cannot bend
    /// the path.
    /// </summary>
    private Vector2 attackVelocity = Vector2.zero;
    /// <summary>
    /// Marks that the body left the ground through Jump, so the next landing starts jumpRelaxTime.
    /// </summary>
    private bool jumped = false;

    /// <summary>
    /// Counts down from maxTeleportTime, and the body is moved to teleportPos when it runs out.
    /// teleportCooldown is a 2 s lockout counted in Update.
    /// </summary>
    private float teleportTime = 0;
    private float teleportCooldown = 0;
    /// <summary>
    /// Particle instances are created once and reused on later teleports. OnDestroy destroys them
    /// because they are parented beside the enemy, not under it.
    /// </summary>
    private GameObject particle_Teleport_from;
    private GameObject particle_Teleport_to;
    public GameObject particleTeleport;
    public GameObject particleTeleportTo;
    public float teleportRangeMax;
    private Vector3 teleportPos;

    /// <summary>
    /// While true, the attack velocity is reapplied each step and the airborne branch does not
    /// restore default gravity.
    /// </summary>
    public bool flying = false;
    public float flyingSpeed = 10f;
    /// <summary>
    /// Cycle timer for jumping walkers. It is counted down in Update; positive means moving,
    /// between 0 and -stopWalkerTime means standing, and below that FixedUpdate resets it.
    /// </summary>
    private float movingJumpTime = 0f;
    public bool jumpingWalker = false;
    public float jumpingWalkerTime = 1f;
    public float stopWalkerTime = 1f;

	/// <summary>
	/// Time for one half-swing of the vertical wave. The velocity sweeps from +5 to -5 (times
	/// wavingDirection) over this span, then the sign flips.
	/// </summary>
	public float waverStepTime;
    private float wavingTime = 0;
    private int wavingDirection = 1;
    private float fallerGravityScale;
    public float flyHigh;

	public bool isWalker;
    public bool isCamper;
    public bool isRoamer;
    public bool isFaller;
    public bool isPacer;
    public bool isFlyer;
	public bool isWaver;
	public bool isJumper;
	public bool isFlyJumper;
    public float jumpHigh;

    public bool isDasher;
    public bool isTeleporter;

    public bool isSticky;
    /// <summary>
    /// Platforms tested by the sticky direction filters. Each one that lies fully beside, above or
    /// below the body removes the matching direction code.
    /// </summary>
    public List<BoxCollider2D> stickyFlatforms = new List<BoxCollider2D>();
    private bool sticking;
    private int stickyId;

    public bool isFollower;
    public bool isFree;

    private EnemyTrait enemyTrait;
    private LifeUnit lifeUnit;
    private EnemyAttacking enemyAttacking;
    private EnemyInstance enemyInstance;
    private EnemyThinking enemyThinking;

    /// <summary>
    /// Lift above the platform top, so the body is placed 0.02 units up rather than exactly
    /// touching.
    /// </summary>
    private float bottomMargin = 0.02f;
    /// <summary>
    /// DynamicFlatform on the current ground, if any. A Horizontal one carries the enemy with it in
    /// FixedUpdate.
    /// </summary>
    private DynamicFlatform groundFlatform = null;

    public bool isSpawner;


    /// <summary>
    /// Only enemies with value 1, and not bosses, turn to face the hit point and stop when a
    /// knockback ends.
    /// </summary>
    public int followLevel;


    public bool defaultFlyer = false;

    private float defaultGravityScale;


    public bool ignoreMovement = false;


    /// <summary>
    /// Teleport shrinks the visual to half size. maxTeleportTime is both the teleport delay and the
    /// base for the tween timing.
    /// </summary>
    private float teleportScaleMin = 0.5f;
    private float maxTeleportTime = 0.5f;


    public TweenScale twnTeleportFrom;
    public TweenScale twnTeleportTo;
    /// <summary>
    /// Caches sibling components, then chooses collision layers. Free enemies only see RoomBounder
    /// and keep their spawn height as flyHigh; all others also see both platform layers. Grounded
    /// enemies get a shadow sized from the collider. The default gravity is read before
    /// SetDirection applies the initial facing and shield.
    /// </summary>
    private void Start()
    {
        enemyAttacking = GetComponent<EnemyAttacking>();
        enemyInstance = GetComponent<EnemyInstance>();
        enemyThinking = GetComponent<EnemyThinking>();
        enemyTrait = GetComponent<EnemyTrait>();
        lifeUnit = GetComponent<LifeUnit>();

        boxCollider2D = GetComponent<Collider2D>() as BoxCollider2D;

        if (model == null)
        {
            // With no model assigned, the first child Animator's transform is the object flipped
            // by SetDirection.
            model = GetComponentInChildren<Animator>().transform;
        }
        animator = GetComponentInChildren<Animator>();

        defaultFlyer = isFlyer;
        if (isFree)
        {
            moveableLayer = 1 << LayerMask.NameToLayer("RoomBounder");
            flyHigh = transform.position.y;
        }
        else
        {
            moveableLayer = (LayerMask)(1 << LayerMask.NameToLayer("Flatform") | 1 << LayerMask.NameToLayer("FlatformTrigger") | 1 << LayerMask.NameToLayer("RoomBounder"));
            if (!isFlyer && !isSticky)
            {
                // Only non-flying, non-sticky enemies get a shadow. Any code touching blopShadow
                // must allow it to be null.
                blopShadow = (Instantiate(GameManager.instance.blopShadowPref) as GameObject).GetComponent<SpriteRenderer>();

                blopScale = (boxCollider2D.size.x)/2f;
                blopShadow.transform.localScale = new Vector3(blopScale, blopScale, blopScale);
                // The shadow is parented to the manager and not to the enemy, which is why
                // OnDestroy destroys it explicitly.
                blopShadow.transform.parent = GameManager.instance.transform;
                blopShadow.name = name;
            }
            
        }
        // Requires a Rigidbody2D. Its starting gravity scale becomes the value restored whenever
        // an airborne body has gravity 0.
        defaultGravityScale = GetComponent<Rigidbody2D>().gravityScale;
        gravityScale = defaultGravityScale;
        SetDirection(direction);
    }
    /// <summary>
    /// Coroutine that waits 0.2 s and then enables the collider of the first HitBox found among the
    /// children.
    /// </summary>
    private IEnumerator EnableHitBox()
    {
        yield return new WaitForSeconds(0.2f);
        GetComponentInChildren<HitBox>().GetComponent<Collider2D>().enabled = true;
    }
    /// <summary>
    /// Places the enemy vertically in the start room. The limit is the room height in world units
    /// (height times Map.blockSize), or 30 when there is no start room.
    /// </summary>
    protected void UpdateStartPosition()
    {
        Vector3 pos = transform.position;
        float limit = 0;
        if (Map.instance.startRoom == null)
        {
            limit = 30;
        }
        else
        {
            limit = Map.instance.startRoom.height * Map.blockSize;
           
        }
        if (isFlyer)
        {
            // Flyers get a random height in the upper third, 3 units below the top; a limit of 30
            // gives a y between 20 and 27.
            pos.y = UnityEngine.Random.Range(limit * (2f / 3f), limit - 3);
        }
        else
        {
            pos.y = limit - 3;

            int moveableLayer = 1 << LayerMask.NameToLayer("Flatform") | 1 << LayerMask.NameToLayer("FlatformTrigger");
            // Ground enemies cast down from 3 below the top through both platform layers, and then
            // stand 0.1 above a randomly chosen hit point.
            RaycastHit2D[] hits = Physics2D.RaycastAll(pos, Vector3.down, limit, moveableLayer);
            int hitsSize = hits.Length;

            if (hits.Length > 1 && hits[hits.Length - 2].collider.gameObject.layer == LayerMask.NameToLayer("Flatform"))//마지막이 MapColider이고 적어도 한개의 FlatformCollider가 있는 경우
            {
                BoxCollider2D bottomFlatformCollider = hits[hits.Length - 2].collider as BoxCollider2D;
                if (GetBottomY(bottomFlatformCollider) <= 1)//가장 아래에 있는 것이 방바닥이면 제낌 
                {
                    // Shrinking hitsSize drops the final hit from the random range. With 4 hits,
                    // the index is drawn from 0..2.
                    hitsSize--;
                }
            }
            // With no hits, y stays at limit - 3 and the enemy is left hanging there.
            if (hits.Length > 0)
            {
                int index = UnityEngine.Random.Range(0, hitsSize);
				RaycastHit2D hit = hits[index];
                pos.y = hit.point.y + 0.1f;
            }
		}
        transform.position = pos;
	}
    /// <summary>
    /// Sweeps a 1-unit-tall, body-wide box down 5.1 units from 1.5 above the feet. Hits are judged
    /// in order, and the first platform that matches a case decides the result. A hit the feet are
    /// below, without the fast-fall case, is passed over.
    /// </summary>
    private bool CheckGrounded(Vector3 bottomPos)
    {
        // Cleared first, so the shadow hides when no platform is found below.
        bottomCollider = null;
        int moveableLayer = this.moveableLayer.value;
		Vector2 bottomLeft = new Vector2(bottomPos.x - boxCollider2D.size.x / 2f, bottomPos.y);
        RaycastHit2D[] hits = Physics2D.BoxCastAll((Vector2)bottomPos + Vector2.up * 1.5f, new Vector2(boxCollider2D.size.x, 1f), 0f, -Vector2.up, 5.1f, moveableLayer);
        foreach(RaycastHit2D hit in hits)
        {
            if (hit.collider != null && hit.collider is BoxCollider2D)
            {
                BoxCollider2D bottomFlatformCollider = hit.collider as BoxCollider2D;
                // Colliders on objects named "Top" are never treated as ground.
                if (hit.collider.gameObject.name == "Top")
                {
                    continue;
                }
                if(ignoreTriggerFlatform && bottomFlatformCollider.gameObject.layer == LayerMask.NameToLayer("FlatformTrigger"))
                {
                    continue;
                }
                
                float y = GetCharacterBottomY();
                float carTop = GetTopY(bottomFlatformCollider);
                

                // Standing or falling with the feet within 0.1 of the platform top counts as
                // landing. With a top at 2.0 and feet at 2.05, the body is grounded.
                if (GetComponent<Rigidbody2D>().velocity.y <= 0 && y + 0.1f >= carTop && y <= carTop + .1f)
                {
                    flatformCollider = bottomFlatformCollider;
                    return true;
                }
                else if (GetComponent<Rigidbody2D>().velocity.y < -10 && y < carTop && y > carTop - 1f)
                {
                    flatformCollider = bottomFlatformCollider;
                    return true;
                }
                else if(y >= carTop)
                {
                    bottomCollider = bottomFlatformCollider;

                    return false;
                }
            }
        }
        return false;
	}
	/// <summary>
	/// Sweeps a box 0.2 units in the facing direction from the body centre. The box is 95% of the
	/// body height, so it clears the feet and head by 2.5% each. Returns the first box collider
	/// hit, or null.
	/// </summary>
	private BoxCollider2D CheckFront(Vector3 pos)
    {
        int moveableLayer = 1 << LayerMask.NameToLayer("RoomBounder");
        if (!isFree)
        {
            // Free enemies collide only with room bounds, so platforms are walls only for the
            // others.
            moveableLayer |= 1 << LayerMask.NameToLayer("Flatform");
        }
        float yRate = 0.95f;

		RaycastHit2D hit = Physics2D.BoxCast((Vector2)pos + new Vector2(0, boxCollider2D.size.y / 2), new Vector2(boxCollider2D.size.x, boxCollider2D.size.y * yRate), 0f, (Vector2)(Vector3.right * direction), 0.2f, moveableLayer);

        if (hit.collider != null && hit.collider is BoxCollider2D)
		{
            BoxCollider2D flatformCollider = hit.collider as BoxCollider2D;

            return flatformCollider;
		}
        return null;
	}
    /// <summary>
    /// A horizontal ray, one body-width long in the facing direction, that looks for a platform.
    /// </summary>
    private bool CheckTop(Vector3 pos)
    {

        int moveableLayer = 1 << LayerMask.NameToLayer("Flatform");

        RaycastHit2D hit = Physics2D.Raycast(pos, Vector3.right * direction, boxCollider2D.size.x, moveableLayer);
        if (hit.collider != null && hit.collider is BoxCollider2D)
        {
            return true;
        }
        return false;
    }
   
    /// <summary>
    /// Recomputes isGrounded. Flyers are always grounded, and sticky or rising bodies never are. On
    /// a hit, the body is snapped onto the platform top plus bottomMargin.
    /// </summary>
    private void CheckGrounded()
    {
        if (isFlyer)
        {
            isGrounded = true;
            return;
        }
        if(isSticky || GetComponent<Rigidbody2D>().velocity.y > 0)
        {
            isGrounded = false;
            return;
        }
        Vector3 colliderSize = boxCollider2D.size;
        Vector3 pos = new Vector3(transform.position.x, GetCharacterBottomY());
        isGrounded = false;
        isGrounded = CheckGrounded(pos);
        if (isGrounded)
        {
            float onGridY = GetTopY(flatformCollider);
            SetCharacterY(GetCharacterYFromBottomY(onGridY) + bottomMargin);
            // Only the first landing after Jump starts the relax time. Walking off a ledge and
            // landing does not.
            if (jumped)
            {
                jumpRelaxTime = UnityEngine.Random.Range(0.5f, 0.6f);
                jumped = false;
            }

            groundFlatform = flatformCollider.GetComponent<DynamicFlatform>();

            // The ledge probe runs only while grounded, so isOutOfCollider keeps its last value in
            // the air.
            CheckOutOfCollider();
        }
        // The shadow is refreshed on every call, grounded or not.
        if(blopShadow)
            UpdateBlopShadow();
    }
    /// <summary>
    /// Casts 0.5 down from a point half the width from the centre in the facing direction, plus 0.2
    /// in x. A miss marks the feet as running past the platform.
    /// </summary>
    private void CheckOutOfCollider()
    {
        Vector3 bottomPos;
		Vector3 colliderSize = boxCollider2D.size;
        bottomPos = new Vector3(transform.position.x + colliderSize.x / 2 * direction + 0.2f, GetCharacterBottomY());
        RaycastHit2D hit = Physics2D.Raycast(bottomPos, Vector3.down, 0.5f, (int)moveableLayer);
        isOutOfCollider = !(true && (hit.collider != null));
    }
    private void CheckFront()
	{
        // Sticky bodies and bodies with no horizontal speed never report a wall. frontCollider is
        // also cleared.
        if (isSticky || GetComponent<Rigidbody2D>().velocity.x == 0)
        {
            isFronted = false;
            frontCollider = null;
            return;
        }
       
        Vector3 colliderSize = boxCollider2D.size;
        int direc = GetComponent<Rigidbody2D>().velocity.x > 0 ? 1 : -1;
        Vector3 pos = new Vector3(transform.position.x, GetCharacterBottomY());
        BoxCollider2D hitCollider = CheckFront(pos);
        
		isFronted = hitCollider != null; ;
        
        frontCollider = hitCollider;
	}
    /// <summary>
    /// Checks whether a platform lies within body height above the point where a jump would land.
    /// The local jumpHigh is the time to the apex, t = sqrt(2h / g), with g the default gravity
    /// strength. That time times the walking speed gives the range. For h = 2, g = 20 and speed 5:
    /// t ≈ 0.447, so the probe sits about 2.24 units past the front edge.
    /// </summary>
    public bool CheckJumperFront()
    {

        Vector3 colliderSize = boxCollider2D.size;
        float jumpHigh = Mathf.Sqrt(2f * this.jumpHigh / (-Physics2D.gravity.y * defaultGravityScale));
        float jumpRange = jumpHigh * speed * speedRate;
        Vector3 pos = new Vector3(transform.position.x + (colliderSize.x / 2f + jumpRange) * direction, GetCharacterBottomY() + 0.01f);
        int moveableLayer = (1 << LayerMask.NameToLayer("Flatform"));

        RaycastHit2D hit = Physics2D.Raycast(pos, Vector3.up, boxCollider2D.size.y, moveableLayer);
        if (hit.collider != null && hit.collider is BoxCollider2D)
        {
            BoxCollider2D flatformCollider = hit.collider as BoxCollider2D;
            return true;
        }
        return false;
    }
	/// <summary>
	/// Starts at the trailing edge just above the head and casts forward one body width, so it
	/// covers the whole head span. A hit makes isTopped true.
	/// </summary>
	private void CheckTop()
	{
        
		Vector3 colliderSize = boxCollider2D.size;
		Vector3 pos = new Vector3(transform.position.x - colliderSize.x / 2 * direction, GetCharacterTopY() + 0.1f);
		isTopped = CheckTop(pos);
     
	}
    /// <summary>
    /// Runs every timed override and returns true if any is active. In that case FixedUpdate skips
    /// normal steering. The overrides run in the order attack, dash, teleport, knockback, then the
    /// ignoreMovement flag. When several are active, later ones overwrite the velocity set by
    /// earlier ones.
    /// </summary>
    private bool CheckIgnoreController()
    {
        
        bool ignore = false;

        // A stunned enemy's attack timer pauses, and the attack does not suppress steering.
        if (!enemyInstance.stunning && attackingTime > 0)
        {
            ignore = true;
            attackingTime -= Time.fixedDeltaTime;
            // Gravity is zeroed for the whole attack and is not restored here. The airborne branch
            // of FixedUpdate restores it once the body is in the air.
            GetComponent<Rigidbody2D>().gravityScale = 0;
            if (attackingTime <= 0)
            {
                if (enemyAttacking.isTumbler)
                {
                    // A tumbler keeps a downward velocity at the end of its attack, so it can
                    // drop. Other enemies stop vertically.
                    if (GetComponent<Rigidbody2D>().velocity.y >= 0)
                        SetVelocityY(0);
                }
                else
                {
                    SetVelocityY(0);
                }
                if (flying)
                {
                    flying = false;
                }

                if (ignoreTriggerFlatform)
                {
                    if (enemyAttacking.isTumbler)
                    {
                        // A tumbler only clears ignoreTriggerFlatform once it is falling faster
                        // than 10. Until then it keeps passing through trigger platforms.
                        if (GetComponent<Rigidbody2D>().velocity.y < -10)
                        {
                            ignoreTriggerFlatform = false;
                        }
                    }
                    else
                    {
                        ignoreTriggerFlatform = false;
                    }
                }
            }
            else
            {
                if (flying)
                {
                    GetComponent<Rigidbody2D>().velocity = attackVelocity;
                }
              
            }
        }
        // dashingTime = dashDistance / dashSpeed, so 5 / 10 gives 0.5 s. It is preceded by 0.1 s
        // of zero x velocity. The dash itself moves flat at dashSpeed and ends with CancelDash,
        // which starts a 2 s cooldown.
        if (dashingTime > 0)
        {
            
            if (dashPrepareTime > 0)
            {
                dashPrepareTime -= Time.fixedDeltaTime;
                SetVelocityX(0);
            }
            else
            {
                dashingTime -= Time.fixedDeltaTime;
                SetVelocityX(direction * dashSpeed);
                SetVelocityY(0);
                if (dashingTime <= 0)
                {
                    CancelDash();
                }
            }
            ignore = true;
        }
        // The body is held still for the whole teleport and moved only when the timer expires. Any
        // knockback is cancelled, so it does not continue from the new spot.
        if (teleportTime > 0)
        {
            teleportTime -= Time.fixedDeltaTime;
            if (teleportTime <= 0)
            {
                Stop();
                transform.position = teleportPos;
                knockBackTime = 0;
            }
            ignore = true;
            SetVelocityX(0);
            SetVelocityY(0);
        }
        // When the knockback ends, non-boss enemies with followLevel 1 turn toward the hit point
        // and stop.
        if (knockBackTime > 0)
        {
            knockBackTime -= Time.deltaTime;
            ignore = true;
            if (!enemyInstance.isBoss && knockBackTime <= 0 && followLevel == 1)
            {
                LookAtPos(knockBackPosition);
                Stop();
            }
        }

        if (ignoreMovement)
        {
           
            ignore = true;
        }

        return ignore;
    }
    /// <summary>
    /// Order per step: run the overrides or normal steering, take a jump if grounded, probe ground
    /// and walls, apply ground pinning or air gravity, wave, head bump, then animator parameters. A
    /// wall stop comes after steering, so it always wins.
    /// </summary>
    void FixedUpdate()
	{
        if (GetComponent<Rigidbody2D>() == null)
        {
            return;
        }

        bool ignoreController = CheckIgnoreController();
        
        if (!ignoreController)
		{
			// Jumping-walker cycle. With jumpingWalkerTime 1 and stopWalkerTime 1, the enemy moves
			// for 1 s and stands for 1 s, then the timer resets to 1.
			if (jumpingWalker && isGrounded)
			{
				if (isGrounded)
				{
                    if (movingJumpTime > 0)
					{
                        float vx = (direction * speed * speedRate * Mathf.Abs(hAxis));
                        // During the first 0.2 s of each moving phase, the speed is a fixed 0.11
                        // in the facing direction.
                        if (jumpingWalkerTime - movingJumpTime < 0.2f)
                        {
                            vx = (direction * 0.11f * Mathf.Abs(hAxis));
                        }
						SetVelocityX(vx);
					}
					else if (movingJumpTime > -stopWalkerTime)
					{
						SetVelocityX(0);
					}
					else
					{
						movingJumpTime = jumpingWalkerTime;
					}
				}
			}
            else if(isSticky){

                UpdateStickyMovement();

            }
            else
            {
				// hAxis of 0 gives zero x velocity, so releasing movement stops a walker on the
				// next step.
				float vx = (direction * speed * speedRate * Mathf.Abs(hAxis));
                
				SetVelocityX(vx);
			}
        }
        
		// The jump request persists across steps and fires on the first grounded step. Jump then
		// clears it, even if it refuses.
		if (jumpFlag)
        {
            if(isGrounded)
                Jump();
        }

        CheckGrounded();
        CheckFront();
        
        if (isFronted)
		{
			SetVelocityX(0);
        }

		if (!isFlyer)
		{
			if (isGrounded)
            {
                if(groundFlatform != null && groundFlatform.type == FlatformType.Horizontal)
                {
                    // Horizontal moving platforms carry the enemy by shifting its transform with
                    // the platform's speed and direction.
                    transform.position += Vector3.right * groundFlatform.moveSpeed * groundFlatform.direction * Time.deltaTime;
                }
                float onGridY = GetTopY(flatformCollider);
                SetCharacterY(GetCharacterYFromBottomY(onGridY) + bottomMargin);
                // Grounded bodies get zero gravity and zero vertical velocity, and are re-pinned
                // to the platform top every step so they cannot sink.
                GetComponent<Rigidbody2D>().gravityScale = 0;
                SetVelocityY(0);
                if(isFaller)
                {
                    EnemySkill skill = GetComponent<EnemySkill>();
                    if(skill.isMorpher)
                    {
                        skill.Use();
                    }
                }
            }
            else
            {
                
                // Airborne with gravity 0: a pending scale from SetJump is applied once and then
                // consumed. Otherwise the default is restored, unless flying.
                if (GetComponent<Rigidbody2D>().gravityScale == 0)
				{
                    if (gravityScale != 0)
					{
						GetComponent<Rigidbody2D>().gravityScale = gravityScale;
						gravityScale = 0;
					}
					else if (!flying)
					{
						GetComponent<Rigidbody2D>().gravityScale = defaultGravityScale;
					}
				}

                if (sticking)
                {
                    GetComponent<Rigidbody2D>().gravityScale = 0;
                }

			}
		}
		if (isWaver)
		{
			// The vertical speed is a triangle wave between +5 and -5. At wavingTime 0 it is 5 ×
			// wavingDirection, at the step's end it is -5 × wavingDirection, and the flip keeps it
			// continuous.
			float waverHigh = 5;

			wavingTime += Time.fixedDeltaTime;
			if (wavingTime >= waverStepTime)
			{
				wavingTime = wavingTime - waverStepTime;
				wavingDirection = -wavingDirection;
			}
			float vY = ((waverStepTime / 2f - wavingTime) / waverStepTime * wavingDirection) * waverHigh * 2;
			SetVelocityY(vY);

            
		}

        if(isTopped)
        {
            // A platform just above the head cancels upward speed only, so a rising body stops
            // without being pushed down.
            if (GetComponent<Rigidbody2D>().velocity.y > 0)
            {
                SetVelocityY(0);
            }
        }
        
        if (animator != null && animator.gameObject.activeSelf && !isFlyer)
		{
			animator.SetFloat("velocityX", GetComponent<Rigidbody2D>().velocity.x);
            if (isJumper || jumpingWalker)
            {
                animator.SetFloat("velocityY", GetComponent<Rigidbody2D>().velocity.y);
                animator.SetBool("isGrounded", isGrounded);
            }
            if (isFlyJumper)
            {
                animator.SetBool("fly", flying);
                animator.SetBool("isGrounded", isGrounded);
            }
            if (isSticky)
            {
                animator.SetFloat("velocityY", GetComponent<Rigidbody2D>().velocity.y);
            }
            else if (!isCamper && animator.gameObject.activeSelf)
			{
                animator.SetBool("isGrounded", isGrounded);
			}
		}
        if (isWaver)
        {
            animator.SetFloat("velocityY", GetComponent<Rigidbody2D>().velocity.y);
        }

	}

    /// <summary>
    /// Direction codes: 0 is up, 1 is right, 2 is down, 3 is left. Even codes move vertically and
    /// odd codes horizontally, and the other axis is zeroed.
    /// </summary>
    public void SetStictyMoveDirection(int direction)
    {
        
        if (direction % 2 == 0)
        {
            SetVelocityX(0);
            SetVelocityY(speed * speedRate * ((direction == 0) ? 1 : -1));
        }
        else
        {
            SetVelocityY(0);
            SetVelocityX(speed * speedRate * ((direction == 1) ? 1 : -1));
        }
    }
    /// <summary>
    /// Starts from all four codes and removes a code for each listed platform lying fully on that
    /// side. A platform entirely to the left removes 3, and one entirely below removes 2.
    /// </summary>
    public List<int> GetStickyCanMoveDirections()
    {
        List<int> directions = new List<int>(new int[]{ 0, 1, 2, 3 });
            
        foreach (BoxCollider2D flatformCollider in stickyFlatforms)
        {
            Vector3 flatformPos = flatformCollider.transform.position + new Vector3(flatformCollider.offset.x, flatformCollider.offset.y, 0);
            if (GetLeftX(boxCollider2D) >= GetRightX(flatformCollider))
            {
                directions.Remove(3);
            }
            if (GetRightX(boxCollider2D) <= GetLeftX(flatformCollider))
            {
                directions.Remove(1);
            }
            if (GetBottomY(boxCollider2D) >= GetTopY(flatformCollider))
            {
                directions.Remove(2);
            }
            if (GetTopY(boxCollider2D) <= GetBottomY(flatformCollider))
            {
                directions.Remove(0);
            }
        }
        return directions;
    }
    /// <summary>
    /// Computes a signed angle from +x. The cross product's z is -dy, so targets above give
    /// negative angles: -90 is straight up and 90 is straight down. Exact axis angles need one free
    /// direction, and diagonals need both neighbours. A target at (+1, +1) relative gives -45 and
    /// needs codes 0 and 1.
    /// </summary>
    public bool IsStickyCanMoveTo(Vector3 pos, List<int> canMoveDirections)
    {
        float angle = Vector3.Angle(pos - transform.position, Vector3.right);
        {
            float cross = Vector3.Cross(pos - transform.position, Vector3.right).z;
            if (cross < 0)
            {
                angle = -angle;
            }
        }
        if (angle == 0 && canMoveDirections.Contains(1))
            return true;
        if (angle == -90 && canMoveDirections.Contains(0))
            return true;
        if (angle == 90 && canMoveDirections.Contains(2))
            return true;
        if (angle == 180 && canMoveDirections.Contains(3))
            return true;

        if (-90 < angle && angle < 0)
        {
            if (canMoveDirections.Contains(0) && canMoveDirections.Contains(1))
                return true;
            return false;
        }
        if (0 < angle && angle < 90)
        {
            if (canMoveDirections.Contains(1) && canMoveDirections.Contains(2))
                return true;
            return false;
        }
        if (90 < angle && angle < 180)
        {
            if (canMoveDirections.Contains(2) && canMoveDirections.Contains(3))
                return true;
            return false;
        }
        if (angle < -90)
        {
            if (canMoveDirections.Contains(3) && canMoveDirections.Contains(0))
                return true;
            return false;
        }
        return false;
    }
    /// <summary>
    /// Applies the same side filter as GetStickyCanMoveDirections. It then moves in a random
    /// remaining direction, or only logs when all four are blocked.
    /// </summary>
    public void UpdateStickyWhenCollissBox()
    {
        List<int> directions = new List<int>(new int[]{ 0, 1, 2, 3 });

        foreach (BoxCollider2D flatformCollider in stickyFlatforms)
        {
            Vector3 flatformPos = flatformCollider.transform.position + new Vector3(flatformCollider.offset.x, flatformCollider.offset.y, 0);
            if (GetLeftX(boxCollider2D) >= GetRightX(flatformCollider))
            {
                directions.Remove(3);
            }
            if (GetRightX(boxCollider2D) <= GetLeftX(flatformCollider))
            {
                directions.Remove(1);
            }
            if (GetBottomY(boxCollider2D) >= GetTopY(flatformCollider))
            {
                directions.Remove(2);
            }
            if (GetTopY(boxCollider2D) <= GetBottomY(flatformCollider))
            {
                directions.Remove(0);
            }
        }
        if (directions.Count > 0)
        {
            int d = directions[UnityEngine.Random.Range(0, directions.Count)];
            SetStictyMoveDirection(d);
        }
        else
        {
            Debug.Log("sticky cannot move any where");
        }
    }
    /// <summary>
    /// Keeps the current heading but rescales it to speed × speedRate; a zero velocity stays zero.
    /// Then it turns the animator toward the heading.
    /// </summary>
    private void UpdateStickyMovement()
    {
        GetComponent<Rigidbody2D>().velocity = GetComponent<Rigidbody2D>().velocity.normalized * speed * speedRate;

        if (GetComponent<Rigidbody2D>().velocity.magnitude >= .2f)
        {
        
            // Subtracting 90 makes the model's up axis point along travel. Moving right gives
            // atan2 = 0, so the target angle is -90.
            float angle = Mathf.Atan2 (GetComponent<Rigidbody2D>().velocity.y, GetComponent<Rigidbody2D>().velocity.x) * Mathf.Rad2Deg - 90;


            Vector3 zAngle = animator.transform.localRotation.eulerAngles;

            // The current angle is wrapped to within 180° of the target, so the Lerp turns the
            // short way. It then closes deltaTime × 5 of the gap each step.
            if (zAngle.z - angle > 180) {
                zAngle.z -= 360;
            }
            if (zAngle.z - angle < -180) {
                zAngle.z += 360;
            }

            animator.transform.localRotation = Quaternion.Euler (Vector3.Lerp (zAngle, new Vector3 (0, 0, angle), Time.deltaTime * 5));
        }
    }

	
    /// <summary>
    /// Refused during relax time or a dash; the request is still consumed. The pending gravityScale
    /// is applied at launch. If it is 0, the airborne branch restores the default on the next step.
    /// </summary>
    private void Jump()
    {
        jumpFlag = false;

        if (jumpRelaxTime > 0 || dashingTime > 0)
        {
            return;
        }
        jumped = true;
        isGrounded = false;
        SetVelocityY(jumpVY);
        GetComponent<Rigidbody2D>().gravityScale = gravityScale;
    }
	
    public void SetJump (float vY)
    {
        jumpFlag = true;
        jumpVY = vY;
    }
    /// <summary>
    /// Converts jumpHigh into a launch speed. vH is the time to the apex, sqrt(2h/g), and
    /// multiplying by g gives sqrt(2hg). For h = 2 and g = 20 that is about 8.94. Does nothing when
    /// jumpHigh is 0 or less.
    /// </summary>
    public void SetJump()
    {
        if (jumpHigh > 0)
        {
            jumpFlag = true;
            float vH = Mathf.Sqrt(2f * jumpHigh / (-Physics2D.gravity.y * defaultGravityScale));
            jumpVY = (vH) * (-Physics2D.gravity.y * defaultGravityScale);
        }
    }
    public void SetJump(float vY, float gravityScale)
	{
		jumpFlag = true;
		jumpVY = vY;
		this.gravityScale = gravityScale;
	}
	/// <summary>
	/// The timers keep going negative without a floor. Every check only asks whether they are
	/// positive.
	/// </summary>
	void Update()
	{
		jumpRelaxTime -= Time.deltaTime;
        dashDelayTime -= Time.deltaTime;
		movingJumpTime -= Time.deltaTime;
        teleportCooldown -= Time.deltaTime;
    }

    
    public BoxCollider2D GetFlatformCollider()
    {
        return flatformCollider;
    }
    /// <summary>
    /// Releasing left clears the axis only if it still points left, so a later right press is not
    /// cancelled.
    /// </summary>
    public void SetMoveLeft(bool moving)
    {
        if (moving)
        {
            hAxis = -1;
            SetDirection(-1);
        }
        else if (hAxis == -1)
        {
            hAxis = 0;
        }
    }
    public void SetMoveRight(bool moving)
    {
        if (moving)
        {
            hAxis = 1;
            SetDirection(1);
        }
        else if (hAxis == 1)
        {
            hAxis = 0;
        }
    }
    /// <summary>
    /// vAxis is a press counter; releasing only steps it back toward zero.
    /// </summary>
    public void SetMoveUp(bool moving)
    {
        if (moving)
        {
            vAxis += 1;
        }
        else if (vAxis > 0)
        {
            vAxis += -1;
        }
    }
    public void SetMoveDown(bool moving)
    {
        if (moving)
        {
            vAxis += -1;
        }
        else if (vAxis < 0)
        {
            vAxis -= -1;
        }
    }
    /// <summary>
    /// Sets the full velocity at once. Facing changes only when x is nonzero, so purely vertical
    /// moves keep the current facing.
    /// </summary>
    public void SetMove(Vector2 direction)
    {
        
        GetComponent<Rigidbody2D>().velocity = direction.normalized * speed * speedRate;
        if (direction.x > 0)
        {
            SetMoveRight(true);
        }
        else if (direction.x < 0)
        {
            SetMoveLeft(true);
        }
    }
    /// <summary>
    /// The attack velocity is held for time seconds through CheckIgnoreController. Fly-jumpers also
    /// enter flying, which reapplies the velocity every step.
    /// </summary>
    public void SetMovingAttack(Vector3 velocity, float time)
    {
        GetComponent<Rigidbody2D>().velocity = velocity;
        attackingTime = time;
        attackVelocity = velocity;
        if(isFlyJumper)
        {
            flying = true;
        }
    }
    /// <summary>
    /// Campers are stopped instead of pushed, unless ignoreEnemyType is set. During an attack the
    /// push is added to the current velocity; otherwise it replaces it.
    /// </summary>
    public void OnKnockBack(Vector2 velocity, float time, Vector3 position, bool ignoreEnemyType)
    {
        applyKnockBack = true;
        knockBackPosition = position;
        knockBackTime = time;
        if (isCamper && !ignoreEnemyType)
			GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        else if (attackingTime > 0)
            GetComponent<Rigidbody2D>().velocity += velocity;
        else
            GetComponent<Rigidbody2D>().velocity = velocity;

    }
	
	public void SetMoveForward()
	{
        if (direction == 1)
        {
            SetMoveRight(true);
        }
        else
        {
            SetMoveLeft(true);
        }
        
	}
    /// <summary>
    /// Expresses the wanted speed as a rate of the base speed: asking for 6 with speed 4 gives
    /// speedRate 1.5. Stop resets the rate to 1.
    /// </summary>
    public void SetMoveForward(float speed)
    {
        speedRate = speed / this.speed;
        SetMoveForward();
    }
    
    /// <summary>
    /// Ignored during the cooldown. Otherwise it starts a 0.1 s wind-up before the dash proper.
    /// </summary>
    public void Dash()
    {
        if (dashDelayTime > 0)
        {
            return;
        }
        dashingTime = dashDistance / dashSpeed;
        dashPrepareTime = 0.1f;
        animator.SetBool("dash", true);
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/move_dash", true);
    }
    public void CancelDash()
    {
        dashingTime = 0;
        dashDelayTime = 2f;
        animator.SetBool("dash", false);
    }
    public void Teleport(Vector3 toPos)
    {
        Teleport(toPos, false);
    }
    /// <summary>
    /// Refused while a teleport is running, during the 2 s cooldown, or (unless forced) while a
    /// special attack is in progress. The move itself happens in CheckIgnoreController when
    /// teleportTime expires.
    /// </summary>
    public void Teleport(Vector3 toPos, bool isForce)
    {
        if (teleportTime > 0 || teleportCooldown > 0 || (
            !isForce && enemyThinking != null && enemyThinking.enemySpecialAttacking != null && enemyThinking.enemySpecialAttacking.attacking))
        {
            return;
        }
        teleportTime = maxTeleportTime;

        teleportCooldown = 2f;


        teleportPos = toPos;
        if (particle_Teleport_from == null)
        {
            if (particleTeleport != null)
            {
                particle_Teleport_from = Instantiate(particleTeleport);
            }
            else
            {
                particle_Teleport_from = gameObject.InstantiatePrefab(Prefabs.instance.particle_Enemy_Teleport);
            }
            particle_Teleport_from.transform.parent = transform.parent;
            particle_Teleport_from.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);

        }
        // Offset of the visual centre from the pivot. It is added to the target, so the arrival
        // effect appears where the centre will land.
        Vector3 centerPosition = lifeUnit.visualCenter != null ? lifeUnit.visualCenter.position - lifeUnit.transform.position : Vector3.zero;
        if (lifeUnit.visualCenter != null)
        {
            particle_Teleport_from.transform.position = lifeUnit.visualCenter.position;

        }
        else
        {
            particle_Teleport_from.transform.position = transform.position;
        }

        particle_Teleport_from.SetActive(true);
        particle_Teleport_from.GetComponent<ParticleSystem>().Play();




        if (twnTeleportFrom == null)
        {
            if (centerContainer != null)
            {
                twnTeleportFrom = centerContainer.AddComponent<TweenScale>();
            }
            else
            {
                twnTeleportFrom = gameObject.AddComponent<TweenScale>();
            }
            // The finish callback is registered only when the tween is first created, so repeated
            // teleports do not stack handlers.
            EventDelegate.Add(twnTeleportFrom.onFinished, onFinished_twnTeleportFrom);
        }
        twnTeleportFrom.ignoreTimeScale = false;
        twnTeleportFrom.to = Vector3.one * teleportScaleMin;
        twnTeleportFrom.from = twnTeleportFrom.transform.localScale;
        // With maxTeleportTime 0.5, the shrink waits 0.17 s and lasts 0.33 s. It ends exactly when
        // the body moves, and the callback then starts the regrowth.
        twnTeleportFrom.duration = maxTeleportTime * 0.66f;
        twnTeleportFrom.delay = maxTeleportTime - twnTeleportFrom.duration;
        
        twnTeleportFrom.ResetToBeginning();
        twnTeleportFrom.PlayForward();


        if (particle_Teleport_to == null)
        {
            if (particleTeleportTo != null)
            {
                particle_Teleport_to = Instantiate(particleTeleportTo);
            }
            else
            {
                particle_Teleport_to = gameObject.InstantiatePrefab(Prefabs.instance.particle_Enemy_Teleport_to);
            }
            particle_Teleport_to.transform.parent = transform.parent;
            particle_Teleport_to.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
        }
        particle_Teleport_to.transform.position = toPos + centerPosition;
        particle_Teleport_to.SetActive(true);
        particle_Teleport_to.GetComponent<ParticleSystem>().Play();

        SoundManager.Play3dSound(gameObject, "Sounds/SFX/monster_demon_tele", true, true, 1f, false, true, 50);
    }
    /// <summary>
    /// Grows the visual back from its current scale to full size over 0.33 s, after the move.
    /// </summary>
    private void onFinished_twnTeleportFrom()
    {
        if (twnTeleportTo == null)
        {
            if (centerContainer != null)
            {
                twnTeleportTo = centerContainer.AddComponent<TweenScale>();
            }

            else
            {
                twnTeleportTo = gameObject.AddComponent<TweenScale>();
            }
        }
        twnTeleportTo.ignoreTimeScale = false;
        twnTeleportTo.to = Vector3.one;
        twnTeleportTo.from = twnTeleportTo.transform.localScale;
        twnTeleportTo.duration = maxTeleportTime * 0.66f;

        twnTeleportTo.ResetToBeginning();
        twnTeleportTo.PlayForward();
    }
    /// <summary>
    /// Flight time is distance divided by speed, so 10 units at speed 5 gives 2 s. The given
    /// velocity is used as is. Trigger platforms are ignored until the flight ends.
    /// </summary>
    public void FlyTo(Vector3 toPos, Vector3 velocity)
    {
        float time = Vector3.Distance(toPos, transform.position) / velocity.magnitude;
        flying = true;
        ignoreTriggerFlatform = true;
        SetMovingAttack(velocity, time);
    }
	/// <summary>
	/// Flyers lose all velocity, walkers only horizontal velocity; others keep what they have.
	/// Every caller gets speedRate reset to 1.
	/// </summary>
	public void Stop()
	{
		hAxis = 0;
		if (isFlyer)
		{
			GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		}
		if (isWalker)
		{
			SetVelocityX(0);
		}
        speedRate = 1;
	}
	/// <summary>
	/// Sticky enemies head straight at the target at the base speed, without speedRate. Walkers
	/// only choose a side. Flyers get a full velocity toward the target through SetMove.
	/// </summary>
	public virtual void MoveTo(Vector3 pos)
	{
        if (isSticky)
        {
            GetComponent<Rigidbody2D>().velocity = new Vector2(pos.x - transform.position.x, pos.y - transform.position.y).normalized * speed;            
            return;
        }
		if (isWalker)
		{
			if (pos.x > transform.position.x)
			{
				SetMoveRight(true);
			}
			else if (pos.x < transform.position.x)
			{
				SetMoveLeft(true);
			}
		}

		if (isFlyer)
		{
			float dist = Mathf.Abs(Vector3.Distance(pos, transform.position));
			float time = dist / speed * speedRate;
			SetMove(new Vector2(pos.x - transform.position.x, pos.y - transform.position.y));
		}
	}

    /// <summary>
    /// Turns only when the target is behind. At x = 5 facing right with a target at 3, (5 - 3) × 1
    /// &gt; 0, so it turns.
    /// </summary>
    public void LookAtPos(Vector3 moveToPos)
    {
        if ((transform.position.x - moveToPos.x) * direction > 0)
        {
 
            ChangeDirection();
        }
    }
	public bool IsMoving()
	{
		return hAxis != 0 || GetComponent<Rigidbody2D>().velocity.x != 0;
	}
    public bool IsDashing()
    {
        return dashingTime > 0;
    }
    public void ChangeDirection()
    {
        SetDirection(-direction);
    }
    /// <summary>
    /// Sticky enemies keep their model unflipped. Shielders move their shield with the facing,
    /// multiplied by the trait's own direction.
    /// </summary>
    private void SetDirection(int direction)
    {
        this.direction = direction;
        if (isSticky)
            return;
		Vector3 scale = model.localScale;
        scale.x = this.direction * modelScaleDefault;
		model.localScale = scale;
        if (enemyTrait != null && enemyTrait.isShielder)
        {
            lifeUnit.hasShield = true;
            lifeUnit.shieldDirec = direction * enemyTrait.shieldDirection;
        }
    }
    private void SetBoxSizeY(float y)
	{
		Vector2 size = boxCollider2D.size;
		size.y = y;
		boxCollider2D.size = size;
	}
	private void SetBoxCenterY(float y)
	{
		Vector2 offset = boxCollider2D.offset;
		offset.y = y;
		boxCollider2D.offset = offset;
	}

    public int GetDirection()
    {
        return direction;
    }
	private float GetCharacterBottomY()
	{
		return transform.position.y + boxCollider2D.offset.y - boxCollider2D.size.y / 2f;
	}
	private float GetCharacterLeftX()
	{
		return GetLeftX(boxCollider2D);
	}
	private float GetCharacterRightX()
	{
		return GetRightX(boxCollider2D);
	}
	private float GetCharacterTopY()
	{
		return transform.position.y + boxCollider2D.offset.y + boxCollider2D.size.y / 2f;
	}
	/// <summary>
	/// Inverse of GetCharacterBottomY: it gives the transform y that puts the collider's bottom at
	/// bottomY.
	/// </summary>
	private float GetCharacterYFromBottomY(float bottomY)
	{
        return bottomY - boxCollider2D.offset.y + boxCollider2D.size.y / 2f;
	}
	public float GetTopY(BoxCollider2D box2D)
	{
        return box2D.transform.position.y + box2D.offset.y + box2D.size.y / 2;
	}
	public float GetBottomY(BoxCollider2D box2D)
	{
		return box2D.transform.position.y + box2D.offset.y - box2D.size.y / 2;
	}
	public float GetLeftX(BoxCollider2D box2D)
	{
        return box2D.transform.position.x + box2D.offset.x - box2D.size.x / 2;
	}
	public float GetRightX(BoxCollider2D box2D)
	{
        return box2D.transform.position.x + box2D.offset.x + box2D.size.x / 2;
	}
    public float GetLimitXRight(BoxCollider2D collider)
    {
        float limitX = GetRightX(collider);
        return limitX;
    }
    public float GetLimitXLeft(BoxCollider2D collider)
    {
        float limitX = GetLeftX(collider);
        return limitX;
    }
    /// <summary>
    /// Compares the centre with the platform's far edge in the facing direction. A null platform
    /// counts as not passed.
    /// </summary>
    public bool IsOutLimitFlatform(BoxCollider2D collider)
    {
        if (collider == null)
        {
            return false;
        }
        if (direction == 1)
        {
            return transform.position.x > GetLimitXRight(collider);
        }
        else
        {
            return transform.position.x < GetLimitXLeft(collider);
        }
    }
    public bool IsOutLimitFlatform(BoxCollider2D collider, Vector3 position)
    {
        if (direction == 1)
        {
            return position.x > GetLimitXRight(collider);
        }
        else
        {
            return position.x < GetLimitXLeft(collider);
        }
    }
    private void SetCharacterX(float x)
	{
        Vector3 pos = transform.position;
		pos.x = x;
		transform.position = pos;
	}
    

	private void SetCharacterY(float y)
	{
        Vector3 pos = transform.position;
		pos.y = y;
		transform.position = pos;
	}
	public void SetVelocityY(float y)
	{
		Vector2 vel =GetComponent<Rigidbody2D>().velocity;
        vel.y = y;
        GetComponent<Rigidbody2D>().velocity = vel;
	}
    public void SetVelocityX(float x)
	{
		Vector2 vel = GetComponent<Rigidbody2D>().velocity;
		vel.x = x;
		GetComponent<Rigidbody2D>().velocity = vel;
	}

	public Animator GetAnimator()
	{
		return animator;
	}
    public bool IsCanJump()
    {
        return (isJumper || isFlyJumper) && isGrounded && jumpRelaxTime <= 0;
    }
    /// <summary>
    /// Places the shadow on the ground platform, or on the surface found below while airborne. The
    /// shadow shrinks linearly with height: 1 on the ground, 0.6 at 2 units up, 0 at 5.
    /// </summary>
    private void UpdateBlopShadow()
    {
        if (isGrounded)
        {
            bottomCollider = flatformCollider;
        }

        blopShadow.gameObject.SetActive(bottomCollider != null);

        if (blopShadow.gameObject.activeSelf)
        {
            
            float scale = 1f;
            float y;
            y = GetTopY(bottomCollider);

            float dist = Mathf.Abs(transform.position.y - y);
            scale = (5f - dist) / 5f;

            float minX = GetLeftX(bottomCollider) ;
            float maxX = GetRightX(bottomCollider);
            float blopX = blopShadow.bounds.size.x;
            float outFlatform = 0;
            
            // Uses the shadow position from the previous update. Near a platform edge, the fade is
            // the distance to the nearer inner limit divided by half the shadow width, capped at
            // 1.
            if (blopShadow.transform.position.x >= maxX - blopX / 2 || blopShadow.transform.position.x <= minX + blopX/ 2)
            {
                float minDist = Mathf.Min(Mathf.Abs(blopShadow.transform.position.x - (maxX - blopX  / 2)), Mathf.Abs(minX + blopX/ 2 - blopShadow.transform.position.x));
                outFlatform = minDist / (blopX / 2f);
                if (outFlatform > 1)
                    outFlatform = 1;
            }
            // The fade and height alpha apply only while the ledge probe misses; otherwise the
            // shadow is fully opaque.
            blopShadow.color = new Color(1, 1, 1, isOutOfCollider ? scale * (1f - outFlatform) : 1);

            // Clamps the scale so the shadow is never wider than the platform under it.
            if (bottomCollider.size.x < blopX * scale)
            {
                scale = bottomCollider.size.x / blopX;
            }
            blopShadow.gameObject.SetActive(true);
            blopShadow.transform.localScale = new Vector3(scale * blopScale, scale * blopScale, 1);
            blopShadow.transform.position = new Vector3(transform.position.x, y, 0);
            
        }
    }
	/// <summary>
	/// Removes the objects this component created but did not parent under the enemy.
	/// </summary>
	private void OnDestroy()
	{
        if(particle_Teleport_from != null)
        {
            Destroy(particle_Teleport_from);
        }
        if (particle_Teleport_to != null)
        {
            Destroy(particle_Teleport_to);
        }
        if (blopShadow != null)
        {
            Destroy(blopShadow.gameObject);
        }
	}
}
