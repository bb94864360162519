using System.Reflection;
using LitJson;
using UnityEngine;
using static GameTest;

/// <summary>
/// The scene objects and prefabs (engine assets, not written here) that the night's rooms read: the
/// house map's scene parts, the Rooms/Room prefab, the base room's parts, the loading screen and
/// the PreloadAsset scene, the quest board, the door and block prefabs of a generated room; and what
/// moving and fighting read: the character's controller and hit box, the room a fight happens in, the
/// effect prefabs, the slash, enemy and coin prefabs.
/// Each holds only the components and fields its code reads.
/// </summary>
static class ScenePrefabs
{
	static GameObject Prefab<T>(string name) where T : Component
	{
		GameObject g = StandIn.NewPrefab(name);
		g.AddComponent<T>();
		return g;
	}

	/// <summary>The gold counter as the scene carries it: UpdateGold reads its number, then animates it.</summary>
	internal static void GoldCounter()
	{
		UIIngame ui = UIIngame.instance;
		ui.goldLabel.text = "0";
		ui.goldLabel.gameObject.AddComponent<TweenNumericText>();
		ui.goldLabelPlus.gameObject.AddComponent<UpAndGone>().enabled = false;
		ui.goldLabelPlusPrefab = ui.goldLabelPlus.gameObject;
	}

	/// <summary>
	/// The night's scene on the UI root (built before): the loading screen, the talks, the music, the
	/// quest board, the tutorial's hint, and the house's objects and prefabs, with the character as
	/// the scene holds it (EquipmentTests.CharacterRig with its CharController). The player has turned
	/// Skip Intro on (applied as the settings screen does): the first night's start cut-scene is a job
	/// of its own.
	/// </summary>
	internal static void Night()
	{
		GUIManager gui = GUIManager.instance;
		ConfigManager.OptionsConfig["settings"]["Skip Intro"]["value"] = 1;
		GUIManager.applySetting("Skip Intro");
		Loading(gui);
		Talks(gui.cutSceneScreen);
		NightBoard(gui.cutSceneScreen);
		Music();
		QuestBoard();
		TutorialHint();
		GameObject ch = EquipmentTests.CharacterRig();
		ch.AddComponent<CharController>();
		House(ch);
	}

	/// <summary>The night's scene with its UI root, and the house built around the base by GameManager.StartGame (called by hand).</summary>
	internal static void BuildHouse()
	{
		UIScene.Build();
		Night();
		GameManager.instance.StartCoroutine(GameManager.instance.StartGame());
		StandIn.Frame();
	}

	/// <summary>
	/// The scene objects the house map reads (minimap, map legend, character; the camera is the UI
	/// scene's) and the prefabs Rooms/Map and Rooms/Room with the base room's parts.
	/// </summary>
	static void House(GameObject ch)
	{
		GameManager gm = GameManager.instance;
		GoldCounter();
		UIIngame ui = UIIngame.instance;
		ui.mapIconObj = Child(ui.gameObject, "MapIcon");
		Child(ui.mapIconObj, "icon_sprite").AddComponent<UISprite>();
		Child(ui.mapIconObj, "icon_label").AddComponent<UILabel>();
		ui.mapIconContainer = ui.transform;

		gm.keyGroup = new GameObject("KeyGroup").transform;
		gm.bulletsGroup = new GameObject("Bullets").transform;
		gm.mapIconPref = Prefab<UISprite>("MapIcon");
		gm.minimapContainer = new GameObject("MinimapGroup");
		gm.miniMap = Child(gm.minimapContainer, "MiniMap").AddComponent<MiniMap>();
		gm.miniMap.miniRoomPref = new[] { Prefab<UISprite>("MiniRoom") };
		gm.miniMap.gatePref = Prefab<UISprite>("Gate");
		gm.miniMap.linePref = Prefab<UISprite>("Line");
		gm.miniMap.baseIconPref = Prefab<UISprite>("Icon");
		gm.miniMap.roomsGroup = Child(Child(gm.miniMap.gameObject, "Draggable"), "RoomGroup").transform;
		Child(gm.miniMap.roomsGroup.gameObject, "IconGroup");

		gm.blopShadowPref = Prefab<SpriteRenderer>("BlopShadow");
		gm.character = ch.GetComponent<Character>();
		// The HUD's backpack, which a room shows: its prompts, its slots hidden until the Inventory key opens it.
		CharBagUI bag = ui.charBag;
		bag.btnDiscard = UIScene.Button(bag.gameObject, "Jump");
		bag.btnBlueprint = UIScene.Button(bag.gameObject, "Dash");
		bag.slotsGroup.SetActive(false);
		PromptCorner();

		Resources.Load<GameObject>("Rooms/Map").AddComponent<Map>();
		RoomPrefab();
		BaseRoom();
	}

	/// <summary>
	/// Rooms/Room (its parts, and the shade atlas that the first RoomGen to start keeps for every room
	/// after it).
	/// </summary>
	static void RoomPrefab()
	{
		RoomParts(Resources.Load<GameObject>("Rooms/Room"));
		foreach (string shade in ConfigManager.RoomGenConfig["extShade"].ToArrayString()) {
			Resources.Load<Sprite>("Environments/Blocks/ExtShade/Surround_Shade_Atlas/" + shade);
		}
	}

	/// <summary>
	/// A room: the Room with its groups and layers, the bounds (Left/Bottom/Right/Top boxes), the main
	/// light, the door's prompt, and the RoomGen after it (its Start reads the name Room's Start gives)
	/// with its fog.
	/// </summary>
	internal static Room RoomParts(GameObject go)
	{
		Room room = go.AddComponent<Room>();
		room.enemiesGroup = Child(go, "Enemies").transform;
		room.itemsGroup = Child(go, "Items").transform;
		room.coinsGroup = Child(go, "Coins").transform;
		room.npcsGroup = Child(go, "Npcs").transform;
		room.bgsGroup = Child(go, "Bgs").transform;
		room.lightsGroup = Child(go, "Lights").transform;
		room.switchsGroup = Child(go, "Switchs").transform;
		room.activitiesGroup = Child(go, "Activities").transform;
		room.backgroundLayer = Child(go, "Background").transform;
		room.foregroundLayer = Child(go, "Foreground").transform;
		room.flatformGroup = Child(go, "Flatforms").transform;
		room.bounds = Child(go, "Bounds").transform;
		foreach (string side in new[] { "Left", "Bottom", "Right", "Top" }) Child(room.bounds.gameObject, side).AddComponent<BoxCollider2D>();
		room.mainLightPref = Prefab<LightObject>("MainLight");
		room.portalOpenGUIPref = Prompt();
		go.AddComponent<RoomGen>().fogSquarePref = Prefab<SpriteRenderer>("FogSquare");
		return room;
	}

	/// <summary>
	/// What the base room's Start reads: the scene's rat-hole group and HUD groups, the base's
	/// construction visuals (Prefabs/Construction: the production buildings' first places), the
	/// enemies its first build preloads and the portals of its doors.
	/// </summary>
	static void BaseRoom()
	{
		GameManager gm = GameManager.instance;
		gm.ratHoleGroup = new GameObject("RatHoleGroup").AddComponent<RatHoleGroup>().transform;
		UIIngame ui = UIIngame.instance;
		ui.roomNameText = Add<UILabel>(ui.gameObject, "RoomName");
		ui.roomNameText.gameObject.AddComponent<TweenAlpha>();
		ui.healthGroup = Child(ui.gameObject, "HealthGroup").transform;
		ui.goldGroup = Child(ui.gameObject, "GoldGroup").transform;

		GameObject construction = Resources.Load<GameObject>("Prefabs/Construction");
		ConstructionVisual visual = construction.AddComponent<ConstructionVisual>();
		visual.Workshop = new[] { Child(construction, "Workshop") };
		visual.Garrison = new[] { Child(construction, "Garrison") };
		visual.NutStorage = new[] { Child(construction, "NutStorage") };
		visual.JunkStorage = new[] { Child(construction, "JunkStorage") };
		foreach (JsonData enemy in ConfigManager.gameProgressConfig["enemies"]) Enemy((string)enemy);
		Portals();
	}

	/// <summary>The door prefabs (Environments/Blocks/Portal/&lt;id&gt;): a (trigger) box and the "Model" sprite.</summary>
	static void Portals()
	{
		foreach (string portal in ConfigManager.RoomGenConfig["portals"].ToArrayString()) {
			GameObject go = Resources.Load<GameObject>("Environments/Blocks/Portal/" + portal);
			go.AddComponent<BoxCollider2D>();
			Add<SpriteRenderer>(go, "Model");
		}
	}

	/// <summary>
	/// The loading screen's parts (the black screen's Loading and Falled, its fade 0 to 1 that
	/// calls back OnLoadingTweenFinish) on the UI scene's cut-scene screen, enabled after the boot's
	/// intro; and the "PreloadAsset" scene, which holds the PreloadSprites object.
	/// </summary>
	static void Loading(GUIManager gui)
	{
		CutSceneScreen screen = gui.cutSceneScreen;
		CutSceneScreen.playedCutscene = true;
		foreach (string part in new[] { "Loading", "Falled" }) Child(screen.blackScreen.gameObject, part).SetActive(false);
		TweenAlpha fade = screen.blackScreen.GetComponent<TweenAlpha>();
		fade.from = 0;
		fade.to = 1;
		fade.enabled = false;
		EventDelegate.Add(fade.onFinished, screen.OnLoadingTweenFinish);
		screen.loadingGroup.SetActive(false);
		screen.enabled = true;
		StandIn.scenes["PreloadAsset"] = delegate { new GameObject("PreloadSprites").AddComponent<PreloadSprites>(); };
	}

	/// <summary>
	/// The quest board (GameManager.questBoard) as the scene holds it, with its action tree, the tree's
	/// item prefab and the side quests' group with its prefabs.
	/// </summary>
	internal static void QuestBoard()
	{
		GameObject boardObject = new GameObject("QuestBoard");
		boardObject.AddComponent<UIPanel>();
		boardObject.AddComponent<TweenAlpha>();
		QuestBoard board = boardObject.AddComponent<QuestBoard>();
		QuestActionTree tree = board.questActionTree = ActionItem<QuestActionTree>(Child(boardObject, "Tree"));
		tree.questBoard = board;
		tree.questNameText = tree.text;
		tree.questActionItemPref = ActionItem<QuestActionItem>(StandIn.NewPrefab("QuestActionItem")).gameObject;
		board.sideQuestGroup = Child(boardObject, "SideQuests").AddComponent<SideQuestGroupController>();
		board.sideQuestGroup.sideQuestGroup = board.sideQuestGroup.transform;
		SideQuestBoard sideQuestBoard = StandIn.NewPrefab("SideQuestBoard").AddComponent<SideQuestBoard>();
		sideQuestBoard.descText = Child(sideQuestBoard.gameObject, "Desc").AddComponent<UILabel>();
		sideQuestBoard.particlePref = Child(sideQuestBoard.gameObject, "Particle");
		sideQuestBoard.particlePref.AddComponent<ParticleSystem>();
		sideQuestBoard.seqGroup = Child(sideQuestBoard.gameObject, "Seq").transform;
		TargetLabel label = StandIn.NewPrefab("TargetLabel").AddComponent<TargetLabel>();
		label.targetText = Child(label.gameObject, "Text").AddComponent<UILabel>();
		label.exclamIcon = Child(label.gameObject, "Icon").AddComponent<UISprite>();
		label.targetToggle = label.gameObject.AddComponent<UIToggle>();
		label.checkSprite = Child(label.gameObject, "Check").AddComponent<UISprite>();
		sideQuestBoard.seqObjPref = label.gameObject;
		board.sideQuestGroup.sideQuestPref = sideQuestBoard.gameObject;
		GameManager.instance.questBoard = board;
	}

	static T ActionItem<T>(GameObject g) where T : QuestActionItem
	{
		T item = g.AddComponent<T>();
		item.text = Child(g, "Text").AddComponent<UILabel>();
		item.icon = Child(g, "Icon").AddComponent<UISprite>();
		item.displayGroup = Child(g, "Display").transform;
		item.subActionsGroup = Child(g, "SubActions").transform;
		item.particlePref = Child(g, "Particle");
		item.particlePref.AddComponent<ParticleSystem>();
		item.finishToogle = Child(g, "Toggle").AddComponent<UIToggle>();
		GameObject check = Child(item.finishToogle.gameObject, "Check");
		check.AddComponent<UISprite>();
		check.AddComponent<TweenScale>();
		return item;
	}

	/// <summary>The cut-scene screen's talk: inactive "Dialogs" with its TalkingDialogue.</summary>
	internal static void Talks(CutSceneScreen screen)
	{
		screen.dialogsGroup = Child(screen.gameObject, "Dialogs");
		screen.talkingDialogue = screen.dialogsGroup.AddComponent<TalkingDialogue>();
		screen.talkingDialogue.contentText = Add<UILabel>(screen.dialogsGroup, "Content");
		screen.talkingDialogue.npcAvatar = Add<UISprite>(screen.dialogsGroup, "Avatar");
		screen.dialogsGroup.SetActive(false);
	}

	/// <summary>The cut-scene screen's night board, with the night's number and tip.</summary>
	internal static void NightBoard(CutSceneScreen screen)
	{
		screen.nightStoryBoard = Child(screen.gameObject, "NightStoryBoard");
		screen.nightStoryBoard.SetActive(false);
		screen.nightText = Add<UILabel>(screen.nightStoryBoard, "Night");
		screen.nightStoryText = Add<UILabel>(screen.nightStoryBoard, "Story");
	}

	/// <summary>The sound manager's two theme and two ambience sources, which a room's music alternates, and the HUD's music name.</summary>
	internal static void Music()
	{
		UIIngame.instance.musicNameLabel = Add<UILabel>(UIIngame.instance.gameObject, "MusicName");
		SoundManager sound = SoundManager.instance;
		sound.themeMusic = new[] { Add<AudioSource>(sound.gameObject, "Theme"), Add<AudioSource>(sound.gameObject, "Theme") };
		sound.amMusics = new[] { Add<AudioSource>(sound.gameObject, "Ambience"), Add<AudioSource>(sound.gameObject, "Ambience") };
	}

	/// <summary>The tutorial's hint (GUI/Tutorial/TutPref): a bubble with its mark and frame, and the prefab of its label.</summary>
	static void TutorialHint()
	{
		GameObject go = Resources.Load<GameObject>("GUI/Tutorial/TutPref");
		TutorialItem hint = go.AddComponent<TutorialItem>();
		hint.bubble = Add<UISprite>(go, "Bubble");
		hint.mark = Add<UISprite>(go, "Mark");
		hint.frame = Add<UISprite>(go, "Frame");
		hint.tutLabelPref = Prefab<UILabel>("TutLabel");
	}

	/// <summary>The HUD's bottom-left corner that a prompt sits in, placed through the GUI camera, over its key image (GUI/ButtonImageTop).</summary>
	static void PromptCorner()
	{
		UIIngame ui = UIIngame.instance;
		ui.bottomLeft = Child(ui.gameObject, "BottomLeft").transform;
		ui.guiCamera = Add<Camera>(ui.gameObject, "GUICamera");
		Resources.Load<GameObject>("GUI/ButtonImageTop").AddComponent<UISprite>();
	}

	/// <summary>A door's prompt: InputGUI on the Interact key, with the parts CustomButton reads, its scale tween on a child.</summary>
	static GameObject Prompt()
	{
		GameObject go = StandIn.NewPrefab("PortalOpenGUI");
		InputGUI prompt = go.AddComponent<InputGUI>();
		prompt.buttonName = "Interact";
		prompt.twScale = Add<TweenScale>(go, "Scale");
		prompt.keyCodeLabel = Add<UILabel>(go, "Key");
		prompt.actionLabel = Add<UILabel>(go, "Action");
		prompt.targetLabel = Add<UILabel>(go, "Target");
		prompt.circleSprite = Add<UISprite>(go, "Circle");
		prompt.shadowSprite = Add<UISprite>(go, "Shadow");
		return go;
	}

	/// <summary>
	/// An enemy prefab Enemies/&lt;name&gt; (art: a blank placeholder) with the scripts it carries: its
	/// body box, the model's animator, a flesh hit box and the main attack's trigger.
	/// </summary>
	internal static GameObject Enemy(string name)
	{
		GameObject g = Resources.Load<GameObject>("Enemies/" + name);
		g.AddComponent<BoxCollider2D>();
		g.AddComponent<Rigidbody2D>();
		LifeUnit life = g.AddComponent<LifeUnit>();
		life.teamId = 1;
		life.materialType = MATERIAL_TYPE.flesh;
		g.AddComponent<EnemyMovement>();
		g.AddComponent<EnemyAttacking>();
		g.AddComponent<EnemyThinking>();
		g.AddComponent<EnemyInstance>();
		Add<Animator>(g, "Animation");
		Add<HitBox>(g, "HitBox").gameObject.AddComponent<BoxCollider2D>();
		DamageTrigger attack = Add<DamageTrigger>(g, "AttackTrigger");
		attack.teamId = 1;
		attack.gameObject.AddComponent<BoxCollider2D>();
		return g;
	}

	/// <summary>
	/// What a room's generation reads: the logic blocks (Environments/BlockLogic/&lt;id&gt;, each with
	/// its GameBlock), the chests (Prefabs/Coffers/&lt;name&gt;: a box the spawn stands on the floor),
	/// each room's light switch (Activities/Switchs/Switch_&lt;room&gt;: its on and off sprites), a
	/// floor dirt sprite, and the scene's effect prefabs ("Prefabs": an enemy's death particle).
	/// </summary>
	internal static void RoomContents()
	{
		JsonData blocks = ConfigManager.ObjectBlockConfigLogic;
		foreach (string id in blocks.Keys) {
			GameBlock block = Resources.Load<GameObject>("Environments/BlockLogic/" + id).AddComponent<GameBlock>();
			block.ladder = ExtensionMethods.ContainsKey(blocks[id]["positionLevel"], "ladder");
		}
		foreach (string name in ConfigManager.coffersConfig["coffers"].Keys) Resources.Load<GameObject>("Prefabs/Coffers/" + name).AddComponent<BoxCollider2D>();
		foreach (string name in ConfigManager.RoomGenConfig["rooms"].Keys) {
			GameObject go = Resources.Load<GameObject>("Activities/Switchs/Switch_" + name);
			SwitchController light = go.AddComponent<SwitchController>();
			light.onSprite = Child(go, "On").transform;
			light.offSprite = Child(go, "Off").transform;
		}
		Resources.Load<Sprite>("Environments/Common/DirtyBgAtlas/Dirt");
		Prefabs effects = new GameObject("Prefabs").AddComponent<Prefabs>();
		effects.particle_Enemy_Die = Prefab<ParticleSystem>("EnemyDie");
	}

	/// <summary>
	/// The player's character as the scene holds it (EquipmentTests.CharacterRig) with its controller
	/// and hit box, under the UI scene, shown as the night's start shows it.
	/// </summary>
	internal static Character Character()
	{
		GameManager gm = GameManager.instance;
		gm.uiRoot = UIScene.Build().GetComponentInParent<UIRoot>();
		gm.blopShadowPref = Prefab<SpriteRenderer>("BlopShadow");
		TutorialManager.instance = gm.gameObject.AddComponent<TutorialManager>();
		AchievementManager.instance = gm.gameObject.AddComponent<AchievementManager>();
		GameObject go = EquipmentTests.CharacterRig();
		go.AddComponent<CharController>();
		go.GetComponent<LifeUnit>().materialType = MATERIAL_TYPE.flesh;
		GameObject hitBox = Add<HitBox>(go, "HitBox").gameObject;
		hitBox.AddComponent<BoxCollider2D>();
		hitBox.AddComponent<TweenScale>(); // a crouch shrinks it
		StandIn.Frame();
		go.SetActive(true);
		StandIn.Frame();
		return go.GetComponent<Character>();
	}

	/// <summary>Physics finds no floor here: the landing that Character.CheckGrounded sees refills the jumps.</summary>
	internal static void Land(Character ch)
	{
		typeof(Character).GetField("jumpCountCurrent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ch, ch.JumpCountMax);
	}

	/// <summary>Physics finds nothing here: the enemy's see-range query (EnemyThinking.FindTarget) finding the character.</summary>
	internal static void Sees(EnemyThinking enemy, Character ch)
	{
		typeof(EnemyThinking).GetMethod("OnFoundTarget", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(enemy, new object[] { ch.gameObject });
	}

	/// <summary>
	/// The room a fight happens in (its own Start, the room's build, is not on these jobs), the
	/// effect prefabs a hit and a death instantiate, and the damage numbers' prefab.
	/// </summary>
	internal static Room FightRoom(string name)
	{
		GameObject go = new GameObject("Room");
		Room room = go.AddComponent<Room>();
		room.enabled = false;
		room.roomData = new RoomData(name);
		room.enemiesGroup = Child(go, "Enemies").transform;
		room.coinsGroup = Child(go, "Coins").transform;
		global::Room.instance = room;
		GameObject prefabs = new GameObject("Prefabs");
		Prefabs p = prefabs.AddComponent<Prefabs>();
		p.particle_Enemy_Die = Prefab<ParticleSystem>("EnemyDie");
		p.particle_Enemy_Die.AddComponent<CFX_AutoDestructShuriken>().enabled = false; // a death enables it
		p.particle_Impact_Flesh = Prefab<ParticleSystem>("ImpactFlesh");
		GameManager gm = GameManager.instance;
		gm.damageUpPref = StandIn.NewPrefab("DamageUp");
		gm.damageUpPref.AddComponent<TweenPosition>();
		Add<UILabel>(gm.damageUpPref, "Label");
		gm.roomGUI = new GameObject("RoomGUI").transform;
		return room;
	}



	/// <summary>The slash prefab Prefabs/Slash/&lt;name&gt;: its particles and its damage trigger's box.</summary>
	internal static void Slash(string name)
	{
		GameObject g = Resources.Load<GameObject>("Prefabs/Slash/" + name);
		g.AddComponent<ParticleSystem>();
		g.AddComponent<AttackSlash>();
		Add<DamageTrigger>(g, "DamageTrigger").gameObject.AddComponent<BoxCollider2D>();
	}

	/// <summary>A coin prefab Prefabs/Misc/Coin&lt;value&gt;.</summary>
	internal static void Coin(int value)
	{
		GameObject g = Resources.Load<GameObject>("Prefabs/Misc/Coin" + value);
		g.AddComponent<Rigidbody2D>();
		g.AddComponent<BoxCollider2D>();
		g.AddComponent<Coin>().value = value;
	}

	// Backpack and full map

	/// <summary>
	/// The HUD backpack's content (CharBagUI, EquipmentTests.BackpackView): its slots in the slot grid
	/// (ButtonBase with its Icon and Label), the selected slot's group with the material's name and the
	/// discard question, the discard and blueprint prompts; the slots hidden, the bag shown as a room's
	/// start shows it outside the base.
	/// </summary>
	internal static CharBagUI Backpack(int slots)
	{
		CharBagUI bag = UIIngame.instance.charBag;
		bag.slots = new ButtonBase[slots];
		for (int i = 0; i < slots; i++) {
			bag.slots[i] = Add<ButtonBase>(bag.slotsGrid.gameObject, "Slot");
			Add<UISprite>(bag.slots[i].gameObject, "Icon");
			Add<UILabel>(bag.slots[i].gameObject, "Label");
		}
		bag.selectedGroup = Child(bag.gameObject, "Selected").transform;
		bag.materialName = Add<UILabel>(bag.selectedGroup.gameObject, "MaterialName");
		bag.discardText = Add<UILabel>(bag.selectedGroup.gameObject, "Discard");
		bag.btnDiscard = UIScene.Button(bag.gameObject, "Jump");
		bag.btnBlueprint = UIScene.Button(bag.gameObject, "Dash");
		bag.slotsGroup.SetActive(false);
		bag.gameObject.SetActive(true);
		StandIn.Frame();
		return bag;
	}

	/// <summary>
	/// The HUD's minimap (GameManager.minimapContainer): its small and full groups, the minimap in the
	/// small one with its dark backing, its draggable content and the position icon's pulse (alpha and
	/// scale tweens).
	/// </summary>
	internal static MiniMap FullMap()
	{
		GameManager gm = GameManager.instance;
		gm.minimapContainer = new GameObject("MinimapGroup");
		gm.smallMiniMapGroup = Child(gm.minimapContainer, "Small").transform;
		gm.fullMiniMapGroup = Child(gm.minimapContainer, "Full").transform;
		gm.fullMiniMapGroup.gameObject.SetActive(false);
		gm.miniMap = Add<UIPanel>(gm.smallMiniMapGroup.gameObject, "MiniMap").gameObject.AddComponent<MiniMap>();
		Child(gm.miniMap.gameObject, "BlackSprite");
		Child(gm.miniMap.gameObject, "Draggable");
		gm.miniMap.positionIcon = Add<UISprite>(gm.miniMap.gameObject, "Position");
		gm.miniMap.positionIcon.gameObject.AddComponent<TweenAlpha>();
		gm.miniMap.positionIcon.gameObject.AddComponent<TweenScale>();
		return gm.miniMap;
	}

	// Cut-scenes and tutorials

	/// <summary>
	/// The cut-scene screen's player (CutSceneGroup, inactive: its black screen with the fade, its
	/// close button) and the start cut-scene's prefab GUI/CutScenes/StartCutScene: the video's texture
	/// with its VideoCutScene, subtitle and movie (art: a blank movie of that name, whose duration the
	/// config gives).
	/// </summary>
	internal static void StartCutScene(CutSceneScreen screen)
	{
		GameObject group = Child(screen.gameObject, "CutSceneGroup");
		group.SetActive(false);
		CutSceneGroup player = screen.cutSceenGroup = group.AddComponent<CutSceneGroup>();
		player.blackScreen = Add<UISprite>(group, "BlackScreen");
		player.tweenAlpha = player.blackScreen.gameObject.AddComponent<TweenAlpha>();
		player.tweenAlpha.enabled = false;
		player.closeButton = Child(group, "Close");
		player.closeButton.SetActive(false);
		CutScene("StartCutScene");
	}

	/// <summary>A cut-scene's prefab GUI/CutScenes/&lt;id&gt;: the video's texture with its VideoCutScene, subtitle and movie (art: a blank movie of that name).</summary>
	internal static void CutScene(string id)
	{
		GameObject go = Resources.Load<GameObject>("GUI/CutScenes/" + id);
		go.AddComponent<UITexture>();
		go.AddComponent<AudioSource>();
		VideoCutScene video = go.AddComponent<VideoCutScene>();
		video.movie = Resources.Load<MovieTexture>("GUI/CutScenes/" + id);
		video.sub = Add<UILabel>(go, "Sub");
	}

	/// <summary>A one-way floor of the room (its flatforms' group), on the FlatformTrigger layer: a box the character can drop through.</summary>
	internal static BoxCollider2D FlatformTrigger()
	{
		GameObject go = Child(global::Room.instance.flatformGroup.gameObject, "FlatformTrigger");
		go.layer = LayerMask.NameToLayer("FlatformTrigger");
		return go.AddComponent<BoxCollider2D>();
	}

	/// <summary>
	/// Physics finds no floor here: the character standing for a frame on the box its ground check
	/// (off for that frame) would find, which stays the box it last stood on.
	/// </summary>
	internal static void StandOn(Character ch, BoxCollider2D floor)
	{
		typeof(Character).GetField("flatformCollider", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ch, floor);
		Stand(ch);
		StandIn.Frame();
		ch.enabled = true;
	}

	// Boss TheTree

	/// <summary>
	/// A boss's room as its portal opens it (BossRoomPortal.Start, then Room.Start, disabled here: its
	/// build is not on this job): the room a fight happens in, the static &lt;boss&gt;Room, a boss room,
	/// whose escape is the BedRoom its portal stood in, at the portal's place; Rooms/Room with its Room
	/// disabled (the room the escape loads); the scene's boss health bar (its slider, icon and phase
	/// flag, hidden), arrow indicators (their arrow prefab), bullets, the minimap group (hidden in a
	/// boss room) and the map (disabled: the house it builds is not on this job); and the teleport and
	/// wood impact effects.
	/// </summary>
	internal static Room BossRoom(string boss)
	{
		Room room = FightRoom(boss + "Room");
		room.roomData.isStatic = true;
		room.isBossRoom = true;
		room.roomData.escapeRoom = new RoomData("BedRoom");
		room.roomData.escapeRoom.boss = new JsonData();
		room.roomData.escapeRoom.boss["position"] = "30,0";
		room.roomData.escapePos = new Vector3(30, 0);
		Resources.Load<GameObject>("Rooms/Room").AddComponent<Room>().enabled = false;

		GameManager gm = GameManager.instance;
		GameObject bar = new GameObject("BossHealthBar");
		bar.SetActive(false);
		gm.bossHealthBar = bar.AddComponent<BossHealthBar>();
		Add<UISlider>(bar, "Slider");
		gm.bossHealthBar.bossIcon = Add<UISprite>(bar, "Icon");
		gm.bossHealthBar.flag = Child(bar, "Flag").transform;
		ArrowIndicatorController arrows = new GameObject("ArrowIndicators").AddComponent<ArrowIndicatorController>();
		ArrowIndicator arrow = Prefab<ArrowIndicator>("Arrow").GetComponent<ArrowIndicator>();
		arrow.targetIcon = Add<UISprite>(arrow.gameObject, "Icon");
		arrow.arrowTrans = Child(arrow.gameObject, "Pointer").transform;
		arrow.twPos = arrow.arrowTrans.gameObject.AddComponent<TweenPosition>();
		arrows.arrowPref = arrow.gameObject;
		gm.bulletsGroup = new GameObject("Bullets").transform;
		gm.minimapContainer = new GameObject("MinimapGroup");
		gm.minimapContainer.SetActive(false);
		Map map = new GameObject("Map").AddComponent<Map>();
		map.enabled = false;
		map.miniMap = Add<MiniMap>(gm.minimapContainer, "MiniMap");
		Map.instance = map;
		Prefabs effects = Prefabs.instance;
		effects.particle_Enemy_Teleport = Prefab<ParticleSystem>("TeleportIn");
		effects.particle_Enemy_Teleport_to = Prefab<ParticleSystem>("TeleportOut");
		effects.particle_Impact_Wood = Prefab<ParticleSystem>("ImpactWood");
		return room;
	}

	/// <summary>
	/// The boss prefab Enemies/Bosses/TheTree: its life (team 1, 3000, wood) and damage scaler, the
	/// face (its hit box, 0.3 s scale tween, animator and the explosion its death plays), the face's 5
	/// places, the 10 spore and 20 seed places, the spores' group, the spawns' group of 3, the spore
	/// prefab (TheSpore: its growth stages, flight tween, life and hit box), and its timers
	/// as [min, max] pairs, long enough that no attack and no timed hiding comes within the fight.
	/// </summary>
	internal static void TheTree()
	{
		GameObject go = Resources.Load<GameObject>("Enemies/Bosses/TheTree");
		LifeUnit life = go.AddComponent<LifeUnit>();
		life.teamId = 1;
		life.healthMax = life.health = 3000;
		life.materialType = MATERIAL_TYPE.wood;
		go.AddComponent<DamageScaler>();
		TheTree tree = go.AddComponent<TheTree>();
		tree.mainBossName = "TheTree";
		tree.nameList = new[] { "TheTree" };
		tree.treeLifeUnit = life;
		tree.face = Child(go, "Face");
		tree.face.AddComponent<HitBox>();
		tree.face.AddComponent<BoxCollider2D>();
		tree.face.AddComponent<TweenScale>().duration = 0.3f;
		Add<Animator>(tree.face, "Animation");
		PlayExplosionRenderer explosion = Add<PlayExplosionRenderer>(tree.face, "Explosion");
		explosion.enabled = false;
		explosion.gameObject.AddComponent<BoxCollider2D>();
		explosion.explodePref = Prefab<ParticleSystem>("Explosion");
		tree.facePositions = Places(go, "FacePositions", 5, new Vector3(-8, 4), Vector3.right * 4);
		tree.sporePositions = Places(go, "SporePositions", 10, new Vector3(-9, 1), Vector3.right * 2);
		tree.seedPositions = Places(go, "SeedPositions", 20, new Vector3(-10, 10), Vector3.right);
		tree.sporesGroup = Child(go, "Spores").transform;
		tree.spawnsGroup = Places(go, "Spawns", 3, new Vector3(-6, 0), Vector3.right * 6);
		tree.missileTimer = tree.blowTimer = tree.flowerTimer = tree.dropSeedsTimer = tree.transformTimer = new float[] { 60, 60 };

		GameObject spore = StandIn.NewPrefab("Spore");
		TheSpore theSpore = spore.AddComponent<TheSpore>();
		theSpore.Spores = new Transform[3];
		for (int i = 0; i < 3; i++) {
			theSpore.Spores[i] = Child(spore, "Spore" + i).transform;
			Add<Animator>(theSpore.Spores[i].gameObject, "Animation");
			theSpore.Spores[i].gameObject.SetActive(i == 0);
		}
		spore.AddComponent<TweenPosition>().enabled = false;
		LifeUnit sporeLife = spore.AddComponent<LifeUnit>();
		sporeLife.teamId = 1;
		sporeLife.healthMax = 100;
		sporeLife.materialType = MATERIAL_TYPE.wood;
		Add<HitBox>(spore, "HitBox").gameObject.AddComponent<BoxCollider2D>();
		tree.sporePref = spore;
	}

	/// <summary>A group of count places, the first at start, each the step after the one before.</summary>
	static Transform Places(GameObject parent, string name, int count, Vector3 start, Vector3 step)
	{
		GameObject group = Child(parent, name);
		for (int i = 0; i < count; i++) Child(group, name + i).transform.localPosition = start + step * i;
		return group.transform;
	}

	// Activities

	/// <summary>
	/// The room an activity stands in (FightRoom with its activities, items and lights groups, the
	/// current room), drawn on the minimap as the map draws each room, with the prefab of its icons;
	/// the HUD's corner the prompts sit in (PromptCorner); and the HUD's gold panel.
	/// </summary>
	internal static Room ActivityRoom(string name)
	{
		Room room = FightRoom(name);
		room.activitiesGroup = Child(room.gameObject, "Activities").transform;
		room.itemsGroup = Child(room.gameObject, "Items").transform;
		room.lightsGroup = Child(room.gameObject, "Lights").transform;
		GameManager gm = GameManager.instance;
		gm.room = room.transform;
		gm.mapIconPref = Prefab<UISprite>("MapIcon");
		gm.keyGroup = new GameObject("KeyGroup").transform;
		gm.miniMap = new GameObject("MiniMap").AddComponent<MiniMap>();
		gm.miniMap.miniRoomPref = new[] { Prefab<UISprite>("MiniRoom") };
		gm.miniMap.roomsGroup = Child(gm.miniMap.gameObject, "RoomGroup").transform;
		GameObject map = new GameObject("Map");
		map.SetActive(false);
		gm.miniMap.map = map.AddComponent<Map>();
		gm.miniMap.AddRoom(room.roomData, 0, 0);
		PromptCorner();
		UIIngame.instance.goldGroup = Add<UIPanel>(UIIngame.instance.gameObject, "GoldGroup").transform;
		return room;
	}

	/// <summary>Physics finds no floor here: the character standing still on one (its own ground check off).</summary>
	internal static void Stand(Character ch)
	{
		ch.enabled = false;
		ch.isGrounded = true;
	}

	/// <summary>A held activity's prefab Activities/&lt;name&gt;: its trigger box, the looks before and after, its prompt and the prompt's place.</summary>
	static T Activity<T>(string name) where T : InteractObject
	{
		GameObject go = Resources.Load<GameObject>("Activities/" + name);
		go.AddComponent<BoxCollider2D>().isTrigger = true;
		T activity = go.AddComponent<T>();
		activity.preInteractGroup = Child(go, "PreInteract").transform;
		activity.aftInteractGroup = Child(go, "AftInteract").transform;
		activity.openLabelPref = Prompt();
		activity.openLabelPos = Child(go, "OpenLabelPos").transform;
		return activity;
	}

	/// <summary>
	/// The slot machine (Activities/SlotMachine) and its screen's prefab (SlotMachineUI): the pay
	/// table, three columns of three symbols, the bet label, the rewards row with its item prefab,
	/// the spin, close and rewards prompts; and the backpack's gold counter that a bet counts down.
	/// </summary>
	internal static void SlotMachine()
	{
		UILabel gold = UIIngame.instance.charBag.goldText;
		gold.text = "0";
		gold.gameObject.AddComponent<TweenNumericText>();
		GameObject go = StandIn.NewPrefab("SlotMachineUI");
		SlotMachineUI ui = go.AddComponent<SlotMachineUI>();
		ui.slotsTable = Add<SlotTable>(go, "SlotTable");
		ui.slotsTable.linesGroup = Child(ui.slotsTable.gameObject, "Lines").transform;
		ui.slotsTable.twPosTable = ui.slotsTable.gameObject.AddComponent<TweenPosition>();
		ui.slotsTable.twRotArrows = ui.slotsTable.gameObject.AddComponent<TweenRotation>();
		ui.slotsColumnTrans = Child(go, "Columns").transform;
		for (int i = 0; i < 3; i++) {
			GameObject column = Child(ui.slotsColumnTrans.gameObject, "Column");
			column.AddComponent<SlotsColumn>();
			for (int j = 0; j < 3; j++) Add<UISprite>(column, "Item");
		}
		ui.lblCoinAmount = Add<UILabel>(go, "CoinAmount");
		ui.lblCoinAmount.gameObject.AddComponent<TweenScale>();
		ui.slotsRewards = Child(go, "Rewards").transform;
		ui.startSpinBtn = UIScene.Button(go, "Jump").gameObject;
		ui.startSpinBtn.AddComponent<UIWidget>();
		UIScene.Button(Child(go, "BottomRightAnchor"), "Technique");
		UIScene.Button(Child(go, "LeftAnchor"), "Interact");
		ListItem reward = Prefab<ListItem>("RewardItem").GetComponent<ListItem>();
		reward.gameObject.AddComponent<TweenAlpha>();
		reward.label = Add<UILabel>(reward.gameObject, "Label");
		reward.icon = Add<UISprite>(reward.gameObject, "Icon");
		reward.topLabel = Add<UILabel>(reward.gameObject, "TopLabel");
		ui.rewardItemPref = reward.gameObject;
		Activity<SlotMachine>("SlotMachine").slotMachineUIPref = go;
	}

	/// <summary>A diary page Activities/DiaryPage&lt;n&gt; (DiaryPaper) and the prefab of the page it shows (DiaryPage: its text and signature).</summary>
	internal static void DiaryPage(int n)
	{
		DiaryPage page = Prefab<DiaryPage>("DiaryPage").GetComponent<DiaryPage>();
		page.lbContent = Add<UILabel>(page.gameObject, "Content");
		page.lbSignature = Add<UILabel>(page.gameObject, "Signature");
		Activity<DiaryPaper>("DiaryPage" + n).DiaryPagePref = page.gameObject;
	}

	/// <summary>
	/// The chests Prefabs/Coffers/&lt;name&gt; (Coffer: box, prompt, closed, open and glow sprites),
	/// the particle an item drop plays (GUIManager.cofferItemParticle) and the card it shows
	/// (Prefabs/Coffers/ScrollDrop with its label and its InvCard prefab, placed through the UI camera).
	/// </summary>
	internal static void Coffers()
	{
		foreach (string name in ConfigManager.coffersConfig["coffers"].Keys) Resources.Load<GameObject>("Prefabs/Coffers/" + name).AddComponent<BoxCollider2D>().isTrigger = true;
		CofferScripts();
		GUIManager gui = GUIManager.instance;
		gui.cofferItemParticle = Prefab<ParticleSystem>("CofferItemParticle");
		gui.tooltipContainer = Child(gui.gameObject, "Tooltips");
		gui.uiCamera.gameObject.AddComponent<Camera>();
		GameObject card = Resources.Load<GameObject>("Prefabs/Coffers/ScrollDrop");
		ScrollDrop drop = card.AddComponent<ScrollDrop>();
		drop.label = Add<UILabel>(card, "Label");
		drop.label.gameObject.AddComponent<TweenAlpha>();
		drop.invCardPrefab = InvCard();
	}

	/// <summary>The chests' Coffer on Prefabs/Coffers/&lt;name&gt; (prompt, closed, open and glow sprites), their box given apart.</summary>
	internal static void CofferScripts()
	{
		foreach (string name in ConfigManager.coffersConfig["coffers"].Keys) {
			GameObject go = Resources.Load<GameObject>("Prefabs/Coffers/" + name);
			Coffer coffer = go.AddComponent<Coffer>();
			coffer.openLabelPref = Prompt();
			coffer.closeSprite = Add<SpriteRenderer>(go, "Close");
			coffer.openSprite = Add<SpriteRenderer>(go, "Open");
			coffer.glowSprite = Add<SpriteRenderer>(go, "Glow");
		}
	}

	/// <summary>An item card's prefab (InvCard): its labels, sprites, stats, skills list and stars, its panel and scale tween.</summary>
	static GameObject InvCard()
	{
		GameObject go = StandIn.NewPrefab("InvCard");
		go.AddComponent<UIPanel>();
		go.AddComponent<TweenScale>();
		InvCard card = go.AddComponent<InvCard>();
		card.labelLabel = Add<UILabel>(go, "Label");
		card.labelDesc = Add<UILabel>(go, "Desc");
		card.background = Add<UISprite>(go, "Background");
		card.spriteNew = Add<UISprite>(go, "New");
		card.spriteIcon = Add<UISprite>(go, "Icon");
		card.spriteStat1 = Add<UISprite>(go, "Stat1");
		card.spriteStat2 = Add<UISprite>(go, "Stat2");
		card.labelStat1 = Add<UILabel>(go, "LabelStat1");
		card.labelStat2 = Add<UILabel>(go, "LabelStat2");
		card.spriteTypeBG = Add<UISprite>(go, "TypeBG");
		card.spriteTypeIcon = Add<UISprite>(go, "TypeIcon");
		card.spriteBackface = Add<UISprite>(go, "Backface");
		card.listStats = Add<ListBaseSimple>(go, "Stats");
		card.starContainer = Child(go, "Stars");
		for (int i = 0; i < 5; i++) Add<UISprite>(card.starContainer, "Star");
		return go;
	}

	/// <summary>A breakable's prefab Prefabs/BrokenItems/&lt;name&gt; (BrokenItem): its sprite, box and body, and its tiles, hidden until it breaks.</summary>
	internal static void BrokenItem(string name)
	{
		GameObject go = Resources.Load<GameObject>("Prefabs/BrokenItems/" + name);
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<BoxCollider2D>();
		go.AddComponent<Rigidbody2D>();
		go.AddComponent<BrokenItem>();
		for (int i = 0; i < 4; i++) Add<SpriteRenderer>(go, "Tile").gameObject.SetActive(false);
	}

	/// <summary>The room's generation placing its chest or a breakable (Room.SpawnCoffer/SpawnItem, private), as InitItems does.</summary>
	internal static object Spawns(Room room, string method, params object[] args)
	{
		System.Type[] types = System.Array.ConvertAll(args, a => a.GetType());
		return typeof(Room).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, types, null).Invoke(room, args);
	}
}
