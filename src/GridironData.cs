/*
 * Holds a plain snapshot of a Gridiron's fuel, production timers and cooking flags together with a
 * building ID, so that state can be kept apart from the live object. SetGridironData copies each
 * value across and replaces the prepared and finished food items with their item IDs, writing 0
 * when an item is null.
 */
using UnityEngine;
using Fusion;


public class GridironData
{
    public int BuildingID;
    public int Fuel;
    public int ProductionTimer;
    public int MaxProductionTimer;
    public bool IsCooking = false;
    public bool IsFinished = false;
    public bool IsWorking = false;
    public int PrepareFoodId;
    public int FinishFoodId;

    public void SetGridironData(int _buildingID, Gridiron _gridiron)
    {
        BuildingID = _buildingID;
        Fuel = _gridiron.Fuel;
        ProductionTimer = _gridiron.ProductionTimer;
        MaxProductionTimer = _gridiron.MaxProductionTimer;
        IsCooking = _gridiron.IsCooking;
        IsFinished = _gridiron.IsFinished;
        IsWorking = _gridiron.IsWorking;
        if (_gridiron.PrepareFood != null)
        {
            PrepareFoodId = _gridiron.PrepareFood.ItemID;
        }
        else
        {
            PrepareFoodId = 0;
        }
        if (_gridiron.FinishFood != null)
        {
            FinishFoodId = _gridiron.FinishFood.ItemID;
        }
        else
        {
            FinishFoodId = 0;
        }
    }
}
