/*
 * Runs an enemy's laser-beam attack on top of the shared attack flow of EnemySpecialAttacking.
 * StartAttack turns on the beam animation and sound, and ApplyAttack spawns and configures the
 * beam object. EndAttack clears the animation flag, while StopAttack, OnDie and OnDestroy remove
 * the beam. IsCanAttack decides when the attack may begin, using the horizontal distance and the
 * height difference to the target.
 */
using UnityEngine;

public class Beamer : EnemySpecialAttacking
{
    /// <summary>
    /// Holds the beam spawned by the latest ApplyAttack, so that stopping, dying or being destroyed
    /// can remove it.
    /// </summary>
    GameObject beamBullet;
    /// <summary>
    /// When true, the beam gets a start angle aimed at the target, and IsCanAttack allows a wider
    /// height gap.
    /// </summary>
    public bool canRotate = false;
    public float beamPrepareTime = 0;

    public override void Start()
    {
        base.Start();
        
    }

    public override void Update()
    {
        base.Update();
    }


    public override void  ApplyAttack()
    {
        beamBullet = (GameObject)Instantiate(bulletPref);
        beamBullet.transform.parent = GameManager.instance.bulletsGroup;

        beamBullet.transform.localPosition = bulletSpawnPos.position;
        // The true argument also reaches triggers on inactive children, so every damage part of
        // the beam is scaled by damageRate.
        DamageTrigger[] dmgs = beamBullet.GetComponentsInChildren<DamageTrigger>(true);
        foreach (DamageTrigger d in dmgs)
        {
            d.damage *= damageRate;
        }

        HeroLazerBeam b = beamBullet.GetComponent<HeroLazerBeam>();
        b.spawnPos = bulletSpawnPos;
        b.liveTime = applyTime;
        b.prepareTime = beamPrepareTime;
        b.direction = enemyMovement.direction;

        if (canRotate)
        {
            // Aims one unit above the target's pivot. Vector3.Angle returns an unsigned angle from
            // 0 to 180 degrees measured against straight up, and the length of Vector3.up * 2 does
            // not change it.
            Vector3 direction =  (target.transform.position + Vector3.up) - bulletSpawnPos.position;
            float angle = Vector3.Angle(direction, Vector3.up * 2);
            b.startAngle = angle;
        }

        // The base call runs only after the beam is fully configured.
        base.ApplyAttack();
    }

    public override void StartAttack(GameObject target)
    {
        base.StartAttack(target);
        animator.SetBool("beam", true);
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/hero_laser_beam", true, true, 1, false, true, 60, false);
    }

    public override void EndAttack()
    {
        base.EndAttack();
        animator.SetBool("beam", false);
    }

    public override void StopAttack()
    {
        base.StopAttack();
        Destroy(beamBullet);
    }

    public override bool IsCanAttack(Vector3 targetPos)
    {
        if (!base.IsCanAttack(targetPos))
        {
            return false;
        }

        bool conditon = true;
        float distance = Mathf.Abs(transform.position.x - targetPos.x);
        // Both ends are exclusive: a target 10 units away horizontally passes, while one 3 or 15
        // units away does not.
        conditon = conditon && distance > 4 && distance < 14;
        // Compares the spawn height with a point 1.2 above the target. For example, spawn y 3 and
        // target y 0 give a deltaY of 1.8, which passes both the 2 and the 8 limit.
        float deltaY = (bulletSpawnPos.position.y) - (targetPos.y + 1.2f);
        if (canRotate)
        {
            conditon = conditon && Mathf.Abs(deltaY) < 8;
        }
        else
        {
            conditon = conditon && Mathf.Abs(deltaY) < 2;
        }

        return conditon;
    }

    private void OnDestroy()
    {
        if (beamBullet != null)
        {
            Destroy(beamBullet.gameObject);
        }
    }

    public override void OnDie()
    {
        if (beamBullet != null)
        {
            Destroy(beamBullet);
        }
        base.OnDie();
    }
}
