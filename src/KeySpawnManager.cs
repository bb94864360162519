/*
 * Inspector-set key spawn counters; the component itself has no behavior.
 */
using UnityEngine;

public class KeySpawnManager : MonoBehaviour {
    public int spawnByEnemyCount;
    public int spawnByItemCount;
    public int spawnByHangerCount;

	void Start () {

	}

	void Update () {

	}

}
