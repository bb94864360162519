/*
 * Fires volleys of homing projectiles at a set target on a random timer, and flashes its renderers
 * red after a hit. Update counts the timer down and, when a target is set, calls SpawnMissible.
 * SpawnMissible spawns one projectile per spawn point and hands the target, team and damage to
 * whichever of the Rocket or Missible components that projectile carries. SetKnockBack starts a
 * one-second flicker, which UpdateKnockBack runs each frame.
 */
using UnityEngine;

public class MissibleShooter : DamageScaler
{
    public BattleShip battleShip;
    /// <summary>
    /// Read as a [min, max] pair, so it needs at least two entries.
    /// </summary>
    public float[] ShootCooldown;

    public int teamId;
    public GameObject missiblePref;

    public Transform[] spawnPos;
    public float startAngle;
    public float attackTime;

    public float attackSpeed = 1;
    public GameObject target;

    float knockingBackTime = 0;
    public Renderer[] renderers;
    protected Color defaultColor = Color.white;

    public float damage;

    void Start()
    {
        // The first volley comes after between half and all of the minimum cooldown, for example 1
        // to 2 s for a minimum of 2.
        attackTime = Random.Range(ShootCooldown[0]/2, ShootCooldown[0]);
    }

    void Update()
    {
        attackTime -= Time.deltaTime;
        // With no target the timer keeps falling below zero, so a volley fires on the first frame
        // a target is set.
        if (attackTime < 0 && target != null)
        {
            attackTime = Random.Range(ShootCooldown[0], ShootCooldown[1]);
            SpawnMissible();
        }

        if (knockingBackTime > 0)
        {
            UpdateKnockBack();
        }
    }

    public void SetKnockBack(Vector3 position)
    {
        knockingBackTime = 1;
    }

    void UpdateKnockBack()
    {
        knockingBackTime -= Time.deltaTime;
        if (knockingBackTime > 0)
        {
            // The colour alternates every 0.2 s. At 0.9 s left, the floor is 4, which is even, so
            // the colour is red; at 0.7 s the floor is 3, which is odd, so it is the default
            // colour.
            Color c = Mathf.FloorToInt(knockingBackTime / 0.2f) % 2 == 1 ? defaultColor : Color.red;
            foreach (Renderer a in renderers)
            {
                if (a == null)
                    continue;
                a.material.color = c;
            }
        }
        else
        {
            // Once the time runs out, the default colour is restored so no renderer stays red.
            foreach (Renderer a in renderers)
            {
                if (a == null)
                    continue;
                a.material.color = defaultColor;
            }
        }
    }

    public void SpawnMissible()
    {
        int i = 0;
        foreach (Transform t in spawnPos)
        {
            GameObject p = (GameObject)Instantiate(missiblePref);
            p.transform.parent = GameManager.instance.bulletsGroup;
            if (t == null)
            {
                p.transform.position = transform.position;
            }
            else
            {
                p.transform.position = t.position;
            }
            // The launch speed is 10 along startAngle in degrees: 0 fires to the right and 90
            // fires straight up.
            p.GetComponent<Rigidbody2D>().velocity = new Vector2(Mathf.Cos(Mathf.Deg2Rad * startAngle), Mathf.Sin(Mathf.Deg2Rad * startAngle)) * 10;
            Rocket r = p.GetComponent<Rocket>();
            if (r != null)
            {
                r.SetStartAngle(startAngle);
                // target must be non-null here; Update only calls this method when a target is
                // set.
                r.target = target.transform;
                r.teamId = teamId;
                r.damage = damage;
            }

            Missible m = p.GetComponent<Missible>();
            if (m != null)
            {
                m.target = target;
                m.teamId = teamId;
                m.damage = damage;
                // Centres the spawn indices on zero: three points give -1, 0 and 1, and four give
                // -1.5, -0.5, 0.5 and 1.5.
                m.margin = i - (spawnPos.Length - 1) / 2f;
            }
            i++;
        }
    }

    public void SetTarget(GameObject target)
    {
        if (this.target != null) Debug.Log(this.target.name);
        this.target = target;
    }

    public void SetDie()
    {
        Destroy(gameObject);
    }
}
