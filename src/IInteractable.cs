/// <summary>
/// A parameterless interaction contract; each implementer decides what Interact does.
/// </summary>
public interface IInteractable
{
	void Interact();
}
