/// <summary>
/// Four lock difficulty levels, Easy 0 to Insane 3.
/// </summary>
public enum LockDifficulty
{
	Easy,
	Normal,
	Hard,
	Insane
}
