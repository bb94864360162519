/*
 * Spawns a named enemy on a random timer, either at a fixed transform or at a random spot near the
 * top of the start room. Each frame, Update removes destroyed enemies from its list, applies one
 * of two caps and counts down. When the countdown ends it calls SpawnEnemy. SpawnEnemy creates the
 * enemy through Room, may assign it a random level type from config, and sets its movement and
 * skill flags.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class EnemySpawner : MonoBehaviour
{
    public string enemyName;
    public Transform spawnPos;
    protected float attackTime;
    public float[] spawnTime;
    public string[] spawnSound;
    public delegate void OnEnemySpawn();
    public OnEnemySpawn onEnemySpawn;
    public bool useLimit = false;
    private int spawnedCount = 0;
    public int enemyLevel = -1;

    private List<GameObject> spawnedList = new List<GameObject>();
    private int limitNumber = 5;

    public virtual void Start()
    {
        // spawnTime needs at least two entries: the minimum and maximum seconds between spawns.
        attackTime = Random.Range(spawnTime[0], spawnTime[1]);
    }

    private void UpdateSpawnedList()
    {
        // The index advances only when nothing is removed, so consecutive destroyed entries are
        // all removed. Destroyed Unity objects compare equal to null.
        for (int i = 0; i < spawnedList.Count; )
        {
            if (spawnedList[i] == null)
                spawnedList.RemoveAt(i);
            else
                i++;
        }
    }

    public virtual void Update()
    {
        UpdateSpawnedList();

        // With useLimit, the cap is ten spawns over the spawner's life, whether or not they die.
        // Otherwise at most limitNumber (5) may be alive at once, and spawning resumes when one is
        // destroyed.
        if (useLimit)
        {
            if (spawnedCount >= 10)
                return;
        }
        else
        {
            if (spawnedList.Count >= limitNumber)
                return;
        }

        attackTime -= Time.deltaTime;
        if (attackTime < 0f)
        {
            Vector3 pos = Vector3.zero;
            if (spawnPos != null)
            {
                pos = spawnPos.position;
            }
            else
            {
                // Without spawnPos, x is random across the start room's width in world units,
                // inset 2 from each side, and y is 2 below its top. For example, width 10 and
                // blockSize 2 give x in [2, 18].
                pos.x = Random.Range(2f, (float)Map.instance.startRoom.width * Map.blockSize - 2f);
                pos.y = Map.instance.startRoom.height * Map.blockSize - 2f;
            }
            // Adds up to one unit of horizontal jitter to either kind of position.
            pos.x += Random.Range(-1f, 1f);
            spawnedList.Add(SpawnEnemy(enemyName, pos));
            spawnedCount++;
            attackTime = Random.Range(spawnTime[0], spawnTime[1]);
        }
    }

    public GameObject SpawnEnemy(string enemyName, Vector3 position)
    {
        if (onEnemySpawn != null)
        {
            onEnemySpawn();
        }

        if (spawnSound.Length > 0)
        {
            SoundManager.Play3dSound(gameObject, spawnSound, true, true, 1f, false, true, 50f, false);
        }

        GameObject enemy = Room.instance.SpawnEnemy(enemyName, position);

        EnemyInstance instance = enemy.GetComponent<EnemyInstance>();
        if (enemyLevel > 0)
        {
            JsonData config = ConfigManager.GetEnemyConfig(this.enemyName);
            // An enemyLevel past the end of enemyLevelsConfig falls back to the last entry. A
            // random index from 0 to Count-1 picks the level type string.
            JsonData levels = ConfigManager.enemyLevelsConfig[enemyLevel < ConfigManager.enemyLevelsConfig.Count ? enemyLevel : ConfigManager.enemyLevelsConfig.Count - 1];
            string levelType = (string)levels[(int)Random.Range(0, levels.Count)];
            instance.levelTypeName = levelType;
            instance.level = enemyLevel;
        }

        EnemyMovement movement = enemy.GetComponent<EnemyMovement>();
        movement.isSpawner = true;
        // Integer Random.Range excludes its maximum, so 0 and 1 are equally likely, picking left
        // or right.
        if (Random.Range(0, 2) == 0)
            movement.direction = -1;
        else
            movement.direction = 1;

        EnemySkill skill = enemy.GetComponent<EnemySkill>();
        if (skill != null)
            skill.keepParentLevel = true;

        return enemy;
    }
}
