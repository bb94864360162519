using UnityEngine;

/// <summary>
/// Starts the game: builds the "game" scene and runs the stand-in engine's frames
/// (600, or the count given on the command line), then exits.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
		StandIn.scenes["game"] = GameScene.Build;
		GameScene.Build();
		for (int i = 0; i < frames && !StandIn.quit; i++) {
			StandIn.Frame();
		}
		return 0;
	}
}
