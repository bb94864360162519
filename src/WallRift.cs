/*
 * Interactive wall rift that spawns enemies through a SpawnDoor until the player seals it. Start
 * attaches it to the room's activities group, adds a map icon, and fills the spawn door's name
 * list, time range, count and limit from the config. It also picks a random first delay and, for
 * random spawners, one enemy name. If the rift was already interacted with, spawning is turned
 * off. Sealing disables the spawn door and reports to quests, listeners and the achievement, and a
 * looping sound plays while the seal interaction runs.
 */
using UnityEngine;

public class WallRift : InteractObject
{
    public SpawnDoor riftSpawnDoor;

    AudioSource interactSound;

    // Use this for initialization
    public override void Start()
    {
        transform.parent = Room.instance.activitiesGroup;
        GameManager.instance.CreateIconInMap(Room.instance.roomData, "Icon_WallRift", transform.position);

        base.Start();

        displayName = ConfigManager.GetGUIString("WallRift");

        interactTime = ConfigManager.activitiesConfig["WallRift"]["interactTime"].ToFloat();
        
        riftSpawnDoor.enemiesName = new string[ConfigManager.activitiesConfig["WallRift"]["enemiesName"].Count];

        riftSpawnDoor.enemiesName = ConfigManager.activitiesConfig["WallRift"]["enemiesName"].ToArrayString();
        // spawnTime needs at least two entries: index 0 is the minimum delay and index 1 the
        // maximum.
        riftSpawnDoor.spawnTime[0] = ConfigManager.activitiesConfig["WallRift"]["minTime"].ToFloat();
        riftSpawnDoor.spawnTime[1] = ConfigManager.activitiesConfig["WallRift"]["maxTime"].ToFloat();
        riftSpawnDoor.spawnNumber = ConfigManager.activitiesConfig["WallRift"]["spawnNumber"].ToFloat();
        riftSpawnDoor.spawnLimit = ConfigManager.activitiesConfig["WallRift"]["spawnLimit"].ToFloat();
        // This is the float overload, so the first spawn delay can be any value from min to max
        // inclusive.
        riftSpawnDoor.startSpawnTime = Random.Range(riftSpawnDoor.spawnTime[0], riftSpawnDoor.spawnTime[1]);

        if (riftSpawnDoor.isRandomSpawner)
        {
            // The int overload excludes the upper bound, so any index from 0 to Length - 1 can be
            // picked. An empty name list would throw on the index that follows.
            int randIndex = Random.Range(0, riftSpawnDoor.enemiesName.Length);
            riftSpawnDoor.enemyName = riftSpawnDoor.enemiesName[randIndex];
        }

        riftSpawnDoor.onEnemySpawn = onSpawnEnemy;

        // Keeps a rift already marked as interacted from spawning again.
        if (riftSpawnDoor.enabled && isInteracted)
        {
            riftSpawnDoor.enabled = false;
        }
    }

    public override void Update()
    {
        UpdateGuide();
        base.Update();
    }

    public override void OnInteractedObjerct(bool interact)
    {
        base.OnInteractedObjerct(interact);

        Debug.Log("Interacted " + name);

        riftSpawnDoor.enabled = false;

        QuestManager.instance.UpdateSideQuests(name, "activity", 1);
        QuestManager.instance.UpdateActionCollection(name, 1);
        
        if (EventManager.instance.onWallRiftSealed != null)
        {
            EventManager.instance.onWallRiftSealed(this);
        }

        if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("SealUpThe1stWallRift"))
        {
            AchievementManager.instance.UpdateAchievement("SealUpThe1stWallRift", 1);
        }
    }

    void onSpawnEnemy()
    {
        // Each spawn starts a new looping 3D sound with a 60-unit max distance.
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/rift_spawn", isLoop:true, maxDistance:60);
    }


    public override void OnStartInteract()
    {
        base.OnStartInteract();

		//Play sound
		interactSound = SoundManager.Play3dSound(gameObject, "Sounds/SFX/rift_seal", isLoop:true, maxDistance:60);
    }

    public override void OnStopInteract()
    {
        base.OnStopInteract();

        // Stops the looping source started in OnStartInteract and destroys its object. The check
        // covers a stop that arrives with no sound playing.
        if (interactSound != null)
        {
            interactSound.Stop();
            Destroy(interactSound.gameObject);
        }
    }

    void UpdateGuide()
    {
        // Asks the guide character to point at the rift while the player is within 5 units. This
        // is checked every frame.
        if (Vector3.Distance(transform.position, Character.instance.transform.position) < 5 && Buck.instance != null)
        {
            Buck.instance.ObjectGuide("WallRift", gameObject);
        }
    }
}
