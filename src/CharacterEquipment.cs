/*
 * Computes a character's final stats from base stats plus equipped items. On a Character, Start
 * shares one CharacterStats object with it, registers Updatequipments as the equip-change callback
 * and runs it once. Updatequipments reads the equipped ids from the inventory config and calls
 * SetEquipments, which rebuilds totalEquipmentStats from each item's properties, upgrade values
 * and skill bonuses. UpdateEquimentsConfig then turns those totals into CharacterStats fields:
 * each GetTotal helper adds the equipment amount to the base value, then scales it by any percent
 * key.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Holds the final computed stats; the offhand fields mirror the main-weapon ones but come from the
/// offhand-prefixed keys.
/// </summary>
public class CharacterStats
{
	public int health;
	public int mana;
	public int armor;
	public float regenHP;
	public float regenMP;
	public int speed;
	public int damage;
	public int critD;
	public int critC;
	public int knockB;
	public float attackS;
	public int offhandDamage;
	public int offhandCritD;
	public int offhandCritC;
	public int offhandKnockB;
	public float offhandAttackS;
}

public class CharacterEquipment:MonoBehaviour
{

	protected Character character;
	public CharacterStats characterStats;
	/// <summary>
	/// Sums keyed by stat name. SetEquipments resets them from GetEquipmentBaseStats on every call,
	/// so repeated calls do not add up.
	/// </summary>
	public JsonData totalEquipmentStats;
	JsonData charStats;
	/// <summary>
	/// Read by every GetTotal method, so LoadBaseStats must run before UpdateEquimentsConfig.
	/// </summary>
	JsonData baseStats;
	/// <summary>
	/// Item ids by slot; the attack-speed and mana methods read slot 0 as the weapon and slot 5 as
	/// the offhand.
	/// </summary>
	public string[] currentEquipIds = new string[10];
	public virtual void Start ()
	{
		// With a Character, the same CharacterStats object is shared, so updates here show up on
		// the character without copying.
		character = GetComponent<Character> ();
		if (character != null) {
			character.characterStats = new CharacterStats ();
			characterStats = character.characterStats;
			LoadBaseStats ();

			// This assignment replaces any handler registered before.
			ConfigManager.instance.OnPlayerEquipChange = Updatequipments;
			Updatequipments ();
		} else {
			characterStats = new CharacterStats ();
			LoadBaseStats ();
		}

	}

	public virtual void Updatequipments ()
	{
		// The array matches the equipped list's length; null entries stay null and SetEquipments
		// skips them.
		string[] equipIds = new string[ConfigManager.InventoryPlayerConfig ["equipped"].Count];

		for (int i = 0; i < equipIds.Length; i++) {
			if (ConfigManager.InventoryPlayerConfig ["equipped"] [i] != null)
				equipIds [i] = ConfigManager.InventoryPlayerConfig ["equipped"] [i].ToString ();
		}
		SetEquipments (equipIds);
		// These lookups run after SetEquipments because SetEquipments may write a replacement id
		// into the equipped config.
		character.weaponData = ConfigManager.GetEquippedItemOfType ("weapon", false);
		character.offhandData = ConfigManager.GetEquippedItemOfType ("offhand", false);
		if (QuestManager.instance != null) {
			QuestManager.instance.UpdateActionEquipment ();
		}
	}

	void Update ()
	{
		
	}

	protected void LoadBaseStats ()
	{
		baseStats = ConfigManager.GetCharacterBaseStats ();
		totalEquipmentStats = ConfigManager.GetEquipmentBaseStats ();

	}

	
	/// <summary>
	/// Sets the equipments.
	/// </summary>
	/// <param name="equipIds">equipments ids. </param>

	public void SetEquipments(params string[] equipIds)
	{
		// Stores the caller's array itself, and any replacement id written below also changes that
		// array.
		currentEquipIds = equipIds;
		totalEquipmentStats = ConfigManager.GetEquipmentBaseStats();
		for(int i = 0; i < equipIds.Length; i++)//for each item id
		{
			if(string.IsNullOrEmpty(equipIds[i])) continue;
			
			// The slot index is cast to EquipType, and its name selects both the upgrades section
			// and the inventory section.
			EquipType et = (EquipType)i;
			string type = et.ToString();
			string id = equipIds[i];
			// For types in the upgrades config, only health from the upgrade table at the item's
			// inventory level and the skill bonuses are added.
			if (ConfigManager.upgradesConfig.ContainsKey (type)) {
				JsonData itemConfig = ConfigManager.upgradesConfig[type][id];
				int itemLevel = (int)ConfigManager.InventoryPlayerConfig ["inventory"] [type] [id] ["level"];

				int value = ConfigManager.GetUpgradeValueById(itemConfig, "health",itemLevel);
				totalEquipmentStats ["health"] =totalEquipmentStats ["health"].ToFloat() + value;

				if (itemConfig.ContainsKey ("skills")) {
					JsonData skillconfig = itemConfig ["skills"];
					foreach (string key in skillconfig.Keys) {
						int level = (int)skillconfig [key];
						// Only skills with a level above 0 add anything; for example, level 2 adds
						// GetUpgradeSkillValue(key, 2) to that stat's total.
						if (level > 0) {
							float upgradeValue = ConfigManager.GetUpgradeSkillValue (key, level);
							totalEquipmentStats [key] = totalEquipmentStats [key].ToFloat() + upgradeValue;
						}
					}
				}
			} else {
				// On objects whose name contains "Character", an equipped id missing from the
				// inventory is replaced with the last inventory item of that type. If the weapon
				// inventory is empty, "PlasticSword" is added and used instead. The choice is
				// written to the equipped config and saved.
				if (name.Contains("Character") && !ConfigManager.InventoryPlayerConfig ["inventory"] [type].ContainsKey (id)) {
					string key = string.Empty;
					if(ConfigManager.InventoryPlayerConfig["inventory"][type].Count>0)
						key = ConfigManager.InventoryPlayerConfig ["inventory"] [type].GetKeyByIndex(ConfigManager.InventoryPlayerConfig ["inventory"] [type].Count - 1);	
					else if (type == "weapon") {
						key = "PlasticSword";
						ConfigManager.addToInventory(ConfigManager.InventoryPlayerConfig["inventory"],key, type);
					}
					id = key;
					equipIds [i] = key;
					ConfigManager.InventoryPlayerConfig ["equipped"] [i] = key;
					ConfigManager.savePlayerInventory ();
				}

				// The key stays empty when the inventory of a type other than weapon is empty, and
				// then the slot is skipped.
				if (string.IsNullOrEmpty (equipIds [i])) {
					continue;
				}
				JsonData itemConfig = ConfigManager.GetEquipmentConfig(equipIds[i]);

				string itemType = null;
				if (itemConfig.ContainsKey ("weaponType")) {
					itemType = itemConfig ["weaponType"].ToString ();
				}
				if (itemConfig.ContainsKey ("skills")) {
					JsonData skillconfig = itemConfig ["skills"];
					foreach (string key in skillconfig.Keys) {
						int level = (int)skillconfig [key];
						if (level > 0) {
							float upgradeValue = ConfigManager.GetUpgradeSkillValue (key, level);
							totalEquipmentStats [key] = totalEquipmentStats [key].ToFloat () + upgradeValue;
						}
					}
				}
				// The keys are copied into a list so the j-th key lines up with itemConfig[j], and
				// an entry can be renamed without changing the config.
				var itemConfigKeys = (itemConfig.Keys as IEnumerable<string>);
				List<string> itemConfigKeysList = new List<string> (itemConfigKeys);
                for (int j = 0; j < itemConfig.Count; j++)//for each property in item config
				{
					if(itemConfig[j].IsDouble || itemConfig[j].IsInt || !itemConfig[j].IsLong){

						// Only properties that already have an entry in the totals are summed; any
						// others are ignored.
						if(totalEquipmentStats.ContainsKey(itemConfigKeysList[j]))
						{
							// For items whose weaponType is "offhand", crit, attack speed and
							// knockback keys are renamed to offhand stats, so "critD" becomes
							// "offhandCritD" and the main-weapon totals stay unchanged.
							if (itemType == "offhand" && itemConfigKeysList [j].In ("critD", "critC", "attackS", "knockB", 
								"critDPercent", "critCPercent", "attackSPercent", "knockBPercent"))
							{
								itemConfigKeysList [j] = itemType + itemConfigKeysList [j].ToUpperFirstLetter();
							}
							totalEquipmentStats[itemConfigKeysList[j]] = totalEquipmentStats[itemConfigKeysList[j]].ToFloat()
								+ itemConfig[j].ToFloat();
						}
					}

				}
			}
		}
		UpdateEquimentsConfig();
	}

	public void UpdateEquimentsConfig(){
		
		// The equipped item data is refreshed first, then every stat field is recomputed from the
		// current totals.
		ConfigManager.refreshEquippedItemsDatas ();
		characterStats.health = GetTotalHealth ();
		characterStats.armor = GetTotalArmor ();
		characterStats.mana = GetTotalMana ();
		characterStats.regenHP = GetTotalRegenHP ();
		characterStats.regenMP = GetTotalRegenMP ();
		characterStats.speed = GetTotalSpeed ();
		characterStats.damage = GetTotalDamage ();
		characterStats.critD = GetTotalCritD ();
		characterStats.critC = GetTotalCritC ();
		characterStats.knockB = GetTotalKnockB ();
		characterStats.attackS = GetTotalAttackS ();
		characterStats.offhandDamage = GetTotalOffhandDamage ();
		characterStats.offhandCritD = GetTotalOffhandCritD ();
		characterStats.offhandCritC = GetTotalOffhandCritC ();
		characterStats.offhandKnockB = GetTotalOffhandKnockB ();
		characterStats.offhandAttackS = GetTotalOffhandAttackS ();
		// Equipment without a Character only fills characterStats.
		if(character!=null)
			character.UpdateStats ();
	}
	/// <summary>
	/// Gets the total health.
	/// </summary>
	/// <returns>The total health.</returns>
	int GetTotalHealth()
	{
		// Example: base 100, equipment +20 and healthPercent 110 give (100 + 20) × 1.1 = 132. The
		// percent is a whole multiplier, so 100 leaves the value unchanged and 0 would make it
		// zero.
		float total = baseStats["health"].ToFloat();
		if (totalEquipmentStats.ContainsKey ("health")) {
			total += totalEquipmentStats ["health"].ToFloat();
		}
		if (totalEquipmentStats.ContainsKey("healthPercent"))
		{
			total *= totalEquipmentStats["healthPercent"].ToFloat() / 100f;
		}

		// Rounds up, so 131.2 becomes 132.
		return Mathf.CeilToInt(total);
	}
	/// <summary>
	/// Same add-then-scale pattern as health, using "armor" and "armorPercent".
	/// </summary>
	int GetTotalArmor()
	{
		float total = baseStats["armor"].ToFloat();
		if (totalEquipmentStats.ContainsKey ("armor")) {
			total += totalEquipmentStats ["armor"].ToFloat();
		}
		if (totalEquipmentStats.ContainsKey("armorPercent"))
		{
			total *= totalEquipmentStats["armorPercent"].ToFloat() / 100f;
		}

		return Mathf.CeilToInt(total);
	}
	/// <summary>
	/// Gets the total mana.
	/// </summary>
	/// <returns>The total mana.</returns>
	
	int GetTotalMana()
	{
		float total =baseStats["mana"].ToFloat();
		if (totalEquipmentStats.ContainsKey ("mana")) {
			total += totalEquipmentStats ["mana"].ToFloat ();
		}
		if (totalEquipmentStats.ContainsKey ("manaPercent")) {
			total *= totalEquipmentStats ["manaPercent"].ToFloat () / 100f;
		}
		return Mathf.CeilToInt(total);
	}
	/// <summary>
	/// Regeneration has no percent key and no rounding, so fractions are kept.
	/// </summary>
	float GetTotalRegenHP()
	{
		float total =baseStats["regenHP"].ToFloat();
		if (totalEquipmentStats.ContainsKey ("regenHP")) {
			total += totalEquipmentStats ["regenHP"].ToFloat();
		}
		return total;
	}
	/// <summary>
	/// Gets the total regen mp.
	/// </summary>
	/// <returns>The total regen mp.</returns>
	
	float GetTotalRegenMP()
	{
		// Same as GetTotalRegenHP, using the "regenMP" key.
		float total =baseStats["regenMP"].ToFloat();
		if (totalEquipmentStats.ContainsKey("regenMP"))
		{
			total += totalEquipmentStats["regenMP"].ToFloat();
		}
		return total;
	}
	/// <summary>
	/// Gets the total speed.
	/// </summary>
	/// <returns>The total speed.</returns>
	int GetTotalSpeed()
	{
		
		// Same add-then-scale pattern, rounded up to a whole number.
		float total =baseStats["speed"].ToFloat();
		if (totalEquipmentStats.ContainsKey("speed"))
		{
			total += totalEquipmentStats["speed"].ToFloat();
		}
		if (totalEquipmentStats.ContainsKey("speedPercent"))
		{
			total *= totalEquipmentStats["speedPercent"].ToFloat() / 100f;
		}
		return Mathf.CeilToInt(total);
	}
	int GetTotalDamage()
	{
		
		float total =baseStats["damage"].ToFloat();
		if (totalEquipmentStats.ContainsKey ("damage")) {
			total += totalEquipmentStats ["damage"].ToFloat ();
		}
		if (totalEquipmentStats.ContainsKey ("damagePercent")) {
			total *= totalEquipmentStats ["damagePercent"].ToFloat () / 100f;
		}
		return Mathf.CeilToInt(total);
	}
	/// <summary>
	/// Reads only the offhand-prefixed keys, so main-weapon damage bonuses do not affect it.
	/// </summary>
	int GetTotalOffhandDamage()
	{

		float total =baseStats["offhandDamage"].ToFloat();
		if (totalEquipmentStats.ContainsKey ("offhandDamage")) {
			total += totalEquipmentStats ["offhandDamage"].ToFloat ();
		}
		if (totalEquipmentStats.ContainsKey ("offhandDamagePercent")) {
			total *= totalEquipmentStats ["offhandDamagePercent"].ToFloat () / 100f;
		}
		return Mathf.CeilToInt(total);
	}
	int GetTotalCritD(){
		
		float total =baseStats["critD"].ToFloat();
		if (totalEquipmentStats.ContainsKey ("critD")) {
			total += totalEquipmentStats ["critD"].ToFloat ();
		}
		if (totalEquipmentStats.ContainsKey ("critDPercent")) {
			total *= totalEquipmentStats ["critDPercent"].ToFloat () / 100f;
		}
		return Mathf.CeilToInt(total);
	}
	int GetTotalOffhandCritD(){
		
		// The offhand key is filled either by offhand-prefixed config values or by renamed keys
		// from "offhand" items in SetEquipments.
		float total =baseStats["offhandCritD"].ToFloat();
		if (totalEquipmentStats.ContainsKey ("offhandCritD")) {
			total += totalEquipmentStats ["offhandCritD"].ToFloat ();
		}
		if (totalEquipmentStats.ContainsKey ("offhandCritDPercent")) {
			total *= totalEquipmentStats ["offhandCritDPercent"].ToFloat () / 100f;
		}
		return Mathf.CeilToInt(total);
	}
	int GetTotalCritC(){
		float total =baseStats["critC"].ToFloat();
		if (totalEquipmentStats.ContainsKey ("critC")) {
			total += totalEquipmentStats ["critC"].ToFloat ();
		}
		if (totalEquipmentStats.ContainsKey ("critCPercent")) {
			total *= totalEquipmentStats ["critCPercent"].ToFloat () / 100f;
		}
		return Mathf.CeilToInt(total);
	}
	int GetTotalOffhandCritC(){
		float total =baseStats["offhandCritC"].ToFloat();
		if (totalEquipmentStats.ContainsKey ("offhandCritC")) {
			total += totalEquipmentStats ["offhandCritC"].ToFloat ();
		}
		if (totalEquipmentStats.ContainsKey ("offhandCritCPercent")) {
			total *= totalEquipmentStats ["offhandCritCPercent"].ToFloat () / 100f;
		}
		return Mathf.CeilToInt(total);
	}
	int GetTotalKnockB(){

		// Same add-then-scale pattern for knockback, rounded up.
		float total =baseStats["knockB"].ToFloat();
		if (totalEquipmentStats.ContainsKey ("knockB")) {
			total += totalEquipmentStats ["knockB"].ToFloat ();
		}
		if (totalEquipmentStats.ContainsKey ("knockBPercent")) {
			total *= totalEquipmentStats ["knockBPercent"].ToFloat () / 100f;
		}
		return Mathf.CeilToInt(total);
	}
	int GetTotalOffhandKnockB(){

		float total =baseStats["offhandKnockB"].ToFloat();
		if (totalEquipmentStats.ContainsKey ("offhandKnockB")) {
			total += totalEquipmentStats ["offhandKnockB"].ToFloat ();
		}
		if (totalEquipmentStats.ContainsKey ("offhandKnockBPercent")) {
			total *= totalEquipmentStats ["offhandKnockBPercent"].ToFloat () / 100f;
		}
		return Mathf.CeilToInt(total);
	}
	float GetTotalAttackS(){

		// Attack speed is base plus the rate for the slot-0 weapon type's attack time; for
		// example, attackTime 0.5 adds 2. Flat and percent bonuses follow, and the result is not
		// rounded.
		float total =baseStats["attackS"].ToFloat();
		JsonData itemInfo = ConfigManager.GetEquipmentConfig(currentEquipIds[0]);
		AttackTimeInfo atInfo = ConfigManager.BaseAttackTimeInfo[itemInfo["weaponType"].ToString()];
		total += 1.0f / atInfo.attackTime;


		if (totalEquipmentStats.ContainsKey ("attackS")) {
			total += totalEquipmentStats ["attackS"].ToFloat ();
		}
		if (totalEquipmentStats.ContainsKey ("attackSPercent")) {
			total *= totalEquipmentStats ["attackSPercent"].ToFloat () / 100f;   
		}
		return total;
	}
	float GetTotalOffhandAttackS(){

		float total =baseStats["offhandAttackS"].ToFloat();
		// The offhand in slot 5 uses its "animType" in the offhand timing table; when slot 5 is
		// empty, no attack-time rate is added.
		JsonData offhandItemInfo = ConfigManager.GetEquipmentConfig(currentEquipIds[5]);
		if (!string.IsNullOrEmpty (currentEquipIds [5])) {
			AttackTimeInfo offhandInfo = ConfigManager.OffhandBaseAttackTimeInfo [offhandItemInfo ["animType"].ToString ()];
			total += 1.0f / offhandInfo.attackTime; 
		}
		

		if (totalEquipmentStats.ContainsKey ("offhandAttackS")) {
			total += totalEquipmentStats ["offhandAttackS"].ToFloat ();
		}
		if (totalEquipmentStats.ContainsKey ("offhandAttackSPercent")) {
			total *= totalEquipmentStats ["offhandAttackSPercent"].ToFloat () / 100f;   
		}
		return total;
	}
	public int GetOffhandUsedMana(){
		// Mana cost is the "useMana" value of the item in slot 5.
		return ConfigManager.GetEquipmentConfig (currentEquipIds [5], "offhand")["useMana"].ToInt ();
	}
	public float GetOffhandAttackSpeed(){
		// Returns the value from the last UpdateEquimentsConfig; it is not recomputed here.
		return characterStats.offhandAttackS;

	}
}
