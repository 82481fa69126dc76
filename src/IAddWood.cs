/// <summary>
/// A single-method contract for objects that take an AddWood call.
/// </summary>
public interface IAddWood
{
	void AddWood();
}
