/// <summary>
/// Page layout direction, with Vertical as 0 and Horizontal as 1.
/// </summary>
public enum PageDirection
{
    Vertical = 0,
    Horizontal = 1
}
