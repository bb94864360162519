using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Xunit;

public class CombatTests : NightTest
{
	/// <summary>Presses a key, runs long enough for a physics step to follow, and lets it go.</summary>
	static void TapAndStep(KeyCode key)
	{
		StandIn.Press(key);
		StandIn.Frame();
		StandIn.Release(key);
		StandIn.Run(0.05f);
	}

	[Fact]
	public void ArrowsRunAtTheCharactersSpeedSpaceJumpsWhileJumpsAreLeftAndShiftDashesOnceACoolDown()
	{
		StartGame();
		LoadSlot();
		JsonData slot = ConfigManager.InventoryPlayerConfig;
		slot["guidedObjects"].Add("BasicMovement"); // the walking tutorial done
		Character ch = ScenePrefabs.Character();
		Rigidbody2D body = ch.GetComponent<Rigidbody2D>();

		StandIn.Press(KeyCode.RightArrow);
		StandIn.Run(0.1f);
		Assert.Equal(new Vector2(8, 0), body.velocity);
		StandIn.Release(KeyCode.RightArrow);
		StandIn.Press(KeyCode.LeftArrow);
		StandIn.Run(0.1f);
		Assert.Equal(-1, ch.direction);
		Assert.Equal(new Vector2(-8, 0), body.velocity);

		// The starting kit gives one jump.
		Assert.Equal(1, ch.JumpCountMax);
		ScenePrefabs.Land(ch);
		TapAndStep(KeyCode.Space);
		Assert.Equal(4, body.velocity.y);
		Assert.Equal(1, (int)slot["ProgressStats"]["Jump"]);
		TapAndStep(KeyCode.Space);
		Assert.Equal(1, (int)slot["ProgressStats"]["Jump"]);

		// One dash, at twice the speed the way the character faces, then a 1 s cool-down.
		TapAndStep(KeyCode.LeftShift);
		Assert.Equal(new Vector2(-16, 0), body.velocity);
		StandIn.Run(0.4f);
		Assert.Equal(-8, body.velocity.x);
		TapAndStep(KeyCode.LeftShift);
		Assert.Equal(-8, body.velocity.x);
		StandIn.Run(1f);
		TapAndStep(KeyCode.LeftShift);
		Assert.Equal(-16, body.velocity.x);
		AssertNoException();
	}

	[Fact]
	public void ASlashCriticalThroughArmourKillsARatThatDropsCoinsAndCountsForTheKillsTheSideQuestAndTheAchievement()
	{
		StartGame();
		LoadSlot();
		Random.source = new Fixed(0); // every roll hits: a critical, a drop, coins rather than a material
		Room room = ScenePrefabs.FightRoom("BedRoom");
		Character ch = ScenePrefabs.Character();
		EconomyTest.StartQuests();
		JsonData goal = EconomyTest.Accept("PikeRats");
		ScenePrefabs.Slash("0_right"); // the sword's, facing right
		ScenePrefabs.Enemy("Rat").GetComponent<LifeUnit>().armor = 100;
		ScenePrefabs.Coin(1);
		GameObject rat = room.SpawnEnemy("Rat", ch.transform.position + Vector3.right);
		StandIn.Frame();
		// A level-0 rat before the fourth main quest is Early: 30 % off the config's health 20.
		Assert.Equal(14, rat.GetComponent<LifeUnit>().health);

		Tap(KeyCode.J);
		StandIn.Run(0.2f);
		DamageTrigger slash = ch.GetComponentInChildren<AttackSlash>().damageTrigger;
		Assert.True(slash.gameObject.activeSelf);
		rat.GetComponentInChildren<HitBox>().gameObject.SendMessage("OnTriggerEnter2D", slash.GetComponent<Collider2D>());

		// Damage 14, critical x1.6, armour 300/(300+100): 16.8.
		Assert.Equal("16", GameManager.instance.roomGUI.GetChild(0).GetComponentInChildren<UILabel>().text);
		Assert.True(rat.GetComponent<EnemyInstance>().died);
		StandIn.Run(2.1f);
		Assert.True(rat == null);
		// (health 14 + damage 2) / 6 rounded up: three 1-coins.
		Assert.Equal(3, room.coinsGroup.childCount);
		Assert.Equal(1, room.coinsGroup.GetChild(0).GetComponent<Coin>().value);
		JsonData slot = ConfigManager.InventoryPlayerConfig;
		Assert.Equal("[\"Rat\"]", slot["KilledEnemy"].ToJson());
		Assert.Equal(1, (int)slot["ProgressStats"]["EnemyKilled"]);
		Assert.Equal(2f, goal["Rat"]["Quantity"].ToFloat());
		Assert.Equal(1, (int)ConfigManager.achievementsData["currentAchievements"]["Kill100EnemiesInOnePlayThrough"]["quantity"]);
		Assert.Equal(0, room.currentEnemyCount);
		AssertNoException();
	}

	[Fact]
	public void ARatKilledWhileFrozenStaysStillWhenTheFreezeEnds()
	{
		StartGame();
		LoadSlot();
		Random.source = new Fixed(0.99); // no roll hits: the rat drops nothing
		Room room = ScenePrefabs.FightRoom("BedRoom");
		Character ch = ScenePrefabs.Character();
		ScenePrefabs.Enemy("Rat");
		GameObject rat = room.SpawnEnemy("Rat", ch.transform.position + Vector3.right);
		StandIn.Frame();
		EnemyInstance enemy = rat.GetComponent<EnemyInstance>();

		enemy.SetFreeze(true);
		rat.GetComponent<LifeUnit>().OnAttacked(100);
		Assert.True(enemy.died);
		enemy.SetFreeze(false);
		Assert.False(rat.GetComponent<EnemyMovement>().enabled);
		Assert.False(rat.GetComponent<EnemyThinking>().enabled);
		Assert.False(rat.GetComponent<EnemyAttacking>().enabled);
		AssertNoException();
	}

	[Fact]
	public void ASpawnedBatEndsItsSpawnTurnsToTheCharacterItSeesAndItsChargeGoesThroughItsStatesAndHurtsIt()
	{
		StartGame();
		LoadSlot();
		Random.source = new Fixed(0.5); // level 1 draws its second type: Tough
		Room room = ScenePrefabs.FightRoom("BedRoom");
		Character ch = ScenePrefabs.Character();
		GameObject prefab = ScenePrefabs.Enemy("Bat");
		EnemyMovement movement = prefab.GetComponent<EnemyMovement>();
		movement.isFlyer = movement.isFollower = movement.isSpawner = true;
		prefab.GetComponent<EnemyAttacking>().isCharger = true;
		GameObject bat = room.SpawnEnemy("Bat", new Vector3(5, 3), 0, 1);
		movement = bat.GetComponent<EnemyMovement>();
		EnemyThinking thinking = bat.GetComponent<EnemyThinking>();
		EnemyAttacking attacking = bat.GetComponent<EnemyAttacking>();
		Collider2D hitBox = bat.GetComponentInChildren<HitBox>().GetComponent<Collider2D>();
		StandIn.Frame();
		// Tough: the config's health 15 and speed 5 raised by 50 % and 10 %.
		Assert.Equal(22, bat.GetComponent<LifeUnit>().healthMax);
		Assert.Equal(5.5f, movement.speed, 3);
		Assert.False(hitBox.enabled);

		// The spawn ends in its idle state; the first attack's cool-down runs out.
		StandIn.Run(1.7f);
		Assert.True(hitBox.enabled);
		Assert.False(movement.isSpawner);
		Assert.Equal(EnemyStatusEnum.IDLE, thinking.status);

		// The character comes within reach, below the bat on its left diagonal.
		ch.transform.position = bat.transform.position + new Vector3(-0.6f, -1);
		ScenePrefabs.Sees(thinking, ch);
		Assert.Equal(EnemyStatusEnum.FOLLOW_TARGET, thinking.status);
		Assert.Equal(-1, movement.direction);
		Assert.Contains(thinking, ch.followingEnemies);
		List<EnemyAttackStatus> states = new List<EnemyAttackStatus> { attacking.status };
		for (int i = 0; i < 60 && states.Count < 4; i++) {
			StandIn.Frame();
			if (attacking.status == states[states.Count - 1]) continue;
			states.Add(attacking.status);
			// The charge's trigger on the character's hit box.
			if (attacking.status == EnemyAttackStatus.ATTACK) ch.GetComponentInChildren<HitBox>().gameObject.SendMessage("OnTriggerEnter2D", attacking.attackTrigger.GetComponent<Collider2D>());
		}
		Assert.Equal(new[] { EnemyAttackStatus.PREPARE_ATTACK, EnemyAttackStatus.ATTACK, EnemyAttackStatus.AFTER_ATTACK, EnemyAttackStatus.NONE }, states);
		// Damage 5 raised by 30 %: 6, all of it on the main attack's trigger.
		Assert.Equal(ch.lifeUnit.healthMax - 6, ch.lifeUnit.health);
		AssertNoException();
	}

	[Fact]
	public void AHiderWhoseKickTimeRanOutWhileItWasNotIdleKicksOnceItTurnsIdle()
	{
		StartGame();
		LoadSlot();
		Room room = ScenePrefabs.FightRoom("BedRoom");
		Character ch = ScenePrefabs.Character();
		GameObject prefab = ScenePrefabs.Enemy("Spider");
		prefab.AddComponent<EnemySkill>().isHider = true;
		prefab.GetComponent<EnemyMovement>().isFollower = true;
		GameObject spider = room.SpawnEnemy("Spider", ch.transform.position + 3 * Vector3.right);
		EnemyThinking thinking = spider.GetComponent<EnemyThinking>();
		Animator animator = spider.GetComponentInChildren<Animator>();

		// Hidden, it finds no one (physics finds nothing) past its 6 s kick time; then the character comes
		// within its sight.
		StandIn.Run(6.5f);
		ch.transform.position = spider.transform.position + 3 * Vector3.left;
		ScenePrefabs.Sees(thinking, ch);
		Assert.Equal(EnemyStatusEnum.FOLLOW_TARGET, thinking.status);
		Assert.False(animator.GetBool("kick"));

		// The character goes out of its sight: at its next thought it turns idle and kicks.
		ch.transform.position = spider.transform.position + 20 * Vector3.left;
		StandIn.Run(1.1f);
		Assert.Equal(EnemyStatusEnum.IDLE, thinking.status);
		Assert.True(animator.GetBool("kick"));
		AssertNoException();
	}
}
