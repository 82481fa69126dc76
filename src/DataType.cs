/// <summary>
/// Two data kinds: Blueprint is 0 and GlobalData is 1.
/// </summary>
public enum DataType
{
	Blueprint,
	GlobalData
}
