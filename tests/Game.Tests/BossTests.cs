using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BossTests : NightTest
{
	/// <summary>Jump through a talk of one line: a tap shows the whole line, the next press closes it.</summary>
	static void CloseTalk()
	{
		Tap(KeyCode.Space);
		StandIn.Press(KeyCode.Space);
		StandIn.Frame();
		StandIn.Release(KeyCode.Space);
	}

	[Fact]
	public void TheTreeMeetsTheCharacterHidesItsFaceBehindSporesAtEach500DamageDiesAndItsDieTalkSendsTheCharacterBackToTheEscapeRoom()
	{
		StartGame();
		LoadSlot();
		Random.source = new Fixed(0);
		Room room = ScenePrefabs.BossRoom("TheTree");
		ScenePrefabs.TheTree();
		Character ch = ScenePrefabs.Character();
		CutSceneScreen screen = CutSceneScreen.instance = GUIManager.instance.cutSceneScreen;
		ScenePrefabs.Talks(screen);
		EconomyTest.StartQuests();
		// The character's weapon: physics sends its trigger to the hit box it touches.
		DamageTrigger weapon = Add<DamageTrigger>(ch.gameObject, "Weapon");
		weapon.gameObject.AddComponent<BoxCollider2D>();
		weapon.damage = 400;

		TheTree tree = room.SpawnBoss("TheTree", new Vector3(20, 0)).GetComponent<TheTree>();
		RoomGen.generateComplete = true;
		StandIn.Frame();
		Assert.Same(ConfigManager.bossConfig["TheTree"]["meetTalk"], screen.talkingDialogue.talkingsData);
		Assert.Equal(0, Time.timeScale);
		CloseTalk();
		Assert.Equal(1, Time.timeScale);

		// Each 500 taken since the face showed hides it behind spores (one a level from 2000 down); the
		// spores killed, it shows again. Below 2000 and 1000 the tree speaks.
		LifeUnit life = tree.treeLifeUnit;
		List<string> hidings = new List<string>();
		int battleTalks = 0;
		for (int hit = 0; hit < 8; hit++) {
			tree.face.SendMessage("OnTriggerEnter2D", weapon.GetComponent<Collider2D>());
			StandIn.Run(0.3f);
			if (screen.dialogsGroup.activeSelf) {
				battleTalks++;
				CloseTalk();
			}
			StandIn.Run(0.7f);
			if (tree.face.activeSelf) continue;
			hidings.Add(life.health + ": " + tree.sporesGroup.childCount);
			foreach (HitBox spore in tree.sporesGroup.GetComponentsInChildren<HitBox>()) spore.gameObject.SendMessage("OnTriggerEnter2D", weapon.GetComponent<Collider2D>());
			StandIn.Run(0.1f); // the spores and their death bursts gone
			Assert.True(tree.face.activeSelf);
		}
		Assert.Equal(new[] { "2200: 1", "1400: 1", "600: 2" }, hidings);
		Assert.Equal(2, battleTalks);
		Assert.True(life.died);
		Assert.Equal("{\"TheTree\":1}", QuestManager.instance.mainQuestData["huntedBosses"].ToJson());

		// The face explodes and goes; then the die talk, whose end marks the escape room's boss destroyed
		// and puts the character at the escape place.
		StandIn.Run(2f);
		Assert.False(tree.face.activeSelf);
		Assert.Same(ConfigManager.bossConfig["TheTree"]["dieTalk"], screen.talkingDialogue.talkingsData);
		CloseTalk();
		RoomData escape = room.roomData.escapeRoom;
		Assert.True((bool)escape.boss["destroyed"]);
		Assert.Same(escape, Map.instance.startRoom);
		Assert.Equal(room.roomData.escapePos, ch.transform.position);
		AssertNoException();
	}
}
