/*
 * Holds a faction's identity, its armies and its locations, and sums their strength. GetPower adds
 * up army power, and GetLocationCount counts the locations whose army spawners add up to positive
 * power.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class Faction : MonoBehaviour
{
    public bool hidden;
    public FactionType FactionID;
    public Sprite Icon;
    public LocalizedString FactionName;
    public LocalizedString FactionDescription;
    public List<Army> Armys = new List<Army>();

    public List<Location> Locations = new List<Location>();


    private int tempPower;
    private int tempLocationCount;

    private void Start()
    {
        InvokeRepeating(nameof(CS), 1, 1);
    }


    private void CS()
    {
    }

    public void InitFaction(Location location, Army army)
    {
        // Adds each non-null argument once; either may be null so a caller can register only one
        // of them.
        if (!Locations.Contains(location) && location != null)
        {
            Locations.Add(location);
        }

        if (!Armys.Contains(army) && army != null)
        {
            Armys.Add(army);
        }
    }
    
    public void AddFactionUnit(Transform unit)
    {
    }

    public int GetPower()
    {
        tempPower = 0;
        for (int i = 0; i < Armys.Count; i++)
        {
            tempPower += Armys[i].Power;
        }

        return tempPower;
    }


    public int GetLocationCount()
    {
        tempLocationCount = 0;
        // A location counts only if its spawners add up to more than zero: spawners with power 0
        // and 0 leave it out.
        for (int i = 0; i < Locations.Count; i++)
        {
            tempPower = 0;
            for (int j = 0; j < Locations[i].ArmySpawners.Count; j++)
            {
                tempPower += Locations[i].ArmySpawners[j].Power;
            }

            if (tempPower > 0)
                tempLocationCount++;
        }

        return tempLocationCount;
    }
}
