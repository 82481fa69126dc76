/*
 * Holds a copy of a BatteryCharger's networked state keyed by building id. SetBatteryChargerData
 * fills it in, and LoadBatteryChargerData reads it back.
 */
using UnityEngine;

public class BatteryChargerData
{
    public int BuildingID;

    public bool isReady;
    public bool isWorking;

    public float AmountOfElectricity;
    public float MaxAmountOfElectricity;

    /// <summary>
    /// 设置数据
    /// </summary>
    public void SetBatteryChargerData(int _BuildingID, BatteryCharger batteryCharger)
    {
        BuildingID = _BuildingID;

        isReady = batteryCharger.IsReady;
        isWorking = batteryCharger.IsWorking;

        AmountOfElectricity = batteryCharger.AmountOfElectricity;
        MaxAmountOfElectricity = batteryCharger.MaxAmountOfElectricity;
    }
}
