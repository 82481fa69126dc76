/// <summary>
/// Three survival difficulty levels, Easy 0 to Hard 2.
/// </summary>
public enum SurvivalDifficulty
{
	Easy,
	Normal,
	Hard
}
