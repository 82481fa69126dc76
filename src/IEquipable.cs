/// <summary>
/// Equip and Unequip, each given the affected player equipment slot.
/// </summary>
public interface IEquipable
{
	void Equip(PlayerEquipmentSlotType playerEquipmentSlotType);

	void Unequip(PlayerEquipmentSlotType playerEquipmentSlotType);
}
