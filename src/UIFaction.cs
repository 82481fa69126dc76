/*
 * Opens the faction screen after closing other UI and rebuilds one card for each visible faction.
 */
using UnityEngine;

public class UIFaction : MonoBehaviour
{
    public Transform factionIcon;
    public Transform iconGroup;
    bool isDrivingBoat = false;

    public void Open()
    {
        Global.code.CloseAllUI(false);
        Global.code.uiMain.Open(5);
        gameObject.SetActive(true);
        Refresh();
    }

    public void Close()
    {
        Global.code.uiMain.Close();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Old cards are destroyed and new ones made on each refresh; null and hidden factions get no
    /// card.
    /// </summary>
    private void Refresh()
    {
        foreach (Transform t in iconGroup)
        {
            Destroy(t.gameObject);
        }

        foreach (Faction faction in WorldScene.code.Factions)
        {
            if (faction && !faction.hidden)
            {
                Transform t = Instantiate(factionIcon);
                t.SetParent(iconGroup);
                // Resets the scale after reparenting so the card keeps its prefab size inside the
                // group.
                t.localScale = Vector3.one;
                t.GetComponent<FactionIcon>().Initiate(faction);
            }
        }
    }
}
