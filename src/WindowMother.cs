/*
 * Drives a window on the mother that charges, opens and closes. StartOpen begins a charge while
 * the wing shakes. SetOpen then releases the enemies queued in mother.falledEnemies in front of
 * the window and opens it, enabling the window's collider for 0.1 seconds so OnTriggerEnter2D can
 * knock the player back. SetClose runs after the open duration: it removes a DamageTrigger and
 * fires OnWindowClosed once. Child WindownMotherTrigger objects report whether the player stands
 * in front.
 */
using UnityEngine;
using System;
public class WindowMother : MonoBehaviour
{
    public float ChargingDuration = 2f;
    public float WindowAttackDuration = 30;
    public TheMother2 mother;
    private Animator animator;
    private float chargingTime;
    public Vector3 wingPosition;
    public bool actived;
    public float damage;
    private bool opening;
    private WindownMotherTrigger[] triggers;
    string[] windowSounds = new string[] { "Sounds/SFX/mother_window_01", "Sounds/SFX/mother_window_02", "Sounds/SFX/mother_window_03" };

    private float size;
    private int direction;
    public float lastTimeSinceAttack;
    public Transform windowCenter;
    public Action OnWindowClosed;
    void Start()
    {
        animator = GetComponentInChildren<Animator>();
        wingPosition = animator.transform.localPosition;
        triggers = GetComponentsInChildren<WindownMotherTrigger>();
        // size is the width of the first child trigger's BoxCollider2D, so at least one trigger is
        // required. direction is the integer part of the x scale, ±1 for a plain flip.
        size = ((BoxCollider2D)triggers[0].GetComponent<Collider2D>()).size.x;
        direction = (int)transform.localScale.x;
        GetComponent<Collider2D>().enabled = false;
    }

    void Update()
    {
        lastTimeSinceAttack += Time.deltaTime;
        if (!opening)
        {
            // actived is recomputed only while the window is not opening. It is true when any
            // trigger has the player inside and the player is grounded.
            actived = false;
            foreach (WindownMotherTrigger trigger in triggers)
            {
                if (trigger.entered && Character.instance.isGrounded)
                {
                    actived = true;
                }
            }
        }

        if (chargingTime > 0)
        {
            chargingTime -= Time.deltaTime;
            // The wing jitters up to 0.1 units around its rest position on each frame of the
            // charge and snaps back before opening.
            animator.transform.localPosition = wingPosition + new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), 0f);
            if (chargingTime <= 0)
            {
                animator.transform.localPosition = wingPosition;
                SetOpen();
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collider2D)
    {
        if (collider2D.gameObject == Character.instance.gameObject)
        {
            int damageDir = 1;
            float diffPos = Character.instance.transform.position.x - transform.position.x;
            // A player at least two thirds of size out from the window's origin, on its facing
            // side, is pushed outward; otherwise inward. Example: direction 1, size 6: diffPos 5
            // pushes outward with bonus 6 - 5 + 1 = 2, and diffPos 2 pushes inward with bonus 2 +
            // 1 = 3.
            if (diffPos * direction >= size * 2 / 3)
            {
                damageDir = direction;
            }
            else
            {
                damageDir = -direction;
            }


            float bonusDamage = 0;
            if (direction == 1)
            {
                if (damageDir == 1)
                {
                    bonusDamage = size - diffPos;
                }
                else
                {
                    bonusDamage = diffPos;
                }
            }
            else
            {
                if (damageDir == 1)
                {
                    bonusDamage = -diffPos;
                }
                else
                {
                    bonusDamage = size + diffPos;
                }
            }

            bonusDamage++;
            Character.instance.SetKnockBack(bonusDamage, 20f, damageDir);
        }
    }
    public void StartOpen()
    {
        // Calls made while opening are ignored, so a running charge cannot restart.
        if (opening) return;
        chargingTime = ChargingDuration;
        opening = true;
        lastTimeSinceAttack = 0f;
    }

    public void SetOpen()
    {
        while (mother.falledEnemies.Count > 0)
        {
            GameObject enemy = mother.falledEnemies[0];
            mother.falledEnemies.RemoveAt(0);
            // Unity's null check also catches enemies destroyed since they were queued; these are
            // skipped.
            if(enemy == null)
            {
                continue;
            }

            enemy.gameObject.SetActive(true);
            BoxCollider2D window = (BoxCollider2D)GetComponent<Collider2D>();

            // Each enemy appears between a third of size and size from the origin on the facing
            // side, 3 to 4 units up. It then scales from 0.1 to full size over 0.3 seconds, and
            // the tween removes itself when it finishes.
            enemy.transform.position = transform.position + new Vector3((UnityEngine.Random.Range(size / 3, size)) * direction, UnityEngine.Random.Range(3f, 4f), 0);

            EnemyMovement move = enemy.GetComponent<EnemyMovement>();
            if (move != null)
                move.Stop();



            TweenScale scale;
            scale= enemy.AddComponent<TweenScale>();
            scale.from = 0.1f * Vector3.one;
            scale.to = 1f * Vector3.one;
            scale.duration = 0.3f;
            scale.PlayForward ();
            EventDelegate.Add(scale.onFinished, delegate {
                Destroy(scale);
            });
        }
        SetOpen(0.5f);
    }

    public void SetOpen(float duration)
    {
        SoundManager.Play3dSound(gameObject, windowSounds, true, true, 1, false, true, 60, false);
        GameManager.instance.StartDelay(duration, SetClose);
        GetComponent<Collider2D>().enabled = true;
        animator.SetBool("isOpen", true);
        GameManager.instance.StartDelay(0.1f, delegate {
            GetComponent<Collider2D>().enabled = false;
        });
    }

    public void SetClose()
    {
        // A missing or destroyed animator compares equal to null, which guards delayed calls.
        if (animator == null) return;
        animator.SetBool("isOpen", false);
        opening = false;
        Destroy(GetComponent<DamageTrigger>());
        if (OnWindowClosed != null)
        {
            OnWindowClosed();
            // Cleared after invoking, so a registered callback fires for one close only.
            OnWindowClosed = null;
        }
    }

    public Vector3 GetCenterPosition()
    {
        Vector3 centerPosition =  windowCenter.position +  Vector3.down * 1;
        return centerPosition;
    }

    public void AddDamageTrigger(float damage)
    {
        DamageTrigger damageTrigger = gameObject.AddComponent<DamageTrigger>();
        damageTrigger.teamId = 1;
        damageTrigger.damage = damage;
    }
}
