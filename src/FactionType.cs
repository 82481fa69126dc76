/// <summary>
/// Numbering starts at 1, so none is 13 and 0 names no member.
/// </summary>
public enum FactionType
{
	Player = 1,
	Marauders,
	Krakens,
	Mutants,
	NewOrder,
	Warheads,
	Salvation,
	Slavers,
	Hunters,
	SkullCrusher,
	Viper,
	Scorchers,
	none
}
