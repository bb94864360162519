/*
 * Below y = -2, deactivates this object and adds it to the mother's falledEnemies list.
 */
using UnityEngine;

public class EnemyOfMother : MonoBehaviour {
    public TheMother2 mother;
	void Start () {
	
	}
	
	void Update () {
        if (transform.position.y < -2f) {
            gameObject.SetActive(false);
            mother.falledEnemies.Add(gameObject);
        }
	}
}
