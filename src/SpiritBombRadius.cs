/*
 * Arms the linked bomb with a one-second fuse when a character-layer collider enters this trigger.
 */
using UnityEngine;

public class SpiritBombRadius : MonoBehaviour {
    public SpiritBomb spiritBomb;
	void Start () {
	}
	
	void Update () {
	}

    void OnTriggerEnter2D(Collider2D collider) {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Character")) {
            spiritBomb.ActiveBomb(1f);
        }
    }
}
