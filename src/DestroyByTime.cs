using UnityEngine;

public class DestroyByTime : MonoBehaviour {
	public float lifeTime;
	// Use this for initialization
	public virtual void Start () {
	
	}
	
	// Update is called once per frame
	public virtual void  Update () {
		// OnDestroyObject runs once, when lifeTime first drops below zero; it does nothing unless
		// overridden.
		if (lifeTime > 0) {
			lifeTime -= Time.deltaTime;
			if (lifeTime < 0)
				OnDestroyObject ();
		}
	}



	public virtual void OnDestroyObject() {
	}
}
