/// <summary>
/// A UI contract with parameterless Open and Close methods.
/// </summary>
public interface ISunkenlandUI
{
	void Open();

	void Close();
}
