/// <summary>
/// Six shutdown reasons, with None at 0 as the default.
/// </summary>
public enum RunnerShutdownExtraReason
{
	None,
	LogOutFromWorld,
	UserManualDisconnect,
	HostPlayerNotInGame,
	RemovedFromGameByServer,
	ServerPasswordVerificationFailed
}
