using System.Linq;
using UnityEngine;
using Xunit;

public class RadioTreasureTests : GameTest
{
    [Fact]
    public void TimedBroadcastReachesAPoweredRadioAndAnUnpoweredOneWillNotOpen()
    {
        StationRig.Enter();
        var sky = EnviroSky.instance;
        var mayday = ScriptableObject.CreateInstance<RadioMessage>();
        (mayday.name, mayday.senderName, mayday.message) = ("Mayday", "Coast guard", "Storm at dawn");
        EngineHost.SetField(Mainframe.code.RadioSystem, "timeTriggerRadioMessages",
            new[] { new TimeTriggeredRadioMessage { day = sky.GameTime.Days, hour = 20, radioMessage = mayday } });

        var prefab = StationRig.Prefab<NullIIndicator>("Radio", typeof(BuildingPiece), typeof(RadioStation));
        StationRig.Wired(prefab, 1);
        EngineHost.SetField(prefab.GetComponent<RadioStation>(), "neededBuildingPiece", EngineHost.CreatePrefab("Antenna", typeof(BuildingPiece)).GetComponent<BuildingPiece>());
        var radio = StationRig.Spawn<RadioStation>(prefab);

        StationRig.Press(StationRig.F);
        Assert.False(Global.code.uiRadio.gameObject.activeSelf);

        var gen = ElectricityTests.Generator();
        StationRig.Connect(gen, radio);
        StationRig.Give(RM.code.bottleOfFuel, 9001, 1);
        StationRig.Press(StationRig.C);
        StationRig.Press(StationRig.F);
        sky.SetTime(sky.GameTime.Years, sky.GameTime.Days, 19, 59, 59);
        EngineHost.Run(1f);

        StationRig.Aim(radio);
        StationRig.Press(StationRig.F);
        Assert.True(Global.code.uiRadio.gameObject.activeSelf);
        var received = Assert.Single(Mainframe.code.RadioSystem.RadioMessages);
        Assert.Equal("Storm at dawn", received.message);
        Assert.Equal(sky.GameTime.Days, received.ReceivedDay);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MainConsoleSwitchWorksOnceItsPreconditionIsMet(bool preconditionMet)
    {
        StationRig.Enter();
        var prefab = StationRig.Prefab<NullIIndicator>("Console", typeof(MainConsole), typeof(QuestProgressCondition));
        var console = prefab.GetComponent<MainConsole>();
        (console.ToggleGroup, console.Switch, console.M_Interaction) = (StationRig.Child(prefab, "Lights"), prefab.AddComponent<Animation>(), prefab.GetComponent<Interaction>());
        console.ToggleGroup.SetActive(false);
        var gate = StationRig.Spawn<QuestProgressCondition>(StationRig.Prefab<NullIIndicator>("PowerQuest", typeof(QuestProgressCondition)));
        gate.IsOK = preconditionMet;
        console.M_Precondition = gate;
        console = StationRig.Spawn<MainConsole>(prefab);
        console.M_Precondition = gate;

        StationRig.Press(StationRig.F);

        Assert.Equal(preconditionMet, console.IsWorking);
        Assert.Equal(preconditionMet, console.ToggleGroup.activeSelf);
        Assert.Equal(preconditionMet, console.Condition.IsOK);
    }

    [Fact]
    public void TeleportGateTakesThePlayerInsideAndAnotherBringsThemOut()
    {
        StationRig.Enter();
        var rig = FPSPlayer.code;
        WorldScene.code.WorldEffect ??= StationRig.Child(WorldScene.code.gameObject, "WorldEffect");
        var start = rig.transform.position;

        TeleportationGate Gate(bool inside)
        {
            var prefab = StationRig.Prefab<NullIIndicator>(inside ? "GateIn" : "GateOut", typeof(TeleportationGate));
            var gate = prefab.GetComponent<TeleportationGate>();
            (gate.GoInside, gate.TargetPos, gate.Forward) = (inside, start + new Vector3(1, -2, 0), Vector3.forward);
            gate.ToggleGroup.Add(StationRig.Child(prefab, "Interior"));
            return StationRig.Spawn<TeleportationGate>(prefab);
        }
        var gateIn = Gate(true);

        StationRig.Press(StationRig.F);
        Assert.Equal(start + Vector3.right, rig.transform.position);
        Assert.True(WorldScene.code.InTheSpecialScene);
        Assert.Equal(5f, Crest.OceanRenderer.Instance._globalWindSpeed);
        Assert.False(WorldScene.code.WorldEffect.activeSelf);

        StationRig.Aim(Gate(false));
        StationRig.Press(StationRig.F);
        Assert.False(WorldScene.code.InTheSpecialScene);
        Assert.Equal(150f, Crest.OceanRenderer.Instance._globalWindSpeed);
        Assert.True(WorldScene.code.WorldEffect.activeSelf);
    }

    [Fact]
    public void DriftingBottleOpensItsNoteAndOkAdvancesTheTutorial()
    {
        StationRig.Enter();
        var data = Mainframe.code.M_GlobalData;
        Mainframe.code.SettingManager.EnableTutorial = true;
        data.MaxTutorialIndex = 3;
        data.DriftingBottleDatas.Add(new DriftingBottleData { Index = data.TutorialIndex + 1, Content = new UnityEngine.Localization.LocalizedString() });
        data.DriftingBottle = StationRig.Prefab<NullIIndicator>("DriftingBottle", typeof(DriftingBottle)).transform;
        var before = data.TutorialIndex;

        data.GenerateTutorialBottle();
        var bottle = Object.FindObjectsOfType<DriftingBottle>().Single();
        StationRig.Aim(bottle);
        StationRig.Press(StationRig.F);
        Assert.True(Global.code.uiCombat.DriftingBottlePenal.activeSelf);

        Fixtures.Run("click UICombat.CloseDriftingBottlePenalBtn");
        Assert.Equal(before + 1, data.TutorialIndex);
        Assert.False(Global.code.uiCombat.DriftingBottlePenal.activeSelf);
        Assert.False(bottle);
    }

    [Fact]
    public void TreasuresAreHiddenAtLocatorsOfDistinctMapsOfTheirLevel()
    {
        StationRig.Enter();
        var manager = new GameObject("Treasures").AddComponent<TreasureManagement>();
        manager.treasureGroups = new[] { new TreasureGroup { possibleTreasures = new(), possibleTreasureMaps = new() } };
        var spots = new System.Collections.Generic.List<Vector3>();
        for (int m = 0; m < 2; m++)
        {
            var map = new GameObject("Map" + m).AddComponent<TreasureMap>();
            for (int l = 0; l < 2; l++)
            {
                var spot = new GameObject("Spot").transform;
                spot.SetParent(map.transform, false);
                spot.position = new Vector3(m * 100 + l * 10, 0, 50);
                spots.Add(spot.position);
            }
        }
        var chests = new[] { new GameObject("ChestA").AddComponent<Treasure>(), new GameObject("ChestB").AddComponent<Treasure>() };

        EngineHost.Run(2.5f);

        Assert.All(chests, c => Assert.Contains(c.transform.position, spots));
        Assert.NotSame(chests[0].assignedTreasureMap, chests[1].assignedTreasureMap);
        Assert.All(chests, c => Assert.Contains(c.transform.position, c.assignedTreasureMap.locators.Select(l => l.position)));
        Assert.Same(chests[0], manager.ActivateTreasure());
        Assert.Same(chests[1], manager.ActivateTreasure());
        Assert.Null(manager.ActivateTreasure());
    }
}
