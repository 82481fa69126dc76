/// <summary>
/// Sparse explicit values from 0 to 37; None is 0, so it is the default.
/// </summary>
public enum BuildingSpace
{
	None = 0,
	Foundation = 1,
	Pillar = 2,
	Wall = 5,
	Floor = 10,
	Roof = 15,
	OuterStairs = 20,
	InnerStairs = 25,
	Door = 30,
	Window = 35,
	WallPaper = 36,
	DOrWWallPaper = 37
}
