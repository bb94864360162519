/*
 * Throws one KunaiBullet from the ThrowHandPos child of the character's weapon group in the
 * direction of startAttackDirection, playing the kunai sound and giving its damage trigger the
 * thrower's team.
 */
using UnityEngine;




public class Kunai : ThrowWeapon
{
    public float angle;
    private Transform charHand;
    private int bulletCount = 3;

    // Use this for initialization
    public override void Start()
    {
        type = OffhandEnum.Kunai;
        base.Start();
        charHand = character.weaponGroup.transform.FindChild("ThrowHandPos");
    }

    /// <summary>
    /// Picks the attack timing ratio from the current clip name: 1.2 while jumping, 1.4 while
    /// running, 0.2 otherwise; a name containing both words uses the jump value.
    /// </summary>
    protected override void UpdateTimeScaleDelayStart(string clipName)
    {
        if (clipName.Contains("jump"))
        {
            startAttackTimeRatio = 1.2f;
        }else if (clipName.Contains("run"))
        {
            startAttackTimeRatio = 1.4f;
        }else{
            startAttackTimeRatio = 0.2f;
        }
    }

    public override void Use(Transform target)
    {
        if (!IsCanAttack())
        {
            return;
        }
        base.Use(target);
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/kunai", true, true, 1f, false, true, 60f, false);

        int dir = startAttackDirection;
        var obj = (GameObject)Instantiate(bulletPref);
        obj.transform.parent = GameManager.instance.bulletsGroup;
        obj.transform.position = charHand.position;

        var bullet = obj.GetComponent<KunaiBullet>();
        // Set right after Instantiate, before the bullet's Start runs and reads it to launch.
        bullet.direction = dir;

        var damageTrigger = obj.GetComponent<DamageTrigger>();
        UpdateBulletDamageTrigger(damageTrigger);

        damageTrigger.teamId = lifeUnit.teamId;
    }
}
