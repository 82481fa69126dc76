/*
 * Builds vehicles and ship fittings as a player would through Build, then drives them with key
 * holds and checks their physics, cameras and player attachment. Build pays with logs, places the
 * piece and returns its component. Fuel counts the fuel bottles the player holds. Boat, helicopter
 * and oar tests follow the same order: fuel if needed, walk into reach with W, press F to use,
 * act, and press C to leave. The first test also reloads the world through
 * RadioTreasureTests.SaveAndPlayAgain to check that the tank level persists.
 */
using System.Linq;
using Fusion;
using UnityEngine;
using Xunit;

// Boats, the helicopter, the raft's oar, buoys and the headlamp, as they ship in src/Resources.
public class VehiclesTests : GameTest
{
    // Built as a user builds it: B, the piece's tab and entry, and a click places it 4 m ahead (paid with logs). A tank
    // sits 2 m behind the helm: in reach from where the player stands, and the helm after a few steps.
    static T Build<T>(BuildType tab, int buildingId) where T : Component
    {
        CraftingWorld.Give(CraftingWorld.Log, 20);
        // The command cast from the tab enum picks the build menu tab, and BuildingTests.BuildLine
        // picks the entry. Mouse0 places the piece, and Escape leaves build mode before the lookup
        // below.
        Fixtures.Run("key B", "click UIBuilding.ChangeSpecificType " + (int)tab, BuildingTests.BuildLine(buildingId), "wait 0.1", "key Mouse0", "wait 0.1", "key Escape", "wait 0.1");
        // Single demands exactly one placed building with this id, so each test builds a given
        // piece only once. The component is searched for among the children, not just on the root.
        return Global.code.PlayerBuildings.Single(b => b.BuildingID == buildingId).GetComponentInChildren<T>();
    }

    static int Fuel => Global.code.Player.GetItemAmountByID(RM.code.bottleOfFuel.ItemID);

    [Fact]
    public void PlayerFuelsABoatBoardsDrivesItStepsOffWhereItWasAndTheTankIsKeptWithTheWorld()
    {
        Fixtures.EnterWorld();
        for (int i = 0; i < 3; i++) Fixtures.Run(Fixtures.GiveItem("Bottle Of Fuel"));
        var boat = Build<Boat>(BuildType.B_Boat, 3201);
        // Each F press pours one bottle, so three bottles leave a tank of 2 and 1 bottle in hand.
        Fixtures.Run("hold F 0.2", "hold F 0.2");
        Assert.Equal(2f, boat.M_Tank.FuelAmount);
        Assert.Equal(1, Fuel);
        Fixtures.Run("hold W 0.4");

        Fixtures.Run("hold F 0.2");
        Assert.Same(boat, Global.code.Player.drivingObject);
        Assert.Same(boat.FPSLocator, FPSPlayer.code.transform.parent);
        Assert.True(boat.EngineOn);

        // Driving forward must both move the hull along its own forward axis and burn some fuel.
        Fixtures.Run("hold W 1.1");
        Assert.True(Vector3.Dot(boat.Rigid.velocity, boat.transform.forward) > 0);
        Assert.True(boat.M_Tank.FuelAmount < 2f);

        Fixtures.Run("key C", "wait 0.1");
        Assert.Null(Global.code.Player.drivingObject);
        Assert.Null(FPSPlayer.code.transform.parent);
        Assert.Equal(boat.StayPos, FPSPlayer.code.transform.position);
        Assert.False(boat.EngineOn);

        var fuel = boat.M_Tank.FuelAmount;
        RadioTreasureTests.SaveAndPlayAgain();
        // The boat is found again by id after the reload instead of reusing the reference taken
        // before it.
        boat = Global.code.PlayerBuildings.Single(b => b.BuildingID == 3201).GetComponent<Boat>();
        Assert.Equal(fuel, boat.M_Tank.FuelAmount);
        Assert.Equal(1, Fuel);
    }

    [Fact]
    public void BuoyFlagCyclesItsColoursAndItsScreenMarkerFollows()
    {
        Fixtures.EnterWorld();
        var buoy = Build<Buoy>(BuildType.O_ShipUtilities, 3205);
        Fixtures.Run("hold W 0.4");
        var marker = buoy.M_Buoy.GetComponent<UnityEngine.UI.Image>();
        Assert.Equal(Color.red, marker.color);

        Fixtures.Run("hold F 0.2");
        Assert.Equal(Color.green, marker.color);

        // Starting from red, one press gives green and two more bring it back to red, so the flag
        // has three colours in its cycle.
        Fixtures.Run("hold F 0.2", "hold F 0.2");
        Assert.Equal(Color.red, marker.color);
    }

    [Fact]
    public void SailLoweredInAFollowingWindDrivesTheBoatAndTurnsOnlyToItsLimit()
    {
        Fixtures.EnterWorld();
        var boat = Build<Boat>(BuildType.B_Boat, 3202);
        Fixtures.Run("hold W 0.4");
        // Pointing the wind along the sail's forward makes it a following wind.
        WorldScene.code.Wind.forward = boat.M_Sail.SailObj.forward;

        Fixtures.Run("hold F 0.2", "key Q", "wait 0.1");
        Assert.True(boat.M_Sail.SailAnimation["SailDown"].enabled);
        Fixtures.Run("wait 1");
        Assert.True(Vector3.Dot(boat.Rigid.velocity, boat.transform.forward) > 0);

        Fixtures.Run("hold X 2");
        // Two seconds of X would turn the sail past its limit, so it is expected to stop at 60
        // degrees, checked to two decimals.
        Assert.Equal(60f, boat.M_Sail.SailObj.localEulerAngles.y, 2);

        Fixtures.Run("key C", "wait 0.1");
        Assert.True(boat.M_Sail.SailAnimation["SailUp"].enabled);
    }

    [Fact]
    public void PilotFuelsTheHelicopterFliesItUpOnFullRotorAndLandsOutAtItsDoor()
    {
        Fixtures.EnterWorld();
        var cam = RPGCamera.code.cam;
        Fixtures.Run(Fixtures.GiveItem("Bottle Of Fuel"));
        var heli = Build<HelicopterController>(BuildType.B_Boat, 3204);
        Fixtures.Run("hold F 0.2", "hold W 0.4");

        Fixtures.Run("hold F 0.2");
        Assert.Same(heli, Global.code.Player.CurHelicopter);
        // While flying, the ocean renders from the helicopter's camera. Leaving must hand the
        // ocean back to the player camera captured at the start.
        Assert.Same(heli.HelicopeterCamera, Crest.OceanRenderer.Instance.ViewCamera);
        Assert.True(heli.EngineOn);

        Fixtures.Run("hold W 1");
        // Holding W keeps the target rotor speed at the ascent value and gives an upward velocity.
        Assert.Equal(heli.ascentRPM, heli.TargetRPM);
        Assert.True(heli.Rigid.velocity.y > 0);

        Fixtures.Run("key C", "wait 0.1");
        Assert.Null(Global.code.Player.CurHelicopter);
        Assert.Same(cam, Crest.OceanRenderer.Instance.ViewCamera);
        Assert.Equal(heli.locator.position, FPSPlayer.code.transform.position);
        Assert.False(heli.EngineOn);
    }

    [Fact]
    public void HeadlampDrainsItsBatteryPerSecondAndTheLightKeySwitchesItOff()
    {
        Fixtures.EnterWorld();
        var lamp = PlayerWeapons.code.HeadLight;
        Fixtures.Run(Fixtures.GiveItem("Headlamp"));
        var item = Global.code.Player.playerStorage.Items.Single(i => i && i.GetComponent<HeadLightItem>());
        // Tab opens the inventory, and the headlamp is dragged from its bag slot onto the helmet
        // slot, which equips it.
        Fixtures.Run("key Tab", $"drag BagSlot{item.SlotIndex} helmetSlot", "key Tab");
        Assert.Same(item, Global.code.Player.helmet);

        Fixtures.Run("wait 10");
        Assert.True(lamp.M_Light.enabled);
        // After ten seconds with the lamp lit, the headlamp's condition must sit between 99.6 and
        // 99.8.
        Assert.InRange(item.Condition, 99.6f, 99.8f);

        Fixtures.Run("key L", "wait 1");
        Assert.False(lamp.M_Light.enabled);
    }

    [Fact]
    public void RowerTakesTheOarRowsTheRaftForwardAndLetsGo()
    {
        Fixtures.EnterWorld();
        var cam = RPGCamera.code.cam;
        var oar = Build<Oar>(BuildType.B_Boat, 3203);
        Fixtures.Run("hold W 0.4");

        Fixtures.Run("hold F 0.2");
        // Taking the oar sets its controller to the local player and marks the player busy.
        // Letting go clears both, and the camera returns to the one captured before.
        Assert.Equal(oar.Runner.LocalPlayer, oar.ControllerId);
        Assert.Same(oar.OarCamera, Crest.OceanRenderer.Instance.ViewCamera);
        Assert.True(Global.code.Player.IsBusy);

        Fixtures.Run("hold W 0.5");
        Assert.True(oar.ForceObj.velocity.z > 0);

        Fixtures.Run("key C", "wait 0.1");
        Assert.NotEqual(oar.Runner.LocalPlayer, oar.ControllerId);
        Assert.Same(cam, Crest.OceanRenderer.Instance.ViewCamera);
        Assert.False(Global.code.Player.IsBusy);
    }
}
