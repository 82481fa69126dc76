/// <summary>
/// Seven item kinds valued 0 to 6, with None as default.
/// </summary>
public enum ItemType
{
	None,
	Weapon,
	Ammo,
	Clothes,
	Materials,
	TradingItem,
	Food
}
