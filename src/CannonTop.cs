/*
 * Enables the CannonGunTop's GameObject when this tower component is activated and disables it on
 * deactivation, after the base TowerComponent handling each time.
 */
using UnityEngine;

public class CannonTop : TowerComponent {
    public CannonGunTop gun;
    // Use this for initialization
    public override void Start()
    {
        base.Start();
        
   
   
    }

	// Update is called once per frame
	public virtual void Update () {
        base.Update();
	}

    public override void Active(TowerComponentLevel currentLevel)
    {
        base.Active(currentLevel);
        gun.gameObject.SetActive(true);
    }

    public override void Deactive()
    {
        base.Deactive();
        gun.gameObject.SetActive(false);
    }
   
}
