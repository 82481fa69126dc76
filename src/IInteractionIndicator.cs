/// <summary>
/// Exposes the InteractionIndicator that an object provides, read-only.
/// </summary>
public interface IInteractionIndicator
{
	InteractionIndicator InteractionIndicator { get; }
}
