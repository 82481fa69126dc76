/*
 * Caches the item this equipment belongs to. Unless its slot is backpack, rebreather or misc, it
 * gives that item a visible condition of 100 out of 100.
 */
using UnityEngine;

public class Equipment : MonoBehaviour
{
    public Item M_Item;
    public int armor;
    public int coldArmor;
    public int inventorySlotBoost;
    public float swimSpeedBoost;
    public float walkSpeedBoost;
    public float airAmount;

    private void Awake()
    {
        M_Item = GetComponent<Item>();
        if (M_Item.equipmentSlotType != EquipmentSlotType.Backpack &&
            M_Item.equipmentSlotType != EquipmentSlotType.Rebreather && 
            M_Item.equipmentSlotType != EquipmentSlotType.Misc)
        {
            M_Item.MaxCondition = M_Item.Condition = 100;
            M_Item.showCondition = true;
        }
    }
    
}
