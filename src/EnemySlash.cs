using UnityEngine;

/// <summary>
/// Sits on an enemy's attack trigger; EnemyAttacking marks the span of each attack.
/// </summary>
public class EnemySlash : MonoBehaviour {
	public bool isAttacking;
}
