/*
 * Periodically spawns lightning bolts from this object that strike random ground points near it.
 * Update runs UpdateBolt. When the timer runs out, UpdateBolt spawns a TheFortressBoltBullet child
 * aimed at a point on y 0 within BOLT_RANGE of this object's x, scales its damage, and draws a new
 * delay from boltTime.
 */
using UnityEngine;

public class TheFortressBolt : MonoBehaviour
{
    GameObject boltPref;
    public float[] boltTime;

    /// <summary>
    /// Starts at 0, so the first bolt spawns on the first Update.
    /// </summary>
    float boltTimer;
    float boltDelay = 0.5f;

    float BOLT_RANGE = 5;

    void Start()
    {
        boltPref = Resources.Load<GameObject>("Enemies/Bosses/TheFortress/TheFortressBoltBullet");
    }

    void SpawnBullet(Vector3 targetPos, Transform parrent)
    {
        GameObject a = (GameObject)Instantiate(boltPref);
        a.transform.parent = GameManager.instance.bulletsGroup;
        a.transform.parent = parrent;
        a.transform.localPosition = Vector3.zero;
        TheFortressBoltBullet m = a.GetComponent<TheFortressBoltBullet>();
        m.targetPos = targetPos;

        DamageTrigger d = a.GetComponentInChildren<DamageTrigger>();
        // Requires a DamageScaler on this object.
        d.damage *= GetComponent<DamageScaler>().damageRate;
        d.teamId = 1;
    }

    void Update()
    {
        UpdateBolt();
    }

    void UpdateBolt()
    {
        boltTimer -= Time.deltaTime;
        if (boltTimer <= 0)
        {
            SpawnBullet(new Vector3(Random.Range(transform.position.x - BOLT_RANGE, transform.position.x + BOLT_RANGE), 0, 0), transform);
            // boltTime is read as a [min, max] pair of seconds.
            boltTimer = Random.Range(boltTime[0], boltTime[1]);
        }
    }
}
