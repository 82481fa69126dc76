/*
 * Fills one faction card from the world's location list instead of the faction's own lists.
 * Strength is the total spawner power over every location whose CurFaction is this faction, and
 * territories is how many such locations there are, whatever their power.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FactionIcon : MonoBehaviour
{
    private Faction faction;
    private List<Location> temmLocation = new List<Location>();

    public Image icon;
    public Text txtName;
    public Text txtDescription;
    public Text txtStrength;
    public Text txtTerritories;

    private float totalPower;

    public void Initiate(Faction _faction)
    {
        totalPower = 0;
        temmLocation =
            WorldScene.code.locationsList.FindAll(t => t.CurFaction == _faction);
        for (int i = 0; i < temmLocation.Count; i++)
        {
            for (int arrmySpawnerCur = 0; arrmySpawnerCur < temmLocation[i].ArmySpawners.Count; arrmySpawnerCur++)
            {
                totalPower += temmLocation[i].ArmySpawners[arrmySpawnerCur].Power;
            }
        }

        faction = _faction;
        icon.sprite = faction.Icon;
        txtName.text = faction.FactionName.GetLocalizedString();
        txtDescription.text = faction.FactionDescription.GetLocalizedString();
        txtStrength.text = totalPower.ToString();
        txtTerritories.text = temmLocation.Count.ToString();
    }
}
