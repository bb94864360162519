/*
 * Drives one enemy's decisions on a randomised timer. Update counts down thinkTime and calls
 * Think, which switches on status: STARTING waits for the enemy to land (or, for hiders, for a
 * target), IDLE runs patrol and random actions and also scans for a target, and FOLLOW_TARGET
 * chases and attacks. Decision methods set shared fields (movingToPos and moveToPos,
 * forgotingTime, waitingTime, updateTime), and Update decrements or checks them every frame. Start
 * or ResetThinking fills the sibling component references everything else relies on. The collision
 * callbacks feed sticky surface movement and platform detours.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class EnemyThinking : MonoBehaviour {
    /// <summary>
    /// Seconds between campers' turns; other idle enemies roll for a random action every
    /// CHANGE_STATUS_TIME - 1 = 2 seconds.
    /// </summary>
    private const float CHANGE_STATUS_TIME = 3f;
    public EnemyMovement enemyMovement;
    public EnemyAttacking enemyAttacking;
    public EnemyInstance enemyInstance;
    public EnemySkill enemySkill;
    public EnemySpecialAttackingManager enemySpecialAttacking;
    /// <summary>
    /// Upper bound of the random delay between thoughts. Start lowers it by 0.1 per level for
    /// ordinary enemies, so level 3 gives 0.7 seconds. At level 10 or above it is zero or less, and
    /// that enemy thinks every frame.
    /// </summary>
    public float THINK_TIME = 1;
    /// <summary>
    /// Radius used by FindTarget. A followed target is only dropped beyond seeRange + 1, so a
    /// target found right at the edge is not lost on the next thought.
    /// </summary>
    public float seeRange = 10;
    /// <summary>
    /// Countdown to the next Think. It is re-rolled in [0, THINK_TIME] each time, which spreads the
    /// thoughts of many enemies over different frames.
    /// </summary>
    private float thinkTime;
    /// <summary>
    /// Countdown for idle actions. Update decrements it only while it is non-negative, so it stops
    /// just below zero until idle code resets it.
    /// </summary>
    private float updateTime;
    /// <summary>
    /// Countdown for the waiting state set by pacers and fly-jumpers. UpdateStatusIdle holds the
    /// enemy until this reaches zero.
    /// </summary>
    private float waitingTime;
    /// <summary>
    /// Set by MoveTo. Update clears it once the enemy reaches moveToPos.x, and sticky logic uses it
    /// to keep a chosen crawl direction.
    /// </summary>
    private bool movingToPos;
    private Vector3 moveToPos;
    private bool waiting;
    public EnemyStatusEnum status;
    private bool forgotingTarget = false;
    /// <summary>
    /// While positive, CheckingTarget does nothing, so the enemy ignores targets. It is set by
    /// ForgetTarget and by platform detours, and cleared by OnKnockBack.
    /// </summary>
    private float forgotingTime;
    private float followTime;

    public GameObject target;
    private LifeUnit lifeUnit;
    /// <summary>
    /// Holds a layer index, not a bit mask, despite its type. Code compares it with
    /// gameObject.layer or shifts 1 by it to build a mask.
    /// </summary>
    private LayerMask flatformLayer;
    // Use this for initialization
    void Start() {
        // Fetches sibling components. Later code assumes enemyMovement, enemyAttacking and
        // enemyInstance exist, while enemySpecialAttacking and enemySkill may be null and are
        // checked before use.
        lifeUnit = GetComponent<LifeUnit>();

        enemyMovement = GetComponent<EnemyMovement>();
        enemyAttacking = GetComponent<EnemyAttacking>();
        enemyInstance = GetComponent<EnemyInstance>();
        enemySpecialAttacking = GetComponent<EnemySpecialAttackingManager>();
        enemySkill = GetComponent<EnemySkill>();
        status = EnemyStatusEnum.STARTING;
        // Fallers skip STARTING, which would otherwise wait until the enemy is grounded or sticky.
        if (enemyMovement.isFaller) {
            SetStatus(EnemyStatusEnum.IDLE);
        }

        // Bosses and objects whose name contains "Chess" keep their configured THINK_TIME.
        if (!enemyInstance.isBoss && !name.Contains("Chess")) {
            THINK_TIME = 1f - enemyInstance.level * 0.1f;
        }
        thinkTime = Random.Range(0f, THINK_TIME);
        flatformLayer = LayerMask.NameToLayer("Flatform");
    }
    /// <summary>
    /// Repeats Start's setup without waiting for Unity to call Start. Unlike Start, it leaves
    /// THINK_TIME alone, so the level reduction is not applied a second time. It also resets the
    /// special attack manager when there is one.
    /// </summary>
    public void ResetThinking() {
        lifeUnit = GetComponent<LifeUnit>();

        enemyMovement = GetComponent<EnemyMovement>();
        enemyAttacking = GetComponent<EnemyAttacking>();
        enemyInstance = GetComponent<EnemyInstance>();
        enemySpecialAttacking = GetComponent<EnemySpecialAttackingManager>();
        enemySkill = GetComponent<EnemySkill>();
        status = EnemyStatusEnum.STARTING;
        if (enemyMovement.isFaller) {
            SetStatus(EnemyStatusEnum.IDLE);
        }
        thinkTime = Random.Range(0f, THINK_TIME);
        flatformLayer = LayerMask.NameToLayer("Flatform");
        if (enemySpecialAttacking != null) {
            enemySpecialAttacking.ResetSpecialAttacking();
        }
    }
    /// <summary>
    /// Runs one decision step, which a stunned enemy skips. Any status other than the three listed
    /// does nothing here. FindTarget can re-enter Think through OnFoundTarget, so an IDLE step can
    /// act on a newly found target straight away.
    /// </summary>
    private void Think() {
        if (enemyInstance.stunning) {
            return;
        }
        switch (status) {
            case EnemyStatusEnum.STARTING:
                UpdateStatusStarting();
                break;
            case EnemyStatusEnum.IDLE:
                UpdateStatusIdle();
                CheckingTarget();
                CheckJumper();
                break;
            case EnemyStatusEnum.FOLLOW_TARGET:
                CheckingTarget();
                CheckJumper();
                break;
        }
    }
    public void OnDie() {
        Character.instance.OnEnemyUnfollowed(this);
    }
    /// <summary>
    /// Core of the chase. With no target it searches for one. Otherwise the enemy faces the target,
    /// may try a special attack, and then either attacks at close range or moves toward an attack
    /// position. It returns early while dead, while forgetting targets, or while a special attack
    /// is running.
    /// </summary>
    private void CheckingTarget() {
        if (lifeUnit.died)
            return;
        if (forgotingTime > 0) {
            return;
        }
        if (enemySpecialAttacking && enemySpecialAttacking.attacking) {
            return;
        }

        // Only followers search for or chase targets here; other enemies never gain a target
        // through this path.
        if (enemyMovement.isFollower) {
            if (target == null) {
                FindTarget();
            }
            else {
                // A target without a Collider2D is treated as gone: the enemy drops it, returns to
                // IDLE and clears its attack status.
                if (target.GetComponent<Collider2D>() == null) {
                    target = null;
                    SetStatus(EnemyStatusEnum.IDLE);
                    enemyAttacking.status = EnemyAttackStatus.NONE;
                    Character.instance.OnEnemyUnfollowed(this);
                    return;
                }
                float distance = Vector3.Distance(transform.position, target.transform.position);
                // Example: with seeRange 10, a target 10.5 units away is kept and one 11.2 units
                // away is dropped in the else branch.
                if (distance < seeRange + 1) {
                    //looking target
                    enemyMovement.LookAtPos(target.transform.position);

                    // Only the player character's follower list is updated, and only while the
                    // enemy is in view: viewport x in [0, 1] and y in [-0.2, 1.2], so enemies
                    // slightly above or below the screen still count.
                    if (status == EnemyStatusEnum.FOLLOW_TARGET && target == Character.instance.gameObject) {
                        //check if enemy see in camera area
                        Vector2 viewPos = Camera.main.WorldToViewportPoint(transform.position);
                        if (viewPos.x >= 0 && viewPos.x <= 1 && viewPos.y >= -0.2f && viewPos.y <= 1.2f) {
                            Character.instance.OnEnemyFollowed(this);
                        }
                        else {
                            Character.instance.OnEnemyUnfollowed(this);
                        }
                    }

                    // About 60% of thoughts try a special attack first, and the object with the
                    // checked name always does. A special attack that starts ends the thought.
                    if (!enemyAttacking.IsAttacking()) {
                        if (Random.value < 0.6f || name == "TheHero2") {
                            //midRange attack
                            if (enemySpecialAttacking != null) {
                                if (enemySpecialAttacking.CheckAttack(target)) {
                                    movingToPos = false;
                                    return;
                                }
                                else {
                                    // A special attack that is still running owns this
                                    // thought, so close attack and movement are skipped.
                                    if (enemySpecialAttacking.attacking) {
                                        return;
                                    }
                                }
                            }
                        }
                    }


                    //close attacking
                    enemyMovement.LookAtPos((target.transform.position - transform.position) * enemyMovement.followLevel + transform.position);
                    // The LookAtPos call just before this aims only followLevel of the way: with
                    // followLevel 0.5 and the target 4 units to the right, it looks 2 units right.
                    // The attack itself uses the target's real position.
                    Vector3 attackPos = target.transform.position;
                    if (enemyAttacking.isCanAttack(attackPos)) {
                        enemyMovement.Stop();
                        // A new attack starts only when attackTime is zero or less. Otherwise the
                        // enemy walks to an attack position, and starts that walk only when no
                        // move is already running. The object with the checked name never starts
                        // one here.
                        if (enemyAttacking.attackTime <= 0 && name != "TheHero2") {
                            enemyMovement.LookAtPos(target.transform.position);
                            movingToPos = false;
                            enemyAttacking.StartAttack(attackPos);
                        }
                        else {
                            if (!movingToPos) {
                                MoveTo(GetPositionToAttack(target));
                                //move witdh some pision to near target
                            }
                        }
                        // Free-moving enemies drop the target for 5 to 8 seconds after any thought
                        // in which it was in attack reach.
                        if (enemyMovement.isFree) {
                            ForgetTarget(Random.Range(5f, 8f));
                        }
                    }
                    else {
                        // Out of reach. With followLevel 1 the enemy heads for the attack
                        // position; with any other value it heads part of the way. Example:
                        // followLevel 0.5 and a target 6 units away give a point 3 units toward
                        // it.
                        Vector3 moveTo;
                        if (enemyMovement.followLevel == 1) {
                            moveTo = GetPositionToAttack(target);
                        }
                        else {
                            moveTo = (target.transform.position - transform.position) * enemyMovement.followLevel + transform.position;
                        }
                        // Sticky enemies crawl along surfaces with their own routine and skip the
                        // ground logic below.
                        if (enemyMovement.isSticky) {
                            UpdateStickyWhenCollissBox();
                            return;
                        }

                        MoveTo(moveTo);
                        // The enemy jumps when the target is more than one unit higher and a jump
                        // is available.
                        if (transform.position.y < target.transform.position.y - 1 && enemyMovement.IsCanJump()) {
                            enemyMovement.SetJump();
                        }
                        // If the enemy stands on a platform with isOutOfCollider set, it stops
                        // when it cannot jump, or leaps forward when it has jump height. A
                        // teleporter also calls the random teleport with 100, so that roll nearly
                        // always passes.
                        BoxCollider2D collineer = enemyMovement.GetFlatformCollider();
                        if (collineer != null) {
                            bool isOutOfCollider = enemyMovement.isOutOfCollider;
                            if (isOutOfCollider) {
                                if (!enemyMovement.IsCanJump()) {
                                    if (enemyMovement.isDasher) {

                                        enemyMovement.CancelDash();
                                    }
                                    enemyMovement.Stop();
                                }
                                else {
                                    if (enemyMovement.jumpHigh > 0) {
                                        movingToPos = false;
                                        enemyMovement.SetJump();
                                        enemyMovement.SetMoveForward();
                                    }
                                }
                                if (enemyMovement.isTeleporter) {
                                    RandomTeleportWhenFollow(100);
                                }
                            }
                            else {
                                // Within attack range horizontally, the enemy jumps forward if the
                                // target is more than 1.5 units higher. If the target is more than
                                // 0.3 units lower, it walks off the end of a Flatform platform; on
                                // any other ground it hops with 8 and, 0.3 seconds later, pushes
                                // downward for 0.2 with ignoreTriggerFlatform set.
                                if (enemyMovement.IsCanJump()) {
                                    if (Mathf.Abs(moveTo.x - transform.position.x) < enemyAttacking.attackRange) {
                                        if (target.transform.position.y - 1.5f > transform.position.y) {
                                            movingToPos = false;
                                            enemyMovement.SetJump();
                                            enemyMovement.SetMoveForward();
                                        }
                                        if (target.transform.position.y < transform.position.y - 0.3f) {
                                            if (collineer.gameObject.layer == flatformLayer) {
                                                SetForgotWhenCanMoveToTarget(collineer);
                                            }
                                            else {
                                                enemyMovement.SetJump(8);
                                                // The callback runs later, after the enemy may have
                                                // been destroyed, and a destroyed Unity component
                                                // compares equal to null, hence the check.
                                                GameManager.instance.StartDelay(0.3f, () => {
                                                    if (enemyMovement == null) {
                                                        return;
                                                    }
                                                    enemyMovement.SetMovingAttack(Vector3.down * enemyMovement.speed, 0.2f);
                                                    enemyMovement.ignoreTriggerFlatform = true;
                                                });
                                            }
                                        }
                                    }
                                }
                                // Chargers with randomMeleAttack start an attack at Vector3.zero
                                // on 20% of these thoughts.
                                if (enemyAttacking.isCharger) {
                                    if (enemyAttacking.randomMeleAttack && Random.value < 0.2f) {
                                        enemyAttacking.StartAttack(Vector3.zero);
                                    }
                                }
                            }
                        }
                        // Dashers dash on a 20% roll each chasing thought.
                        if (enemyMovement.isDasher) {
                            RandomDashWhenFollow();
                        }
                        // The enemy teleports straight to the move point when it lies between
                        // attackRange and teleportRangeMax away, a 50% roll passes, and no
                        // Flatform collider sits 0.5 above the point. The next thought then comes
                        // after only 0.1 seconds. Otherwise it makes a 50% random teleport.
                        if (enemyMovement.isTeleporter) {
                            float distanceTo = Vector3.Distance(transform.position, moveTo);
                            bool canTeleport = distanceTo > enemyAttacking.attackRange && distanceTo < enemyMovement.teleportRangeMax && Random.value < 0.5f;
                            if (canTeleport) {
                                Collider2D collider = Physics2D.OverlapPoint(moveTo + Vector3.up * 0.5f, 1 << flatformLayer);
                                if (collider != null) {
                                    canTeleport = false;
                                }
                            }
                            if (canTeleport) {
                                TeleportToAttack(moveTo);
                                thinkTime = 0.1f;
                            }
                            else {
                                RandomTeleportWhenFollow(50);
                            }
                        }
                        // Bucklers use their skill on a 10% roll each chasing thought:
                        // Random.Range(0, 100) gives 0 to 99, and 0 to 9 pass.
                        if (enemySkill != null) {
                            if (enemySkill.isBuckler) {
                                int value = Random.Range(0, 100);
                                if (value < 10) {
                                    enemySkill.Use();
                                }
                            }
                        }
                    }
                }
                else {
                    // The target is beyond seeRange + 1, so the enemy drops it, returns to IDLE
                    // and leaves the character's follower list.
                    target = null;
                    SetStatus(EnemyStatusEnum.IDLE);
                    enemyAttacking.status = EnemyAttackStatus.NONE;
                    Character.instance.OnEnemyUnfollowed(this);
                }
            }
        }
    }


    void OnCollisionEnter2D(Collision2D collision2D) {
        // Expects every collider it touches to be a BoxCollider2D; the explicit cast throws for
        // any other type.
        BoxCollider2D collisBox = (BoxCollider2D)collision2D.collider;

        if (target != null) {
            // When the enemy is below the box's bottom edge, the target is above its top, and the
            // box is on the Flatform layer, the enemy detours around that platform through
            // SetForgotWhenCanMoveToTarget.
            if (transform.position.y < enemyMovement.GetBottomY(collisBox)) {
                if (target.transform.position.y > enemyMovement.GetTopY(collisBox) && collisBox.gameObject.layer == flatformLayer) {
                    //the collision is flatform under enemy and target is upper
                    SetForgotWhenCanMoveToTarget(collisBox);
                }
            }
        }
        // The rest is for sticky enemies only: the touched box is recorded as a surface, and a new
        // crawl direction is chosen unless the enemy is attacking.
        if (enemyMovement == null || !enemyMovement.isSticky)
            return;

        enemyMovement.stickyFlatforms.Add(collisBox);
        if (enemyAttacking.IsAttacking()) {
            return;
        }
        movingToPos = false;
        UpdateStickyWhenCollissBox();
    }
    /// <summary>
    /// Walks the enemy one unit past the nearer end of the platform and ignores targets for as long
    /// as that walk should take. Example: a platform from x 10 to 20, the enemy at x 12 and speed 4
    /// give a centre of 15, so it heads to x 9, 3 units away, and forgets targets for 0.75 seconds.
    /// </summary>
    void SetForgotWhenCanMoveToTarget(BoxCollider2D collisBox) {

        float leftPlatform = transform.position.x - enemyMovement.GetLeftX(collisBox);
        float rightPlatform = enemyMovement.GetRightX(collisBox) - transform.position.x;

        float currentPlatform = (enemyMovement.GetLeftX(collisBox) + enemyMovement.GetRightX(collisBox)) / 2f;

        int direction = transform.position.x < currentPlatform ? -1 : 1;

        Vector3 moveToPosition = transform.position;
        if (direction == 1) {
            moveToPosition.x = enemyMovement.GetRightX(collisBox) + 1;

        }
        else {
            moveToPosition.x = enemyMovement.GetLeftX(collisBox) - 1;
        }
        float isForgotTime = Mathf.Abs(moveToPosition.x - transform.position.x) / enemyMovement.speed;
        MoveTo(moveToPosition);
        forgotingTarget = true;
        forgotingTime = isForgotTime;
    }

    /// <summary>
    /// Chooses a crawl direction for a sticky enemy from the ones GetStickyCanMoveDirections
    /// returns. Without a target the choice is random. With a target, the enemy moves straight to
    /// the attack position when IsStickyCanMoveTo allows; otherwise it removes direction codes by
    /// the target's side and picks at random from what is left.
    /// </summary>
    public void UpdateStickyWhenCollissBox() {
        List<int> directions = enemyMovement.GetStickyCanMoveDirections();
        if (directions.Count > 0) {
            int sicky = 0;
            if (target == null) {
                sicky = directions[Random.Range(0, directions.Count)];
                enemyMovement.SetStictyMoveDirection(sicky);
            }
            else {
                Vector3 targetPos = GetPositionToAttack(target);
                bool canMove = enemyMovement.IsStickyCanMoveTo(targetPos, directions);
                if (canMove) {
                    MoveTo(targetPos);
                    return;
                }
                // Codes are removed by the target's side: 2 when it is higher, 0 when lower, 3
                // when it is to the right, 1 when to the left. If all codes are removed, the
                // current movement is left as it is.
                if (target.transform.position.y > transform.position.y) {
                    directions.Remove(2);
                }
                if (target.transform.position.y < transform.position.y) {
                    directions.Remove(0);
                }
                if (target.transform.position.x > transform.position.x) {
                    directions.Remove(3);
                }
                if (target.transform.position.x < transform.position.x) {
                    directions.Remove(1);
                }
                // A zero velocity means the last crawl has ended, so a new direction may be
                // picked. While the enemy still moves and movingToPos is true, it keeps its
                // direction.
                if (GetComponent<Rigidbody2D>().velocity == Vector2.zero) {
                    movingToPos = false;
                }
                if (directions.Count > 0 && !movingToPos) {
                    sicky = directions[Random.Range(0, directions.Count)];
                    enemyMovement.SetStictyMoveDirection(sicky);
                    movingToPos = true;

                }
            }

        }
        else {
            Debug.Log("sticky cannot move any where");
        }
    }
    /// <summary>
    /// Leaving a surface removes it from the sticky list. With a target, the enemy then heads
    /// straight for the target's position.
    /// </summary>
    void OnCollisionExit2D(Collision2D collision2D) {
        if (enemyMovement == null || !enemyMovement.isSticky)
            return;
        BoxCollider2D collisBox = (BoxCollider2D)collision2D.collider;
        enemyMovement.stickyFlatforms.Remove(collisBox);
        movingToPos = false;
        if (target != null) {
            MoveTo(target.transform.position);
        }
    }
    /// <summary>
    /// Jumpers jump forward when CheckJumperFront reports something ahead and a jump is available,
    /// but not during an attack.
    /// </summary>
    void CheckJumper() {
        if (enemyAttacking.IsAttacking()) {
            return;
        }
        if (enemyMovement.isJumper) {
            if (enemyMovement.CheckJumperFront()) {
                if (enemyMovement.IsCanJump()) {
                    movingToPos = false;
                    enemyMovement.SetJump();
                    enemyMovement.SetMoveForward();
                }
            }
        }
    }
    /// <summary>
    /// Gives a dash on about 20% of calls.
    /// </summary>
    void RandomDashWhenFollow() {
        float value = Random.Range(0f, 1f);
        if (value * 100f < 20) {
            enemyMovement.Dash();
        }
    }
    /// <summary>
    /// percen is a chance out of 100. A ground enemy chasing a Character first tries the platform
    /// that character reports, if CheckTeleportableToCollider gives a spot there. Otherwise, and
    /// always for flyers, it uses a random spot within teleportRangeMax. Vector3.zero from the
    /// finder means no spot, and nothing happens.
    /// </summary>
    void RandomTeleportWhenFollow(int percen) {
        float value = Random.Range(0f, 1f);
        if (value * 100f < percen) {
            Vector3 pos;
            Character character = target.GetComponent<Character>();
            if (character != null && !enemyMovement.isFlyer) {
                BoxCollider2D flatform = character.GetFlatformTrigger();
                if (flatform != null && CheckTeleportableToCollider(flatform, out pos)) {
                    enemyMovement.Teleport(pos);
                    return;
                }
            }
            pos = FindPositionToTeleport(enemyMovement.teleportRangeMax);
            if (pos != Vector3.zero) {
                enemyMovement.Teleport(pos);
            }
        }
    }
    void TeleportToAttack(Vector3 toPos) {
        enemyMovement.Teleport(toPos);
    }
    /// <summary>
    /// Picks a landing point ahead of the enemy. The ray starts range/2 to range units forward and
    /// range/2 up, capped at y 25, and casts down for range units on moveableLayer; one hit is
    /// chosen at random. Example: range 15, direction 1, at the origin: the start is x 7.5 to 15, y
    /// 7.5. Vector3.zero means no point.
    /// </summary>
    Vector3 FindPointToFlyTo(float range) {
        Vector3 randomPos = transform.position + new Vector3(enemyMovement.direction, 0, 0) * Random.Range(range / 2, range) + Vector3.up * range / 2;
        if (randomPos.y >= 25) {
            randomPos.y = 25;
        }
        RaycastHit2D[] raycastHits = Physics2D.RaycastAll(randomPos, -Vector2.up, range, enemyMovement.moveableLayer.value);
        if (raycastHits.Length == 0) {
            return Vector3.zero;
        }
        foreach (RaycastHit2D raycastHit in raycastHits) {
            // Any hit on an object named "Left" rejects the whole search.
            if (raycastHit.collider.gameObject.name == "Left" && raycastHit.collider.name != "Right") {
                return Vector3.zero;
            }

        }

        int randValue = Random.Range(0, raycastHits.Length);
        Vector2 hitPoint = raycastHits[randValue].point;
        return new Vector3(hitPoint.x, hitPoint.y, 0);
    }
    /// <summary>
    /// Same search as FindPointToFlyTo, but the ray starts speed units ahead and range - 1 up and
    /// casts only range/2 down. Example: speed 3, jumpHigh 6, at the origin facing 1: the ray runs
    /// from (3, 5) down 3 units, so only ground between y 5 and 2 counts.
    /// </summary>
    Vector3 FindPointToJump(float range) {
        Vector3 randomPos = transform.position + new Vector3(enemyMovement.direction, 0, 0) * enemyMovement.speed + Vector3.up * (range - 1);
        if (randomPos.y >= 25) {
            randomPos.y = 25;
        }
        RaycastHit2D[] raycastHits = Physics2D.RaycastAll(randomPos, -Vector2.up, range / 2, enemyMovement.moveableLayer.value);
        if (raycastHits.Length == 0) {
            return Vector3.zero;
        }
        foreach (RaycastHit2D raycastHit in raycastHits) {
            if (raycastHit.collider.gameObject.name == "Left" && raycastHit.collider.name != "Right") {
                return Vector3.zero;
            }

        }

        int randValue = Random.Range(0, raycastHits.Length);
        Vector2 hitPoint = raycastHits[randValue].point;
        return new Vector3(hitPoint.x, hitPoint.y, 0);
    }
    protected void FindTarget() {
        FindTarget(seeRange);
    }
    /// <summary>
    /// Scans the Character and Enemy layers within range and calls OnFoundTarget for every collider
    /// on another team, so later matches overwrite earlier ones. The local lifeUnit shadows the
    /// field, hence this.lifeUnit for the enemy's own team.
    /// </summary>
    protected void FindTarget(float range) {
        int layermask = 1 << LayerMask.NameToLayer("Character") | 1 << LayerMask.NameToLayer("Enemy");
        Collider2D[] colls = Physics2D.OverlapCircleAll(transform.position, range, layermask);
        foreach (Collider2D coll in colls) {
            LifeUnit lifeUnit = coll.GetComponent<LifeUnit>();
            if (lifeUnit != null && lifeUnit.teamId != this.lifeUnit.teamId) {
                OnFoundTarget(lifeUnit.gameObject);
            }
        }
    }
    Vector3 GetPositionToAttack(GameObject target) {
        return enemyAttacking.GetPostionToAttack(target);
    }
    /// <summary>
    /// Moves go through here so that Update can stop the enemy once moveToPos is reached.
    /// </summary>
    void MoveTo(Vector3 moveToPos) {
        movingToPos = true;
        this.moveToPos = moveToPos;
        enemyMovement.MoveTo(moveToPos);
    }
    /// <summary>
    /// Think runs at once instead of waiting for the timer. Hiders reveal themselves and drop their
    /// armor to 0 when they gain a target.
    /// </summary>
    protected void OnFoundTarget(GameObject target) {
        this.target = target;
        SetStatus(EnemyStatusEnum.FOLLOW_TARGET);
        if (enemySkill != null && enemySkill.isHider) {
            lifeUnit.armor = 0;
            enemySkill.Appear();
        }
        Think();
    }
    /// <summary>
    /// Idle behaviour, in this order: campers only turn round every 3 seconds; blocked enemies try
    /// to teleport, jump or turn; every 2 seconds a random action may run and end the step; a
    /// waiting enemy waits; and a grounded enemy reacts to edges and walls or keeps walking.
    /// </summary>
    private void UpdateStatusIdle() {
        if (enemyMovement.isCamper) {
            // updateTime stops just below zero, so this fires on the first thought after the
            // countdown ends.
            if (updateTime < 0) {
                enemyMovement.ChangeDirection();
                updateTime = CHANGE_STATUS_TIME;
            }
            return;
        }
        if (enemyMovement.isSticky && GetComponent<Rigidbody2D>().velocity == Vector2.zero) {
            enemyMovement.UpdateStickyWhenCollissBox();
        }
        if (enemyMovement.isFree) {
            // Free enemies below flyHigh jump with half the gap: at y 2 with flyHigh 8 this is
            // SetJump(3).
            if (transform.position.y < enemyMovement.flyHigh) {
                enemyMovement.SetJump((enemyMovement.flyHigh - transform.position.y) / 2);
            }
        }
        if (enemyMovement.isFronted) {
            if (enemyMovement.isSticky) {
                return;
            }
            if (enemyMovement.isTeleporter) {
                // A teleport is only tried when teleportRangeMax reaches frontCollider.size.y - 1.
                // When no spot is found, the jump and turn checks below still run.
                if (enemyMovement.teleportRangeMax >= enemyMovement.frontCollider.size.y - 1) {
                    Vector3 pos = FindPositionToTeleport(enemyMovement.teleportRangeMax);
                    if (pos != Vector3.zero) {
                        enemyMovement.Teleport(pos);
                        return;
                    }
                }
            }
            if (enemyMovement.isJumper && enemyMovement.IsCanJump() && enemyMovement.jumpHigh > 0) {
                enemyMovement.SetJump();
                enemyMovement.SetMoveForward();
                return;
            }

            // Pacers keep their direction when blocked; everyone else turns round and walks on.
            if (!enemyMovement.isPacer) {
                enemyMovement.ChangeDirection();
                enemyMovement.SetMoveForward();
            }
        }
        // Each ability adds 20 to the threshold for a roll from 0 to 100. A passing roll is then
        // spent down the bands in a fixed order: jump, roam, dash, teleport, fly-jump, skill.
        // Example: a grounded jumper that also dashes has threshold 40; a roll of 27 misses the
        // jump band, drops to 7 and dashes.
        if (updateTime < 0) {
            updateTime = CHANGE_STATUS_TIME - 1;
            bool isDoAction = false;
            int numberAction = 0;
            if (enemyMovement.isJumper && enemyMovement.isGrounded) {
                numberAction++;
            }
            if (enemyMovement.isTeleporter) {
                numberAction++;
            }

            if (enemyMovement.isDasher) {
                numberAction++;
            }

            if (enemyMovement.isRoamer) {
                numberAction++;
            }
            if (enemyMovement.isFlyJumper) {
                numberAction++;
            }

            if (enemySkill != null) {
                if (enemySkill.isBuckler) {
                    numberAction++;
                }
            }
            float percen = Random.value * 100;
            float probilyang = 20;
            if (percen < probilyang * numberAction) {
                isDoAction = true;
            }
            if (isDoAction) {
                if (enemyMovement.isJumper && enemyMovement.isGrounded) {
                    if (percen < probilyang) {
                        // The jump needs FindPointToJump to find ground, but the step returns
                        // either way, so the action is spent.
                        if (FindPointToJump(enemyMovement.jumpHigh) != Vector3.zero) {
                            enemyMovement.SetJump();
                            enemyMovement.SetMoveForward();
                        }

                        return;
                    }
                    else {
                        percen -= probilyang;
                    }
                }

                if (enemyMovement.isRoamer) {
                    if (percen < probilyang) {
                        enemyMovement.ChangeDirection();
                        enemyMovement.SetMoveForward();
                        return;
                    }
                    else {
                        percen -= probilyang;
                    }
                }
                if (enemyMovement.isDasher) {
                    if (percen < probilyang) {
                        enemyMovement.Dash();
                        return;
                    }
                    else {
                        percen -= probilyang;
                    }
                }

                if (enemyMovement.isTeleporter) {
                    if (percen < probilyang) {
                        enemyMovement.Stop();
                        Vector3 pos = FindPositionToTeleport(enemyMovement.teleportRangeMax);
                        if (pos != Vector3.zero) {
                            enemyMovement.Teleport(pos);
                        }
                        return;
                    }
                    else {
                        percen -= probilyang;
                    }
                }

                if (enemyMovement.isFlyJumper) {
                    if (percen < probilyang) {
                        enemyMovement.Stop();
                        // percen is already reduced by earlier bands here, so only the lowest 3
                        // points of this band make the enemy wait 1 to 2 seconds. The rest fly
                        // toward a point found within 15 units, with a force of speed * 10, or
                        // wait if no point is found.
                        if (percen < 3f) {
                            waiting = true;
                            waitingTime = Random.Range(1f, 2f);
                        }
                        else {
                            Vector3 pos = FindPointToFlyTo(15f);
                            if (pos != Vector3.zero) {
                                Vector3 force = (pos - transform.position).normalized * enemyMovement.speed * 10;
                                enemyMovement.FlyTo(pos, force);
                            }
                            else {
                                waiting = true;
                                waitingTime = Random.Range(1f, 2f);
                            }
                        }
                        return;
                    }
                    else {
                        percen -= probilyang;
                    }
                }

                if (enemySkill != null) {
                    if (enemySkill.isBuckler) {
                        if (percen < probilyang) {
                            enemySkill.Use();
                            return;
                        }
                        else {
                            percen -= probilyang;
                        }
                    }
                }

                return;
            }
        }
        // When the wait ends, only pacers turn round; other enemies just resume.
        if (waiting) {
            if (waitingTime <= 0) {
                if (enemyMovement.isPacer) {
                    enemyMovement.ChangeDirection();
                    enemyMovement.SetMoveForward();
                }
                waiting = false;
            }
            return;
        }
        if (enemyMovement.isGrounded) {

            // On the ground with an edge or wall ahead, pacers wait 2 seconds, jumpers jump,
            // fly-jumpers fly with flyingSpeed, teleporters teleport and the rest stop. Sticky
            // enemies skip all of this.
            if (enemyMovement.isOutOfCollider || enemyMovement.isFronted) {
                if (enemyMovement.isSticky) {
                    return;
                }
                if (enemyMovement.isPacer) {
                    waiting = true;

                    if (enemyMovement.isDasher) {
                        enemyMovement.CancelDash();
                    }

                    enemyMovement.Stop();
                    waitingTime = 2f;
                }
                else if (enemyMovement.isJumper) {
                    if (enemyMovement.IsCanJump() && enemyMovement.jumpHigh > 0) {
                        enemyMovement.SetJump();
                        enemyMovement.SetMoveForward();
                    }
                }
                else if (enemyMovement.isFlyJumper) {
                    enemyMovement.Stop();

                    Vector3 pos = FindPointToFlyTo(15f);
                    if (pos != Vector3.zero) {
                        Vector3 force = (pos - transform.position).normalized * enemyMovement.flyingSpeed;
                        enemyMovement.FlyTo(pos, force);
                    }

                }
                else if (enemyMovement.isTeleporter) {
                    enemyMovement.Stop();

                    //teleport outof room
                    Vector3 pos = FindPositionToTeleport(enemyMovement.teleportRangeMax);
                    if (pos != Vector3.zero) {
                        enemyMovement.Teleport(pos);
                    }
                }
                else {
                    enemyMovement.Stop();
                }

            }
            else {

                enemyMovement.SetMoveForward();
            }
        }

    }
    /// <summary>
    /// A flyer picks a random point in a square of side 2 * range around itself, clipped to 1 unit
    /// inside the room (roomData size times Map.blockSize). Example: range 5 at x 3 in a room 20
    /// blocks of size 1 wide gives left 1 and right 8. If clipping leaves no area, it returns
    /// Vector3.zero.
    /// </summary>
    Vector3 FindPositionToTeleport(float range) {
        if (enemyMovement.isFlyer) {
            float left = 1;
            if (left < transform.position.x - range) {
                left = transform.position.x - range;
            }
            float right = Room.instance.roomData.width * Map.blockSize - 1;
            if (right > transform.position.x + range) {
                right = transform.position.x + range;
            }

            float bottom = 1;
            if (bottom < transform.position.y - range) {
                bottom = transform.position.y - range;
            }
            float top = Room.instance.roomData.height * Map.blockSize - 1;
            if (top > transform.position.y + range) {
                top = transform.position.y + range;
            }
            if (right > left && top > bottom) {
                return new Vector3(Random.Range(left, right), Random.Range(bottom, top));
            }
            return Vector3.zero;
        }
        // For ground enemies, the whole (direction, range/2) offset is scaled by a random factor
        // in [range/2, range], so the start point rises as well. Example: range 6, factor 4,
        // direction 1 give (4, 12) above the enemy, with y capped at 25.
        Vector3 randomPos = transform.position + new Vector3(enemyMovement.direction, range / 2, 0) * Random.Range(range / 2, range);
        if (randomPos.y >= 25) {
            randomPos.y = 25;

        }
        RaycastHit2D[] raycastHits = Physics2D.RaycastAll(randomPos, -Vector2.up, range, enemyMovement.moveableLayer.value);
        if (raycastHits.Length == 0) {
            return Vector3.zero;
        }
        foreach (RaycastHit2D raycastHit in raycastHits) {
            if (raycastHit.collider.gameObject.name == "Left" && raycastHit.collider.name != "Right") {
                return Vector3.zero;
            }

        }

        int randValue = Random.Range(0, raycastHits.Length);
        Vector2 hitPoint = raycastHits[randValue].point;
        // A landing point with a Flatform collider 0.5 above it is rejected.
        Collider2D collider = Physics2D.OverlapPoint(new Vector3(hitPoint.x, hitPoint.y) + Vector3.up * 0.5f, 1 << flatformLayer);
        if (collider != null) {
            return Vector3.zero;
        }

        return new Vector3(hitPoint.x, hitPoint.y, 0);
    }
    /// <summary>
    /// Hiders stay in STARTING, watching twice their attack range, until a target appears. Other
    /// enemies switch to IDLE and think straight away once they are grounded or sticky.
    /// </summary>
    private void UpdateStatusStarting() {
        if (enemySkill != null && enemySkill.isHider) {
            FindTarget(enemyAttacking.attackRange * 2);
        }
        else {
            if (enemyMovement.isGrounded || enemyMovement.isSticky) {
                SetStatus(EnemyStatusEnum.IDLE);
                Think();
            }
        }
    }
    private void SetStatus(EnemyStatusEnum status) {
        this.status = status;
    }

    void Update() {
        // Spawners never think and keep thinkTime at 0. A hider flagged as a spawner has the flag
        // cleared, so it starts thinking on the next frame, immediately.
        if (enemyMovement.isSpawner) {
            if (enemySkill != null && enemySkill.isHider) {
                enemyMovement.isSpawner = false;
            }
            thinkTime = 0;
            return;
        }

        // Stun, attacks, special attacks and knockback skip all the timers below, so every
        // countdown, including thinkTime, pauses while they last.
        if (enemyInstance.stunning || enemyAttacking.IsAttacking() || (enemySpecialAttacking != null && enemySpecialAttacking.attacking)) {
            followTime = 0;
            return;
        }
        if (enemyInstance.IsKnockbacking()) {
            return;
        }
        if (thinkTime <= 0) {
            Think();
            thinkTime = Random.Range(0f, THINK_TIME);

        }
        else {
            thinkTime -= Time.deltaTime;
        }
        // These timers stop once they fall below zero, so checks such as updateTime < 0 stay true
        // until code resets the timer.
        if (updateTime >= 0) {
            updateTime -= Time.deltaTime;
        }

        if (waitingTime >= 0) {
            waitingTime -= Time.deltaTime;
        }
        if (forgotingTime >= 0) {
            forgotingTime -= Time.deltaTime;
        }
        // Ground enemies moving to a point stop once they are at or past it in their facing
        // direction. Facing 1 with moveToPos.x at 10, the enemy keeps going at x 9.8 and stops at
        // x 10.1.
        if (!enemyMovement.isSticky && !enemyMovement.isFlyer && movingToPos) {
            if ((transform.position.x - moveToPos.x) * enemyMovement.direction >= 0) {
                enemyMovement.Stop();
                movingToPos = false;
            }
        }
        if (enemyMovement.isPacer) {
            if (enemyMovement.isOutOfCollider) {
                enemyMovement.Stop();
            }
        }
        // Lungers lock onto the target only while attackTime is zero or less and release it
        // otherwise; target may be null here.
        if (enemyAttacking.isLunger) {
            if (enemyAttacking.attackTime <= 0) {
                enemyAttacking.LockTarget(target);

            }
            else {
                enemyAttacking.LockTarget(null);
            }
        }
        // followTime counts how long a walker with a target has had no horizontal velocity. It
        // goes back to 0 once it reaches 3 seconds or the walker moves.
        if (enemyMovement.isWalker) {
            if (target != null) {
                if (GetComponent<Rigidbody2D>().velocity.x == 0) {

                    followTime += Time.deltaTime;
                    if (followTime >= 3) {
                        followTime = 0;
                    }
                }
                else {
                    followTime = 0;
                }
            }

        }

    }
    /// <summary>
    /// Drops the target and returns to IDLE. CheckingTarget ignores targets until forgotingTime
    /// runs out.
    /// </summary>
    private void ForgetTarget(float time) {
        Character.instance.OnEnemyUnfollowed(this);
        forgotingTarget = true;
        forgotingTime = time;
        target = null;
        SetStatus(EnemyStatusEnum.IDLE);
    }
    /// <summary>
    /// Being hit ends any forgetting, so the enemy can target again on its next thought. Bucklers
    /// use their skill on a 10% roll, hiders return to IDLE, and teleporters teleport on a 30%
    /// roll. All three effects only apply when the enemy has an EnemySkill.
    /// </summary>
    public void OnKnockBack() {
        forgotingTime = 0;
        forgotingTarget = false;
        if (enemySkill != null) {
            if (enemySkill.isBuckler) {
                int value = Random.Range(0, 100);
                if (value < 10) {
                    enemySkill.Use();
                }
            }

            if (enemySkill.isHider) {
                SetStatus(EnemyStatusEnum.IDLE);
            }

            if (enemyMovement.isTeleporter) {
                int value = Random.Range(0, 100);
                if (value < 30) {
                    Vector3 pos = FindPositionToTeleport(enemyMovement.teleportRangeMax);
                    if (pos != Vector3.zero) {
                        enemyMovement.Teleport(pos);
                    }

                }
            }
        }
    }

}
