/*
 * Repairs the local player's gear in one call. Repair walks the storage slots, the quick slots and
 * each equipped body slot, and adds 20 condition to every item that CanAddTempGroup accepts. It
 * plays RepairClip at the station only if at least one item was repaired. CanAddTempGroup is the
 * single filter that decides which items qualify.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class RepairStation : MonoBehaviour
{
    public AudioClip RepairClip;
    /// <summary>
    /// Number of items repaired by the latest Repair call; it is reset at the start of each call
    /// and only gates the sound.
    /// </summary>
    private int count = 0;

    public void Repair()
    {
        count = 0;
        for (int i = 0; i < Global.code.Player.playerStorage.Items.Count; i++) // 1. Store Repair
        {
            // Empty slots are null entries and are skipped.
            if (Global.code.Player.playerStorage.Items[i] == null) continue;
            if (!CanAddTempGroup(Global.code.Player.playerStorage.Items[i])) continue;
            // Flat +20 per call, e.g. an item at 50 of 100 condition goes to 70.
            Global.code.Player.playerStorage.Items[i].Condition += 20f;
            count += 1;
        }

        for (int j = 0; j < Global.code.Player.quickSlotStorage.Items.Count; j++) // 2. QuickSlot Repair
        {
            if (Global.code.Player.quickSlotStorage.Items[j] == null) continue;
            if (!CanAddTempGroup(Global.code.Player.quickSlotStorage.Items[j])) continue;
            Global.code.Player.quickSlotStorage.Items[j].Condition += 20f;
            // The quick-slot bar is refreshed after each repaired quick-slot item so its display
            // shows the new condition.
            Global.code.uiCombat.RefreshQuickSlot();
            count += 1;
        }

        // Unity object truthiness skips empty or destroyed equipment slots.
        if (Global.code.Player.helmet && CanAddTempGroup(Global.code.Player.helmet)) // 3. Body Repair
        {
            Global.code.Player.helmet.Condition += 20f;
            count += 1;
        }

        if (Global.code.Player.mask && CanAddTempGroup(Global.code.Player.mask))
        {
            Global.code.Player.mask.Condition += 20f;
            count += 1;
        }

        if (Global.code.Player.pants && CanAddTempGroup(Global.code.Player.pants))
        {
            Global.code.Player.pants.Condition += 20f;
            count += 1;
        }

        if (Global.code.Player.shoes && CanAddTempGroup(Global.code.Player.shoes))
        {
            Global.code.Player.shoes.Condition += 20f;
            count += 1;
        }

        if (Global.code.Player.clothes && CanAddTempGroup(Global.code.Player.clothes))
        {
            Global.code.Player.clothes.Condition += 20f;
            count += 1;
        }

        if (Global.code.Player.gloves && CanAddTempGroup(Global.code.Player.gloves))
        {
            Global.code.Player.gloves.Condition += 20f;
            count += 1;
        }

        if (Global.code.Player.armor && CanAddTempGroup(Global.code.Player.armor))
        {
            Global.code.Player.armor.Condition += 20f;
            count += 1;
        }

        if (Global.code.Player.misc1 && CanAddTempGroup(Global.code.Player.misc1))
        {
            Global.code.Player.misc1.Condition += 20f;
            count += 1;
        }

        if (Global.code.Player.misc2 && CanAddTempGroup(Global.code.Player.misc2))
        {
            Global.code.Player.misc2.Condition += 20f;
            count += 1;
        }

        if (Global.code.Player.misc3 && CanAddTempGroup(Global.code.Player.misc3))
        {
            Global.code.Player.misc3.Condition += 20f;
            count += 1;
        }

        if (Global.code.Player.misc4 && CanAddTempGroup(Global.code.Player.misc4))
        {
            Global.code.Player.misc4.Condition += 20f;
            count += 1;
        }

        // With nothing repaired, for example when all gear is already at full condition, the call
        // ends silently.
        if (count <= 0) return;
        PlayAudioAtPos.PlayClipAt(RepairClip, transform.position, 2f, 1f, 1f, 50f, 2f);
    }

    private bool CanAddTempGroup(Item item)
    {
        // Only items carrying an Equipment component qualify; rebreathers, backpacks and items at
        // or above MaxCondition are excluded.
        if (!item.TryGetComponent(out Equipment equipment)) return false;
        if (item.equipmentSlotType == EquipmentSlotType.Rebreather) return false;
        if (item.equipmentSlotType == EquipmentSlotType.Backpack) return false;
        if (item.Condition >= item.MaxCondition) return false;
        return true;
    }
}
