/*
 * A breakable haunted object that spawns enemies through its SpawnDoor while open and switches
 * between a before group and an after group. Start fills the SpawnDoor with a random enemy list
 * fitted to the room's level and size, and with timings from the activities config. It then
 * applies isClosed through SetStatus. SetKnockBack tints the renderers red briefly and creates the
 * health bar on first use. SetDie hides all hit boxes before OnDie stops spawning and shows the
 * after group.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class HauntedObject : MonoBehaviour
{		
	public string displayName;
	public LifeUnit objectLifeUnit;
	public SpawnDoor objectSpawnDoor;
	public Transform preObjGroup;
	public Transform aftObjGroup;

	float knockingBackTime = 0;
	public List<Renderer> renderers;
	protected Color defaultColor = Color.white;

	AudioSource encounterSound;

	public bool isClosed;

	public virtual void Start ()
	{
		renderers.AddRange (new List<Renderer> (GetComponentsInChildren<Renderer> ()));
		objectLifeUnit = GetComponent<LifeUnit> ();
		objectSpawnDoor = GetComponent<SpawnDoor> ();

		displayName = ConfigManager.GetGUIString (name);

		// The required level is the larger absolute room level along either axis, so levels (-3,
		// 2) give 3. The enemy list also receives the larger of width/3 and height/3.
		int requiredLvl = Mathf.Max (Mathf.Abs (Room.instance.roomData.xLevel),
		                             Mathf.Abs (Room.instance.roomData.yLevel));
		List<string> rdEnemyList = ConfigManager.instance.GetRandomEnemiesListOnRoom (Room.instance.roomData.name, requiredLvl, Mathf.Max(Room.instance.roomData.width/3, Room.instance.roomData.height/3), 10);
		objectSpawnDoor.enemiesName = new string[rdEnemyList.Count];
		objectSpawnDoor.enemiesName = rdEnemyList.ToArray();

		// spawnTime must already hold two entries. startSpawnTime is a random first delay between
		// the configured minimum and maximum.
		objectSpawnDoor.spawnTime [0] = ConfigManager.activitiesConfig [name] ["minTime"].ToFloat ();
		objectSpawnDoor.spawnTime [1] = ConfigManager.activitiesConfig [name] ["maxTime"].ToFloat ();
		objectSpawnDoor.spawnNumber = ConfigManager.activitiesConfig [name] ["spawnNumber"].ToFloat ();
		objectSpawnDoor.spawnLimit = ConfigManager.activitiesConfig [name] ["spawnLimit"].ToFloat ();
		objectSpawnDoor.startSpawnTime = Random.Range (objectSpawnDoor.spawnTime [0], objectSpawnDoor.spawnTime [1]);

		// A random spawner fixes one enemy name drawn from the list, so the list is expected to
		// hold at least one name.
		if (objectSpawnDoor.isRandomSpawner)
		{
			int enemyIndex = Random.Range (0, objectSpawnDoor.enemiesName.Length);
			objectSpawnDoor.enemyName = objectSpawnDoor.enemiesName [enemyIndex];
		}

		// Applies the inspector's isClosed, so spawning, the first hit box and both groups match
		// it from the start.
		SetStatus (isClosed);

		encounterSound = SoundManager.Play3dSound(gameObject, "Sounds/SFX/cabinet_01", true, true, 1, true, false, 60);
	}

	/// <summary>
	/// Closed means no spawning, the first hit box hidden and the after group shown; open is the
	/// reverse. Only hitBoxs[0] is toggled, and the LifeUnit is left as it is.
	/// </summary>
	public void SetStatus(bool isClosed)
	{
		this.isClosed = isClosed;
		objectSpawnDoor.enabled = !isClosed;
		objectLifeUnit.hitBoxs [0].gameObject.SetActive (!isClosed);
		aftObjGroup.gameObject.SetActive (isClosed);
		preObjGroup.gameObject.SetActive (!isClosed);
	}

	public virtual void Update ()
	{
		if (knockingBackTime > 0)
		{
			UpdateKnockBack ();
		}
		UpdateGuide ();
	}
		
	void UpdateKnockBack()
	{
		knockingBackTime -= Time.deltaTime;
		if (knockingBackTime > 0)
		{
			// The phase is floor(time / 0.2) mod 2. SetKnockBack starts the time at 0.2, so it
			// stays below 0.2 and the phase is 0. The renderers therefore stay red until the time
			// runs out, then return to defaultColor.
			Color color = Mathf.FloorToInt (knockingBackTime/0.2f) % 2 == 1 ? defaultColor : Color.red;
			foreach (Renderer renderer in renderers)
			{
				if (renderer == null)
					continue;
				renderer.material.color = color;
			}
		}
		else
		{
			foreach (Renderer renderer in renderers)
			{
				if (renderer == null)
					continue;
				renderer.material.color = defaultColor;
			}
		}
	}

	/// <summary>
	/// The health bar is created on the first hit and marked as a haunted object's bar. The second
	/// check then refreshes it, including right after it is created.
	/// </summary>
	void SetKnockBack() 
	{
		knockingBackTime = 0.2f;
		if (objectLifeUnit.healthBar == null)
		{
			objectLifeUnit.InitHealthBar ();
			objectLifeUnit.healthBar.isHuntedObject = true;
		}
		if (objectLifeUnit.healthBar != null)
		{
			objectLifeUnit.healthBar.UpdateHealth ();
		}
	}

	void SetDie()
	{
		foreach (HitBox hitbox in objectLifeUnit.hitBoxs)
		{
			hitbox.gameObject.SetActive(false);
		}

		OnDie ();
	}

	/// <summary>
	/// Stops and destroys the encounter sound started in Start, then plays the break sound. Unlike
	/// SetStatus, it also disables the LifeUnit, and it marks the object closed.
	/// </summary>
	public virtual void OnDie()
	{
		if (encounterSound != null)
		{
			encounterSound.Stop ();
			Destroy (encounterSound.gameObject);
		}
		SoundManager.Play3dSound (gameObject, "Sounds/SFX/cabinet_02", true, true, 1, false, true, 50);

		objectLifeUnit.enabled = false;
		objectSpawnDoor.enabled = false;
		preObjGroup.gameObject.SetActive (false);
		aftObjGroup.gameObject.SetActive (true);

		isClosed = true;
	}

	void UpdateGuide()
	{
		if (Vector3.Distance (transform.position, Character.instance.transform.position) < 5f
		    && Buck.instance != null)
		{
			Buck.instance.ObjectGuide ("HauntedObject", gameObject);
		}
	}
}
