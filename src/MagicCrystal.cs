/*
 * A ranged attacker that marks the spot where a Character-layer target stands and strikes it one
 * second later with a brief damage trigger. Update drops a target that has left the band between
 * range[0] and range[1], looks for a new one and drains the cooldown by
 * TheTower.cooldownReduction. Once the cooldown is below zero, Update starts StartAttack.
 * StartAttack resets the cooldown before waiting, so only one attack starts per cooldown. The
 * strike lands at the position captured at launch, even if the target moves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MagicCrystal : DamageScaler
{
    public GameObject activeParticleOrigin;
    public GameObject prepareParticle;
    public GameObject activeParticle;
    public GameObject explosionPref;
    public GameObject damageTriggerPref;
    public float[] range;
    public Transform originer;
    public Vector3 targetPos;
    public int teamId = 1;
    /// <summary>
    /// Starting at 2 makes the first attack wait at least two seconds of scaled time.
    /// </summary>
    private float nextFire = 2f;
    public float[] waitTime;
    public float damage;

    public Transform target;

    public Animator anim;
    public string[] fireSounds;
    // Use this for initialization
    void Start()
    {
        damage *= damageRate;
    }
    // Update is called once per frame
    void Update()
    {
        if (target != null && !(range[0] < Vector3.Distance(transform.position, target.position) && Vector3.Distance(transform.position, target.position) < range[1]))
        {
            target = null;
        }
        if (target == null)
        {
            FindTarget();
        }
        if (true)
        {
            // The cooldown drains every frame, even with no target, so the crystal can fire as
            // soon as a target appears.
            nextFire -= Time.deltaTime / TheTower.cooldownReduction;
        }
        if (target != null)
        {


            if (target != null && nextFire < 0 && range[0] < Vector3.Distance(transform.position, target.position) && Vector3.Distance(transform.position, target.position) < range[1])
            {
                StartCoroutine(StartAttack(target.transform.position));
            }
        }
    }
    IEnumerator StartAttack(Vector3 pos)
    {
        // Resetting the cooldown before the yield keeps Update from launching another attack
        // during the one-second wind-up.
        nextFire = UnityEngine.Random.Range(waitTime[0], waitTime[1]);
        
        GameObject p = (GameObject)GameObject.Instantiate(activeParticleOrigin);
        p.transform.parent = GameManager.instance.bulletsGroup;
        p.transform.position = transform.position;
        Destroy(p, 1);

        p = (GameObject)GameObject.Instantiate(prepareParticle);
        p.transform.parent = GameManager.instance.bulletsGroup;
        p.transform.position = pos;
        Destroy(p, 1);
        // The one-second wait matches the lifetimes of the two warning effects.
        yield return new WaitForSeconds(1);
        if (fireSounds.Length > 0)
        {
            SoundManager.Play3dSound(this.gameObject, fireSounds, true, true, 1, false, true, 60, false);
        }
        p = (GameObject)GameObject.Instantiate(activeParticle);
        p.transform.parent = GameManager.instance.bulletsGroup;
        p.transform.position = pos;
        Destroy(p, 1);
        p = (GameObject)GameObject.Instantiate(damageTriggerPref);
        p.transform.parent = GameManager.instance.bulletsGroup;
        p.transform.position = pos;
        // The trigger lives only 0.1 s, so it hurts only what overlaps the spot at that moment.
        // Destroy is deferred, so the damage and radius set afterwards still apply.
        Destroy(p, .1f);
        p.GetComponent<DamageTrigger>().damage = damage;
        ((CircleCollider2D)p.GetComponent<Collider2D>()).radius = 0.1f;
    }
    void PrepareAttack()
    {
        
    }
    public void FindTarget()
    {
        int mask = 1 << LayerMask.NameToLayer("Character");

        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, range[1], mask);

        foreach (Collider2D c in colliders)
        {
            // Only the lower bound is tested here, as the overlap radius supplies the upper one
            // and Update drops an out-of-band target next frame. Each qualifying collider
            // overwrites target, so the last one wins.
            if (range[0] < Vector3.Distance(transform.position, c.transform.position))
            {
                target = c.gameObject.transform;
            }
        }
    }
}
