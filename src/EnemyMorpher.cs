/*
 * Replaces this enemy with a new instance of another prefab placed at a set point and carrying
 * over its current health, then destroys this enemy.
 */
using UnityEngine;

public class EnemyMorpher : EnemySkill {
    public Transform spawnPosTransform;
    public GameObject otherEnemyPref;
    // Use this for initialization
    protected override void Start() {
        base.Start();

    }

    // Update is called once per frame
    void Update() {

    }
    public override void Use() {
        GameObject enemy = GameObject.Instantiate(otherEnemyPref);
        enemy.transform.position = spawnPosTransform.position;
        // Removes the "(Clone)" suffix Unity adds, so the new enemy's name matches its prefab's.
        enemy.name = enemy.name.Replace("(Clone)", string.Empty);
        enemy.GetComponent<LifeUnit>().SetHealth(lifeUnit.health);

        GameObject.Destroy(gameObject);
    }
}
