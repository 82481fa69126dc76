/*
 * Main tabbed panel: Open selects a tab on its ButtonGroup by index or by tab-type name, then
 * shows the panel. Each Button method opens one other panel through Global without closing this
 * one.
 */
using UnityEngine;

public class UIMain : MonoBehaviour
{
    public ButtonGroup buttonGroup;

    public void Open(int panelIndex)
    {
        // The tab is selected before the panel is activated.
        buttonGroup.ClickButtonByIndex(panelIndex);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Values must match button names in the group, e.g. bookmark selects the button named
    /// bookmark.
    /// </summary>
    public enum TabType { bookmark }

    // Selects the tab button named after the tab type.
    public void Open(TabType tabType)
    {
        buttonGroup.ClickButtonByName(tabType.ToString());
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void ButtonInventory()
    {
        Global.code.uiInventory.Open();
    }

    public void ButtonBuild()
    {
        Global.code.uiBuilding.Open();
    }

    public void ButtonQuest()
    {
        Global.code.UIQuest.Open();
    }

    public void ButtonEntry()
    {
        Global.code.uiIDataBank.Open();
    }

    public void ButtonBlueprints()
    {
        Global.code.uiBlueprints.Open();
    }
    public void ButtonMap()
    {
        Global.code.UIMap.Open();
    }
    public void ButtonFaction()
    {
        Global.code.uiFaction.Open();
    }
}
