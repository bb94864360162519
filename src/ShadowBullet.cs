using UnityEngine;

public class ShadowBullet : MonoBehaviour {

    public float lifeTime = 10f;
	// Use this for initialization
	void Start () {
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/spell_shadow",false);
	}
	
	// Update is called once per frame
	void Update () {
	
        // The clone dies exactly once, at the frame lifeTime crosses 0. After that, lifeTime stays
        // at or below 0, so this branch never runs again.
        if(lifeTime > 0){
            lifeTime -= Time.deltaTime;
            if(lifeTime <= 0){
                GetComponent<LifeUnit>().Die();
                SoundManager.Play3dSound(gameObject, "Sounds/SFX/spell_shadow_remove");
            }
        }
	}
}
