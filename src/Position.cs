/// <summary>
/// A cell of the map grid; posY grows upward.
/// </summary>
public class Position {
	public int posX, posY;

	public Position(int posX, int posY) {
		this.posX = posX;
		this.posY = posY;
	}
}
