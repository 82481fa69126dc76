/// <summary>
/// Five NPC kinds with implicit values 0 to 4.
/// </summary>
public enum NPCType
{
	civilian,
	weapontrader,
	clothingtrader,
	itemstrader,
	merc
}
