/*
 * Holds the player's upgrade levels, gold and skill values, and checks upgrade rules from the JSON
 * upgrades config against those levels. Constructing it registers it as the static instance, seeds
 * the skills and then creates PlayerData. UpdateUpgradeConfig and both IsPassRequirement overloads
 * compare configured requirement numbers with levels read through GetUpgradeLevel. Saving and gold
 * storage go through ConfigManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class GameData
{
	public static GameData instance;

	public PlayerData playerData;
	
	public Dictionary<string, int> playerSkills;

	public GameData()
	{
		instance = this;

		// Skills are seeded before LoadData, so a new object always starts with Bow at 1.
		InitStartSkillValue();

		LoadData();
	}

	public static string[] UPGRADE_NAMES = new string[] { "Life", "Might", "Speed" };

	public void SaveData()
	{
		ConfigManager.savePlayerInventory();

		ConfigManager.saveCraftables();
	}

	public void LoadData()
	{
		if (playerData == null)
		{
			playerData = new PlayerData();
		}
	}
	
	private void InitStartSkillValue()
	{
		playerSkills = new Dictionary<string, int>();
		playerSkills["Bow"] = 1;
	}
	
	public int GetTotalLevel()
	{
		return playerData.mightLevel + playerData.speedLevel + playerData.lifeLevel;
	}

	public int GetMightLevel()
	{
		return playerData.mightLevel;
	}

	public int GetSpeedLevel()
	{
		return playerData.speedLevel;
	}

	public int GetLifeLevel()
	{
		return playerData.lifeLevel;
	}
	
	public int GetGold()
	{
		return playerData.gold;
	}
	
	public int GetUpgradeLevel(string name)
	{
		if (name == "Life")
		{
			return playerData.lifeLevel;
		}
		if (name == "Might")
		{
			return playerData.mightLevel;
		}
		if (name == "Speed")
		{
			return playerData.speedLevel;
		}
		// Any name other than Life, Might or Speed gives 0.
		return 0;
	}
	
	/// <summary>
	/// For each configured upgrade whose listed levels are all met, adds its value to the named
	/// skill. Each call adds again, so repeated calls accumulate. The skill key must already exist
	/// in playerSkills, or the += throws.
	/// </summary>
	public void UpdateUpgradeConfig()
	{
		JsonData upgradeData = ConfigManager.GetUpgradesConfig();
		for (int i=0; i < upgradeData.Count; i++)
		{
			JsonData singleUpgrade = upgradeData[i];
			JsonData requirements = singleUpgrade["requirements"];
			bool pass = true;
			IDictionary temp = requirements;
			foreach (string item in UPGRADE_NAMES)
			{
				if (temp.Contains(item))
				{
					int need = (int) requirements[item];
					int value = GetUpgradeLevel(item);
					// Example: a requirement of Might 3 with mightLevel 2 fails. Names missing
					// from the requirements are not checked.
					if (need > value)
					{
						pass = false;
						break;
					}
				}
			}
			if (pass)
			{
				JsonData upgrade = singleUpgrade["upgrade"];
				string skill = (string) upgrade["skill"];
				int value = (int) upgrade["value"];
				playerSkills[skill] += value;
			}
		}

	}
	
	/// <summary>
	/// Returns true when the requirement lists none of the three upgrade names.
	/// </summary>
	public bool IsPassRequirement(JsonData requirement)
	{
		bool isPass = true;
		IDictionary temp = requirement;
		foreach (string item in UPGRADE_NAMES)
		{
			if (temp.Contains(item))
			{
				int need = (int) requirement[item];
				int value = GetUpgradeLevel(item);
				if (need > value)
					return false;
			}
		}

		return isPass;
	}

	/// <summary>
	/// Unlike the one-argument overload, a requirement that leaves out upgradeName fails here.
	/// </summary>
	public bool IsPassRequirement(JsonData requirements, string upgradeName)
	{
		IDictionary temp = requirements;
		if (!temp.Contains(upgradeName))
			return false;
		int need = (int)requirements[upgradeName];
		int value = GetUpgradeLevel(upgradeName);
		return need <= value;
	}
	
	public void Reset()
	{
		PlayerPrefs.DeleteKey("data");
		PlayerPrefs.Save();
		// The constructor already assigns instance. The new object starts again with all levels at
		// 1 and Bow at 1.
		instance = new GameData();
	}
}

public class PlayerData
{
	public int mightLevel = 1;
	public int speedLevel = 1;
	public int lifeLevel = 1;

	public int gold{
		// Gold is kept in ConfigManager's inventory config, not in this object.
		get{ return (int) ConfigManager.InventoryPlayerConfig["gold"]; }
		set{ ConfigManager.InventoryPlayerConfig["gold"] = value; }
	}
}
