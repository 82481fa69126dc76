/// <summary>
/// Four choppable kinds valued 0 to 3, with Other last.
/// </summary>
public enum ChoppableType
{
	MineCopper,
	MineIron,
	MineSulfur,
	Other
}
