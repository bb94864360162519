/*
 * Turns a platform into a hazard at start when ConfigManager recognises its name as a hazard type.
 * The hazard level and visual settings come from hazardData if it was set beforehand, or the level
 * alone comes from ConfigManager. It then gives every child DamageTrigger the damage for that
 * level. For a positive level it lays a tinted mask sprite over each child sprite.
 */
using UnityEngine;
using LitJson;

public class FlatformBase : MonoBehaviour {
	public JsonData hazardData;
	public int hazardLevel = -1;
	public FlatformMaterial fMat;
	public string themeType;
	public string pathName;
	public int variable;
	public RoomData roomData;

	// Use this for initialization
	void Start () {
		// The current room's data is taken unless that room is named "Base".
		if (Room.instance != null && Room.instance.roomData.name != "Base") {
			roomData = Room.instance.roomData;
		}

		var name = this.name;

		if (this.name.Length <= 3) {
			return;
		}

		// Names containing "x" lose their last three characters before lookup, e.g. "Spikes_x2"
		// becomes "Spikes"; the length check above keeps this Substring length positive.
		if (name.Contains ("x")) {
			name = this.name.Substring (0, this.name.Length - 3);
		}

			
		if (ConfigManager.instance.IsHarzadFlatform(name) == false) {
			return;
		}


		if (hazardData != null) {
			hazardLevel = (int)hazardData ["hazardLevel"];
			themeType = (string)hazardData ["themeType"];
			pathName = (string)hazardData ["partName"];
			variable = (int)hazardData ["variant"];
		}else {
			hazardLevel = ConfigManager.instance.GetHazardLevel(this.transform, name);
		}

		// Triggers are gathered including inactive children, while sprite renderers come only from
		// active ones.
		DamageTrigger[] triggers = GetComponentsInChildren<DamageTrigger> (true);
		SpriteRenderer[] rends = GetComponentsInChildren<SpriteRenderer> ();

		int damage = ConfigManager.instance.GetHazardDamageByLevel (name, hazardLevel);

		foreach (var tr in triggers) {
			tr.damage = damage;
		}

		if (hazardLevel > 0) {

			foreach (var rend in rends) {
							if (rend.sprite == null)
				continue; // i dont now why it happens but it heppense, if we didnt done this, GC low us

					GameObject visAdds = new GameObject ();
					visAdds.transform.parent = rend.transform;
					visAdds.transform.localPosition = Vector3.zero;
					visAdds.transform.localScale = Vector3.one;
					visAdds.transform.localRotation = Quaternion.Euler (Vector3.zero);
					var sprAdds = visAdds.AddComponent<SpriteRenderer> ();

				// Mask name is the sprite name up to its first underscore plus "_mask", e.g.
				// "wall_03" gives "wall_mask"; the "Default" theme is tried when the theme gives
				// no sprite.
				var blockName = rend.sprite.name.Split(new char[]{'_'})[0]+"_mask"; // add suffix

				sprAdds.sprite = ConfigManager.GetBlockVisualSprite(themeType, blockName, variable);

				if (sprAdds.sprite == null) {
					sprAdds.sprite = ConfigManager.GetBlockVisualSprite("Default", blockName, variable);
				}

					// The overlay draws one sorting step above its source sprite.
					sprAdds.sortingOrder = rend.sortingOrder + 1;
					sprAdds.color =  ConfigManager.instance.GetHazardColor(hazardLevel);
				}
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}


}
