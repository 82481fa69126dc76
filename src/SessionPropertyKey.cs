/// <summary>
/// Six session property keys with implicit values 0 to 5.
/// </summary>
public enum SessionPropertyKey
{
	DisplayName,
	WorldDescription,
	SessionName,
	HasPassword,
	ServerHostPlayerIdentifier,
	WorldSettings
}
