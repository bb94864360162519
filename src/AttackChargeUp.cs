using UnityEngine;

public class AttackChargeUp :MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    /// <summary>
    /// Base does nothing; subclasses supply the charge effect.
    /// </summary>
    public virtual void startCharging(float duration)
    {
    }
    public virtual  void resetCharging()
    {
        
    }
}
