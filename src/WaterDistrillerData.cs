/// <summary>
/// Holds a save snapshot of a water distiller, tagged with a building ID: SetWaterDistrillerData
/// copies its seawater amount, fuel, water amount and working flag from a live WaterDistriller.
/// </summary>
public class WaterDistrillerData
{
    public int BuildingID;
    public float SeawaterAmount;
    public int Fuel;
    public float WaterAmount;
    public bool IsWorking;

    public void SetWaterDistrillerData(int _buildingID,WaterDistriller _waterDistriller) 
    {
        BuildingID = _buildingID;
        SeawaterAmount = _waterDistriller.SeawaterAmount;
        Fuel = _waterDistriller.Fuel;
        WaterAmount = _waterDistriller.WaterAmount;
        IsWorking = _waterDistriller.IsWorking;
    }
}
