/*
 * One entry in the workstation list for a craftable item or building piece. InitCraftableBtn fills
 * in the icon and texts and adds one requirement icon per ingredient: itemRequirements when
 * crafting, non-null Debris entries when researching. It also switches the button's Craft and
 * Research labels. If CanCraft finds the player short of any requirement, the button is disabled.
 * Otherwise a click calls the workstation's CraftItem or ResearchItem and updates the workstation
 * UI by index; FreeBuild skips the check.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorkstationCraftButton : MonoBehaviour
{
    public Transform M_Craftable;
    public RawImage Icon;
    public Text NameTxt;
    public Text DesTxt;
    public Transform NeedMaRoot;
    public Transform NeedMaPrefab;
    public Button StudyBtn;

    Item item;
    BuildingPiece buildingPiece;
    public Craftable craftable;
    bool pass;
    Text _text;
    bool _isResearchTable;
    public Workstation M_Workstation;

    public void InitCraftableBtn(Workstation workstation, Transform _craftable, int index, bool isResearchTable = false)
    {
        M_Workstation = workstation;
        M_Craftable = _craftable;

        _isResearchTable = isResearchTable;

        item = M_Craftable.GetComponent<Item>();
        buildingPiece = M_Craftable.GetComponent<BuildingPiece>();
        craftable = M_Craftable.GetComponent<Craftable>();
        pass = true;

        // An Item takes priority over a BuildingPiece; with neither, the icon and texts are left
        // as they were.
        if (item)
        {
            Icon.texture = item.icon;
            NameTxt.text = item.GetDisplayName();
            DesTxt.text = item.GetDisplayDescription();
        }
        else if (buildingPiece)
        {
            Icon.texture = buildingPiece.icon;
            NameTxt.text = buildingPiece.DisplayName;
            DesTxt.text = buildingPiece.DisplayDescription;
        }

        if (!isResearchTable)
        {
            // StudyBtn needs child objects named Craft and Research; only one of the two labels is
            // shown.
            StudyBtn.transform.Find("Craft").gameObject.SetActive(true);
            StudyBtn.transform.Find("Research").gameObject.SetActive(false);

            for (int j = 0; j < craftable.itemRequirements.Length; j++)
            {
                // Each requirement gets its own icon under NeedMaRoot, showing the needed amount.
                Transform _requiremenet = Utility.Instantiate(NeedMaPrefab, NeedMaRoot);
                _requiremenet.gameObject.SetActive(true);

                _requiremenet.GetComponent<RequiredItemIcon>().InitIcon(
                    craftable.itemRequirements[j].item.GetComponent<Item>(), craftable.itemRequirements[j].amount);

            }
        }
        else
        {
            StudyBtn.transform.Find("Craft").gameObject.SetActive(false);
            StudyBtn.transform.Find("Research").gameObject.SetActive(true);

            for (int j = 0; j < craftable.Debris.Length; j++)
            {
                if (craftable.Debris[j].item != null)
                {
                    Transform _requiremenet = Utility.Instantiate(NeedMaPrefab, NeedMaRoot);
                    _requiremenet.gameObject.SetActive(true);

                    _requiremenet.GetComponent<RequiredItemIcon>().InitIcon(
                        craftable.Debris[j].item.GetComponent<Item>(), craftable.Debris[j].amount);
                }
            }
        }

        // Whether the player can afford it is decided only once, here; the button is not checked
        // again later.
        if (!CanCraft(isResearchTable))
        {
            StudyBtn.interactable = false;
        }
        else
        {
            // The listener captures isResearchTable and index. Crafting refreshes this entry,
            // while researching changes the list being shown.
            StudyBtn.onClick.AddListener(() =>
            {
                if (!isResearchTable) {
                    M_Workstation.CraftItem(M_Craftable);
                    Global.code.uiWorkstation.RefreshThis(index);
                } else
                {
                    M_Workstation.ResearchItem(M_Craftable);
                    Global.code.uiWorkstation.ChangeShowList(index);
                }
            });
        }
    }

    bool CanCraft(bool isResearchTable)
    {
        if (Global.code.FreeBuild) return true;

        if (!isResearchTable)
        {
            foreach (var i in craftable.itemRequirements)
            {
                // Each requirement is compared with the inventory count; for example, needing 3
                // planks while holding 2 returns false.
                if (Global.code.Player.GetItemAmountByID(i.item.GetComponent<Item>().ItemID) < i.amount)
                    return false;
            }
        }
        else
        {
            // Like the display loop, this skips Debris entries with a null item.
            foreach (var i in craftable.Debris)
            {
                if (i.item == null) continue;
                if (Global.code.Player.GetItemAmountByID(i.item.GetComponent<Item>().ItemID) < i.amount)
                    return false;
            }
        }

        return true;
    }

    public void AddWishlist()
    {
        // Uses the crafting or research mode stored at init.
        Global.code.uiCombat.AddWishlist(craftable, _isResearchTable);
    }
}
