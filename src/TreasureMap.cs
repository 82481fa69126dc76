/*
 * Registers a treasure map with the treasure group for its level in Start. First it collects its
 * direct children as candidate spots where a treasure can be placed.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreasureMap : MonoBehaviour
{
    public int treasureLevel;
    public List<Transform> locators=new List<Transform>();
    public Sprite icon;

    private void Start()
    {
        foreach (Transform child in transform)
        {
            locators.Add(child);
        } 
        
        // treasureLevel is used as an index into treasureGroups, so it must be a valid index
        // there.
        TreasureManagement.code.treasureGroups[treasureLevel].possibleTreasureMaps.Add(this);

    }

}
