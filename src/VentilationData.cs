using System.Collections.Generic;

/// <summary>
/// A duct linking rooms, laid along the grid points in paths.
/// </summary>
public class VentilationData : RoomData {
	public List<Position> paths;

	public VentilationData(string name) : base(name) {
	}

	/// <summary>
	/// The side of paths[b] on which paths[a] lies: "T", "B", "L" or "R".
	/// </summary>
	public string getRelativePosKey(int a, int b) {
		if (paths[a].posX != paths[b].posX)
			return paths[a].posX < paths[b].posX ? "L" : "R";
		return paths[a].posY > paths[b].posY ? "T" : "B";
	}
}
