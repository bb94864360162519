/*
 * StartAttack fixes a spawn point 20 units above the target and plays a throw sound. ApplyAttack
 * then creates the bullet there under the bullets group, scales its DamageTriggers by damageRate
 * and tracks it in bullets. If the bullet has a StunObject, it is pointed at this enemy for 10
 * seconds. An attack is allowed only when the target is 3 to 12 units away horizontally and the
 * character's x velocity is under 1.
 */
using UnityEngine;

public class Telekinisis : EnemySpecialAttacking {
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
        if (stun) {
            stun.target = gameObject;
            stun.time = 10f;
        }

        base.ApplyAttack();
    }

    public override void StartAttack(GameObject target) {
        base.StartAttack(target);
        this.bulletPos = target.transform.position + Vector3.up*20f;
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/hero_throw");
    }

    public override void EndAttack() {
        base.EndAttack();
    }

    public override bool IsCanAttack(Vector3 targetPos) {
        if (!base.IsCanAttack(targetPos)) {
            return false;
        }
        float distance = Mathf.Abs(transform.position.x - targetPos.x);
        if (distance > 3f && distance < 12f && Character.instance.GetComponent<Rigidbody2D>().velocity.x < 1f) {
            Vector3 point = new Vector3(targetPos.x,0,0);
            int layer = LayerMask.NameToLayer("default");
            // Probes the point at y = 0 under the target's x; a collider there whose name contains
            // Shard blocks the attack.
            Collider2D hit = Physics2D.OverlapPoint(point,layer);
            Collider2D col = hit != null ? hit.GetComponent<Collider2D>() : null;
            if (col != null && col.name.Contains("Shard")) {
                return false;
            }
            return true;
        }
        return false;
    }
}
