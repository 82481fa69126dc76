/*
 * A serializable save record of a workstation's level, chosen craftable, working and finished
 * flags, and crafting timers. When the workstation has a campfire, it also stores the campfire's
 * ready flag, fuel timer and fuel amount.
 */
using Fusion;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class WorkstationData
{
    public int BuildingID;
    public int Level;
    public int ItemCraftable;
    public bool IsWorking;
    public bool IsFinished;
    public float craftingTime;
    public float maxCraftingTime;
    // Extras
    public bool IsReady;
    public int ConsumeFuelTimer;
    public int FuelAmount;

    public void SetWorkstationData(int _BuildingID, Workstation workstation)
    {
        BuildingID = _BuildingID;
        Level = workstation.Level;
        ItemCraftable = workstation.ItemCraftable;
        IsWorking = workstation.IsWorking;
        IsFinished = workstation.IsFinished;
        craftingTime = workstation.craftingTime;
        maxCraftingTime = workstation.maxCraftingTime;
        // Without a campfire only IsReady is reset; ConsumeFuelTimer and FuelAmount keep their
        // earlier values, which are 0 on a new instance.
        if (workstation.M_Campfire)
        {
            IsReady = workstation.M_Campfire.IsReady;
            ConsumeFuelTimer = workstation.M_Campfire.ConsumeFuelTimer;
            FuelAmount = workstation.M_Campfire.Fuel;
        }
        else
        {
            IsReady = false;
        }
    }
}
