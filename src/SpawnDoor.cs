/*
 * An enemy spawner that keeps up to spawnNumber of its own enemies alive at once. It spawns one
 * each time a random timer drawn from spawnTime runs out. Update first prunes destroyed enemies
 * from its list, counting each one in killedNumber. It then runs the timer divided by
 * cooldownRate, which lets CastleBlock's skill speed it up. Each spawn gets a random walking
 * direction and is passed to OnEnemySpawned, and the enemy name and spawn point may be redrawn for
 * the next one. spawnLimit caps total spawns, and 0 means no cap.
 */
using UnityEngine;
using System.Collections.Generic;
public class SpawnDoor : EnemySpawner
{

    public string[] enemiesName;
    public float spawnNumber;
    public float spawnLimit;
    public bool isRandomSpawner;
    public bool isRandomPosition;

    public Transform positionGroup;
    public float SPAWN_RANGE;
    public bool staticSortingOrder;
    public int killedNumber;
    public float startSpawnTime;
    private int spawnCount;
    public System.Action<GameObject> OnEnemySpawned;
    public float cooldownRate = 1;
    private List<GameObject> list = new List<GameObject>();

    private float nextSpawn = 1;
    bool isActive = true;
    public override void Start()
    {
        base.Start();
        // The first spawn waits a random time in the spawnTime range, as every later spawn does.
        startSpawnTime = Random.Range(spawnTime[0], spawnTime[1]);
        if (isRandomSpawner)
        {
            // The integer Random.Range excludes its upper bound, so any index of enemiesName can
            // come out.
            int rnd = Random.Range(0, enemiesName.Length);
            enemyName = enemiesName[rnd];
        }
        if (isRandomPosition)
        {
            spawnPos = positionGroup.GetChild(Random.Range(0, positionGroup.childCount));
        }
    }

    // Update is called once per frame
    public override void Update()
    {
        if (isActive)
        {
            {
                // i advances only when nothing is removed, so the element shifted into slot i is
                // checked too. Unity's == null is true for destroyed objects, so any destroyed
                // enemy counts as killed here.
                for (int i = 0; i < list.Count;)
                {
                    if (list[i] == null)
                    {
                        list.RemoveAt(i);
                        killedNumber++;
                    }
                    else
                    {
                        i++;
                    }
                }

                if (list.Count < spawnNumber)
                {
                    // spawnCount counts every spawn ever made, while list holds only live ones.
                    // With spawnLimit 3, spawning stops after the third enemy even if all three
                    // have died.
                    if (spawnCount < spawnLimit || spawnLimit == 0)
                    {
                        // The timer runs only while the door is below spawnNumber and under the
                        // limit, so a full door keeps its remaining time.
                        startSpawnTime -= Time.deltaTime / cooldownRate;
                        if (startSpawnTime < 0)
                        {
                            Vector3 v = Vector3.zero;
                            v = spawnPos.position;

                            // The spawn point is offset at random by up to SPAWN_RANGE/2
                            // vertically and SPAWN_RANGE horizontally around spawnPos.
                            GameObject enemy = SpawnEnemy(enemyName, v + Vector3.up * Random.Range(-SPAWN_RANGE / 2, SPAWN_RANGE / 2) + Vector3.right * Random.Range(-SPAWN_RANGE, SPAWN_RANGE));
                            spawnCount++;
                            EnemyMovement em = enemy.GetComponent<EnemyMovement>();
                            // The integer Random.Range(0, 2) returns 0 or 1, so each direction has
                            // equal odds.
                            if (Random.Range(0, 2) == 0)
                            {
                                em.direction = 1;
                            }
                            else
                            {
                                em.direction = -1;
                            }
                            list.Add(enemy);
                            if (OnEnemySpawned != null) OnEnemySpawned(enemy);
                            // The wait, name and position are redrawn after the spawn, so they
                            // apply to the next enemy.
                            startSpawnTime = Random.Range(spawnTime[0], spawnTime[1]);
                            if (isRandomSpawner)
                            {
                                int rnd = Random.Range(0, enemiesName.Length);
                                enemyName = enemiesName[rnd];
                            }
                            if (isRandomPosition)
                            {
                                spawnPos = positionGroup.GetChild(Random.Range(0, positionGroup.childCount));
                            }
                            if (staticSortingOrder)
                            {
                                enemy.GetComponent<EnemyInstance>().sortingOrder = -5;
                            }
                        }
                    }
                }
            }
        }
    }
}
