/*
 * Shows one craftable recipe and lets the player craft it or add it to a wishlist. Initiate fills
 * in the name, description and icon, then rebuilds one requirement icon per ingredient. Each
 * requirement icon shows how many the player owns against how many are needed. Craft hands the
 * item to the inventory's Craft only when CanCraft passes. AddWishlist passes the item's Craftable
 * to the combat UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class CraftingIcon : MonoBehaviour
{
    public Transform requirementIconGroup;
    public RawImage icon;
    public Text txtName;
    public Text txtDescription;
    public Transform item;

    public void Initiate(Transform _item)
    {

        item = _item;
        txtName.text = item.GetComponent<Item>().GetDisplayName();
        txtDescription.text = item.GetComponent<Item>().GetDisplayDescription();
        icon.texture = item.GetComponent<Item>().icon;

        // Clears the requirement icons from an earlier Initiate so calling it again does not pile
        // up duplicates.
        foreach (Transform t in requirementIconGroup)
            Destroy(t.gameObject);

        if (item.GetComponent<Craftable>().itemRequirements.Length > 0)
            foreach (CraftingItemRequirement cir in item.GetComponent<Craftable>().itemRequirements)
            {
                Transform temp = Instantiate(RM.code.NeedMaPrefab);
                Item ir = cir.item.GetComponent<Item>();

                temp.GetComponent<RawImage>().texture = ir.icon;
                temp.SetParent(requirementIconGroup);
                temp.GetComponent<RequiredItemIcon>().item = ir;
                // Scale is reset after SetParent because reparenting keeps the world scale, which
                // can leave a non-unit local scale.
                temp.localScale = Vector3.one;
                // Shows owned over needed: owning 2 when 5 are needed reads "2/5" and is coloured
                // red below.
                temp.GetChild(0).GetComponent<Text>().text = Global.code.Player.GetItemAmountByID(ir.ItemID) + "/" + cir.amount;

                if (Global.code.Player.GetItemAmountByID(ir.ItemID) < cir.amount)
                    temp.GetChild(0).GetComponent<Text>().color = Color.red;
                else
                    temp.GetChild(0).GetComponent<Text>().color = Color.white;
            }
    }

    public void Craft()
    {
        if (CanCraft())
            Global.code.uiInventory.Craft(item);
    }

    bool CanCraft()
    {
        // With FreeBuild on, the ingredient check is skipped and every recipe counts as craftable.
        if (!Global.code.FreeBuild)
        {
            foreach (CraftingItemRequirement cir in item.GetComponent<Craftable>().itemRequirements)
            {
                Item ir = cir.item.GetComponent<Item>();
                // A single ingredient short of its amount is enough to block crafting. Nothing is
                // deducted here.
                if (Global.code.Player.GetItemAmountByID(ir.ItemID) < cir.amount)
                    return false;
            }
        }

        return true;
    }

    public void AddWishlist()
    {
        Global.code.uiCombat.AddWishlist(item.GetComponent<Craftable>(), false);
    }
}
