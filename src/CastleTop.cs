/*
 * A tower top component that shows its CastleShot turret when activated at any level and hides it
 * on deactivation; hiding also hides the gun through CastleShot's OnDisable.
 */
using UnityEngine;
public class CastleTop : TowerComponent
{

    public CastleShot castleShot;
    // Use this for initialization
    public override void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    public virtual void Update()
    {
        base.Update();
    }
    public override void Active(TowerComponentLevel currentLevel)
    {
        base.Active(currentLevel);
        castleShot.gameObject.SetActive(true);
    }
    public override void Deactive()
    {
        base.Deactive();
        castleShot.gameObject.SetActive(false);
    }
}
