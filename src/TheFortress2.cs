/*
 * Second boss stage built on TheFortress. It shares the movement, knock-back and death handling,
 * but keeps its hit boxes off for the first 4 s and drives a velocityX animation parameter. Play
 * opens the hit boxes, sets started and then starts the step sounds; Update moves the boss only
 * after started is set. On death, PlayAnimSwitch plays a talk, then the toB1 animation, then the
 * stage change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TheFortress2 : TheFortress
{
    protected bool started = false;

    public override void Start()
    {
        base.Start();
        GameManager.instance.bossHealthBar.SetNextEvent(lifeUnit.healthMax);

        foreach (HitBox h in lifeUnit.hitBoxs)
        {
            if (h != null)
            {
                h.GetComponent<Collider2D>().enabled = false;
            }
        }
        StartCoroutine(Play());
    }

    IEnumerator Play()
    {
        foreach (HitBox h in lifeUnit.hitBoxs)
        {
            h.GetComponent<Collider2D>().enabled = false;
        }
        yield return new WaitForSeconds(4);
        foreach (HitBox h in lifeUnit.hitBoxs)
        {
            h.GetComponent<Collider2D>().enabled = true;
        }
        started = true;
        yield return new WaitForSeconds(0.5f);
        foreach (PlayStepSound s in GetComponentsInChildren<PlayStepSound>())
        {
            s.startWalk = true;
        }
    }

    void Update()
    {
        // The colliders are forced off every frame until Play sets started, so nothing can hit the
        // boss early.
        if (!started)
        {
            foreach (HitBox h in lifeUnit.hitBoxs)
            {
                h.GetComponent<Collider2D>().enabled = false;
            }
            return;
        }

        // While the boss is dead this Update does nothing; the change to the next stage comes from
        // PlayAnimSwitch.
        if (lifeUnit == null || lifeUnit.enabled == false)
        {
            return;
        }

        UpdateMovement();
        if (knockingBackTime > 0)
        {
            UpdateKnockBack();
        }
    }

    public override void SetDie()
    {
        base.SetDie();
        // Zeroes the animation parameter so the animation stops along with the movement.
        animator.SetFloat("velocityX", 0);
    }

    protected override IEnumerator PlayAnimSwitch()
    {
        yield return new WaitForSeconds(2);
        BossBase.ShowRamdomBattleTalk(mainBossName);
        yield return new WaitForSeconds(2);
        animator.SetTrigger("toB1");
        yield return new WaitForSeconds(2);
        StartCoroutine(StartTransformToNextState());
    }

    protected override void UpdateMovement()
    {
        base.UpdateMovement();
        // For example, direction -1 and speed 2 give -2.
        animator.SetFloat("velocityX", direction * speed);
    }
}
