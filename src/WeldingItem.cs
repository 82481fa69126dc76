/*
 * Exposes its GameObject's Item and the serialized item it can be combined with, to meet the equip
 * and combine interfaces; Equip and Unequip do nothing.
 */
using UnityEngine;

public class WeldingItem : MonoBehaviour, IEquipable, ICombineWithItem
{
    [SerializeField]
    private Item itemCanBeCombinedWith;

    public Item ThisItem { get; private set; }

    private void Awake()
    {
        ThisItem = GetComponent<Item>();
    }

    public void Equip(PlayerEquipmentSlotType playerEquipmentSlotType)
    {

    }

    public void Unequip(PlayerEquipmentSlotType playerEquipmentSlotType)
    {

    }
    public Item ItemCanBeCombinedWith
    {
        get
        {
            return itemCanBeCombinedWith;
        }
    }

}
