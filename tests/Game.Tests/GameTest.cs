using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty stand-in engine with persistentDataPath in a temporary folder,
/// and starts the game the way host/ does (GameScene.Build, then frames). What the game logs is kept
/// in <see cref="log"/>.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter logWriter = new StringWriter();
	readonly TextWriter console = Console.Out;

	protected GameTest()
	{
		StandIn.dataPath = dataPath;
		StandIn.Reset();
		// A new start: no room is being generated or preloaded, no loading locks the keys, no door opened,
		// the intro not skipped (static state that an earlier test leaves; the clock starts again).
		RoomGen.generating = RoomGen.generateComplete = false;
		GUIManager.hotLock = false;
		PreloadSprites.loading = false;
		PreloadSprites.loadedRooms.Clear();
		RoomPortal.lastOpenTime = 0;
		CutSceneScreen.skipIntro = false;
		Console.SetOut(logWriter);
	}

	protected string log { get { return logWriter.ToString(); } }

	/// <summary>Builds the game scene as the start does and runs the frames that start it.</summary>
	protected void StartGame(int frames = 2)
	{
		StandIn.scenes["game"] = GameScene.Build;
		GameScene.Build();
		StandIn.Frames(frames);
	}

	/// <summary>Loads a save slot as choosing it on the slot screen does (a new game when it is empty).</summary>
	protected static void LoadSlot(int slot = 0)
	{
		bool corrupted;
		ConfigManager.gameSlot = slot;
		ConfigManager.InventoryPlayerConfig = ConfigManager.loadData("inventoryPlayer", slot, true, out corrupted);
	}

	/// <summary>A new object under parent, as a scene or prefab holds its parts.</summary>
	public static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	public static T Add<T>(GameObject parent, string name = "Child") where T : Component
	{
		return Child(parent, name).AddComponent<T>();
	}

	/// <summary>Presses a key for one frame and lets it go.</summary>
	protected static void Tap(KeyCode key)
	{
		StandIn.Press(key);
		StandIn.Frame();
		StandIn.Release(key);
		StandIn.Frame();
	}

	/// <summary>No exception was logged by the engine (it logs them as errors and goes on).</summary>
	protected void AssertNoException()
	{
		Assert.DoesNotContain("Exception:", log);
	}

	public void Dispose()
	{
		StandIn.Reset();
		Console.SetOut(console);
		if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
	}
}
