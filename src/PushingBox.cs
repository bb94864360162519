/*
 * A pushable box that checks each physics step whether it rests on a platform. It switches between
 * a falling trigger and a solid, stopped body. It also sets the Character's "pushing" animator
 * flag while the Character is grounded, is within reach and the box is not broken.
 */
using UnityEngine;

public class PushingBox : MonoBehaviour {

    bool isPushing = false;
    protected BoxCollider2D flatformCollider;
    protected BoxCollider2D boxCollider2D;

    public bool broken = false;

    // Use this for initialization
    void Start () {
        // Later size and offset reads assume a BoxCollider2D; any other collider type leaves this
        // null.
        boxCollider2D = GetComponent<Collider2D>() as BoxCollider2D;
    }

    bool CheckInteract() {
        int layerMask = 1 << LayerMask.NameToLayer("Character");
        RaycastHit2D[] hits;
        // Casts 1.25 units from the box's centre, opposite to Character.instance.direction,
        // against the Character layer only.
        hits = Physics2D.RaycastAll(new Vector2(transform.position.x, transform.position.y), -Vector2.right * Character.instance.direction, 1.25f, layerMask);
        if (hits.Length > 0) {
            for (int i = 0; i < hits.Length; i++) {
                if (hits[i].collider.name == "Character") {
                    return true;
                }
            }
        }
        return false;
    }

    bool CheckGrounded(Vector2 bottomPos) {
        int layerMask = 1 << LayerMask.NameToLayer("Flatform") | 1 << LayerMask.NameToLayer("RoomBounder") | 1 << LayerMask.NameToLayer("FlatformTrigger");
        Vector2 checkBottomPosistion = new Vector2(bottomPos.x, bottomPos.y);
        RaycastHit2D[] hits;
        // The cast starts 1.5 above the given position and sweeps a box as wide as this collider
        // 5.1 units down through the platform and room bound layers.
        hits = Physics2D.BoxCastAll(bottomPos + Vector2.up * 1.5f, new Vector2(boxCollider2D.size.x, 1f), 0, -Vector2.up, 5.1f, layerMask);
        for (int i = 0; i < hits.Length; i++) {
            var hitCollider = hits[i].collider;
            if (hitCollider is BoxCollider2D) {
                var checkBox = hitCollider as BoxCollider2D;
                float characterBottomY = GetCharacterBottomY();
                float topY = GetTopY(checkBox);
                // Resting means not rising, with the box bottom from 0.1 below to 0.2 above the
                // surface top: with a top of 2 and a bottom of 2.15 this holds.
                if (
                    (GetComponent<Rigidbody2D>().velocity.y <= 0 && characterBottomY + 0.1f >= topY && characterBottomY <= topY + 0.2f)
                    ) {

                    flatformCollider = checkBox;
                    return true;
                }
                else if (GetComponent<Rigidbody2D>().velocity.y < -10 && characterBottomY < topY && characterBottomY > (topY - 1)) {
                    flatformCollider = checkBox;
                    return true;
                }
                else if( characterBottomY >= topY) {
                    return false;
                }

            }
        }

        return false;
    }

    float GetCharacterBottomY() {
        return transform.position.y + boxCollider2D.offset.y - (boxCollider2D.size.y / 2f);
    }

    float GetTopY(BoxCollider2D box2D) {
        return box2D.transform.position.y + box2D.offset.y + (box2D.size.y / 2f);
    }

    void FixedUpdate() {
        if (CheckGrounded(transform.position)) {
            // Physics settings change only on the transition, so velocity is zeroed once on
            // landing rather than every step.
            if (GetComponent<Rigidbody2D>().gravityScale != 0) {
                GetComponent<Rigidbody2D>().gravityScale = 0;
                GetComponent<Rigidbody2D>().drag = 10;
                GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                GetComponent<Collider2D>().isTrigger = false;
            }
        }
        else {
            if (GetComponent<Rigidbody2D>().gravityScale == 0) {
                GetComponent<Rigidbody2D>().gravityScale = 1;
                GetComponent<Rigidbody2D>().drag = 0;
                GetComponent<Collider2D>().isTrigger = true;
            }
        }

        if (CheckInteract() && Character.instance.isGrounded && !broken) {
            if (!isPushing) {
                isPushing = true;
                Character.instance.animator.SetBool("pushing", isPushing);
            }
        }
        else {
            if (isPushing) {
                isPushing = false;
                Character.instance.animator.SetBool("pushing", isPushing);
            }
        }
    }

    void OnDestroy() {
        // Clears the flag so the Character is not left in the pushing animation after the box is
        // gone.
        if (isPushing) {
            isPushing = false;
            Character.instance.animator.SetBool("pushing", isPushing);
        }
    }

    void Update() {
    }
}
