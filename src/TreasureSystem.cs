/*
 * Places hidden treasures in the scene. Each Treasure and TreasureMap registers in Start with the
 * group at its treasureLevel index. The manager sets its static instance in Awake, before those
 * Start calls. GenerateTreasure runs two seconds after the manager's Start. For each treasure, it
 * takes a random map from the treasure's group, removes that map so no other treasure uses it, and
 * moves the treasure to one of the map's locators. ActivateTreasure then hands out registered
 * treasures one at a time, in group order.
 */
using System.Collections.Generic;
using UnityEngine;

public class Treasure : MonoBehaviour
{
    public int treasureLevel;
    public TreasureMap assignedTreasureMap;
    public bool isFound;

    private void Start()
    {
        TreasureManagement.code.treasureGroups[treasureLevel].possibleTreasures.Add(this);

    }
}

[System.Serializable]
public class TreasureGroup
{
    public List<Treasure> possibleTreasures;
    public List<TreasureMap> possibleTreasureMaps;
}


public class TreasureManagement : MonoBehaviour
{
    public static TreasureManagement code;

    public TreasureGroup[] treasureGroups;
    private void Awake()
    {
        // Only the first instance becomes the shared one; later instances leave it unchanged.
        if (!code)
            code = this;
    }

    private void Start()
    {
        // The two-second delay gives treasures and maps time to register in their own Start calls
        // before placement.
        Invoke(nameof(GenerateTreasure), 2);
    }
    public int TreasuresLeft()
    {
        int treasuresLeft = 0;
        foreach (TreasureGroup tg in treasureGroups)
            treasuresLeft += tg.possibleTreasures.Count;

        return treasuresLeft;
    }

    public void GenerateTreasure()
    {
        foreach (TreasureGroup tG in treasureGroups)
        {
            foreach (Treasure go in tG.possibleTreasures)
            {
                // Destroyed treasures compare as null in Unity and are skipped.
                if (!go)
                    continue;
                // Each live treasure uses up one map, so a group needs at least as many maps as
                // live treasures.
                TreasureMap tm = tG.possibleTreasureMaps[Random.Range(0, tG.possibleTreasureMaps.Count)];
                tG.possibleTreasureMaps.Remove(tm);
                go.assignedTreasureMap = tm;

                Transform locator = tm.locators[Random.Range(0, tm.locators.Count)];

                // Takes both position and rotation from the chosen locator.
                go.transform.SetPositionAndRotation(locator.position, locator.rotation);
            }
        }
    }

    public List<Treasure> activatedTreasures=new List<Treasure>();
    public Treasure ActivateTreasure()
    {
        foreach (TreasureGroup tg in treasureGroups)
        {
            foreach (Treasure go in tg.possibleTreasures)
            {
                if (!go) continue;
                // Returns the first live treasure not yet handed out. It returns null once every
                // treasure has been handed out.
                if (activatedTreasures.Contains(go))
                    continue;
                activatedTreasures.Add(go);
                return go;
            }
        }
        return null;
    }
}
