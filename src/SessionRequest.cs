using Fusion;

/// <summary>
/// What the world selection asks Matchmaking to host. Kept for reconnecting to the same world.
/// </summary>
public sealed class SessionRequest
{
    public string DisplayName { get; init; }
    public string SessionName { get; init; }
    public GameMode GameMode { get; init; }
    public bool HasPassword { get; init; }
    public string ServerHostPlayerIdentifier { get; init; }
    public int MaxPlayerCapacity { get; init; }

    public override string ToString()
    {
        return $"DisplayName: {DisplayName}, SessionName: {SessionName}, GameMode: {GameMode}, HasPassword: {HasPassword}, " +
            $"ServerHostPlayerIdentifier: {ServerHostPlayerIdentifier}, MaxPlayerCapacity: {MaxPlayerCapacity}";
    }
}
