/// <summary>
/// Five lowercase levels, verylow 0 to veryhigh 4.
/// </summary>
public enum Level
{
	verylow,
	low,
	mid,
	high,
	veryhigh
}
