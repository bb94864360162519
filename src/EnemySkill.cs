/*
 * Gives an enemy optional skills, switched on by boolean flags: periodic kicks while hiding,
 * health regeneration, a shield stance, chasing nearby coins, damage over time on hit, and
 * replacing itself with spawned enemies. Start caches sibling components and sets up the hider
 * fade and the hex trigger, Update runs the timed behaviours each frame, and Use fires the morph,
 * carry and shield actions. bucklerTime and bucking are shared by Update and UseBuckler:
 * UseBuckler(true) starts the stance and Update ends it. Morph and carry spawn through
 * Room.instance and then destroy this object after destroyParentTime.
 */
using UnityEngine;

public class EnemySkill : MonoBehaviour
{
    protected LifeUnit lifeUnit;
    protected EnemyInstance enemyInstance;
    protected float time;
    protected Animator animator;
    protected EnemyThinking enemyThinking;
    protected EnemyMovement enemyMovement;
    protected EnemyAttacking enemyAttacking;

    public float coolDown = 3;     
    public GameObject morpherObject;
    public Transform morpherPos;
    public bool keepOldData = false;
    public float destroyParentTime = 0;
    public bool keepParentLevel = false;

    public bool hiding = false;
    public float apearDist;
    private float kickTime = 6f;

    /// <summary>
    /// Seconds left in the shield stance. Once it reaches zero, Update waits for the idle animation
    /// before releasing the stance.
    /// </summary>
    private float bucklerTime = 0;
    public bool bucking = false;

    public bool isMorpher;
    public bool isHider;
    public bool inviWhenHide;
    public bool isRegenerator;
    public int regenRate = 1;
    /// <summary>
    /// Regen countdown. Update only ticks it while it is non-negative and resets it to 1 after each
    /// heal.
    /// </summary>
    private float regenTime = 1.0f;
    public bool isCarrier;
    public int carryCount = 1;
    public bool carringBoss = false;
    public bool isBuckler;

    public bool isLooter;
    public float lootRange;
    /// <summary>
    /// Limits the coin search to about once per second instead of every frame.
    /// </summary>
    private float checkCoinTime = 0;
    private GameObject targetCoin;

    public bool isHexer;
    public int hexPercen;
    public float hexTime;

    protected virtual void Start () 
    {
        lifeUnit = GetComponent<LifeUnit>();
        animator = GetComponentInChildren<Animator>();
        enemyThinking = GetComponent<EnemyThinking>();
        enemyMovement = GetComponent<EnemyMovement>();
        enemyInstance = GetComponent<EnemyInstance>();
        enemyAttacking = GetComponent<EnemyAttacking>();
        // Every enemy carrying this component gets armor 10, whatever LifeUnit held before.
        lifeUnit.armor = 10;
        if (isHider && inviWhenHide) 
        {
            foreach (var render in enemyInstance.renderers)
            {
                // Hiders that go invisible start faded. Appear tweens the same renderers back to
                // 1.
                TweenAlphaUnitySprite.Begin(render.gameObject, 0.3f, 0.2f); 
            }
        }
        if (isHexer)
        {
            var hit = gameObject.GetComponentInChildren<HitBox>();
            var dot = hit.gameObject.AddComponent<DamageOverTimeTrigger>();
            dot.teamId = 1;
            // The float cast keeps the percentage from being truncated by integer division. For
            // example, hexPercen 20 with damage 50 gives 0.2 * 50 = 10 per second, whereas 20/100
            // in integers would give 0.
            dot.damagePerSec = (float)hexPercen/100 * enemyAttacking.damage;
            dot.duration = hexTime;
            dot.stepTime = 1.0f;
        }
    }
	
	void Update () 
    {
        if (isHider)
        {
            kickTime -= Time.deltaTime;
            // Once kickTime passes zero the hider kicks at its next IDLE frame; resetting it to
            // 6-9 seconds is what keeps the cycle going.
            if (kickTime < 0 && enemyThinking.status == EnemyStatusEnum.IDLE)
            {
                animator.SetTrigger("kick");
                kickTime = Random.Range(6.0f, 9.0f);
            } 
        }
        // Passes regenRate to IncreaseHealthPercen once per second.
        if (isRegenerator && regenTime >= 0) 
        {
            regenTime -= Time.deltaTime;
            if (regenTime < 0) 
            {
                lifeUnit.IncreaseHealthPercen(regenRate);
                regenTime = 1;
            }
        }
        if (isBuckler) 
        {
            if (bucklerTime > 0)
            {
                bucklerTime -= Time.deltaTime;
                // Fires the unBluckler trigger only on the frame the timer crosses zero. Later
                // frames fall through to the bucking branch instead.
                if (bucklerTime <= 0) 
                {
                    animator.SetTrigger("unBluckler");
                }
            }
            else if (bucking)
            {
                var infor = animator.GetCurrentAnimatorStateInfo(0);
                // Compares against the full path hash of the idle state, so the stance only ends
                // once the animator is back in Base Layer idle.
                if (infor.nameHash == Animator.StringToHash("Base Layer.idle")) 
                {
                    UseBuckler(false);
                }
                GameManager.instance.StartDelay(0.2f,() => {
                    enemyInstance.SetEnableHitboxs(true);
                });
            }
        }


        if (isLooter) 
        {
            checkCoinTime -= Time.deltaTime;
            if (checkCoinTime <= 0) 
            {                 
                // A collected or destroyed coin compares equal to null in Unity, so the next check
                // searches again.
                if (targetCoin == null) 
                {
                    FindCoinInMap();
                }
                checkCoinTime = 1;
            }
            if (targetCoin != null)
            {                
                var dir = targetCoin.transform.position - transform.position;
                // Moves at 1.5 times normal speed, so a speed of 2 gives a velocity of length 3
                // toward the coin.
                var velo = (Vector2)(enemyMovement.speed*1.5f*dir.normalized);
                float dist = Vector3.Distance(targetCoin.transform.position, transform.position);
                enemyMovement.SetMovingAttack(velo, dist);               
            }
        }
        
    }
    void FindCoinInMap() 
    {
        // Converts the layer index into a one-bit mask so the overlap query only returns colliders
        // on the Coin layer.
        int mask = 1 << LayerMask.NameToLayer("Coin");
        var hitts = Physics2D.OverlapCircleAll(transform.position, lootRange, mask);
        // Targets the first returned collider that has a Coin component, and turns to face it.
        foreach (var hit in hitts) 
        {
            var coin = hit.GetComponent<Coin>();
            if (coin != null) 
            {
                targetCoin = coin.gameObject;
                enemyMovement.LookAtPos(targetCoin.transform.position);
                return;
            }
        }
    }

    public void Appear()
    {
        if (inviWhenHide) 
        {
            foreach (var render in enemyInstance.renderers)
            {
                TweenAlphaUnitySprite.Begin(render.gameObject, 0.3f, 1); 
            }
        }
    }
    /// <summary>
    /// The flags are checked independently, so one call can morph, carry and shield together.
    /// </summary>
    public virtual void Use()
    {
        if (isMorpher) 
        {
            UserMorpher();
        }
        if (isCarrier) 
        {
            UseCarrier();
        }
        if (isBuckler) 
        {
            UseBuckler(true);
        }
    }
    void UseBuckler(bool use) 
    {
        if (use)
        {
            enemyMovement.Stop();
            // Disabling thinking keeps the AI from acting while the stance lasts. Hitboxes switch
            // off 0.5 s after the stance begins.
            enemyThinking.enabled = false;
            animator.SetTrigger("bluckler");
            bucklerTime = Random.Range(3f, 5f);
            bucking = true;
            GameManager.instance.StartDelay(0.5f, () => {
                enemyInstance.SetEnableHitboxs(false);                
            });            
            enemyMovement.Stop();
        }
        else
        {   
            enemyThinking.enabled = true;
            enemyInstance.SetEnableHitboxs(true);
            bucking = false;
        }
    }

    void UseCarrier() 
    {
        for (int i = 0; i < carryCount; i++)
        {
            // Spreads the spawns one unit apart, centred on pos. With carryCount 3, center is 1
            // and the offsets are -1, 0 and 1. With carryCount 2, the offsets are -0.5 and 0.5.
            float center = ((float)carryCount - 1) / 2;
            var pos = transform.position;
            if (morpherPos != null) 
            {
                pos = morpherPos.position;
            }
            int level = keepParentLevel?enemyInstance.level:-1;
            GameObject newEnemy;
            if (!carringBoss)
            {
                newEnemy = Room.instance.SpawnEnemy(morpherObject.name, pos + (i - center) * (Vector3.right), 0, level);
            }
            else
            {
                newEnemy = Room.instance.SpawnBoss(morpherObject.name, pos + (i - center) * (Vector3.right));
            }            
            // Each carried enemy is flagged as a spawner and has all of its hitbox colliders
            // disabled.
            newEnemy.GetComponent<EnemyMovement>().isSpawner = true;
            var hits = newEnemy.GetComponentsInChildren<HitBox>();
            foreach (var hit in hits) 
            {
                hit.GetComponent<Collider2D>().enabled = false;
            }
        }
        // The parent is destroyed only after every carried enemy has been spawned.
        Destroy(gameObject, destroyParentTime);
    }
    void UserMorpher()
    {
        int level = keepParentLevel?enemyInstance.level:-1;
        // Passes the current health as the third argument, whereas UseCarrier passes 0.
        var newEnemy = Room.instance.SpawnEnemy(morpherObject.name, morpherPos.position, lifeUnit.health, level);
        var newEnemyMove = newEnemy.GetComponent<EnemyMovement>();
        // An object named exactly Paratrooper reports its death to Room instead of flagging the
        // new enemy as a spawner.
        if (name != "Paratrooper")
        {
            if (newEnemyMove != null)
            {
                newEnemyMove.isSpawner = true;
            }
        }
        else
        {
            Room.instance.OnEnemyDie(enemyInstance);
        }

        if (newEnemyMove != null) 
        {
            newEnemyMove.direction = enemyMovement.direction;
        }
        Destroy(gameObject, destroyParentTime);
        // Removes this enemy from the room's count once its replacement has been spawned.
        Room.instance.currentEnemyCount--;
    }
}
