using System;
using UnityEngine;

public class ChessSpawner : MonoBehaviour
{

	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnTriggerEnter2D(Collider2D collder2D)
    {
        // Only colliders carrying a DamageTrigger set off the trap.
        DamageTrigger trigger = collder2D.GetComponent<DamageTrigger>();
        if (trigger != null)
        {
            //char hit the trap, push EnemyMovemnet
            EnemyMovement enemyMove=GetComponent<EnemyMovement>();
            enemyMove.SetMoveForward();
            // Jump strength is random between 5 and 10.
            enemyMove.SetJump(UnityEngine.Random.Range(5f, 10f));
        }
    }
}
