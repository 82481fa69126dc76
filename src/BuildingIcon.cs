/*
 * Fills one entry of the building menu from a BuildingPiece: its name, description, icon, maximum
 * durability and one row for each required item. The build button is enabled when every listed
 * requirement is met or free build is on. Build passes the piece to the building UI, and
 * AddWishlist passes the piece's craftable to the combat UI's wishlist.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuildingIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public RawImage icon;
    public Text txtName;
    public Text txtDescription;
    public Text txtHealth;

    public BuildingPiece M_BuildingPiece;

    public Transform NeedMaRoot;
    public Button buttonBuild;

    public void Initiate(BuildingPiece _piece)
    {
        M_BuildingPiece = _piece;
        txtName.text = _piece.DisplayName;
        txtDescription.text = _piece.DisplayDescription;
        icon.texture = _piece.icon;
        txtHealth.text = _piece.MaxDurability.ToString();

        // Removes the rows left by an earlier Initiate call, so rows do not pile up when this icon
        // is reused.
        for (int i = NeedMaRoot.childCount - 1; i >= 0; i--)
        {
            Destroy(NeedMaRoot.GetChild(i).gameObject);
        }

        bool isCraft = true;
        // Null entries and entries without an item are skipped and do not affect isCraft.
        foreach (var item in _piece.M_Craftable.itemRequirements)
        {
            if (item != null)
            {
                if (item.item != null)
                {
                    Transform trans = Utility.Instantiate(RM.code.NeedMaPrefab, NeedMaRoot);

                    // If InitIcon returns false for any one requirement, the piece counts as not
                    // buildable.
                    if (!trans.GetComponent<RequiredItemIcon>().InitIcon(item.item.GetComponent<Item>(), item.amount))
                    {
                        isCraft = false;
                    }
                    trans.name = item.item.GetComponent<Item>().name;
                }
            }
        }

        // This only ever sets interactable to true; when requirements are unmet, the button keeps
        // whatever state it already had.
        if (isCraft || Global.code.FreeBuild)
        {
            buttonBuild.interactable = true;
        }
    }

    public void Build()
    {
        // The menu is closed first, and then the piece is handed over as the current selection.
        Global.code.uiBuilding.Close();
        Global.code.uiBuilding.ChangeSelectPiece(M_BuildingPiece);
    }

    public void AddWishlist()
    {
        Global.code.uiCombat.AddWishlist(M_BuildingPiece.M_Craftable, false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }
    public void OnPointerExit(PointerEventData eventData)
    {
    }
}
