/// <summary>
/// Four difficulty levels, from easy at 0 to insane at 3.
/// </summary>
public enum Difficulty
{
	easy,
	normal,
	hard,
	insane
}
