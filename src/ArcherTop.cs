/*
 * Manages an archer top piece: activation shows or hides the archer SpawnDoor, and each archer it
 * spawns is added to the FollowFlatform's followObjects. The FollowFlatform is enabled only from
 * FallDown until EndFallDown.
 */
using UnityEngine;

public class ArcherTop : TowerComponent {
    public SpawnDoor archerSpawner;
    public FollowFlatform followFlatform;
    // Use this for initialization
    public override void Start()
    {
         base.Start();
        // Plain assignment replaces any earlier OnEnemySpawned handler instead of adding to it.
        archerSpawner.OnEnemySpawned = OnSpawnedArcher;
    }

    void OnSpawnedArcher(GameObject archerObj)
    {
        followFlatform.followObjects.Add(archerObj);
    }

    // Update is called once per frame
    public virtual void Update() {
        base.Update();

	}

    public override void Active(TowerComponentLevel currentLevel)
    {
        base.Active(currentLevel);
        archerSpawner.gameObject.SetActive(true);
    }

    public override void Deactive()
    {
        base.Deactive();
        archerSpawner.gameObject.SetActive(false);
    }

    public override void FallDown()
    {
        base.FallDown();
        followFlatform.enabled = true;
    }

    public override void EndFallDown()
    {
        base.EndFallDown();
        followFlatform.enabled = false;
    }

}
