using LitJson;
using UnityEngine;
using Xunit;

public class CutSceneTests : NightTest
{
	[Fact]
	public void TheFirstNightPlaysTheStartCutSceneThenOpensTheMainQuestWhoseBeginTalkStartsTheMovementTutorialThatTheMovesTakeToItsEnd()
	{
		StartGame();
		SaveSlotTests.OpenSlotScreen();
		ScenePrefabs.Night();
		CutSceneScreen screen = GUIManager.instance.cutSceneScreen;
		ScenePrefabs.StartCutScene(screen);
		ConfigManager.OptionsConfig["settings"]["Skip Intro"]["value"] = 0;
		GUIManager.applySetting("Skip Intro");
		StandIn.Run(0.2f);
		Tap(KeyCode.Space);
		StandIn.Run(3);

		// Night 1 of a new slot: the start cut-scene plays its movie with the game paused and the quests off.
		JsonData main = ConfigManager.instance.questData["main"];
		CutSceneGroup cutScene = screen.cutSceenGroup;
		Assert.True(cutScene.gameObject.activeSelf && Time.timeScale == 0 && !QuestManager.instance.enabled);
		Assert.Same(Resources.Load<MovieTexture>("GUI/CutScenes/StartCutScene"), cutScene.texture.mainTexture);
		StandIn.Run(8);
		Assert.Equal(-1, (int)main["index"]);
		// Its 10 s over: the main quest opens, the night board shows night 1, then the quest's giver talk.
		StandIn.Run(0.5f);
		Assert.Equal(0, (int)main["index"]);
		Assert.Equal(-1, (int)main["seq"]);
		Assert.True(screen.nightStoryBoard.activeSelf && screen.nightText.text == "1" && Time.timeScale == 1);
		StandIn.Run(2);
		Assert.False(cutScene.gameObject.activeSelf || screen.nightStoryBoard.activeSelf);
		Assert.Same(ConfigManager.cutSceneConfig["talkingDialogues"]["Begin"]["talks"], screen.talkingDialogue.talkingsData);

		// Its two lines closed: the quest is taken (seq 0) and the movement tutorial starts at 0a.
		for (int i = 0; i < 4; i++) Tap(KeyCode.Space);
		TutorialManager tutorial = TutorialManager.instance;
		Assert.Equal(0, (int)main["seq"]);
		Assert.Equal(0, tutorial.crIndex);
		Assert.Equal("0a", tutorial.crStep);
		Assert.True(tutorial.listTut["0a"].activeSelf);

		// 0a: walking 7 from where the character came in, and standing.
		Character ch = Character.instance;
		StandIn.Press(KeyCode.RightArrow);
		StandIn.Run(0.1f);
		Assert.Equal(new Vector2(8, 0), ch.GetComponent<Rigidbody2D>().velocity);
		StandIn.Release(KeyCode.RightArrow);
		ch.transform.position += Vector3.right * 8; // carried by the body
		BoxCollider2D floor = ScenePrefabs.FlatformTrigger();
		ScenePrefabs.StandOn(ch, floor);
		Assert.Equal("0b", tutorial.crStep);
		Assert.True(tutorial.listTut["0a"] == null);
		// 0b: a jump; 0c: down and jump through the one-way floor; 0d: an attack.
		Tap(KeyCode.Space);
		Assert.Equal("0c", tutorial.crStep);
		ScenePrefabs.Land(ch);
		// In the air, down and jump is an air jump: the floor left behind is not dropped through.
		StandIn.Press(KeyCode.DownArrow);
		Tap(KeyCode.Space);
		Assert.Equal("0c", tutorial.crStep);
		ScenePrefabs.Land(ch);
		ScenePrefabs.Stand(ch); // on the floor it landed on
		Tap(KeyCode.Space);
		ch.Jump(); // the buffered jump, as the next physics step (its ground check off) does it
		StandIn.Release(KeyCode.DownArrow);
		ch.enabled = true;
		StandIn.Frame();
		Assert.Equal("0d", tutorial.crStep);
		ScenePrefabs.Slash("0_right");
		Tap(KeyCode.J);
		StandIn.Run(1);
		Assert.Equal("0e", tutorial.crStep);
		// 0e: the Technique key ends the tutorial.
		Tap(KeyCode.I);
		Assert.Equal(-1, tutorial.crIndex);
		Assert.True(tutorial.listTut["0e"] == null);
		AssertNoException();
	}

	[Fact]
	public void AKeyPressedDuringTheIntrosFadeLeavesTheGamePausedAndSilent()
	{
		StartGame();
		UIScene.Build();
		CutSceneScreen screen = GUIManager.instance.cutSceneScreen;
		ScenePrefabs.StartCutScene(screen);
		ScenePrefabs.CutScene("Intro");
		screen.dialogsGroup = Child(screen.gameObject, "Dialogs");
		CutSceneScreen.playedCutscene = false;
		screen.enabled = true;
		StandIn.Frame();

		// A key in the intro's first second, while the black screen still fades in: the skip is ignored.
		Tap(KeyCode.Space);
		CutSceneGroup cutScene = screen.cutSceenGroup;
		Assert.True(cutScene.tweenAlpha.enabled && cutScene.texture.gameObject.activeSelf);
		Assert.Equal(0, Time.timeScale);
		Assert.False(SoundManager.instance.sfxGroup.gameObject.activeSelf);
		AssertNoException();
	}
}
