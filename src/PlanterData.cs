/*
 * Holds a save snapshot of a Planter: its building ID, planted seed ID, ready flag and growth
 * timer.
 */
using UnityEngine;
using Fusion;


public class PlanterData
{
    public int BuildingID;
    public int SeedPlanted;
    public bool HasItemToTake;
    public float ItemProduceTimer;

    public void SetPlanterData(int _BuildingID, Planter planter)
    {
        BuildingID = _BuildingID;
        SeedPlanted = planter.SeedPlanted;
        // A ready crop that uses a Choppable is saved as not ready, with a timer 5 below
        // itemProduceDuration (595 for 600), so after loading it finishes again and spawns a new
        // Choppable.
        if(planter._currentSeed && planter._currentSeed.crop && planter._currentSeed.crop.GetComponent<Choppable>())
        {
            HasItemToTake = false;
            if(planter.HasItemToTake)
            ItemProduceTimer = planter.itemProduceDuration - 5;
            else
            ItemProduceTimer = planter.ItemProduceTimer;
        }
        else
        {
            HasItemToTake = planter.HasItemToTake;
            ItemProduceTimer = planter.ItemProduceTimer;
        }
        
    }
}
