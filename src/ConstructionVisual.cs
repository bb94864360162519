/*
 * Shows which constructions are built and which one is under construction by activating
 * GameObjects held in per-type arrays. Awake stores the singleton and builds two lists in the same
 * order as ConstructionNames, so one index selects both the built and building arrays for a name.
 * Refresh hides everything, then reads the player's "construction" config and calls SetStatus for
 * production and defensive entries. Update keeps a floating progress bar on the current building
 * visual while ConstructionManager reports a building id.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class ConstructionVisual : MonoBehaviour {

    public GameObject[] Workshop;
    public GameObject[] Garrison;
    public GameObject[] NutStorage;
    public GameObject[] JunkStorage;
    public GameObject[] BrickTower;
    public GameObject[] BoardUp;
    public GameObject[] BoardUpUnfixed;
    public GameObject[] BedWall;
    public GameObject[] FloorBarricade;
    public GameObject[] ChairBulwark;
    public GameObject[] WindowFence;
    public GameObject[] ReinforcedDoor;

    public GameObject[] Workshop_Building;
    public GameObject[] Garrison_Building;
    public GameObject[] NutStorage_Building;
    public GameObject[] JunkStorage_Building;
    public GameObject[] BrickTower_Building;
    public GameObject[] BoardUp_Building;
    public GameObject[] BedWall_Building;
    public GameObject[] FloorBarricade_Building;
    public GameObject[] ChairBulwark_Building;
    public GameObject[] WindowFence_Building;
    public GameObject[] ReinforcedDoor_Building;

    /// <summary>
    /// The order here must match both lists built in Awake, since SetStatus indexes them by this
    /// position.
    /// </summary>
    public List<string> ConstructionNames = new List<string>() {
        "Workshop",
        "Garrison",
        "NutStorage",
        "JunkStorage",
        "BrickTower",
        "BoardUp",
        "BedWall",
        "FloorBarricade",
        "ChairBulwark",
		"WindowFence",
		"ReinforcedDoor"
    };
    public List<GameObject[]> ConstructionBuilt;
    public List<GameObject[]> ConstructionBuilding;

    public static ConstructionVisual instance;

    void Awake() {
        instance = this;

        ConstructionBuilt = new List<GameObject[]>() {
            Workshop,
            Garrison,
            NutStorage,
            JunkStorage,
            BrickTower,
            BoardUp,
            BedWall,
            FloorBarricade,
            ChairBulwark,
			WindowFence,
            ReinforcedDoor
        };

        ConstructionBuilding = new List<GameObject[]>() {
            Workshop_Building,
            Garrison_Building,
            NutStorage_Building,
            JunkStorage_Building,
            BrickTower_Building,
            BoardUp_Building,
            BedWall_Building,
            FloorBarricade_Building,
            ChairBulwark_Building,
			WindowFence_Building,
            ReinforcedDoor_Building
        };
    }

    public GameObject currentBuildingVisual;

    /// <summary>
    /// status below zero hides the built object, zero marks it under construction, and above zero
    /// marks it built. conName must be in ConstructionNames, because an unknown name gives index
    /// -1.
    /// </summary>
    public void SetStatus(string conName, int variation, int status) {
        int i = ConstructionNames.IndexOf(conName);
        // A variation beyond the built array returns before the building visual is touched.
        if (variation >= ConstructionBuilt[i].Length) return;
        if (variation >= 0) {
            if (status >= 0) {
                // For index 4 onward (BrickTower and later), status 0 hides the built object; the
                // first four keep it shown. For example, SetStatus("Garrison",1,0) shows
                // Garrison[1], while SetStatus("BrickTower",1,0) hides BrickTower[1].
                if (i >= 4 && status == 0) ConstructionBuilt[i][variation].gameObject.SetActive(false);
                else ConstructionBuilt[i][variation].gameObject.SetActive(true);
            } else {
                ConstructionBuilt[i][variation].gameObject.SetActive(false);
            }
        }

        // The variation is clamped into the building array, so 5 with three entries becomes 2, and
        // -1 becomes 0.
        if (variation > ConstructionBuilding[i].Length - 1) variation = ConstructionBuilding[i].Length - 1;
        if (variation < 0) variation = 0;
        if (status == 0) {
            ConstructionBuilding[i][variation].gameObject.SetActive(true);
            // Remembered so Update can attach the progress bar to this object.
            currentBuildingVisual = ConstructionBuilding[i][variation];
        } else {
            ConstructionBuilding[i][variation].gameObject.SetActive(false);
        }
    }

    public void Clear() {
        for (int i = 0; i < ConstructionBuilding.Count; i++) {
            for (int j = 0; j < ConstructionBuilding[i].Length; j++) {
                ConstructionBuilding[i][j].SetActive(false);
            }
        }
        for (int i = 0; i < ConstructionBuilt.Count; i++) {
            for (int j = 0; j < ConstructionBuilt[i].Length; j++) {
                ConstructionBuilt[i][j].SetActive(false);
            }
        }
        currentBuildingVisual = null;
    }

    public void Refresh() {
        Clear();

        JsonData construction = ConfigManager.InventoryPlayerConfig["construction"];

        JsonData productionConstruction = construction["Production"];
        JsonData defensiveConstruction = construction["Defensive"];
        string currentConstructingName = construction["CurrentBuildingId"].ToString();

        for (int i = 0; i < productionConstruction.Count; i++) {
            string name = productionConstruction.GetKeyByIndex(i);
            // A negative Level is shown only if the entry is being built. In that case, SetStatus
            // skips the built object and uses building index 0.
            int variation = productionConstruction[i]["Level"].ToInt();
            if (name == currentConstructingName) {
                SetStatus(name, variation, 0);
            } else if (variation >= 0) {
                SetStatus(name, variation, 1);
            }
        }

        for (int i = 0; i < defensiveConstruction.Count; i++) {
            string name = defensiveConstruction.GetKeyByIndex(i);
            int count = defensiveConstruction[i]["Count"].ToInt();
            if (count > 0) {
                // Each of the Count copies is shown at indices 0 to Count-1. A copy being built
                // uses the next index; for example, a count of 2 calls SetStatus(name,2,0).
                for (int j = 0; j < count; j++) {
                    SetStatus(name, j, 1);
                }
            }
            if (name == currentConstructingName) {
                SetStatus(name, count, 0);
            }
        }
    }

	void Start () {
	
	}
	
	void Update () {
        if(!string.IsNullOrEmpty(ConstructionManager.CurrentBuildingId) && currentBuildingVisual != null) {
            // The bar is created once under the health bar group and reused.
            if(progBar == null) {
                progBar = AttachProgBar();
            }
            progBar.gameObject.SetActive(true);
            // The target and progress are reassigned every frame, so the bar follows whichever
            // visual is current.
            progBar.targetBox = currentBuildingVisual.GetComponent<BoxCollider2D>();
            progBar.progress = ConstructionManager.CurrentBuildingProgress;
        } else if(progBar != null && progBar.gameObject.activeSelf) {
            progBar.gameObject.SetActive(false);
        }
	}
    private FloatProgressBar progBar;
    public FloatProgressBar AttachProgBar() {
        var obj = GameManager.instance.healthBarGroup.gameObject.InstantiatePrefab<FloatProgressBar>(Resources.Load("Prefabs/FloatProgressBar") as GameObject,true,true);
        return obj;
    }
    void OnDisable() {
        if(progBar != null) {
            Destroy(progBar.gameObject);
        }
    }
}
