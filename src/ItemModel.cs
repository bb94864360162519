/*
 * Drives an item preview of the character. Awake registers the static instance and deactivates the
 * object. FocusOnObject picks a camera point and framing for an equipment slot, switches every
 * character material to the preview shader and greys those not named for the slot. Update eases
 * the camera container toward that point, and mouse drags rotate it. OnEnable and OnDisable toggle
 * the animator's previewItem flag, and OnDisable also puts back the shaders saved by
 * FocusOnObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemModel : MonoBehaviour {

    public Shader unpreviewingShader;
    public Camera cam;

    /// <summary>
    /// Set in Awake, so the last ItemModel to wake is the one reachable here.
    /// </summary>
    public static ItemModel instance;
    public GameObject itemCamContainer;

    public Animator charAnimator;
	
	string focusType;
	/// <summary>
	/// Original shaders keyed by material name, filled the first time FocusOnObject meets each
	/// name.
	/// </summary>
	Dictionary<string, Shader> currentShaders = new Dictionary<string, Shader>();
	Dictionary<string, string> elementsNames = new Dictionary<string, string>();
	
	public GameObject FocusedObject;

    public void onMouseDrag(Vector2 delta)  {
        // Horizontal drag turns the camera container about its own Y axis, one degree per unit of
        // delta.x.
        itemCamContainer.transform.Rotate(0, delta.x, 0);
    }

	void Awake () {
        instance = this;
        gameObject.SetActive(false);
    }
	
	// Use this for initialization
	void Start () {
	}

    void OnEnable () {
        charAnimator.SetBool("previewItem", true);
    }

    void OnDisable () {
        // A null focusType means FocusOnObject never ran, so there are no saved shaders to put
        // back.
        if (charAnimator == null || focusType == null)
            return ;
        foreach (var renderer in charAnimator.GetComponentsInChildren<SkinnedMeshRenderer>()) {
		foreach (var mat in renderer.materials) {
			var matName = mat.name;
			mat.shader = currentShaders[matName];
		}
        }
        
        charAnimator.SetBool("previewItem", false);
    }

	// Update is called once per frame
	void Update () {

		if (FocusedObject != null) {
            // Moves a fixed share of the remaining distance each frame. At 60 fps the share is
            // about 7/60, or 0.117, which gives a fast start and a slow settle.
            itemCamContainer.transform.position = Vector3.Lerp(itemCamContainer.transform.position, FocusedObject.transform.position, RealTime.deltaTime * 7f);
		}
	}

	public void FocusOnObject (string type) {
		
        FocusedObject = null;

        // Both held objects are hidden first, and only the weapon or offhand case shows its own
        // again.
        Character.instance.weaponObj.SetActive(false);
        Character.instance.offhandObj.SetActive(false);

        // Defaults are applied before the switch so each case sets only what differs. "cloak"
        // keeps size 1 with no vertical offset, and an unknown type frames the armour point at
        // size 1.2 without the armour offset.
        cam.orthographicSize = 1f;
        cam.transform.localPosition = new Vector3(0, 0, -2f);
        switch (type) {
            case "weapon":
                FocusedObject = Character.instance.CameraPoint_Weapon;
                Character.instance.weaponObj.SetActive(true);
                cam.orthographicSize = 1.5f;
                break;
            case "gloves":
                FocusedObject = Character.instance.CameraPoint_Gloves;
                cam.transform.localPosition = new Vector3(0, 0.12f, -2f);
                cam.orthographicSize = 0.8f;
                break;	
			case "armor":
                FocusedObject = Character.instance.CameraPoint_Armor;
                cam.transform.localPosition = new Vector3(0, -0.25f, -2f);
                cam.orthographicSize = 1.2f;
                break;
			case "helmet":
                FocusedObject = Character.instance.CameraPoint_Helmet;
                cam.transform.localPosition = new Vector3(0, -0.2f, -2f);
                break;
			case "offhand":
                FocusedObject = Character.instance.CameraPoint_Offhand;
                Character.instance.offhandObj.SetActive(true);
                cam.transform.localPosition = new Vector3(0, -0.12f, -2f);
                cam.orthographicSize = 0.9f;
                break;
			case "cloak":
                FocusedObject = Character.instance.CameraPoint_Cloak;
                break;
			case "boots":
				FocusedObject = Character.instance.CameraPoint_Boots;
                cam.transform.localPosition = new Vector3(0, 0.25f, -2f);
                break;
            default:
                FocusedObject = Character.instance.CameraPoint_Armor;
                cam.orthographicSize = 1.2f;
                break;
		}

		// A non-null focusType is what lets OnDisable restore the saved shaders.
		focusType = type;

        var animRenderers = charAnimator.GetComponentsInChildren<SkinnedMeshRenderer>();
        
        foreach (var renderer in animRenderers) {
            foreach (var mat in renderer.materials) {
                var matName = mat.name;
                // Saves each material's shader once, before replacing it. Every material gets the
                // preview shader; only the material named for this type in elementsNames keeps its
                // colour, and all others are greyed.
                if (!currentShaders.ContainsKey(matName))
                    currentShaders[matName] = mat.shader;
                mat.shader = unpreviewingShader;
                if (!ConfigManager.elementsNames.ContainsKey(type) || ConfigManager.elementsNames[type] != matName) {
                    mat.color = new Color(0.3f, 0.3f, 0.3f, 0.3f);
                }
            }
        }
    }
}
