using System;
using System.Linq;
using Fusion;
using UnityEngine;
using Xunit;

// Shared by this helper's test files: builds a station prefab, spawns it in front of the player and presses keys.
public static class StationRig
{
    public static NetworkRunner Runner => Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner;
    public static KeyCode F => InputManager.Instance.InteractKeyAction.keyCode;
    public static KeyCode C => InputManager.Instance.InteractSecondaryKeyAction.keyCode;

    public static void Enter()
    {
        Fixtures.EnterWorld();
        EngineHost.Run(0.1f);
    }

    // A shipped station's prefab (src/Resources/Buildings/Stations), as the build menu places it.
    public static GameObject Load(string station) => Resources.LoadAll<NetworkObject>("Buildings/Stations/" + station)[0].gameObject;

    // A placeholder prompt of the station's own kind, as its prefab holds it.
    public static InteractionIndicator Indicator<T>() where T : InteractionIndicator =>
        Placeholders.Fill(EngineHost.CreatePrefab(typeof(T).Name, typeof(T)).GetComponent<T>(), 2, true);

    // A station prefab: NetworkObject, the given behaviours and an Interaction rooted at itself.
    public static GameObject Prefab<TIndicator>(string name, params Type[] types) where TIndicator : InteractionIndicator
    {
        var go = EngineHost.CreatePrefab(name, new[] { typeof(NetworkObject) }.Concat(types).Append(typeof(Interaction)).ToArray());
        EngineHost.SetField(go.GetComponent<Interaction>(), "root", go.transform);
        EngineHost.SetField(go.GetComponent<Interaction>(), "InteractionTime", 0f);
        EngineHost.SetField(go.GetComponent<Interaction>(), "pfInteractionIndicator", Indicator<TIndicator>());
        return go;
    }

    // A serialized (private) field's value.
    public static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);

    public static GameObject Child(GameObject parent, string name, params Type[] types)
    {
        var go = new GameObject(name, types);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // Spawned 1.5 m in front of the view camera, where the player's focus picks it up.
    public static T Spawn<T>(GameObject prefab) where T : Component
    {
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        var obj = Runner.Spawn(prefab.GetComponent<NetworkObject>(), cam.position + cam.forward * 1.5f, Quaternion.identity);
        EngineHost.Step();
        return Aim(obj.GetComponent<T>());
    }

    static Component s_aimed;

    // Turns the player's focus to this object: it moves in front of the camera, the one focused before moves behind.
    public static T Aim<T>(T target) where T : Component
    {
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        if (s_aimed && s_aimed.transform != target.transform) s_aimed.transform.position = cam.position - cam.forward * 2f;
        target.transform.position = cam.position + cam.forward * 1.5f;
        s_aimed = target;
        EngineHost.Run(0.05f);
        return target;
    }

    // A wire component with one free connect point.
    public static WireComponent Wired(GameObject prefab, float consumption = 0)
    {
        var wc = prefab.GetComponent<WireComponent>() ?? prefab.AddComponent<WireComponent>();
        wc.ConnectPoints.Add(Child(prefab, "Null").transform);
        wc.Consumption = consumption;
        EngineHost.SetField(wc, "interaction", prefab.GetComponent<Interaction>());
        return wc;
    }

    // Joins two spawned wire components as the wire tool's left click does.
    public static void Connect(Component from, Component to)
    {
        Mainframe.code.M_GlobalData.WireConnect(from.GetComponent<NetworkObject>().Id, to.GetComponent<NetworkObject>().Id,
            new[] { from.transform.position, to.transform.position }, 0, 0);
        EngineHost.Step();
    }

    public static void Press(KeyCode key, int frames = 3)
    {
        Input.HostPress(key);
        EngineHost.Run(frames / 60f);
    }

    // Gives the player `count` of a shipped item from the cheat panel (F9).
    public static void Give(Item kind, int count)
    {
        for (int i = 0; i < count; i++) Fixtures.Run(Fixtures.GiveItem(kind.name));
    }

    public static int Count(Item kind) => Global.code.Player.GetItemAmountByID(kind.ItemID);
}

public class ElectricityTests : GameTest
{
    public static ElectricGenerator Generator() => StationRig.Spawn<ElectricGenerator>(StationRig.Load("Generator"));

    static ElectricLamp Lamp() => StationRig.Spawn<ElectricLamp>(StationRig.Load("ElectricLamp"));

    // A running generator wired to a lamp, both spawned; the generator holds `fuel` bottles' worth.
    public static (ElectricGenerator, ElectricLamp) PoweredLamp(int fuel)
    {
        var gen = Generator();
        var lamp = Lamp();
        StationRig.Connect(gen, lamp);
        StationRig.Give(RM.code.bottleOfFuel, fuel);
        StationRig.Aim(gen);
        for (int i = 0; i < fuel; i++) StationRig.Press(StationRig.C);
        StationRig.Press(StationRig.F);
        return (gen, lamp);
    }

    [Fact]
    public void GeneratorPowersAWiredLampAndBurnsFuelForItsLoad()
    {
        StationRig.Enter();
        var (gen, lamp) = PoweredLamp(5);
        Assert.Equal(0, StationRig.Count(RM.code.bottleOfFuel));
        Assert.True(gen.isOn);

        EngineHost.Run(10.5f);

        Assert.True(lamp.isOn);
        Assert.True(lamp.transform.Find("Light").gameObject.activeSelf);
        Assert.Equal(2f, gen.Supply);
        Assert.Equal(3f, gen.Fuel);
    }

    [Fact]
    public void LampSwitchTurnsALitLampOffAndAnUnpoweredLampStaysDark()
    {
        StationRig.Enter();
        var (_, lamp) = PoweredLamp(5);
        EngineHost.Run(1.5f);
        Assert.True(lamp.isOn);

        StationRig.Aim(lamp);
        StationRig.Press(StationRig.F);
        EngineHost.Run(1.5f);
        Assert.False(lamp.isSwitchOn);
        Assert.False(lamp.isOn);

        var dark = Lamp();
        StationRig.Press(StationRig.F);
        StationRig.Press(StationRig.F);
        EngineHost.Run(1.5f);
        Assert.True(dark.isSwitchOn);
        Assert.False(dark.isOn);
    }

    [Fact]
    public void GeneratorWithoutFuelWillNotStartAndStopsWhenItRunsDry()
    {
        StationRig.Enter();
        var gen = Generator();
        StationRig.Press(StationRig.F);
        Assert.False(gen.isSwitchOn);

        var (running, lamp) = PoweredLamp(1);
        EngineHost.Run(10.5f);
        Assert.Equal(0f, running.Fuel);
        Assert.False(running.isOn);
        EngineHost.Run(1.5f);
        Assert.False(lamp.isOn);
    }

    [Fact]
    public void ArmedSirenSoundsOnlyWhilePowered()
    {
        StationRig.Enter();
        var siren = StationRig.Spawn<Siren>(StationRig.Load("Siren"));
        var gen = Generator();
        StationRig.Connect(gen, siren);

        StationRig.Aim(siren);
        StationRig.Press(StationRig.F);
        EngineHost.Run(1.5f);
        Assert.True(siren.IsReady);
        Assert.False(siren.IsWorking);

        StationRig.Give(RM.code.bottleOfFuel, 1);
        StationRig.Aim(gen);
        StationRig.Press(StationRig.C);
        StationRig.Press(StationRig.F);
        EngineHost.Run(1.5f);
        Assert.True(siren.IsWorking);
        Assert.True(siren.PointLight.enabled);

        StationRig.Aim(siren);
        StationRig.Press(StationRig.F);
        EngineHost.Run(0.1f);
        Assert.False(siren.IsWorking);
        Assert.False(siren.PointLight.enabled);
    }

    [Fact]
    public void WireToolNeedsRubberCancelsOnRightClickAndConnectsOnLeftClickAtTheGenerator()
    {
        StationRig.Enter();
        var gen = Generator();
        var lamp = Lamp();
        var wires = lamp.GetComponent<WireComponent>();

        StationRig.Press(StationRig.C);
        Assert.Null(Global.code.Player.CurWire);

        StationRig.Give(RM.code.Rubber, 1);
        StationRig.Aim(lamp);
        StationRig.Press(StationRig.C);
        Assert.Same(wires, Global.code.Player.CurWire);
        Assert.True(Global.code.uiCombat.WirePenal.activeSelf);
        var preview = wires.CurWire;
        StationRig.Press(KeyCode.Mouse1);
        Assert.Null(Global.code.Player.CurWire);
        Assert.False(preview);
        Assert.Equal(1, StationRig.Count(RM.code.Rubber));

        StationRig.Press(StationRig.C);
        StationRig.Aim(gen);
        StationRig.Press(KeyCode.Mouse0);
        Assert.Null(Global.code.Player.CurWire);
        Assert.Same(gen.GetComponent<WireComponent>(), Assert.Single(wires.connections));
        Assert.Equal(2f, gen.MaxSupply);
        Assert.Equal(0, StationRig.Count(RM.code.Rubber));
    }

    [Fact]
    public void SecondaryKeyOnAWiredLampCutsItsWireAndTheGeneratorDropsItsLoad()
    {
        StationRig.Enter();
        var (gen, lamp) = PoweredLamp(5);
        EngineHost.Run(1.5f);
        Assert.Equal(2f, gen.MaxSupply);

        StationRig.Aim(lamp);
        StationRig.Press(StationRig.C);
        EngineHost.Run(1.5f);

        Assert.Empty(lamp.GetComponent<WireComponent>().connections);
        Assert.Empty(gen.GetComponent<WireComponent>().connections);
        Assert.Equal(0f, gen.MaxSupply);
        Assert.False(lamp.isOn);
        Assert.Equal("Null", lamp.GetComponent<WireComponent>().ConnectPoints[0].name);
    }

    // A quest lamp (the level's lamp with its quest step) lights with the step and ignores its switch.
    [Fact]
    public void QuestLampLightsWithItsQuestStepAndIgnoresTheSwitch()
    {
        StationRig.Enter();
        var quest = StationRig.Spawn<QuestProgressCondition>(StationRig.Prefab<NullIIndicator>("Quest", typeof(QuestProgressCondition)));
        var lamp = Lamp();
        lamp.M_Precondition = quest;
        StationRig.Press(StationRig.F);
        EngineHost.Run(1.5f);
        Assert.True(lamp.isSwitchOn);
        Assert.False(lamp.isOn);

        quest.IsOK = true;
        EngineHost.Run(1.5f);
        Assert.True(lamp.isOn);
    }
}
