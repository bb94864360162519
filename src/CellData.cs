/// <summary>
/// One cell of a duct: its key among T/B/L/R/TL/TR/BL/BR, its grid position, the closed edges
/// and the block placed in it.
/// </summary>
public class CellData {
	public string posKey;
	public int index;
	public int posX, posY;
	public string solidEdges;
	public bool isCorner;
	public string blockId;
}
