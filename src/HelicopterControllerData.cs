/*
 * Holds a helicopter's saved state: building ID, fuel, position, rotation and, if it has storage,
 * that storage's save data.
 */
using UnityEngine;

public sealed partial class HelicopterControllerData
{
    public int BuildingID;
    public float fuelAmount;
    public Vector3 Pos;
    public Quaternion Rotation;
    public bool HaveStorage;
    public StorageSaveData StorageSaveData;

    public void SetDoorData(int _BuildingID, HelicopterController helicopterController)
    {
        BuildingID = _BuildingID;
        fuelAmount = helicopterController.M_Tank.FuelAmount;
        Pos = helicopterController.transform.position;
        Rotation = helicopterController.transform.rotation;
        if (helicopterController.M_Storage)
        {
            HaveStorage = true;
            StorageSaveData = helicopterController.M_Storage.Storage.GetStorageSaveData();
            return;
        }
        // When there is no storage, StorageSaveData keeps whatever value it held before.
        HaveStorage = false;
    }
}
