/*
 * Holds a damage multiplier that TheAlbum applies to its spawned attacks.
 */
using UnityEngine;

public class DamageScaler : MonoBehaviour {
    
    public float damageRate=1;
	void Awake() {

	}
}
