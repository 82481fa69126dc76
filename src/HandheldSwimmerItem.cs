/*
 * Marks an item as equipable and combinable, caching its Item in Awake and exposing the serialized
 * combine partner; equip and unequip do nothing here.
 */
using UnityEngine;

public class HandheldSwimmerItem : MonoBehaviour, IEquipable, ICombineWithItem
{
    [SerializeField]
    private Item itemCanBeCombinedWith;

    public Item ThisItem { get; private set; }

    private void Awake()
    {
        ThisItem = GetComponent<Item>();
    }

    public void Equip(PlayerEquipmentSlotType playerEquipmentSlotType) { }

    public void Unequip(PlayerEquipmentSlotType playerEquipmentSlotType) { }

    public Item ItemCanBeCombinedWith => itemCanBeCombinedWith;
}
