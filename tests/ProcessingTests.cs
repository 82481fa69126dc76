using UnityEngine;
using Xunit;
using static StationBench;

// Processing stations: furnaces, sawmill, bio-fuel lab, water distiller, air filling station, decompose table, battery charger.
public class ProcessingTests : GameTest
{
    // C adds wood, the next-item key picks the ore, F puts it in; after the processing time F takes the ingot and coal.
    [Fact]
    public void FurnaceSmeltsTheSelectedOreIntoItsIngot()
    {
        EnterWorld();
        Give("Wood Plank", 2);
        Give("Copper Ore", 1);
        Give("Iron Ore", 1);
        var furnace = Place<Furnace>("Furnace");

        Key(KeyCode.C);
        Key(KeyCode.C);
        Assert.Equal(2, furnace.WoodAmount);
        Key(KeyCode.E);
        Key(KeyCode.F);
        Assert.Equal(ItemOf("Iron Ore").ItemID, furnace.ItemOnPlate);
        Assert.Equal(0, Count("Iron Ore"));
        Assert.True(furnace.IsProcessing);

        Wait(Get<float>(furnace, "itemProcessingDuration") + 0.5f);
        Assert.True(furnace.HasItemToTake);
        Key(KeyCode.F);
        Assert.Equal(1, Count("Iron Ingot"));
        Assert.Equal(1, Count("Coal"));
        Assert.Equal(1, Count("Copper Ore"));
        Assert.Equal(0, furnace.ItemOnPlate);
    }

    // Wood runs out mid-smelt: the furnace stops with the ore still in; more wood finishes it.
    [Fact]
    public void FurnaceStopsWhenItsWoodBurnsOut()
    {
        EnterWorld();
        Give("Wood Plank", 2);
        Give("Copper Ore", 1);
        var furnace = Place<Furnace>("Furnace");
        Key(KeyCode.C);
        Key(KeyCode.F);
        Wait(Get<float>(furnace, "woodBurnDuration") + 0.5f);
        Assert.Equal(0, furnace.WoodAmount);
        Assert.False(furnace.IsProcessing);
        Wait(Get<float>(furnace, "itemProcessingDuration"));
        Assert.False(furnace.HasItemToTake);

        Key(KeyCode.C);
        Assert.True(furnace.IsProcessing);
        Wait(Get<float>(furnace, "itemProcessingDuration") - Get<float>(furnace, "woodBurnDuration") + 1);
        Assert.True(furnace.HasItemToTake);
        Assert.Equal(ItemOf("Copper Ingot").ItemID, furnace.ItemOnPlate);
    }

    // C adds coal, F adds one ingot at a time up to the batch size; with coal and a full batch it makes the steel.
    [Fact]
    public void SteelFurnaceTurnsAFullBatchIntoAnIngot()
    {
        EnterWorld();
        var furnace = Place<SteelFurnace>("SteelFurnace");
        Give("Coal", 1);
        Give("Iron Ingot", 6);

        for (int i = 0; i < furnace.IronIngotRequest; i++) Key(KeyCode.F);
        Assert.Equal(furnace.IronIngotRequest, furnace.IronIngotAmount);
        Assert.False(furnace.IsProcessing);
        Key(KeyCode.C);
        Assert.Equal(1, furnace.CoalAmount);
        Assert.True(furnace.IsProcessing);
        // The batch is full: F while it works adds nothing.
        Key(KeyCode.F);
        Assert.Equal(1, Count("Iron Ingot"));

        Wait(Get<float>(furnace, "itemProcessingDuration") + 0.5f);
        Assert.True(furnace.HasItemToTake);
        Key(KeyCode.F);
        Assert.Equal(1, Count("Copper Ingot"));
        Assert.Equal(0, furnace.IronIngotAmount);
    }

    static Sawmill Sawmill()
    {
        Give("Wood Plank", 3);
        var saw = Place<Sawmill>("Sawmill");
        Powered(3);
        return saw;
    }

    // F puts planks in; with the planks it needs and power it runs for its time; F then takes the sawn plank.
    [Fact]
    public void PoweredSawmillCutsItsPlanks()
    {
        EnterWorld();
        var saw = Sawmill();

        Key(KeyCode.F);
        Assert.False(saw.IsWorking);
        Key(KeyCode.F);
        Assert.True(saw.IsWorking);
        Key(KeyCode.F);
        Assert.Equal(1, Count("Wood Plank"));

        Wait(saw.NeedTime + 0.5f);
        Assert.True(saw.IsFinished);
        Assert.True(saw.HLWoodModel.activeSelf);
        Key(KeyCode.F);
        Assert.Equal(1, Count("HL Wood Plank"));
        Assert.False(saw.IsFinished);
    }

    // The saw stops when the generator is switched off and goes on where it was when power is back.
    [Fact]
    public void SawmillRunsOnlyWhilePowered()
    {
        EnterWorld();
        var saw = Sawmill();
        Key(KeyCode.F);
        Key(KeyCode.F);
        Wait(saw.NeedTime / 2f);
        Fixtures.Run("hold D 0.5", "key F");
        Wait(saw.NeedTime);
        Assert.False(saw.IsWorking);
        Assert.False(saw.IsFinished);

        Key(KeyCode.F);
        Wait(saw.NeedTime / 2f + 1.5f);
        Assert.True(saw.IsFinished);
    }

    // F pours chemicals in, C adds wood; each production interval turns one chemical into one fuel until the
    // barrel is full; F on the barrel fills a bottle.
    [Fact]
    public void BioFuelLabBrewsFuelUntilTheBarrelIsFull()
    {
        EnterWorld();
        Give("Chemical Substance", 7);
        Give("Wood Plank", 2);
        var lab = Place<BioFuelLab>("BioFuelLab");

        for (int i = 0; i < 7; i++) Key(KeyCode.F);
        Assert.Equal(7, lab.IngredientAmount);
        Assert.Equal(0, Count("Chemical Substance"));
        Key(KeyCode.C);
        Key(KeyCode.C);
        Assert.Equal(2, lab.WoodAmount);

        Wait(lab.productionTimeInterval * (lab.fuelCapacity + 1) + 0.5f);
        Assert.Equal(lab.fuelCapacity, lab.FuelAmount);
        Assert.Equal(2, lab.IngredientAmount);
        Assert.False(lab.IsProcessing);
        Assert.True(lab.M_OilBarrel.FuelPlane.gameObject.activeSelf);
        Fixtures.Run("hold D 0.3", "key F");
        Assert.Equal(1, Count("Bottle Of Fuel"));
        Assert.Equal(lab.fuelCapacity - 1, lab.FuelAmount);
    }

    // Holding F on the pump fills the sea-water tank; with wood it distils one fresh water per conversion time
    // into the bucket; F on the bucket drinks, C fills an empty bottle.
    [Fact]
    public void DistillerTurnsPumpedSeaWaterIntoDrinkingWater()
    {
        EnterWorld();
        Give("Wood Plank", 1);
        Give("Empty Water Bottle", 1);
        var distiller = Place<WaterDistriller>("WaterDistriller");

        // The pump is a step left, the bucket a step right.
        Fixtures.Run("hold A 0.3");
        Hold(KeyCode.F, 2 * distiller.MaxSeaWater + 1);
        Assert.Equal(distiller.MaxSeaWater, distiller.SeawaterAmount);
        Fixtures.Run("hold D 0.3", "key C");
        Assert.Equal(1, distiller.Fuel);
        Wait(distiller.TranslateTime * 2 + 1.5f);
        Assert.Equal(2, distiller.WaterAmount);

        Fixtures.Run("hold D 0.3");
        var thirst = Me.Thirst = 20;
        Key(KeyCode.F);
        Assert.Equal(thirst + 40, Me.Thirst, 1);
        Key(KeyCode.C);
        Assert.Equal(1, Count("Fresh Water Bottle"));
        Assert.Equal(0, Count("Empty Water Bottle"));
        Assert.Equal(0, distiller.WaterAmount);
    }

    // F puts the bag's air tank in; holding F on the pump adds air every two seconds up to the tank's size; F again
    // gives back a tank holding that air.
    [Fact]
    public void AirStationFillsTheTankByPumping()
    {
        EnterWorld();
        var tank = Utility.Instantiate(ItemOf("Air Tank"));
        tank.Condition = 20;
        Me.playerStorage.AddItem(tank);
        var station = Place<AirFillingStation>("AirFillingStation");

        Key(KeyCode.F);
        Assert.True(station.isReady);
        Assert.Equal(20, station.AmountOfAir);
        Assert.Equal(0, Count("Air Tank"));
        // The pump is a step left.
        Fixtures.Run("hold A 0.3");
        Hold(KeyCode.F, 17);
        Assert.Equal(100, station.AmountOfAir);

        Fixtures.Run("hold D 0.3", "key F");
        Assert.False(station.isReady);
        Assert.Equal(100, Me.GetAirTank(true).Condition);
    }

    static BatteryCharger Charger()
    {
        var battery = Utility.Instantiate(ItemOf("Battery"));
        battery.Condition = 10;
        Me.playerStorage.AddItem(battery);
        var charger = Place<BatteryCharger>("BatteryCharger");
        Powered(3);
        return charger;
    }

    // F puts the bag's battery on a powered charger, which adds its charge speed each second up to full; F takes
    // back a battery holding that charge.
    [Fact]
    public void PoweredChargerChargesTheBattery()
    {
        EnterWorld();
        var charger = Charger();

        Key(KeyCode.F);
        Assert.True(charger.IsReady);
        Assert.Equal(0, Count("Battery"));
        Wait(2.5f);
        Assert.InRange(charger.AmountOfElectricity, 10 + 2 * charger.ChargeSpeed, 10 + 3 * charger.ChargeSpeed);
        Wait(90 / charger.ChargeSpeed);
        Assert.Equal(100, charger.AmountOfElectricity);
        Assert.False(charger.IsWorking);

        Key(KeyCode.F);
        Assert.Equal(100, Me.GetBattery(true).Condition);
        Assert.False(charger.IsReady);
    }

    // Without power the battery sits on the charger and gains nothing.
    [Fact]
    public void ChargerWithoutPowerDoesNotCharge()
    {
        EnterWorld();
        var charger = Charger();
        Fixtures.Run("hold D 0.5", "key F", "hold A 0.5", "key F");
        Wait(2.5f);
        Assert.Equal(10, charger.AmountOfElectricity);
        Assert.False(charger.IsWorking);
    }

    static DecomposeTable DecomposeTable()
    {
        var table = Place<DecomposeTable>("DecomposeTable");
        Powered(3);
        return table;
    }

    // F opens the table's slot in the inventory; a craftable stack put there and the decompose button start it;
    // after the decompose time F gives back half of each ingredient (at least one) per craft batch.
    [Fact]
    public void DecomposeTableBreaksAStackBackIntoIngredients()
    {
        EnterWorld();
        Give("Wood Plank", 4);
        var table = DecomposeTable();

        Key(KeyCode.F);
        Assert.True(Global.code.uiInventory.gameObject.activeSelf);
        Fixtures.Run("drag BagSlot0 decomposingSlot", "click UIInventory.ButtonDecompose");
        Assert.False(Global.code.uiInventory.gameObject.activeSelf);
        Assert.Equal(2, table.Piles);
        Assert.Null(table.storage.Items[0]);

        Wait(Get<int>(table, "DecomposeTime") + 0.5f);
        Assert.True(table.IsFinished);
        Key(KeyCode.F);
        Assert.Equal(2, Count("Log"));
        Assert.Equal(-1, table.DecomposeItem);
    }

    // What can't be taken apart (here: not craftable) goes back to the bag; the table stays idle.
    [Fact]
    public void DecomposeTableGivesBackWhatItCannotTakeApart()
    {
        EnterWorld();
        Give("Coal", 3);
        var table = DecomposeTable();
        Key(KeyCode.F);
        Fixtures.Run("drag BagSlot0 decomposingSlot", "click UIInventory.ButtonDecompose");
        Assert.Null(table.storage.Items[0]);
        Assert.Equal(3, Count("Coal"));
        Assert.Equal(-1, table.DecomposeItem);
    }
}
