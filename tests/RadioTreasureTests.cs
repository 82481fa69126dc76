using System.Linq;
using UnityEngine;
using Xunit;
using static StationBench;

public class RadioTreasureTests : GameTest
{
    // Saves the world, quits, closes the game, starts it again and plays the saved world.
    internal static void SaveAndPlayAgain()
    {
        // Each step must follow the previous one. Boot starts the game afresh, so nothing in
        // memory survives and only the save carries state. Its output is thrown away.
        Fixtures.Run(Fixtures.SaveAndQuit);
        Player.Boot(System.IO.TextWriter.Null);
        Fixtures.Run("click btnContinue", "wait 0.5");
        Fixtures.Run(Fixtures.StartSavedWorld);
    }

    [Fact]
    public void TimedBroadcastReachesAPoweredRadioIsReadThereAndIsKeptWithTheWorld()
    {
        EnterWorld();
        var sky = EnviroSky.instance;
        // The antenna, and the radio a few steps left of it (within 30 m).
        Place<BuildingPiece>("Antenna");
        Fixtures.Run("hold A 1");
        Place<RadioStation>("RadioStation");

        // Unpowered, pressing F opens no radio window.
        Fixtures.Run("hold F 0.2");
        Assert.False(Global.code.uiRadio.gameObject.activeSelf);

        Powered(1);
        // One second before the hour, so the one-second wait crosses it on day 1, which
        // ReceivedDay reports after loading.
        sky.SetTime(sky.GameTime.Years, 1, 19, 59, 59);
        Fixtures.Run("wait 1");
        var received = Assert.Single(Mainframe.code.RadioSystem.RadioMessages);
        Assert.Equal("Mayday", received.name);
        Assert.False(received.IsRead);

        // Opening the radio window marks the message as read.
        Fixtures.Run("hold F 0.2", "wait 0.1");
        Assert.True(Global.code.uiRadio.gameObject.activeSelf);
        Assert.True(received.IsRead);

        Fixtures.Run("click UIRadio.btnClose");
        SaveAndPlayAgain();
        var loaded = Assert.Single(Mainframe.code.RadioSystem.RadioMessages);
        // Name, day and read flag all come back from the save.
        Assert.Equal(("Mayday", 1, true), (loaded.name, loaded.ReceivedDay, loaded.IsRead));
    }

    [Fact]
    public void TheWorldsWeatherIsLoadedBack()
    {
        Fixtures.EnterWorld();
        // Single fails unless exactly one preset is named "Rain".
        EnviroSkyMgr.instance.ChangeWeather(RM.code.EnviroWeatherPresets.Single(w => w.name == "Rain"));

        SaveAndPlayAgain();
        Assert.Equal("Rain", EnviroSkyMgr.instance.Weather.currentActiveWeatherPreset.name);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MainConsoleSwitchWorksOnceItsPreconditionIsMet(bool preconditionMet)
    {
        EnterWorld();
        var prefab = StationRig.Prefab("Console", typeof(MainConsole), typeof(QuestProgressCondition));
        var console = prefab.GetComponent<MainConsole>();
        (console.ToggleGroup, console.Switch, console.M_Interaction) = (Child(prefab, "Lights"), prefab.AddComponent<Animation>(), prefab.GetComponent<Interaction>());
        // Lights start off, so their state afterwards shows what the switch did.
        console.ToggleGroup.SetActive(false);
        var gate = StationRig.Spawn<QuestProgressCondition>(StationRig.Prefab("PowerQuest", typeof(QuestProgressCondition)));
        gate.IsOK = preconditionMet;
        console.M_Precondition = gate;
        console = StationRig.Spawn<MainConsole>(prefab);
        // Set on the spawned console as well, so it reads this gate whatever the spawn copies from
        // the prefab.
        console.M_Precondition = gate;

        Key(KeyCode.F);

        Assert.Equal(preconditionMet, console.IsWorking);
        Assert.Equal(preconditionMet, console.ToggleGroup.activeSelf);
        Assert.Equal(preconditionMet, console.Condition.IsOK);
    }

    [Fact]
    public void TeleportGateTakesThePlayerInsideAndAnotherBringsThemOut()
    {
        EnterWorld();
        var rig = FPSPlayer.code;
        var start = rig.transform.position;

        TeleportationGate Gate(bool inside)
        {
            var prefab = StationRig.Prefab(inside ? "GateIn" : "GateOut", typeof(TeleportationGate));
            var gate = prefab.GetComponent<TeleportationGate>();
            (gate.GoInside, gate.TargetPos, gate.Forward) = (inside, start + new Vector3(1, -2, 0), Vector3.forward);
            gate.ToggleGroup.Add(Child(prefab, "Interior"));
            return StationRig.Spawn<TeleportationGate>(prefab);
        }
        Gate(true);

        Key(KeyCode.F);
        Assert.Equal(start + Vector3.right, rig.transform.position);
        Assert.True(WorldScene.code.InTheSpecialScene);
        // The wind is 5 inside and back to 150 outside, and the world effect is off while inside.
        Assert.Equal(5f, Crest.OceanRenderer.Instance._globalWindSpeed);
        Assert.False(WorldScene.code.WorldEffect.activeSelf);

        Gate(false);
        Key(KeyCode.F);
        Assert.False(WorldScene.code.InTheSpecialScene);
        Assert.Equal(150f, Crest.OceanRenderer.Instance._globalWindSpeed);
        Assert.True(WorldScene.code.WorldEffect.activeSelf);
    }

    [Fact]
    public void DriftingBottleDriftsUpInANewWorldAndOkAdvancesTheTutorial()
    {
        Fixtures.EnterWorld();
        // Plain Fixtures.EnterWorld. The bottle must have appeared within 121 s of play.
        Fixtures.Run("wait 121");
        var bottle = Object.FindObjectsOfType<DriftingBottle>().Single();
        Assert.Equal(1, bottle.DriftingBottleData.Index);

        StationRig.Aim(bottle);
        Fixtures.Run("hold F 0.2");
        Assert.True(Global.code.uiCombat.DriftingBottlePenal.activeSelf);

        // Closing the panel moves the tutorial index to 1 and destroys the bottle. Unity's bool
        // check on a destroyed object is false.
        Fixtures.Run("click UICombat.CloseDriftingBottlePenalBtn");
        Assert.Equal(1, Mainframe.code.M_GlobalData.TutorialIndex);
        Assert.False(Global.code.uiCombat.DriftingBottlePenal.activeSelf);
        Assert.False(bottle);
    }

    [Fact]
    public void TreasuresAreHiddenAtLocatorsOfDistinctMapsOfTheirLevel()
    {
        EnterWorld();
        var manager = new GameObject("Treasures").AddComponent<TreasureManagement>();
        // Both lists stay empty; the maps and chests exist only as scene objects.
        manager.treasureGroups = new[] { new TreasureGroup { possibleTreasures = new(), possibleTreasureMaps = new() } };
        var spots = new System.Collections.Generic.List<Vector3>();
        for (int m = 0; m < 2; m++)
        {
            var map = new GameObject("Map" + m).AddComponent<TreasureMap>();
            for (int l = 0; l < 2; l++)
            {
                var spot = new GameObject("Spot").transform;
                spot.SetParent(map.transform, false);
                // Spots lie at x = 0 and 10 on Map0, and at x = 100 and 110 on Map1, all at z =
                // 50.
                spot.position = new Vector3(m * 100 + l * 10, 0, 50);
                spots.Add(spot.position);
            }
        }
        var chests = new[] { new GameObject("ChestA").AddComponent<Treasure>(), new GameObject("ChestB").AddComponent<Treasure>() };

        // 2.5 s of play for the manager to hide the chests.
        EngineHost.Run(2.5f);

        Assert.All(chests, c => Assert.Contains(c.transform.position, spots));
        Assert.NotSame(chests[0].assignedTreasureMap, chests[1].assignedTreasureMap);
        Assert.All(chests, c => Assert.Contains(c.transform.position, c.assignedTreasureMap.locators.Select(l => l.position)));
        // Chests activate in the order they were created, and null once none are left.
        Assert.Same(chests[0], manager.ActivateTreasure());
        Assert.Same(chests[1], manager.ActivateTreasure());
        Assert.Null(manager.ActivateTreasure());
    }
}
