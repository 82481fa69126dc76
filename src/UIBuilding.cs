/*
 * Runs the building menu. Opening it closes other UI and fills two columns with buttons for the
 * buildable pieces of the current type. Choosing a piece hands it to the player's build controller
 * and lists its material needs next to the amounts the player holds.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBuilding : MonoBehaviour
{
    public Transform LayoutRootLeft;
    public Transform LayoutRootRight;
    public Transform BuildingPrefab;
    public ButtonGroup S_ButtonGroup;
    private List<BuildingPiece> tempBuildings = new List<BuildingPiece>();
    private Transform tempBtn;
    private Text maAmountTxt;
    private int haveMaAmount;
    public int curSpecificType;
    private bool isDrivingBoat;
    private void Awake()
    {
        curSpecificType = 0;
    }

    public void Close()
    {
        if (gameObject.activeSelf) gameObject.SetActive(false);

        Global.code.uiCombat.HideTooltip();
        Global.code.uiMain.Close();
        Global.code.uiCombat.SimplifyWishlist(false);
    }

    public void Open()
    {
        // Rebuilds the list on every opening, so availability changes since the last opening show
        // up.
        ChangeSpecificType(curSpecificType);
        
        Global.code.CloseAllUI(false);
        Global.code.uiMain.Open(1);
        Global.code.uiCombat.SimplifyWishlist(true);
        
        if (!gameObject.activeSelf) gameObject.SetActive(true);
    }

    public void ChangeSpecificType(int buildType)
    {
        // Old buttons are removed before the -1 check, so -1 leaves both columns empty and keeps
        // the previous type.
        foreach (Transform a in LayoutRootLeft) Destroy(a.gameObject);
        
        foreach (Transform a in LayoutRootRight) Destroy(a.gameObject);

        if (buildType == -1) return;

        curSpecificType = buildType;

        // Highlights the tab whose button name equals the BuildType name.
        S_ButtonGroup.ClickButtonByName(((BuildType)curSpecificType).ToString());
        
        BuildType tempType = (BuildType)buildType;
        // Only pieces of this type that have a Craftable and are not hidden are considered;
        // IsAvailable then filters them again, and LeftDisplay picks the column.
        tempBuildings = RM.code.AllBuildings.FindAll(t => t.M_BuildingType == tempType && t.M_Craftable != null && !t.HideUI);

        for (int i = 0; i < tempBuildings.Count; i++)
        {
            if (tempBuildings[i].GetComponent<Craftable>().IsAvailable())
            {
                if (tempBuildings[i].LeftDisplay)
                    tempBtn = Utility.Instantiate(BuildingPrefab, LayoutRootLeft);
                else
                    tempBtn = Utility.Instantiate(BuildingPrefab, LayoutRootRight);

                tempBtn.GetComponent<BuildingIcon>().Initiate(tempBuildings[i]);
            }
        }
    }

    public void ChangeSelectPiece(BuildingPiece buildingPiece)
    {
        Global.code.Player.MyBuildController.SetSelectedPiece(buildingPiece);

        Global.code.uiCombat.NeedMaRoot.gameObject.SetActive(true);

        // Clears the rows of the previously selected piece.
        for (int i = Global.code.uiCombat.NeedMaRoot.childCount - 1; i >= 0; i--)
            Destroy(Global.code.uiCombat.NeedMaRoot.GetChild(i).gameObject);

        foreach (CraftingItemRequirement crir in buildingPiece.M_Craftable.itemRequirements)
        {
            Transform go = Utility.Instantiate(Global.code.uiCombat.MaPrefab, Global.code.uiCombat.NeedMaRoot);

            go.Find("Icon").GetComponent<RawImage>().texture =
                crir.item.GetComponent<Item>().icon;

            maAmountTxt = go.Find("Count").GetComponent<Text>();
            
            haveMaAmount = Global.code.Player.GetItemAmountByID(crir.item.GetComponent<Item>().ItemID);
            
            // Shows held over needed, e.g. 3/5 in red because 3 is below 5, or 5/5 in green.
            maAmountTxt.text = haveMaAmount + "/" +
                               crir.amount;

            if (haveMaAmount < crir.amount)
                maAmountTxt.color = Color.red;
            else
                maAmountTxt.color = Color.green;

            // Each row is named after its required item.
            go.name = crir.item.name;
        }
    }
}
