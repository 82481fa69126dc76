using System.Linq;
using UnityEngine;
using Xunit;
using static StationBench;

// Processing stations: furnaces, sawmill, bio-fuel lab, water distiller, air filling station, decompose table, battery charger.
public class ProcessingTests : GameTest
{
    static Furnace Furnace(int woodBurn, int processing)
    {
        var prefab = Prefab("Furnace", typeof(InteractableIndicatorFurnace), typeof(Furnace));
        var furnace = prefab.GetComponent<Furnace>();
        foreach (var (field, item) in new[] { ("pfCopperOre", "Copper Ore"), ("pfCopperIngot", "Copper Ingot"), ("pfIronOre", "Iron Ore"), ("pfIronIngot", "Iron Ingot") })
            EngineHost.SetField(furnace, field, ItemOf(item));
        EngineHost.SetField(furnace, "itemProcessingIndicator", Child(prefab, "processing"));
        EngineHost.SetField(furnace, "woodBurnDuration", (float)woodBurn);
        EngineHost.SetField(furnace, "itemProcessingDuration", (float)processing);
        furnace.woodCapacity = 2;
        furnace.MinCoalCount = furnace.MaxCoalCount = 1;
        // The ores the prompt offers.
        EngineHost.SetField(WithRows(IndicatorOf(prefab)), "oreItems", new[] { "Copper Ore", "Iron Ore" }.Select(ItemOf).ToList());
        return Spawn<Furnace>(prefab);
    }

    // C adds wood, the next-item key picks the ore, F puts it in; after the processing time F takes the ingot and coal.
    [Fact]
    public void FurnaceSmeltsTheSelectedOreIntoItsIngot()
    {
        EnterWorld();
        Give("Plank", 1);
        Give("Copper Ore", 1);
        Give("Iron Ore", 1);
        var furnace = Furnace(60, 3);

        Key(KeyCode.C);
        Assert.Equal(1, furnace.WoodAmount);
        Key(KeyCode.E);
        Key(KeyCode.F);
        Assert.Equal(ItemOf("Iron Ore").ItemID, furnace.ItemOnPlate);
        Assert.Equal(0, Count("Iron Ore"));
        Assert.True(furnace.IsProcessing);

        Wait(3.5f);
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
        Give("Plank", 2);
        Give("Copper Ore", 1);
        var furnace = Furnace(2, 4);
        Key(KeyCode.C);
        Key(KeyCode.F);
        Wait(2.5f);
        Assert.Equal(0, furnace.WoodAmount);
        Assert.False(furnace.IsProcessing);
        Wait(3);
        Assert.False(furnace.HasItemToTake);

        Key(KeyCode.C);
        Assert.True(furnace.IsProcessing);
        Wait(2.5f);
        Assert.True(furnace.HasItemToTake);
        Assert.Equal(ItemOf("Copper Ingot").ItemID, furnace.ItemOnPlate);
    }

    // C adds coal, F adds one ore at a time up to the batch size; with coal and a full batch it makes the ingot.
    [Fact]
    public void SteelFurnaceTurnsAFullBatchIntoAnIngot()
    {
        EnterWorld();
        var prefab = Prefab("SteelFurnace", typeof(SteelFurnaceIndicator), typeof(SteelFurnace));
        var furnace = prefab.GetComponent<SteelFurnace>();
        EngineHost.SetField(furnace, "pfCopperOre", ItemOf("Iron Ingot"));
        EngineHost.SetField(furnace, "pfCopperIngot", ItemOf("Copper Ingot"));
        EngineHost.SetField(furnace, "itemProcessingIndicator", Child(prefab, "processing"));
        EngineHost.SetField(furnace, "itemProcessingDuration", 3f);
        furnace.IronIngotRequest = 2;
        Give("Coal", 1);
        Give("Iron Ingot", 3);
        furnace = Spawn<SteelFurnace>(prefab);

        Key(KeyCode.F);
        Key(KeyCode.F);
        Assert.Equal(2, furnace.IronIngotAmount);
        Assert.False(furnace.IsProcessing);
        Key(KeyCode.C);
        Assert.Equal(1, furnace.CoalAmount);
        Assert.True(furnace.IsProcessing);
        // The batch is full: F while it works adds nothing.
        Key(KeyCode.F);
        Assert.Equal(1, Count("Iron Ingot"));

        Wait(3.5f);
        Assert.True(furnace.HasItemToTake);
        Key(KeyCode.F);
        Assert.Equal(1, Count("Copper Ingot"));
        Assert.Equal(0, furnace.IronIngotAmount);
    }

    static Sawmill Sawmill(out ElectricGenerator generator)
    {
        var prefab = Prefab("Sawmill", typeof(SawmillIndicator), typeof(WireComponent), typeof(Sawmill));
        var saw = prefab.GetComponent<Sawmill>();
        saw.NeedWoodCount = 2;
        saw.NeedTime = 3;
        saw.HLWoodModel = Child(prefab, "HLWood");
        saw.Saw = Child(prefab, "Saw").transform;
        saw.M_Animation = Comp<Animation>(prefab, "Blade");
        saw.M_AudioSource = prefab.AddComponent<AudioSource>();
        generator = Power(prefab);
        Give("Plank", 3);
        return Spawn<Sawmill>(prefab);
    }

    // F puts planks in; with the planks it needs and power it runs for its time; F then takes the sawn plank.
    [Fact]
    public void PoweredSawmillCutsItsPlanks()
    {
        EnterWorld();
        var saw = Sawmill(out _);

        Key(KeyCode.F);
        Assert.False(saw.IsWorking);
        Key(KeyCode.F);
        Assert.True(saw.IsWorking);
        Key(KeyCode.F);
        Assert.Equal(1, Count("Plank"));

        Wait(3.5f);
        Assert.True(saw.IsFinished);
        Assert.True(saw.HLWoodModel.activeSelf);
        Key(KeyCode.F);
        Assert.Equal(1, Count("Sawn Plank"));
        Assert.False(saw.IsFinished);
    }

    // The saw stops when the generator goes off and goes on where it was when power is back.
    [Fact]
    public void SawmillRunsOnlyWhilePowered()
    {
        EnterWorld();
        var saw = Sawmill(out var generator);
        Key(KeyCode.F);
        Key(KeyCode.F);
        Wait(1.5f);
        generator.isOn = false;
        Wait(3);
        Assert.False(saw.IsWorking);
        Assert.False(saw.IsFinished);

        generator.isOn = true;
        Wait(2);
        Assert.True(saw.IsFinished);
    }

    // F pours chemicals in, C adds wood; each production interval turns one chemical into one fuel until the
    // barrel is full; F on the barrel fills a bottle.
    [Fact]
    public void BioFuelLabBrewsFuelUntilTheBarrelIsFull()
    {
        EnterWorld();
        var prefab = Prefab("BioFuelLab", typeof(BioFuelLabIndicator), typeof(BioFuelLab));
        var lab = prefab.GetComponent<BioFuelLab>();
        lab.fuelCapacity = 2;
        lab.productionTimeInterval = 2;
        lab.IngredientPlane = Child(prefab, "IngredientPlane").transform;
        lab.FireObj = Child(prefab, "Fire");
        lab.WaterMeter = Child(prefab, "WaterMeter").transform;
        lab.WaterDrop = Comp<ParticleSystem>(prefab, "WaterDrop");
        lab.M_OilBarrel = Part<OilBarrel>(prefab, "OilBarrel", 1, typeof(BioFuelLabIndicator));
        lab.M_OilBarrel.M_BioFuelLab = lab;
        lab.M_OilBarrel.FuelPlane = Child(lab.M_OilBarrel.gameObject, "FuelPlane").transform;
        Give("Chemical Substance", 3);
        Give("Plank", 1);
        lab = Spawn<BioFuelLab>(prefab);

        Aim(lab);
        for (int i = 0; i < 3; i++) Key(KeyCode.F);
        Assert.Equal(3, lab.IngredientAmount);
        Assert.Equal(0, Count("Chemical Substance"));
        Key(KeyCode.C);
        Assert.Equal(1, lab.WoodAmount);

        Wait(8);
        Assert.Equal(2, lab.FuelAmount);
        Assert.Equal(1, lab.IngredientAmount);
        Assert.False(lab.IsProcessing);
        Assert.True(lab.M_OilBarrel.FuelPlane.gameObject.activeSelf);
        Aim(lab.M_OilBarrel);
        Key(KeyCode.F);
        Assert.Equal(1, Count("Bottle Of Fuel"));
        Assert.Equal(1, lab.FuelAmount);
    }

    // Holding F on the pump fills the sea-water tank; with wood it distils one fresh water per conversion time
    // into the bucket; F on the bucket drinks, C fills an empty bottle.
    [Fact]
    public void DistillerTurnsPumpedSeaWaterIntoDrinkingWater()
    {
        EnterWorld();
        var prefab = Prefab("WaterDistriller", typeof(WaterDistrillerIndicator), typeof(WaterDistriller));
        var distiller = prefab.GetComponent<WaterDistriller>();
        distiller.IsAdvanced = true;
        distiller.MaxFuel = 2;
        distiller.MaxSeaWater = 2;
        distiller.ConsumeFuelTime = 60;
        distiller.TranslateTime = 2;
        distiller.fire = Child(prefab, "fire");
        var pump = distiller.M_WaterExtractor = Part<WaterExtractor>(prefab, "Extractor", -1, typeof(InteractionIndicatorBasic));
        pump.GetComponent<Interaction>().InteractionTime = 100;
        pump.M_WaterDistriller = distiller;
        pump.WaterPlane = Child(pump.gameObject, "WaterPlane").transform;
        pump.WaterDrop = Comp<ParticleSystem>(pump.gameObject, "WaterDrop");
        pump.RockingRod = Comp<Animation>(pump.gameObject, "RockingRod");
        pump.RockingRodAudio = pump.gameObject.AddComponent<AudioSource>();
        var bucket = distiller.M_WaterBucket = Part<WaterBucket>(prefab, "Bucket", 1, typeof(WaterDistrillerIndicator));
        bucket.M_WaterDistriller = distiller;
        bucket.Waterplane = Child(bucket.gameObject, "Waterplane").transform;
        bucket.WaterDrop = Comp<ParticleSystem>(bucket.gameObject, "WaterDrop");
        Give("Plank", 1);
        Give("Empty Water Bottle", 1);
        distiller = Spawn<WaterDistriller>(prefab);

        Aim(distiller.M_WaterExtractor);
        Hold(KeyCode.F, 5);
        Assert.Equal(2, distiller.SeawaterAmount);
        Aim(distiller);
        Key(KeyCode.C);
        Assert.Equal(1, distiller.Fuel);
        Wait(5.5f);
        Assert.Equal(2, distiller.WaterAmount);
        Assert.Equal(0, distiller.SeawaterAmount);
        Assert.False(distiller.IsWorking);

        Aim(distiller.M_WaterBucket);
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
        var prefab = Prefab("AirFillingStation", typeof(AirFillingStationindicator), typeof(AirFillingStation));
        var station = prefab.GetComponent<AirFillingStation>();
        station.AirtankModel = Child(prefab, "Airtank");
        var pump = station.Extractor = Part<AirFillingStationExtractor>(prefab, "Extractor", -1, typeof(InteractionIndicatorBasic));
        pump.GetComponent<Interaction>().InteractionTime = 100;
        pump.M_AirFillingStation = station;
        pump.AirAmountOnce = 30;
        pump.RockingRod = Comp<Animation>(pump.gameObject, "RockingRod");
        pump.RockingRodAudio = pump.gameObject.AddComponent<AudioSource>();
        var tank = Utility.Instantiate(ItemOf("Air Tank"));
        tank.Condition = 20;
        Me.playerStorage.AddItem(tank);
        station = Spawn<AirFillingStation>(prefab);

        Aim(station);
        Key(KeyCode.F);
        Assert.True(station.isReady);
        Assert.Equal(20, station.AmountOfAir);
        Assert.Equal(0, Count("Air Tank"));
        Aim(station.Extractor);
        Hold(KeyCode.F, 7);
        Assert.Equal(100, station.AmountOfAir);

        Aim(station);
        Key(KeyCode.F);
        Assert.False(station.isReady);
        Assert.Equal(100, Me.GetAirTank(true).Condition);
    }

    static BatteryCharger Charger(out ElectricGenerator generator)
    {
        var prefab = Prefab("BatteryCharger", typeof(BatteryChargerindicator), typeof(WireComponent), typeof(BatteryCharger));
        var charger = prefab.GetComponent<BatteryCharger>();
        charger.ChargeSpeed = 30;
        charger.BatteryModel = Child(prefab, "Battery");
        charger.Light = prefab.AddComponent<Animation>();
        generator = Power(prefab);
        var battery = Utility.Instantiate(ItemOf("Battery"));
        battery.Condition = 10;
        Me.playerStorage.AddItem(battery);
        return Spawn<BatteryCharger>(prefab);
    }

    // F puts the bag's battery on a powered charger, which adds its charge speed each second up to full; F takes
    // back a battery holding that charge.
    [Fact]
    public void PoweredChargerChargesTheBattery()
    {
        EnterWorld();
        var charger = Charger(out _);

        Key(KeyCode.F);
        Assert.True(charger.IsReady);
        Assert.Equal(0, Count("Battery"));
        Wait(2.5f);
        Assert.Equal(70, charger.AmountOfElectricity);
        Wait(2);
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
        var charger = Charger(out var generator);
        generator.isOn = false;
        Key(KeyCode.F);
        Wait(2.5f);
        Assert.Equal(10, charger.AmountOfElectricity);
        Assert.False(charger.IsWorking);
    }

    static DecomposeTable DecomposeTable()
    {
        var prefab = Prefab("DecomposeTable", typeof(DecomposeTableIndicator), typeof(Storage), typeof(WireComponent), typeof(DecomposeTable));
        prefab.GetComponent<Storage>().MaxItemsAmount = 1;
        var table = prefab.GetComponent<DecomposeTable>();
        EngineHost.SetField(table, "DecomposeTime", 3);
        table.audioSource = prefab.AddComponent<AudioSource>();
        Power(prefab);
        return Spawn<DecomposeTable>(prefab);
    }

    // F opens the table's slot in the inventory; a craftable stack put there and the decompose button start it;
    // after the decompose time F gives back half of each ingredient (at least one) per craft batch.
    [Fact]
    public void DecomposeTableBreaksAStackBackIntoIngredients()
    {
        EnterWorld();
        var table = DecomposeTable();

        Key(KeyCode.F);
        Assert.True(Global.code.uiInventory.gameObject.activeSelf);
        var planks = Utility.Instantiate(ItemOf("Plank"));
        planks.Amount = 4;
        table.storage.AddItem(planks);
        global::Player.Click("UIInventory.ButtonDecompose");
        Assert.False(Global.code.uiInventory.gameObject.activeSelf);
        Assert.Equal(2, table.Piles);
        Assert.Null(table.storage.Items[0]);

        Wait(3.5f);
        Assert.True(table.IsFinished);
        Key(KeyCode.F);
        Assert.Equal(2, Count("Log"));
        Assert.Equal(-1, table.DecomposeItem);
    }

    // What can't be taken apart (not craftable, or less than one craft batch) goes back to the bag; the table stays idle.
    [Theory]
    [InlineData("Coal", 3)]
    [InlineData("Plank", 1)]
    public void DecomposeTableGivesBackWhatItCannotTakeApart(string name, int amount)
    {
        EnterWorld();
        var table = DecomposeTable();
        Key(KeyCode.F);
        var item = Utility.Instantiate(ItemOf(name));
        item.Amount = amount;
        table.storage.AddItem(item);
        global::Player.Click("UIInventory.ButtonDecompose");
        Assert.Null(table.storage.Items[0]);
        Assert.Equal(amount, Count(name));
        Assert.Equal(-1, table.DecomposeItem);
    }
}
