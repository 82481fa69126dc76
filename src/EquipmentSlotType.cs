/// <summary>
/// Eleven slot kinds valued 0 to 10, with None as default.
/// </summary>
public enum EquipmentSlotType
{
	None,
	Helmet,
	Mask,
	Clothes,
	Pants,
	Shoes,
	Armor,
	Backpack,
	Misc,
	Gloves,
	Rebreather
}
