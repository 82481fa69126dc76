/// <summary>
/// Holder for the runner callbacks of a NetworkGame. NetworkGame only creates it; the callbacks
/// themselves are raised through NetworkRunnerCallbackManager.
/// </summary>
public sealed class FusionCallbacksHandler
{
}
