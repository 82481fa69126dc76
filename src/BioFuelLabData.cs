/*
 * Plain snapshot of one lab's four networked values plus its building ID, filled from a live lab
 * by SetBioFuelLabData.
 */
using UnityEngine;

public class BioFuelLabData// 生物燃料实验室存储数据类

{
    public int BuildingID;
    public bool IsProcessing;//是否在制作
    public int WoodAmount;//木头数量
    public float FuelAmount;//油数量
    public float IngredientAmount;//化学物质
    public void SetBioFuelLabData(int buildingID, BioFuelLab bioFuelLab)
    {
        BuildingID = buildingID;
        IsProcessing = bioFuelLab.IsProcessing;
        WoodAmount = bioFuelLab.WoodAmount;
        FuelAmount = bioFuelLab.FuelAmount;
        IngredientAmount = bioFuelLab.IngredientAmount;
        

    }
        
    
}
