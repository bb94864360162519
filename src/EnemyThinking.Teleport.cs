using UnityEngine;

public partial class EnemyThinking {
    /// <summary>
    /// Picks a random point on top of the collider. It fits when it lies within the teleport range
    /// and the point half a unit above it is not inside a flatform.
    /// </summary>
    bool CheckTeleportableToCollider(BoxCollider2D collider, out Vector3 pos) {
        pos = new Vector3(Random.Range(enemyMovement.GetLeftX(collider), enemyMovement.GetRightX(collider)), enemyMovement.GetTopY(collider), 0);
        return Vector3.Distance(transform.position, pos) < enemyMovement.teleportRangeMax && Physics2D.OverlapPoint(pos + Vector3.up * 0.5f, 1 << flatformLayer) == null;
    }
}
