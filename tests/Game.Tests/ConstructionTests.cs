using System;
using LitJson;
using UnityEngine;
using Xunit;

public class ConstructionTests : NightTest
{
	static JsonData Save { get { return ConfigManager.InventoryPlayerConfig; } }

	static int Misc(string id) { return (int)Save["inventory"]["misc"][id]["quantity"]; }

	[Fact]
	public void AWorkshopIsPaidForThenBuiltAsItsHoursPass()
	{
		StartNight();
		JsonData con = Save["construction"];

		Assert.True(ConstructionManager.instance.StartBuilding("Workshop", "Production"));
		Assert.Equal(5, (int)Save["gold"]);
		Assert.Equal(1, Misc("Wood"));
		Assert.Equal("Workshop", (string)con["CurrentBuildingId"]);

		// Enabled as the base room does (Room.InitBaseRoom; its Init is in the resume test). Progress follows the
		// clock from StartBuildTime: a level-0 Workshop takes 1 hour in game, 60 s.
		GameManager.instance.constructionManager.enabled = true;
		con["StartBuildTime"] = DateTime.Now.AddSeconds(-30).ToString();
		StandIn.Frame();
		Assert.InRange(ConstructionManager.CurrentBuildingProgress, 0.5f, 0.55f);
		Assert.Equal(-1, (int)con["Production"]["Workshop"]["Level"]);
		con["StartBuildTime"] = DateTime.Now.AddSeconds(-60).ToString();
		StandIn.Frames(2);

		Assert.Equal(0, (int)con["Production"]["Workshop"]["Level"]);
		Assert.Equal("", (string)con["CurrentBuildingId"]);
		Assert.Equal("", ConstructionManager.CurrentBuildingId);
		AssertNoException();
	}

	[Fact]
	public void StartBuildingRefusesForWantOfNutsOrMaterialsOrAtTheLimitAndTakesNothing()
	{
		StartNight();
		Save["gold"] = 14;
		AssertRefused("Workshop", "Production");
		Save["gold"] = 100;
		Save["inventory"]["misc"]["Wood"]["quantity"] = 0;
		AssertRefused("Workshop", "Production");
		Save["construction"]["Defensive"]["BoardUp"]["Count"] = 3;
		AssertRefused("BoardUp", "Defensive");

		Assert.Equal(100, (int)Save["gold"]);
		Assert.Equal(1, Misc("Screw"));
		Assert.Equal("", (string)Save["construction"]["CurrentBuildingId"]);
	}

	// A refusal shows FormPopUp, which is made under GUIManager's popup container: GUIManager is not in this scene.
	static void AssertRefused(string id, string type)
	{
		Assert.Contains("FormPopUp", Assert.Throws<NullReferenceException>(() => ConstructionManager.instance.StartBuilding(id, type)).StackTrace);
	}

	[Fact]
	public void ABuildSavedInProgressResumesAtTheBaseFasterForWorkshopToysAndAddsADefense()
	{
		StartNight(2);
		JsonData con = Save["construction"];
		con["Production"]["Workshop"]["Level"] = 0;
		con["Production"]["Workshop"]["Toys"] = 2;
		con["CurrentBuildingId"] = "BoardUp";
		con["StartBuildTime"] = DateTime.Now.AddSeconds(-28).ToString();
		ConstructionManager manager = GameManager.instance.constructionManager;

		manager.enabled = true;
		// Init resumes the build, then checks the night's raid, whose result screen needs GUIManager.
		Assert.Contains("CheckRaid", Assert.Throws<NullReferenceException>(() => manager.Init()).StackTrace);
		// BoardUp takes half an hour, less 5 % for each Workshop toy: 27 s.
		Assert.Equal(0.45f, ConstructionManager.TotalBuildingTime, 4);
		StandIn.Frames(2);

		Assert.Equal(1, (int)con["Defensive"]["BoardUp"]["Count"]);
		Assert.Equal(0, (int)con["Production"]["Workshop"]["Level"]);
		AssertNoException();
	}

	[Fact]
	public void ALostRaidTakesStorageGoldToysAndAFriendByItsSettingsBracket()
	{
		StartNight(3);
		Save["gold"] = 100;
		Save["inventory"]["misc"]["Wood"]["quantity"] = 10;
		Save["inventory"]["misc"]["Screw"]["quantity"] = 4;
		Save["construction"]["FreeToys"] = 3;
		Save["quest"]["npcs"].Add("Pike");
		Save["quest"]["npcs"].Add("Buck");
		UnityEngine.Random.source = new Fixed(0);

		// 30 points over a defense of 0 fall in the bracket from 20: storage lost 10 to 20 %, toys lost 1 to 2,
		// toy chance 50 %, friend chance 10 % less the free toys. The result screen then needs GUIManager.
		Assert.Throws<NullReferenceException>(() => ConstructionManager.instance.Raid(30, 0));

		// 10 % of the 50 nuts' worth of storage is one Screw; 10 % of the gold.
		Assert.Equal(3, Misc("Screw"));
		Assert.Equal(10, Misc("Wood"));
		Assert.Equal(90, (int)Save["gold"]);
		Assert.Equal(2, Save["construction"]["FreeToys"].ToInt());
		Assert.Equal("Buck", (string)Save["construction"]["LostNPC"]);
	}
}
