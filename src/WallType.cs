/// <summary>
/// Four wall kinds valued 0 to 3, with None as default.
/// </summary>
public enum WallType
{
	None,
	Simple,
	Wimdow,
	Door
}
