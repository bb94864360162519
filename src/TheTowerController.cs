/*
 * Runs a five-block tower boss built from the BlockController objects in blockTowers, stacked 3
 * units apart in shuffled order, with the first block as ground, the last as top and the rest as
 * mid. Update ticks a global skill timer and one cooldown per skill, prunes destroyed blocks and
 * pulls the survivors back into their slots. When the global timer has run out, it lets a random
 * block cast the skill tied to that block's slot in blockTowers. Each block whose health falls
 * past 80% and then 40% triggers reOrder, which lifts, reshuffles and drops the stack.
 * isProcessing is set while twAppear or reOrder runs, and it blocks skills, repositioning and
 * further reorders.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



public class TheTowerController : MonoBehaviour {
    /// <summary>
    /// Timings for twAppear and reOrder: the wait before lifting, the air time, and the gap between
    /// consecutive blocks moving.
    /// </summary>
    float startTime = 0.5f;
    float flyTime = 1.0f;
    float delayTime = 0.5f;


    public GameObject healFX;
    public GameObject defenseFX;
    public GameObject arrowVolley;
    public GameObject[] blockTowers;

	private GameObject target;
    Animator animator;
    int reOrderCount = 0;
    int destroyCount = 0;
    /// <summary>
    /// Number of blocks already lost; the stack vibrates once for each new loss.
    /// </summary>
    int currentDestroy = 0;
    bool isProcessing = false;
    bool died = false;

    public Animator animLevelDown;

    void Start () {        
    }

	public float[] skillCooldowns;
	/// <summary>
	/// Per-skill timers, one for each entry in blockTowers; skill i is ready when its timer is
	/// below zero.
	/// </summary>
	float[] currentCooldowns = new float[5];
    public float cooldownReduction = 1;
	float seeRange = 50;

    /// <summary>
    /// Global timer between casts; no skill is attempted until it runs out, and each cast resets it
    /// to 10 seconds.
    /// </summary>
    public float twCooldown = 30;

    void Awake () {
        animator = GetComponentInChildren<Animator>();

		// Needs at least five skillCooldowns entries; each skill starts on its full cooldown.
		for (int i = 0; i < 5; i++)
            currentCooldowns[i] = skillCooldowns[i];

        StartCoroutine(twAppear());
    }


    List<BlockController> listBlockControllers = new List<BlockController>();

	// Update is called once per frame
	void Update () {
		// The timers keep ticking after death. cooldownReduction divides only the per-skill
		// timers, so at 0.2 they run five times faster while twCooldown is unaffected.
		twCooldown -= Time.deltaTime;
		for (int i = 0; i < 5; i ++) {
            currentCooldowns[i] -= Time.deltaTime / cooldownReduction; 
		}

        if (died) {
            return;
        }
        
        // Destroyed blocks compare equal to null in Unity and are dropped here; an empty list
        // marks the tower as dead.
        clearList(listBlockControllers);
        if (listBlockControllers.Count == 0) {
            died = true;
            return;
        }
        checkBlockDestroy();
        checkBlockHP();

        
        if (!isProcessing) {
            foreach (BlockController i in listBlockControllers)
                i.OnActive();
            rePosition();
            if (twCooldown < 0){
                // The loop finds which blockTowers slot the random block came from, so the skill
                // depends on the block and not on its stack position. If that skill is still
                // cooling down, nothing is cast and another block is picked next frame.
                int b = UnityEngine.Random.Range(0, listBlockControllers.Count);
                Debug.Log(listBlockControllers.Count);
                for (int i = 0; i < 5; i ++) {
                    if (listBlockControllers[b].gameObject == blockTowers[i] && currentCooldowns[i] < 0) {
                        castSkill(i,b);
                        Debug.Log("skill " + i);

                        currentCooldowns[i] = skillCooldowns[i];
                        twCooldown = 10;
                    }
                }
            }
            
        }
        
        // Example: with three blocks left, 5 - 3 = 2 are gone; if currentDestroy is still 1, every
        // survivor vibrates once and currentDestroy becomes 2.
        if (5 - listBlockControllers.Count > currentDestroy) {
            foreach (BlockController i in listBlockControllers)
                i.anim.SetTrigger("Vibrate");
            currentDestroy = 5 - listBlockControllers.Count;
        }
        
		if (this.target == null) {
			FindTarget ();
		}
    }

    void clearList(List<BlockController> list) {
        // The index advances only when nothing was removed, so the element that shifted into slot
        // i is still checked.
        for (int i = 0; i < list.Count;) {
            if (list[i] == null)
                list.RemoveAt(i);
            else
                ++i;
        }
    }

	void FindTarget() {
		// Scans a 50 unit circle on the Character layer; each hit overwrites target, so the last
		// collider found is kept.
		int mask = 1 << LayerMask.NameToLayer("Character");
		Collider2D[] nearByTargets = Physics2D.OverlapCircleAll(transform.position, seeRange, mask);
		foreach (Collider2D collider in nearByTargets) {
			OnFoundTarget(collider.gameObject);
		}
	}

	protected void OnFoundTarget(GameObject target) {
		this.target = target;
	}
    
    protected void checkBlockDestroy() {
        
    }
    protected void checkBlockHP() {
        // Each block can trigger two reorders: one below 80% of max health while transCount is 0,
        // and one below 40% while it is 1. StartCoroutine runs reOrder up to its first yield,
        // which sets isProcessing, so the loop breaks at the next block and at most one reorder
        // starts per call. Example: a block falling from 100 to 30 of 100 triggers the 80% step
        // first, and the 40% step on a later frame once that reorder is done.
        var lifeUnits = GetComponentsInChildren<LifeUnit>();
        foreach (var lifeUnit in lifeUnits)
        {
            if (isProcessing) break;
            if (lifeUnit.health < 0.8f * lifeUnit.healthMax && lifeUnit.GetComponent<BlockController>().transCount == 0)
            {
                StartCoroutine(reOrder());
                lifeUnit.GetComponent<BlockController>().transCount++;
            }
            else if (lifeUnit.health < 0.4f*lifeUnit.healthMax && lifeUnit.GetComponent<BlockController>().transCount == 1)
            {
                StartCoroutine(reOrder());
                lifeUnit.GetComponent<BlockController>().transCount++;
            }
        }
    }

    void CallUp() {
    }

    IEnumerator reOrder() {
        // Makes all blocks invulnerable and destroys every enemy named ElvenArcher. Unity defers
        // Destroy to the end of the frame, so childCount does not shrink during the loop. Then
        // lifts the top and the blocks from the highest down, reshuffles, drops the blocks from
        // the lowest up, and restores roles, activity and vulnerability.
        Debug.Log("reOrder");
        foreach (var blockController in listBlockControllers)
        {
            blockController.OnInvulnerable();
        }
        isProcessing = true;
        for (int i = 0; i < Room.instance.enemiesGroup.childCount; i++)
        {
            Transform enemy = Room.instance.enemiesGroup.GetChild(i);
            if (enemy.name == "ElvenArcher")
            {
                Destroy(enemy.gameObject);
            }
        }

        yield return new WaitForSeconds(startTime);
        listBlockControllers[listBlockControllers.Count - 1].topAnim.SetTrigger("topUp");
        for (int i = listBlockControllers.Count - 1; i >= 0; i--)
        {
            listBlockControllers[i].anim.SetTrigger("bodyUp");
            yield return new WaitForSeconds(delayTime);
        }
        animLevelDown.SetTrigger("bodyUp");
        yield return new WaitForSeconds(flyTime);
        randomOrder();
        // randomOrder has already placed the blocks; this loop places them again after calling
        // OnDisable on each.
        for (int i = 0; i < listBlockControllers.Count; i++)
        {
            listBlockControllers[i].OnDisable();
            listBlockControllers[i].transform.position = transform.position + Vector3.up * 3 * i;
        }

        animLevelDown.SetTrigger("bodyDown");
        for (int i = 0; i < listBlockControllers.Count; i++)
        {
            yield return new WaitForSeconds(delayTime);
            listBlockControllers[i].anim.SetTrigger("bodyDown");
        }

        for (int i = 0; i < listBlockControllers.Count; i++)
        {
            if (i == 0) listBlockControllers[i].OnGround();
            else if (i == listBlockControllers.Count - 1) listBlockControllers[i].OnTop();
            else listBlockControllers[i].OnMid();
        }
        yield return new WaitForSeconds(0.3f+delayTime);
        listBlockControllers[listBlockControllers.Count - 1].topAnim.SetTrigger("topDown");

        foreach (var blockController in listBlockControllers)
        {
            blockController.OnActive();
        }
        // Clearing isProcessing lets Update resume skills and repositioning, and lets checkBlockHP
        // start further reorders.
        isProcessing = false;

        foreach (var blockController in listBlockControllers)
        {
            blockController.OnVulnerable();
        }
    }


    protected void randomOrder() {
        // After shuffling, list position decides each block's role and height: slot i sits 3 * i
        // above the tower, e.g. slot 2 at 6 units.
        listBlockControllers.Shuffle();
        for (int i = 0; i < listBlockControllers.Count; i ++) {
            if (i == 0) listBlockControllers[i].OnGround();
            else if (i == listBlockControllers.Count - 1) listBlockControllers[i].OnTop();
            else listBlockControllers[i].OnMid();
            listBlockControllers[i].transform.position = transform.position + Vector3.up * 3 * (i);//số 3 (Vector3.up*3): bán kính của mỗi block

        }

    }
    public void rePosition() {
        // Moves each block at up to 10 units per second toward its slot, so when a lower block is
        // removed the blocks above slide down.
        for (int i = 0; i < listBlockControllers.Count; i++)
        {
            listBlockControllers[i].transform.position = Vector3.MoveTowards(listBlockControllers[i].transform.position, transform.position + Vector3.up * 3 * i, Time.deltaTime*10);
  
        }
    }
    /// <summary>
    /// i is the skill, matching the block's blockTowers slot; pos is the caster's current stack
    /// position, which the area skills use.
    /// </summary>
    public void castSkill(int i, int pos) {
        switch (i)
        {
            case 0:
                Instantiate(arrowVolley, transform.position, Quaternion.identity);
                Debug.Log("Arrow Volley");
                break;
            case 1:
                StartCoroutine(skillBattleTrumpet());
                Debug.Log("Battle Trumpet");
                break;
            case 2:
                StartCoroutine(skillRepair(pos));
                Debug.Log("Repair");
                break;
            case 3:
                StartCoroutine(skillDefenseWard(pos));
                Debug.Log("Defense Ward");
                break;
            case 4:
                Debug.Log("Inferno skill missing");
                break;
        }
    }
    IEnumerator skillRepair(int n) {
        // Affects the caster and its direct neighbours, so n = 0 covers slots 0 and 1. Each gets
        // hpRegenRate 15 and a heal effect for 15 seconds, after which regeneration is reset on
        // the blocks that still exist.
        List<LifeUnit> repaired = new List<LifeUnit>();
        for (int i = 0; i < listBlockControllers.Count; i++ )
        {
            if (Mathf.Abs(i - n) <= 1)
            {
                listBlockControllers[i].GetComponent<LifeUnit>().hpRegenRate = 15;
                repaired.Add(listBlockControllers[i].GetComponent<LifeUnit>());

                Object heal = Instantiate(healFX, listBlockControllers[i].transform.position, Quaternion.identity);
                Destroy(heal, 15);


            }
        }
        yield return new WaitForSeconds(15);
        foreach (LifeUnit unit in repaired)
        {
            if (unit != null)
            {
                unit.hpRegenRate = 0;
            }
        }
    }
    IEnumerator skillDefenseWard(int n) {
        // Uses the same neighbourhood as skillRepair: the caster and adjacent blocks stay
        // invulnerable for 15 seconds, then the survivors are made vulnerable again.
        List<BlockController> warded = new List<BlockController>();
        for (int i = 0; i < listBlockControllers.Count; i++)
        {
            if (Mathf.Abs(i - n) <= 1)
            {
           
                listBlockControllers[i].OnInvulnerable();
                warded.Add(listBlockControllers[i]);

                Object heal = Instantiate(defenseFX, listBlockControllers[i].transform.position, Quaternion.identity);
                Destroy(heal, 15);
            }
        }
        yield return new WaitForSeconds(15);

        foreach (BlockController block in warded)
        {
            if (block != null)
            {
                block.OnVulnerable();
            }
        }
    }
    IEnumerator skillBattleTrumpet() {
        // For 10 seconds the per-skill cooldowns drain five times faster.
        cooldownReduction = 0.2f;
        yield return new WaitForSeconds(10);
        cooldownReduction = 1;
    }

    IEnumerator twAppear() {
        // Entry sequence started from Awake: registers the five blocks, shuffles them, and places
        // and shows one every delayTime seconds from the bottom up. The top block's top animator
        // stays off until 0.3 + delayTime after the last block appears; then roles are assigned
        // and isProcessing is cleared so Update can act.
        isProcessing = true;
        animLevelDown.gameObject.SetActive(true);
        for (int i = 0; i < 5; i++)
        {
            listBlockControllers.Add(blockTowers[i].GetComponent<BlockController>());
            Debug.Log("abc" + listBlockControllers.Count);
        }

        listBlockControllers.Shuffle();
        for (int i = 0; i < 5; ++i)
        {
            yield return new WaitForSeconds(delayTime);
            listBlockControllers[i].transform.position = transform.position + Vector3.up * i * 3;
            listBlockControllers[i].gameObject.SetActive(true);
        }
        listBlockControllers[4].topAnim.enabled = false;
        yield return new WaitForSeconds(0.3f + delayTime);
        listBlockControllers[4].topAnim.enabled = true;
        for (int i = 0; i < listBlockControllers.Count; i++)
        {
            if (i == 0) listBlockControllers[i].OnGround();
            else if (i == listBlockControllers.Count - 1) listBlockControllers[i].OnTop();
            else listBlockControllers[i].OnMid();
        }
        isProcessing = false;
    }

}
