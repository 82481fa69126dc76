/// <summary>
/// Four enemy difficulty levels, Easy 0 to Insane 3.
/// </summary>
public enum EnemyDifficulty
{
	Easy,
	Normal,
	Hard,
	Insane
}
