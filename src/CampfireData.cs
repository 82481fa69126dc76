/*
 * Holds a plain copy of one campfire's fuel, production timers and status flags, tagged with a
 * building ID.
 */
using UnityEngine;

public class CampfireData
{
    public int BuildingID;

    public int Fuel;
    public int ItemInProduction;
    public int ProductionTimer;
    public int MaxProductionTimer;
    public bool IsCooking;
    public bool IsFinished;
    public bool Prepared;
    public bool IsWorking;

    /// <summary>
    /// Copies each field straight from the given campfire. No value is checked, and a null campfire
    /// throws when its Fuel is read.
    /// </summary>
    public void SetCampfireData(int _buildingID, Campfire _campfire)
    {
        BuildingID = _buildingID;
        Fuel = _campfire.Fuel;
        ItemInProduction = _campfire.ItemInProduction;
        ProductionTimer = _campfire.ProductionTimer;
        MaxProductionTimer = _campfire.MaxProductionTimer;
        IsCooking = _campfire.IsCooking;
        IsFinished = _campfire.IsFinished;
        Prepared = _campfire.Prepared;
        IsWorking = _campfire.IsWorking;
    }
}
