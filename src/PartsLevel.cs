/// <summary>
/// Four part levels: None 0 through Third 3.
/// </summary>
public enum PartsLevel
{
	None,
	First,
	Second,
	Third
}
