/*
 * Equipment for a clone character with a random loadout. It copies the player's equipped ids, then
 * puts a random weapon from a fixed list of five into slot 0 and a random offhand from a list of
 * five into slot 5 before applying them. No equip-change callback is registered, so the loadout is
 * chosen once at Start. Weapon and offhand data are read directly from equipmentsConfig using the
 * chosen ids.
 */
using UnityEngine;

public class CharacterEquipmentClone : CharacterEquipment {

	public int weaponIndex = 0;
	string[] weapons = new string[]{"GoldenSword","GoldenHammer","GoldenDagger","GoldenSpear","GoldenBlade"};
	string[] offhands = new string[]{"GoldenDart","GoldenShuriken","Blast","Bolt","GoldenRevolver"};
	public override void Start () {
		character = GetComponent<Character>();
		// Without a Character nothing is set up, not even base stats.
		if(character != null) {
			character.characterStats = new CharacterStats ();
			characterStats = character.characterStats;
			LoadBaseStats ();
			
			Updatequipments ();
		}
		
	}
 
	public override void Updatequipments ()
	{
		string[] equipIds = new string[ConfigManager.InventoryPlayerConfig ["equipped"].Count];

		for (int i = 0; i < equipIds.Length; i++) {
			if (ConfigManager.InventoryPlayerConfig ["equipped"] [i] != null)
				equipIds [i] = ConfigManager.InventoryPlayerConfig ["equipped"] [i].ToString ();
		}
		// The integer Random.Range excludes its upper bound, so the index is 0 through 4.
		int value = Random.Range(0,weapons.Length);
		equipIds[0] = weapons[value];
		equipIds[5] = offhands[Random.Range(0,offhands.Length)];
		Debug.Log("aaaaa "+equipIds[0]);
		Debug.Log("aaaaa "+equipIds[5]);
		Debug.Log(totalEquipmentStats["doubleJump"]);
		SetEquipments (equipIds);
		Debug.Log("aaaaa "+currentEquipIds[0]);
		Debug.Log("aaaaa "+currentEquipIds[5]);
		character.weaponData = ConfigManager.equipmentsConfig["weapon"]["items"][currentEquipIds[0]];
		character.offhandData = ConfigManager.equipmentsConfig["offhand"]["items"][currentEquipIds[5]];
		Debug.Log(character.weaponData.ToJson());
		Debug.Log(character.offhandData.ToJson());
	}
}
