/*
 * StartAttack teleports the enemy eight units above the target and sets the animator's beam flag
 * one second later. ApplyAttack spawns a beam bullet and configures it from the spawn point, apply
 * time, prepare time, facing direction and sweepLength. While that beam is referenced, each frame
 * passes its angle to the animator. Once the angle reaches 180, the enemy turns around and the
 * reference is dropped. Ending, preparing to end or stopping clears the beam flag, stopping also
 * destroys the bullet, and dying stops the attack first.
 */
using UnityEngine;

public class Sweeper : EnemySpecialAttacking {
    private GameObject beamBullet;
    public float beamPrepareTime;
    public float sweepLength = 20f;
    private HeroLazerBeam lazerBeam;

    public override void Start() {
        base.Start();
    }

    public override void Update() {
        base.Update();
        if (lazerBeam != null) {
            if (lazerBeam.angle >= 180) {
                enemyMovement.ChangeDirection();
                this.lazerBeam = null;
                // Once the reference is cleared, no further angles reach the animator, so this
                // fixed value above 180 is the last one it receives.
                animator.SetFloat("beamAngle", 201f);
            } else {
                animator.SetFloat("beamAngle", lazerBeam.angle);
            }
        }
    }

    public override void ApplyAttack() {
        // Play sound
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/hero_laser_beam", true, true, 1f, false, true, 50f, false);
        // spawn bullet
        beamBullet = Instantiate(bulletPref) as GameObject;
        beamBullet.transform.parent = GameManager.instance.bulletsGroup;
        beamBullet.transform.localPosition = this.bulletSpawnPos.position;
        // Setting laze beam
        lazerBeam = beamBullet.GetComponent<HeroLazerBeam>();
        lazerBeam.spawnPos = this.bulletSpawnPos;
        lazerBeam.liveTime = this.applyTime;
        lazerBeam.prepareTime = this.beamPrepareTime;
        lazerBeam.direction = this.enemyMovement.direction;
        lazerBeam.length = this.sweepLength;

        base.ApplyAttack();
    }

    public override void StartAttack(GameObject target) {
        base.StartAttack(target);
        animator.SetBool("beam", false);
        Vector3 teleportTo = target.transform.position + Vector3.up*8;
        enemyMovement.Teleport(teleportTo,true);
        GameManager.instance.StartDelay(1f, delegate {
            animator.SetBool("beam", true);
        });
    }

    public override void EndAttack() {
        base.EndAttack();
        animator.SetBool("beam", false);
    }

    public override void PrepareEndAttack() {
        base.PrepareEndAttack();
        animator.SetBool("beam", false);
    }

    public override bool IsCanAttack(Vector3 targetPos) {
        if (!base.IsCanAttack(targetPos)) {
            return false;
        }
        // Refuses when the teleport spot would be within 5 units of the room top; e.g. with a room
        // 40 world units tall, a target at y 28 gives 36, which is not below 35, so no attack.
        return (targetPos + Vector3.up*8).y < Room.instance.roomData.height*Map.blockSize - 5;
    }

    public override void StopAttack() {
        base.StopAttack();
        animator.SetBool("beam", false);
        Destroy(beamBullet);
    }

    public override void OnDie() {
        StopAttack();
        base.OnDie();
    }
}
