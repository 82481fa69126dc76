/*
 * Fills a save record from a live boat: its identifier and current transform, plus fuel, storage
 * contents and buoy flag colour, depending on which optional modules the boat has.
 */
using UnityEngine;

public sealed partial class BoatData
{
    
    public int BuildingID;
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector3 StayPos;
    public bool HaveTank;
    public float FuelAmount;
    public bool HaveStorage;
    public StorageSaveData StorageSaveData;
    public int BuoyColorID;

    public void SetBoatData(int _BuildingID, Boat boat)
    {
        this.BuildingID = _BuildingID;

        this.Position = boat.transform.position;
        this.Rotation = boat.transform.rotation;
        // StayPos takes the same current position as Position.
        this.StayPos = boat.transform.position;

        // 判断是否有油罐
        if (boat.M_Tank)
        {
            this.HaveTank = true;
            this.FuelAmount = boat.M_Tank.FuelAmount;
        }
        else
        {
            // FuelAmount is not written on this path, so it keeps its previous value.
            this.HaveTank = false;
        }

        // 判断是否有储存空间
        if (boat.M_Storage)
        {
            this.HaveStorage = true;
            this.StorageSaveData = boat.M_Storage.Storage.GetStorageSaveData();
        }
        else
        {
            this.HaveStorage = false;
        }

        // 判断是否有浮标
        if (boat.M_Buoy)
        {
            // With no buoy module, BuoyColorID is left as it was.
            this.BuoyColorID = boat.M_Buoy.FlagColor;
        }
    }
}
