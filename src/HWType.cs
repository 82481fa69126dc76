/// <summary>
/// Eight heavy weapon kinds with implicit values 0 to 7.
/// </summary>
public enum HWType
{
	Artillery,
	HMG,
	GiantCrossbow,
	SearchLight,
	FAAGun,
	HMGWood,
	HMGMetal,
	Mortar
}
