using UnityEngine;
/// <summary>
/// Holds spawn settings and a spawned count only; it has no behaviour.
/// </summary>
public class EnemySpawnerObject : MonoBehaviour {
	public string[] names;
	public EnemyMovementEnum movement;
	public EnemyAttackingEnum attacking;
	public int spawned;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
