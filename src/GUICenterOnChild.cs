/// <summary>
/// The game's UICenterOnChild, as GUIGrid is its UIGrid.
/// </summary>
public class GUICenterOnChild : UICenterOnChild {
}
