/*
 * The entrance locks player control and clears input, then falls while feeding its vertical speed
 * to the animator. It stops at y 3 by zeroing its velocity and gravity. One second later it starts
 * the appear talk once, and it calls OnComplete once talkComplete is set.
 */
using UnityEngine;

public class TheHeroAppear : BossAppear {
    private bool playingTalk;
    private Animator animator;
    private float prepareTalkTime = 1f;
    private BoxCollider2D boxCollider2D;

	void Start () {
        boxCollider2D = GetComponent<Collider2D>() as BoxCollider2D;
        animator = GetComponentInChildren<Animator>();
        CharController.instance.IncreaseLockControllerCount();
        CharController.instance.ClearInput();
        animator.SetBool("isGrounded",false);
	}
	
	void Update () {
        // Zero gravity marks the landed state; returning early keeps the fall and landing code
        // from running again.
        if (GetComponent<Rigidbody2D>().gravityScale == 0) {
            prepareTalkTime -= Time.deltaTime;
            if (prepareTalkTime < 0) {
                if (talkComplete) {
                    OnComplete();   
                } else if (!playingTalk) {
                    playingTalk = true;
                    PlayAppearTalk();
                }
            }
            return;
        }

        animator.SetFloat("velocityY",GetComponent<Rigidbody2D>().velocity.y);
        if (transform.position.y <= 3f) {
            GetComponent<Rigidbody2D>().velocity = Vector3.zero;
            GetComponent<Rigidbody2D>().gravityScale = 0;
            transform.position = new Vector3(transform.position.x,3,transform.position.z);
            animator.SetBool("isGrounded",true);
        }
	}

    void FixedUpdate() {
    }
}
