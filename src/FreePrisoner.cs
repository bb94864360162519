/*
 * A cage activity that, when opened, frees one to three chess pawn toys as enemy objects. It
 * reports quest, collection and achievement progress, and records the count in the saved
 * inventory. After opening, Update removes all toys once a random timer runs out. It also removes
 * any single toy that comes within 5 units of a portal collider's centre. Removing a toy stops its
 * thinking and movement. After 0.5 s it places the fade-in particle on the toy and destroys the
 * toy 0.25 s later.
 */
using UnityEngine;
using System.Collections.Generic;

public class FreePrisoner : InteractObject
{
	public GameObject chessPawnPref;
	public GameObject circleGlowPref;
	/// <summary>
	/// Lower and upper bounds, in seconds, for the random lifetime of freed toys. It needs at least
	/// two entries.
	/// </summary>
	public float[] removeTimer;
	/// <summary>
	/// Counts down only after the cage is opened. The removal of all toys fires on the frame it
	/// crosses zero, so it happens at most once.
	/// </summary>
	float removeTime = 0;

	/// <summary>
	/// freeToys and toyAnimators are filled in step. Destroyed toys stay in the list as null
	/// entries, so indices stay valid for the delayed removal callbacks.
	/// </summary>
	List<GameObject> freeToys = new List<GameObject> ();
	List<Animator> toyAnimators = new List<Animator> ();

	GameObject particle_Fade_in;
	GameObject particle_Fade_out;

	public override void Start ()
	{
		transform.parent = Room.instance.activitiesGroup;

		GameManager.instance.CreateIconInMap (Room.instance.roomData, "Icon_FreePrisoner", transform.position);
		base.Start ();

		displayName = ConfigManager.GetGUIString ("FreePrisoner");
		interactTime = ConfigManager.activitiesConfig ["FreePrisoner"] ["interactTime"].ToFloat ();

		removeTime = Random.Range (removeTimer [0], removeTimer [1]);

		particle_Fade_in = ExtensionMethods.InstantiatePrefab (gameObject, Prefabs.instance.particle_Enemy_Teleport, true);
		particle_Fade_in.transform.parent = transform;
		particle_Fade_in.SetSortingOrder (GUIManager.SORTING_ORDER_BULLET);
		particle_Fade_in.SetActive (false);

		particle_Fade_out = ExtensionMethods.InstantiatePrefab (gameObject, Prefabs.instance.particle_Enemy_Teleport_to, true);
		particle_Fade_out.transform.parent = transform;
		particle_Fade_out.SetSortingOrder (GUIManager.SORTING_ORDER_BULLET);
		particle_Fade_out.SetActive (false);
	}

	public override void Update ()
	{
		UpdateGuide ();

		base.Update ();
		if (isInteracted)
		{
			if (removeTime > 0)
			{
				removeTime -= Time.deltaTime;
				if (removeTime <= 0)
				{
					for (int i = 0; i < freeToys.Count; i++)
					{
						RemoveToy(i);
					}
				}
			}

			for (int i = 0; i < freeToys.Count; i++)
			{
				if (freeToys[i] == null)
					continue;

				// Distance is measured to each portal collider's centre, which is its position
				// plus its offset. A toy already marked ignoreMovement by RemoveToy is skipped, so
				// it is not removed twice.
				for (int ii = 0; ii < Room.instance.roomData.doors.Count; ii++)
				{
					// The cast to BoxCollider2D is used to read the offset, so portals are
					// expected to carry a box collider. A portal with no Collider2D is skipped.
					BoxCollider2D objCollider = (BoxCollider2D)Room.instance.portals[ii].gameObject.GetComponent<Collider2D>();
					if (objCollider != null)
					{
						float dis = Vector3.Distance (freeToys[i].transform.position, objCollider.gameObject.transform.position + new Vector3(objCollider.offset.x, objCollider.offset.y, 0));

						if (dis < 5 && !freeToys[i].GetComponent<EnemyMovement>().ignoreMovement)
						{
							Debug.Log ("remove toy - " + dis);
							RemoveToy (i);
							break;
						}
					}
				}
			}
		}
	}

	public override void OnInteractedObjerct (bool interact)
	{
		base.OnInteractedObjerct (interact);

		SoundManager.Play3dSound (gameObject, "Sounds/SFX/cage_unlocked", false, true, 1, false, true, 50);

		Debug.Log ("Interacted " + name);

		// Random.Range with int arguments excludes the upper bound, so 1 to 3 toys are freed.
		int freeAmount = Random.Range (1, 4);

		QuestManager.instance.UpdateSideQuests ("FreePrisoner", "activities", 1);
		QuestManager.instance.UpdateSideQuests ("RescueToy", "toy", freeAmount);

		QuestManager.instance.UpdateActionCollection("toy", freeAmount);

		for (int i = 0; i < freeAmount; i++)
		{
			GameObject newToy = GameObject.Instantiate(chessPawnPref) as GameObject;
			newToy.transform.parent = transform;
			// Each toy spawns within half a unit left or right of the open label, and between 0.5
			// and 1.5 units above it.
			newToy.transform.position = openLabelPos.position
				+ Vector3.right * Random.Range(-0.5f, 0.5f)
				+ Vector3.up * Random.Range(1.5f, 0.5f);
			newToy.name = "ChessPawn";
				
			freeToys.Add (newToy);
			toyAnimators.Add (newToy.GetComponentInChildren<Animator> ());
			EnemyInstance enemyInstance = newToy.GetComponent<EnemyInstance> ();
			EnemyMovement enemyMovement = newToy.GetComponent<EnemyMovement> ();
			EnemyThinking enemyThinking = newToy.GetComponent<EnemyThinking> ();

			enemyMovement.isSpawner = true ;
			// This changes the ChessPawn speed entry in the shared enemies config, not a value
			// stored on this toy.
			ConfigManager.enemiesConfig ["ChessPawn"] ["speed"] = 10D;
			enemyMovement.jumpHigh = 5;
			enemyMovement.jumpingWalkerTime = 2;
			enemyMovement.stopWalkerTime = 0.1f;
		}

	// Records freeAmount under FreeToys in the construction inventory, then saves the player
	// inventory at once.
	ExtensionMethods.AddOrSetFloat (ConfigManager.InventoryPlayerConfig ["construction"], "FreeToys", freeAmount);
		ConfigManager.savePlayerInventory ();


		if (ConfigManager.achievementsData ["currentAchievements"].ContainsKey ("OpenFreePrisonerForThe1stTime"))
		{
			AchievementManager.instance.UpdateAchievement ("OpenFreePrisonerForThe1stTime", 1);
		}
	}

	void RemoveToy(int index)
	{
		if (freeToys [index] != null)
		{
			EnemyMovement movement = freeToys [index].GetComponent<EnemyMovement> ();
			EnemyThinking thinking = freeToys [index].GetComponent<EnemyThinking> ();

			thinking.seeRange = 0;
			thinking.target = null;
			movement.ignoreMovement = true;
			movement.SetVelocityX (0);

			// Copies the index for the callback, which runs 0.5 s later and looks up freeToys by
			// that index. Entries are never removed from the list, so the index still points at
			// the same toy.
			int aIndex = index;
			GameManager.instance.StartDelay (0.5f, delegate {
				particle_Fade_in.transform.position = freeToys [aIndex].transform.position;
				particle_Fade_in.SetActive (true);

				Destroy (freeToys [aIndex], 0.25f);
			});
		}
	}

	void UpdateGuide()
	{
		if (Vector3.Distance (transform.position, Character.instance.transform.position) < 5f
		    && Buck.instance != null)
		{
			Buck.instance.ObjectGuide ("FreePrisoner", gameObject);
		}
	}
}
