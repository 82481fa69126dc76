/// <summary>
/// Moves a selection backward or forward with two parameterless calls.
/// </summary>
public interface IItemSelectable
{
	void SelectPrevItem();

	void SelectNextItem();
}
