/*
 * An equipable detector item that can absorb another item. TryCombineWithItem checks compatibility
 * through ICombineWithItem and separates the combined item into storage. It then copies that
 * item's Condition and MaxCondition, restarts the held detector and reports one unit consumed.
 */
using UnityEngine;

public class MetalDetectorItem : MonoBehaviour, IEquipable, ICombineWithItem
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

    public bool TryCombineWithItem(Item item, out int consumedAmount)
    {
        // Zero is the result on every failed path.
        consumedAmount = 0;

        if (!item)
        {
            return false;
        }

        if (!((ICombineWithItem)this).CanCombineWithItem(item))
        {
            return false;
        }

        ((ICombineWithItem)this).SeparateCombinedItemAndPutIntoStorage(item);

        // Charge is replaced by the incoming item's values, not added to them.
        ThisItem.Condition = item.Condition;
        ThisItem.MaxCondition = item.MaxCondition;
        if (PlayerWeapons.code.CurrentWeaponBehaviorComponent
            && PlayerWeapons.code.CurrentWeaponBehaviorComponent.MetalDetector)
        {
            // Only the currently held weapon's detector is asked to start, and ToggleDetector acts
            // only if it was stopped.
            PlayerWeapons.code.CurrentWeaponBehaviorComponent.MetalDetector.ToggleDetector(true);
        }
        consumedAmount = 1;

        ((ICombineWithItem)this).IsCombinedWithItem = true;

        return true;
    }

    public Item ItemCanBeCombinedWith => itemCanBeCombinedWith;
}
