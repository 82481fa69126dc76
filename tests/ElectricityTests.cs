/*
 * Spawns level content in front of the player and tests power: generators, lamps, wires, sirens
 * and quest-gated lamps. StationRig builds networked prefabs with a zero-time Interaction, spawns
 * them 1.5 m ahead of the view camera, and moves focus between them. The static s_aimed remembers
 * the last aimed object, so aiming a new one first sends the old one behind the camera. Tests rely
 * on StationBench helpers imported statically: Place, Powered, Generator, Key, Wait and Count.
 * Every test calls EnterWorld first.
 */
using System;
using System.Linq;
using Fusion;
using UnityEngine;
using Xunit;
using static StationBench;

// World content a level places (gates, consoles, quest steps): a prefab spawned in front of the player, who turns to it.
public static class StationRig
{
    // A prefab: NetworkObject, the given behaviours and an Interaction rooted at itself, with a blank prompt.
    public static GameObject Prefab(string name, params Type[] types)
    {
        // NetworkObject comes first so Runner.Spawn can find it, then the given behaviours, then
        // Interaction.
        var go = EngineHost.CreatePrefab(name, new[] { typeof(NetworkObject) }.Concat(types).Append(typeof(Interaction)).ToArray());
        EngineHost.SetField(go.GetComponent<Interaction>(), "root", go.transform);
        // With zero interaction time, a single key press completes an interaction.
        EngineHost.SetField(go.GetComponent<Interaction>(), "InteractionTime", 0f);
        EngineHost.SetField(go.GetComponent<Interaction>(), "pfInteractionIndicator", Placeholders.Fill(EngineHost.CreatePrefab("NullIIndicator", typeof(NullIIndicator)).GetComponent<NullIIndicator>(), 2, true));
        return go;
    }

    // Spawned 1.5 m in front of the view camera, where the player's focus picks it up.
    public static T Spawn<T>(GameObject prefab) where T : Component
    {
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        var obj = Runner.Spawn(prefab.GetComponent<NetworkObject>(), cam.position + cam.forward * 1.5f, Quaternion.identity);
        // One engine step lets the spawned object set itself up before Aim moves it.
        EngineHost.Step();
        return Aim(obj.GetComponent<T>());
    }

    /// <summary>
    /// Shared across calls and tests; it holds the component last put in focus.
    /// </summary>
    static Component s_aimed;

    // Turns the player's focus to this object: it moves in front of the camera, the one focused before moves behind.
    public static T Aim<T>(T target) where T : Component
    {
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        // Unity's bool test is false for a destroyed component, so a destroyed previous object is
        // skipped. The transform check stops the target from being moved behind the camera itself.
        if (s_aimed && s_aimed.transform != target.transform) s_aimed.transform.position = cam.position - cam.forward * 2f;
        target.transform.position = cam.position + cam.forward * 1.5f;
        s_aimed = target;
        // These frames let the player's focus pick up the moved object.
        EngineHost.Run(0.05f);
        return target;
    }
}

public class ElectricityTests : GameTest
{
    // A lamp built and powered by a running generator beside it that holds `fuel` bottles' worth.
    static (ElectricGenerator, ElectricLamp) PoweredLamp(int fuel)
    {
        // The lamp is placed first; Powered then adds the fuelled, running generator beside it.
        var lamp = Place<ElectricLamp>("ElectricLamp");
        return (Powered(fuel), lamp);
    }

    [Fact]
    public void GeneratorPowersAWiredLampAndBurnsFuelForItsLoad()
    {
        EnterWorld();
        var (gen, lamp) = PoweredLamp(5);
        // All five bottles given to Powered end up in the generator.
        Assert.Equal(0, Count("Bottle Of Fuel"));
        Assert.True(gen.isOn);

        Wait(10);

        Assert.True(lamp.isOn);
        Assert.True(lamp.transform.Find("Light").gameObject.activeSelf);
        // One lamp draws 2. After 10 s the fuel has dropped from 5 to 3.
        Assert.Equal(2f, gen.Supply);
        Assert.Equal(3f, gen.Fuel);
    }

    [Fact]
    public void LampSwitchTurnsALitLampOffAndAnUnpoweredLampStaysDark()
    {
        EnterWorld();
        var (_, lamp) = PoweredLamp(5);
        Wait(1.5f);
        Assert.True(lamp.isOn);

        Key(KeyCode.F);
        Wait(1.5f);
        Assert.False(lamp.isSwitchOn);
        Assert.False(lamp.isOn);

        // The player moves aside, so the second lamp stands apart and gets no generator.
        Fixtures.Run("hold A 1");
        var dark = Place<ElectricLamp>("ElectricLamp");
        Key(KeyCode.F);
        Key(KeyCode.F);
        Wait(1.5f);
        Assert.True(dark.isSwitchOn);
        Assert.False(dark.isOn);
    }

    [Fact]
    public void GeneratorWithoutFuelWillNotStartAndStopsWhenItRunsDry()
    {
        EnterWorld();
        var gen = Place<ElectricGenerator>("Generator");
        // With no fuel the generator's switch stays off.
        Key(KeyCode.F);
        Assert.False(gen.isSwitchOn);

        Fixtures.Run("hold A 1");
        // One bottle runs dry within the 10 s. The lamp goes dark only after the further 1.5 s
        // wait.
        var (running, lamp) = PoweredLamp(1);
        Wait(10);
        Assert.Equal(0f, running.Fuel);
        Assert.False(running.isOn);
        Wait(1.5f);
        Assert.False(lamp.isOn);
    }

    [Fact]
    public void ArmedSirenSoundsOnlyWhilePowered()
    {
        EnterWorld();
        var siren = Place<Siren>("Siren");
        Key(KeyCode.F);
        Wait(1.5f);
        Assert.True(siren.IsReady);
        Assert.False(siren.IsWorking);

        Powered(1);
        Wait(1.5f);
        Assert.True(siren.IsWorking);
        Assert.True(siren.PointLight.enabled);

        Key(KeyCode.F);
        Wait(0.1f);
        Assert.False(siren.IsWorking);
        Assert.False(siren.PointLight.enabled);
    }

    [Fact]
    public void WireToolNeedsRubberCancelsOnRightClickAndConnectsOnLeftClickAtTheGenerator()
    {
        EnterWorld();
        var lamp = Place<ElectricLamp>("ElectricLamp");
        var gen = Generator();
        var wires = lamp.GetComponent<WireComponent>();

        // Without Rubber, C starts no wire.
        Key(KeyCode.C);
        Assert.Null(Me.CurWire);

        Give("Rubber", 1);
        Key(KeyCode.C);
        Assert.Same(wires, Me.CurWire);
        Assert.True(Global.code.uiCombat.WirePenal.activeSelf);
        var preview = wires.CurWire;
        // Right-click drops the wire and destroys its preview, so the preview tests false, and the
        // Rubber is kept.
        Key(KeyCode.Mouse1);
        Assert.Null(Me.CurWire);
        Assert.False(preview);
        Assert.Equal(1, Count("Rubber"));

        // Strafing right for half a second brings the generator into focus for the connecting
        // click. The generator's MaxSupply becomes 2, the one lamp's load.
        Fixtures.Run("key C", "hold D 0.5", "key Mouse0");
        Assert.Null(Me.CurWire);
        Assert.Same(gen.GetComponent<WireComponent>(), Assert.Single(wires.connections));
        Assert.Equal(2f, gen.MaxSupply);
        Assert.Equal(0, Count("Rubber"));
    }

    [Fact]
    public void SecondaryKeyOnAWiredLampCutsItsWireAndTheGeneratorDropsItsLoad()
    {
        EnterWorld();
        var (gen, lamp) = PoweredLamp(5);
        Wait(1.5f);
        Assert.Equal(2f, gen.MaxSupply);

        // C on an already wired lamp cuts the wire at both ends.
        Key(KeyCode.C);
        Wait(1.5f);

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
        EnterWorld();
        var quest = StationRig.Spawn<QuestProgressCondition>(StationRig.Prefab("Quest", typeof(QuestProgressCondition)));
        var lamp = Place<ElectricLamp>("ElectricLamp");
        // The lamp now depends on the quest step; its switch turns on but does not light it until
        // IsOK.
        lamp.M_Precondition = quest;
        Key(KeyCode.F);
        Wait(1.5f);
        Assert.True(lamp.isSwitchOn);
        Assert.False(lamp.isOn);

        quest.IsOK = true;
        Wait(1.5f);
        Assert.True(lamp.isOn);
    }
}
