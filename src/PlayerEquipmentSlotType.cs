/// <summary>
/// Thirteen slots valued 0 to 12, with no None member, so the default is Helmet.
/// </summary>
public enum PlayerEquipmentSlotType
{
	Helmet,
	Mask,
	Clothes,
	Pants,
	Shoes,
	Armor,
	Backpack,
	Gloves,
	Rebreather,
	Misc1,
	Misc2,
	Misc3,
	Misc4
}
