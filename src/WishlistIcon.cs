/*
 * Shows one wishlist entry. It sets the name and icon from a BuildingPiece or an Item, adds
 * material rows for research or for crafting, and sets the button's sprite and whether it can be
 * pressed. ButtonCraft routes research items to every research table the player owns and building
 * pieces to the build controller. Items that need no workstation are crafted from the inventory.
 * Any other item is tried on each matching workstation within 5 units until one succeeds, and a
 * hint appears when none is near or all of them fail. ButtonDelete removes the entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WishlistIcon : MonoBehaviour
{
    public RawImage icon;
    public Text txtName;

    public WishlistItem wishlistItem;

    public List<Workstation> availableWorkstation = new List<Workstation>();

    public Transform NeedMaRoot;
    public GameObject player;
    public Button buttonCraft;
    public GameObject BGDetails;
    public Sprite CraftIcon;
    public Sprite StudyIcon;

    public void Initiate(WishlistItem _wishlistItem)
    {
        wishlistItem = _wishlistItem;
        // BuildingPiece is checked first. If the craftable has neither component, the name and
        // icon keep their previous values.
        if (_wishlistItem.craftable.TryGetComponent(out BuildingPiece buildingPiece))
        {
            txtName.text = buildingPiece.DisplayName;
            icon.texture = buildingPiece.icon;
        }
        else if (_wishlistItem.craftable.TryGetComponent(out Item item))
        {
            txtName.text = item.DisplayName;
            icon.texture = item.icon;
        }

        // Clears the rows left by an earlier Initiate call.
        for (int i = NeedMaRoot.childCount - 1; i >= 0; i--)
        {
            Destroy(NeedMaRoot.GetChild(i).gameObject);
        }

        bool isCraft = true;
        // Research entries list the craftable's Debris as their materials and show the study
        // sprite. Other entries list itemRequirements and show the craft sprite.
        if (wishlistItem.isResearchItem)
        {
            foreach (var item in _wishlistItem.craftable.Debris)
            {
                if (item != null)
                {
                    if (item.item != null)
                    {
                        Transform trans = Utility.Instantiate(RM.code.NeedMaPrefab, NeedMaRoot);

                        // One unmet material is enough to make the entry unavailable.
                        if (!trans.GetComponent<RequiredItemIcon>().InitIcon(item.item.GetComponent<Item>(), item.amount))
                        {
                            isCraft = false;
                        }
                        trans.name = item.item.GetComponent<Item>().name;
                    }
                }
            }

            buttonCraft.GetComponent<Image>().sprite = StudyIcon;
        }
        else
        {
            foreach (var item in _wishlistItem.craftable.itemRequirements)
            {
                if (item != null)
                {
                    if (item.item != null)
                    {
                        Transform trans = Utility.Instantiate(RM.code.NeedMaPrefab, NeedMaRoot);

                        if (!trans.GetComponent<RequiredItemIcon>().InitIcon(item.item.GetComponent<Item>(), item.amount))
                        {
                            isCraft = false;
                        }
                        trans.name = item.item.GetComponent<Item>().name;
                    }
                }
            }

            buttonCraft.GetComponent<Image>().sprite = CraftIcon;
        }

        // Free build overrides the material check. Interactable is then set in both directions, so
        // a button that was enabled before becomes disabled again when materials are unmet.
        if (Global.code.FreeBuild)
        {
            isCraft = true;
        }

        buttonCraft.interactable = isCraft;
    }

    public void ButtonDelete()
    {
        Global.code.uiCombat.RemoveWishlist(wishlistItem);
    }

    public void ButtonCraft()
    {
        if (wishlistItem.isResearchItem)
        {
            // Every research table the player owns gets the ResearchItem call, not just the first
            // one found.
            foreach (var item in Global.code.PlayerBuildings)
            {
                if (item)
                {
                    if (item.TryGetComponent(out Workstation workstation))
                    {
                        if (workstation && workstation.workstationType == WorkstationType.researchTable)
                        {
                            workstation.ResearchItem(wishlistItem.craftable.transform);
                        }
                    }
                }
            }
        }
        else
        {
            if (wishlistItem.craftable.TryGetComponent(out BuildingPiece buildingPiece))
            {
                // The building UI is closed only if it is showing, and then the piece is selected
                // for placement.
                if (Global.code.uiBuilding.gameObject.activeSelf)
                {
                    Global.code.uiBuilding.Close();
                }
                Global.code.Player.MyBuildController.SetSelectedPiece(buildingPiece);
            }
            else if (wishlistItem.craftable.TryGetComponent(out Item item))
            {
                // A needed workstation type of none means the item is crafted straight from the
                // inventory.
                if (wishlistItem.craftable.neededWorkstationType == WorkstationType.none)
                {
                    Global.code.uiInventory.Craft(item.transform);
                }
                else
                {
                    // The candidate list is rebuilt on every click from the player's current
                    // buildings.
                    availableWorkstation.Clear();

                    foreach (var buildingPiece1 in Global.code.PlayerBuildings)
                    {
                        if (buildingPiece1)
                        {
                            if (buildingPiece1.TryGetComponent(out Workstation workstation1))
                            {
                                // A workstation qualifies only if its type matches and it is
                                // within 5 units of the player.
                                if (workstation1 && workstation1.workstationType == wishlistItem.craftable.neededWorkstationType && Vector3.Distance(Global.code.Player.transform.position, workstation1.transform.position) < 5)
                                {
                                    availableWorkstation.Add(workstation1);
                                }
                            }
                        }
                    }

                    if (availableWorkstation.Count <= 0)
                    {
                        Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.FarFromTheWorkstation.GetLocalizedString(), Color.red);

                    }
                    else
                    {
                        bool isFail = true;
                        // The first workstation whose CraftItem returns true ends the loop.
                        // Example: with two nearby stations, if the first refuses and the second
                        // succeeds, no hint is shown.
                        for (int i = 0; i < availableWorkstation.Count; i++)
                        {
                            if (availableWorkstation[i].CraftItem(item.transform))
                            {
                                isFail = false;
                                break;
                            }
                        }

                        // The failure hint appears only when every nearby workstation refused.
                        if (isFail)
                        {
                            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.CraftFailed.GetLocalizedString(), Color.red);
                        }
                    }
                }
            }
        }
    }
}
