/*
 * Runs a flower trap that waits delayTime, plays its catch animation and then looks for the
 * character in a circle above itself. If the character is found, the flower pins it to rootPos
 * every frame, locks its controls and enables the damage-over-time trigger. If not, it enables a
 * one-hit damage trigger instead. After the hold ends it releases the character, turns both
 * triggers off and destroys itself 3 seconds later; it is also destroyed at once if the character
 * has died.
 */
using UnityEngine;
using System.Collections;

public class TheFlower : DamageScaler
{
    public GameObject flowerDamageOverTimeTrigger;
    public GameObject flowerDamageTrigger;
    public Transform rootPos;
    public float delayTime;
    public float duration;
    public bool closed;
    public GameObject growImpact;
    public float damage;
    private Animator flowerAnim;
    private bool catchedChar;
    public TheTree parentTree;
    void Start()
    {
        flowerDamageOverTimeTrigger.SetActive(false);
        flowerDamageTrigger.SetActive(false);
        flowerAnim = transform.FindChild("Animation").GetComponent<Animator>();
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/tree_flower", true, true, 1, false, true, 60, false);
        // Each trigger's damage is multiplied in place once, when the flower starts.
        flowerDamageTrigger.GetComponent<DamageTrigger>().damage *= damageRate;
        flowerDamageOverTimeTrigger.GetComponent<DamageOverTimeTrigger>().damagePerSec *= damageRate;
    }

    void OnDestroy()
    {
    }

    void Update()
    {
        if (Character.instance.died)
        {
            Destroy(gameObject);
            closed = true;
            return;
        }
        // Pinning comes before the closed check, so it keeps running during the hold, when closed
        // is already true.
        if (catchedChar)
        {
            Character.instance.transform.position = rootPos.position;
        }
        if (closed)
        {
            return;
        }

        if (delayTime > 0)
        {
            delayTime -= Time.deltaTime;
        }
        else
        {
            // Setting closed first makes later frames return early, so the coroutine starts only
            // once.
            closed = true;
            StartCoroutine(HoldCharacter(duration));
        }
    }

    IEnumerator HoldCharacter(float duration)
    {
        flowerAnim.SetTrigger("catch");
        yield return new WaitForSeconds(0.5f);
        Instantiate(growImpact, transform.position, Quaternion.identity);
        // The circle has radius 2 and is centred 2 units above the flower.
        Collider2D[] colliders = Physics2D.OverlapCircleAll(new Vector2(transform.position.x, transform.position.y + 2f), 2f);
        int count = 0;
        foreach (Collider2D overlapCol in colliders)
        {
            if (overlapCol.name == "Character")
            {
                count++;
                flowerDamageOverTimeTrigger.SetActive(true);
                catchedChar = true;
                parentTree.flowerHoldingCharacter = true;
                Character.instance.transform.position = rootPos.position;
                CharController.instance.ClearInput();
                CharController.instance.IncreaseLockControllerCount();
                // The break stops at the first match, so count is either 0 or 1.
                break;
            }
        }
        // The one-hit trigger is used only when no character was caught.
        if (!flowerDamageOverTimeTrigger.activeSelf)
        {
            flowerDamageTrigger.SetActive(true);
        }

        // With duration 3, a caught character is held 3 seconds after the 0.5 second wind-up; with
        // no catch the flower waits 1 second.
        yield return new WaitForSeconds(count > 0 ? duration : 1);
        catchedChar = false;
        parentTree.flowerHoldingCharacter = false;
        flowerAnim.SetTrigger("release");
        // Only a caught character had its controller locked.
        if (count > 0)
        {
            CharController.instance.DecreaseLockControllerCount();
        }

        flowerDamageOverTimeTrigger.SetActive(false);
        flowerDamageTrigger.SetActive(false);
        Destroy(gameObject, 3f);
    }
}
