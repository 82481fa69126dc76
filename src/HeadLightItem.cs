/*
 * Links an equipable item to the player's head lamp: Equip hands this Item to the HeadLight and
 * records the slot, Unequip hands it null and clears the slot. OnDestroy unequips while a slot is
 * still recorded, so the lamp does not keep a destroyed item.
 */
using UnityEngine;

[RequireComponent(typeof(Item))]
public sealed class HeadLightItem : MonoBehaviour, IEquipable, ICombineWithItem
{
	[SerializeField]
	private Item itemCanBeCombinedWith;

	[SerializeField]
	private float reportConditionChangeThreshold = 5f;

	public Item ThisItem { get; private set; }

	private void Awake()
	{
		ThisItem = GetComponent<Item>();
	}

	public void Equip(PlayerEquipmentSlotType playerEquipmentSlotType)
	{
		PlayerWeapons.code.HeadLight.ToggleEquip(ThisItem);

		EquippedPlayerEquipmentSlotType = playerEquipmentSlotType;
	}

	public void Unequip(PlayerEquipmentSlotType playerEquipmentSlotType)
	{
		PlayerWeapons.code.HeadLight.ToggleEquip(null);

		EquippedPlayerEquipmentSlotType = null;
	}

	public Item ItemCanBeCombinedWith => itemCanBeCombinedWith;

	public PlayerEquipmentSlotType? EquippedPlayerEquipmentSlotType { get; set; }

	public float LastReportedCondition { get; set; }

	public float ReportConditionChangeThreshold => reportConditionChangeThreshold;

	private void OnDestroy()
	{
		if (!ThisItem) {
			return;
		}

		// A null slot means the item is not equipped, so there is nothing to undo.
		if (EquippedPlayerEquipmentSlotType == null) {
			return;
		}

		Unequip(EquippedPlayerEquipmentSlotType.Value);
	}
}
