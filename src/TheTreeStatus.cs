/// <summary>
/// Closed or open state of the tree, with CLOSE as the zero value.
/// </summary>
public enum TheTreeStatus
{
	CLOSE,
	OPEN
}
