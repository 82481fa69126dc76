/// <summary>
/// Two piece states: Preview is 0 and the default, Placed is 1.
/// </summary>
public enum PieceState
{
	Preview,
	Placed
}
