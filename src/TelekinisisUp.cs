/*
 * Works like Telekinisis, except that the bullet spawns at the target's x on y = 0 and no throw
 * sound plays. The range check also requires the target's y to be below 1, instead of a slow
 * character. ApplyAttack scales every DamageTrigger, inactive ones included, by damageRate and
 * aims the bullet's StunObject at this enemy for 10 seconds.
 */
using UnityEngine;

public class TelekinisisUp : EnemySpecialAttacking {
    protected Vector3 bulletPos;

    public override void Start() {
        base.Start();
    }

    public override void Update() {
        base.Update();
    }

    public override void ApplyAttack() {
        // Instantiate bullet
        GameObject bullet = Instantiate(bulletPref) as GameObject;
        // setting damage
        DamageTrigger[] dTriggers = bullet.GetComponentsInChildren<DamageTrigger>(true);
        foreach (DamageTrigger dTrigger in dTriggers) {
            dTrigger.damage *= damageRate;
        }
        // sttiing spawn pos
        bullet.transform.parent = GameManager.instance.bulletsGroup;
        bullet.transform.position = bulletPos;
        bullets.Add(bullet);
        StunObject stun = bullet.GetComponent<StunObject>();
        stun.target = gameObject;
        stun.time = 10f;

        base.ApplyAttack();
    }

    public override void EndAttack() {
        base.EndAttack();
    }

    public override bool IsCanAttack(Vector3 targetPos) {
        if (!base.IsCanAttack(targetPos)) {
            return false;
        }
        float distance = Mathf.Abs(transform.position.x - targetPos.x);
        // E.g. an enemy at x 10 and a target at x 2, y 0.5 give a distance of 8, inside the 3 to
        // 12 range, so the Shard probe decides.
        if(distance > 3f && distance < 12f && targetPos.y < 1.0f) {
            Vector3 point = new Vector3(targetPos.x,0,0);
            int layer = LayerMask.NameToLayer("default");
            Collider2D hit = Physics2D.OverlapPoint(point,layer);
            Collider2D col = hit != null ? hit.GetComponent<Collider2D>() : null;
            if (col != null && col.name.Contains("Shard")) {
                return false;
            }
            return true;
        }
        return false;
    }

    public override void StartAttack(GameObject target) {
        base.StartAttack(target);
        // Only x is taken from the target; the bullet appears on the y = 0 line beneath it.
        this.bulletPos = new Vector3(target.transform.position.x, 0, 0);
    }
}
