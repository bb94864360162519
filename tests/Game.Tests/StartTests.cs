using System.IO;
using LitJson;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void StartLoadsEveryConfigWritesOptionsAndBuildsTheKeyMap()
	{
		StartGame();

		AssertNoException();
		Assert.NotNull(ConfigManager.instance);
		Assert.NotNull(ConfigManager.DescConfig["stats"]);
		Assert.NotNull(ConfigManager.challengeConfig);
		// The options file is written at start even when none existed.
		Assert.True(File.Exists(Path.Combine(dataPath, "options")));
		Assert.NotNull(KeyMap.instance);
	}

	[Fact]
	public void StartMergesASavedOptionsFileOfAnotherVersion()
	{
		StartGame();
		JsonData saved = ConfigManager.OptionsConfig;
		// A version other than the current one makes start merge this file with the defaults.
		saved["version"] = "old";
		saved["settings"]["Brightness"]["value"] = 3;
		saved["settings"]["Language"]["value"] = 99;
		ConfigManager.saveData(saved, "options");
		StandIn.Reset();

		StartGame();

		Assert.Contains("Reload Options", log);
		Assert.Equal(3, (int)ConfigManager.OptionsConfig["settings"]["Brightness"]["value"]);
		// The saved Language 99 is not kept and comes back as 0.
		Assert.Equal(0, (int)ConfigManager.OptionsConfig["settings"]["Language"]["value"]);
		// The merged options are saved back under the current version.
		Assert.NotEqual("old", ConfigManager.loadData("options")["version"].ToString());
	}
}
