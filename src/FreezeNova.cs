/*
 * Grows its circle trigger from radius 0 at 45 units per second, freezing each non-boss enemy on
 * the Enemy or EnemyFree layer that it touches. Once the radius reaches 50, after about 1.1
 * seconds, it freezes every active non-boss enemy in the room and destroys itself, which lets
 * Freeze begin its cancel and upkeep checks.
 */
using UnityEngine;

public class FreezeNova : MonoBehaviour
{
    CircleCollider2D circleCollider;
    private float speed = 45f;
	// Use this for initialization
	void Start () {
	    // The cast throws if this object's Collider2D is not a CircleCollider2D.
	    circleCollider = (CircleCollider2D) GetComponent<Collider2D>();
	    circleCollider.radius = 0;
	}

    void Update()
    {
        if (circleCollider.radius < 50)
        {
            circleCollider.radius += Time.deltaTime * speed;
        }else{
            FreezeEnemies(true);
            Destroy(gameObject);
        }	    
    }

    public void FreezeEnemies(bool isFreeze)
    {
        for (int i = 0; i < Room.instance.enemiesGroup.childCount; i++)
        {
            if (Room.instance.enemiesGroup.GetChild(i).gameObject.activeInHierarchy == false)
            {
                continue;
            }
            var enemieInstance = Room.instance.enemiesGroup.GetChild(i).GetComponent<EnemyInstance>();
            if (enemieInstance != null && !enemieInstance.isBoss)
            {
                enemieInstance.SetFreeze(isFreeze);
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Enemy") || collider.gameObject.layer == LayerMask.NameToLayer("EnemyFree"))
        {
            Debug.Log(collider.gameObject.name);
            var enemyInstance = collider.GetComponent<EnemyInstance>();
            if (enemyInstance != null && !enemyInstance.isBoss)
            {
                enemyInstance.SetFreeze(true);
            }    
        }
    }

    void OnDestroy()
    {
            
    }
}
