/*
 * Use raises Character.instance.shielding, spawns the shield object one unit above the character
 * and five units along negative z, and schedules its destruction after the configured duration.
 * Until then Update pins it to that spot on the character, or destroys it if the character is
 * gone.
 */
using UnityEngine;

public class Shield : ThrowWeapon {
    bool isPressing = false;
    bool isEnd = false;
    private float duration;

    public Shield()
    {

    }
	// Use this for initialization
	public override void Start () {
	    type = OffhandEnum.Shield;
	    base.Start();
	    isSingleBullet = true;
	    duration = ConfigManager.equipmentsConfig["offhand"]["items"]["Shield"]["duration"].ToFloat();
	}

	

	
    public override void Use(Transform target)
    {
        if (!IsCanAttack())
        {
            return;
        }
        base.Use(target);
        Character.instance.shielding = true;
        so = (GameObject)Instantiate(bulletPref);
        so.transform.parent = GameManager.instance.bulletsGroup;
        so.transform.position = character.transform.position + Vector3.up + Vector3.back * 5;
        var shieldBullet = so.GetComponent<ShieldBullet>();
        // After the timed destroy, so compares equal to null and Update stops moving it.
        Destroy((GameObject)so, duration);
    }

    public override void Update()
    {
        base.Update();

        if (so != null)
        {
            if(Character.instance != null){
                so.transform.position = Character.instance.transform.position + Vector3.up + Vector3.back * 5;
            }else{
                Destroy(so);                
            }
        }
    }

    /// <summary>
    /// Returning from pause clears isPressing.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if(pause == false){
            isPressing = false;
        }
    }
}
