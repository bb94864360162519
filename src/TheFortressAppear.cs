/*
 * Plays the boss intro. It locks player input, drifts the fortress down to height 5 at a slowing
 * speed and runs the appear talk once. It then climbs back to height 15 at a rising speed and
 * calls OnComplete.
 */
using UnityEngine;

public class TheFortressAppear : BossAppear
{
    public float flyDownSpeed = 3;
    private bool appearTalkStarted;
    void Start()
    {
        // The lock count is increased here, not set, so control stays locked during the intro.
        CharController.instance.IncreaseLockControllerCount();
        CharController.instance.ClearInput();
    }

    void Update()
    {
        if (talkComplete == false)
        {
            transform.position += Vector3.down *  Time.deltaTime * flyDownSpeed;
            // The descent slows by 0.4 per second; from a speed of 3, it is 1 after 5 s.
            flyDownSpeed -= Time.deltaTime * 0.4f;
            float breakPos = 5;
            if (transform.position.y < breakPos)
            {
                transform.position = new Vector3(transform.position.x, breakPos, transform.position.z);
                if (!appearTalkStarted)
                {
                    appearTalkStarted = true;
                    PlayAppearTalk();
                }
            }
        }
        else
        {
            // Subtracting Vector3.down moves the fortress upward.
            transform.position -= Vector3.down * Time.deltaTime * flyDownSpeed;
            flyDownSpeed += Time.deltaTime * 0.4f;
            if (transform.position.y >= 15)
            {
                transform.position = new Vector3(transform.position.x, 15, transform.position.z);
                OnComplete();
            }
        }
    }
}
