/*
 * A tower top component that starts its vertical fire column on activation and resets it on
 * deactivation, skipping the reset when no fire is assigned.
 */
using UnityEngine;

public class InfernoTop : TowerComponent {
    public colliderScaleVertical fire;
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
        fire.Play();
    }
    public override void Deactive()
    {
        base.Deactive();
        if (fire != null)
        {
            fire.Reset();
        }
    }
}
