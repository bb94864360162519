/*
 * Checks how AchievementManager tracks progress in ConfigManager.achievementsData. Achievements in
 * progress sit under currentAchievements, each with a quantity, and finished ones are added in
 * order to completedAchievements. Each test calls StartGame first, then StartAchievements, which
 * loads a slot and attaches the manager to GameManager's object before it reports any progress.
 */
using LitJson;
using UnityEngine;
using Xunit;

public class AchievementTests : GameTest
{
	static JsonData current { get { return ConfigManager.achievementsData["currentAchievements"]; } }
	static JsonData completed { get { return ConfigManager.achievementsData["completedAchievements"]; } }

	/// <summary>Starts the game with a slot and adds the AchievementManager as GameManager.StartGame does.</summary>
	static AchievementManager StartAchievements()
	{
		LoadSlot();
		// The static instance is set here, so the tests' UpdateAchievement calls reach this
		// component.
		AchievementManager.instance = GameManager.instance.gameObject.GetOrAddComponent<AchievementManager>();
		StandIn.Frame();
		return AchievementManager.instance;
	}

	[Fact]
	public void AchievementCountsUpAndCompletesAtItsGoalWithoutSteam()
	{
		StartGame();
		AchievementManager achievements = StartAchievements();

		// Every configured achievement starts in progress, so the two counts match.
		Assert.Equal(ConfigManager.achievementsConfig.Count, current.Count);
		for (int i = 0; i < 99; i++) achievements.UpdateAchievement("Open100Doors", 1);
		Assert.Equal(99, (int)current["Open100Doors"]["quantity"]);
		achievements.UpdateAchievement("Open100Doors", 1);
		achievements.UpdateAchievement("CraftThe1stThingEver");
		// The 100th unit reaches the goal, so the entry leaves currentAchievements and is
		// completed ahead of the one-call achievement.
		Assert.False(current.ContainsKey("Open100Doors"));
		Assert.Equal("Open100Doors", (string)completed[0]);
		Assert.Equal("CraftThe1stThingEver", (string)completed[1]);
		StandIn.Frame();
		AssertNoException();
	}

	[Fact]
	public void ProgressKeepsTheHigherReportedCountCapsAtTheGoalAndStopsWhileDisabled()
	{
		StartGame();
		AchievementManager achievements = StartAchievements();

		// The third argument is a reported total: 60 and then 30 leaves 60, not 90 or 30.
		achievements.UpdateAchievement("Kill100EnemiesInOnePlayThrough", 1, 60);
		achievements.UpdateAchievement("Kill100EnemiesInOnePlayThrough", 1, 30);
		Assert.Equal(60, (int)current["Kill100EnemiesInOnePlayThrough"]["quantity"]);
		achievements.SetAchievementStatus("Kill100EnemiesInOnePlayThrough", false);
		achievements.UpdateAchievement("Kill100EnemiesInOnePlayThrough", 50);
		Assert.Equal(60, (int)current["Kill100EnemiesInOnePlayThrough"]["quantity"]);
		achievements.SetAchievementStatus("Kill100EnemiesInOnePlayThrough", true);
		// Once re-enabled, the same update that was ignored completes the achievement.
		achievements.UpdateAchievement("Kill100EnemiesInOnePlayThrough", 50);
		Assert.Equal("Kill100EnemiesInOnePlayThrough", (string)completed[0]);
		AssertNoException();
	}
}
