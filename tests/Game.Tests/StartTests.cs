/*
 * Each test starts the game against the data path and checks three things: the configs load, the
 * options file is written and the key map is built. A saved options file of another version is
 * merged into the current one. An empty options file falls back to the defaults and is written
 * again.
 */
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
		Assert.True(File.Exists(Path.Combine(dataPath, "options")));
		Assert.NotNull(KeyMap.instance);
	}

	[Fact]
	public void StartMergesASavedOptionsFileOfAnotherVersion()
	{
		StartGame();
		JsonData saved = ConfigManager.OptionsConfig;
		// The changed version forces a merge on the next start. Brightness 3 must survive it,
		// while Language 99 ends up at 0.
		saved["version"] = "old";
		saved["settings"]["Brightness"]["value"] = 3;
		saved["settings"]["Language"]["value"] = 99;
		ConfigManager.saveData(saved, "options");
		// Reset between the two starts, so the second StartGame reads the saved file back from
		// disk.
		StandIn.Reset();

		StartGame();

		Assert.Contains("Reload Options", log);
		Assert.Equal(3, (int)ConfigManager.OptionsConfig["settings"]["Brightness"]["value"]);
		Assert.Equal(0, (int)ConfigManager.OptionsConfig["settings"]["Language"]["value"]);
		// The merged options are saved back with the current version.
		Assert.NotEqual("old", ConfigManager.loadData("options")["version"].ToString());
	}

	[Fact]
	public void StartWithAnEmptyOptionsFileTakesTheDefaults()
	{
		// A write of the options cut off: the file is there but empty.
		Directory.CreateDirectory(dataPath);
		File.WriteAllText(Path.Combine(dataPath, "options"), "");

		StartGame();

		AssertNoException();
		Assert.Equal(ConfigManager.loadConfig("options")["version"].ToString(), ConfigManager.OptionsConfig["version"].ToString());
		// The empty file is replaced with the default options.
		Assert.NotEqual("", File.ReadAllText(Path.Combine(dataPath, "options")));
	}
}
