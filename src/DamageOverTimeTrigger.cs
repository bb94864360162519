/*
 * Applies a damage-over-time effect to enemy hitboxes entering this trigger. The effect is a child
 * object carrying a DamageOverTime component configured from this trigger's fields.
 */
using UnityEngine;

public class DamageOverTimeTrigger : MonoBehaviour
{

    public int teamId;
    public float damagePerSec;
    public float duration;
    public float stepTime;
    
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        HitBox hitBox = collider.GetComponent<HitBox>();

        if (hitBox != null
            && hitBox.lifeUnit != null
            && hitBox.lifeUnit.teamId != teamId)
        {
            // A hitbox that already holds an effect from this sender is skipped, so staying in or
            // re-entering the same source never stacks damage.
            DamageOverTime[] others = hitBox.GetComponentsInChildren<DamageOverTime>();
            foreach (DamageOverTime other in others)
            {
                if (other.sender == gameObject)
                {
                    return;
                }
            }
            GameObject damageOverTimeObj = new GameObject();
            // Parenting the effect to the hitbox makes it travel and be destroyed with its target.
            damageOverTimeObj.transform.parent = hitBox.transform;
            DamageOverTime damageOverTime = damageOverTimeObj.AddComponent<DamageOverTime>();
            damageOverTime.damagePerSec = damagePerSec;
            damageOverTime.activeDuration = duration;
            damageOverTime.stepTime = stepTime;
            damageOverTime.textColor = Color.red;
            damageOverTime.sender = gameObject;
            damageOverTime.target = hitBox.lifeUnit;
        }
    }
}
