using System.Linq;
using Fusion;
using UnityEngine;
using Xunit;

// Boats, the helicopter, the raft's oar, buoys and the headlamp, as they ship in src/Resources.
public class VehiclesTests : GameTest
{
    // A shipped piece, placed in the world as the build controller places it.
    static T Place<T>(string piece) where T : Component
    {
        var prefab = Resources.LoadAll<NetworkObject>("Buildings/Vehicles/" + piece)[0];
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        var placed = StationRig.Runner.Spawn(prefab, cam.position + cam.forward * 1.5f, Quaternion.identity).GetComponentInChildren<T>();
        EngineHost.Step();
        return placed;
    }

    // The player turns to look at this part of a vehicle.
    static void Face(Component part)
    {
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        cam.forward = part.transform.position - cam.position;
        EngineHost.Run(0.05f);
    }

    static int Fuel => Global.code.Player.GetItemAmountByID(RM.code.bottleOfFuel.ItemID);

    [Fact]
    public void FuelBottlesInTheBagArePouredIntoABoatsTank()
    {
        StationRig.Enter();
        Fixtures.Run(Fixtures.GiveItem("Bottle Of Fuel"));
        Fixtures.Run(Fixtures.GiveItem("Bottle Of Fuel"));
        var boat = Place<Boat>("Motorboat");
        Face(boat.M_Tank);

        Fixtures.Run("hold F 0.2", "hold F 0.2");

        Assert.Equal(7109, RM.code.bottleOfFuel.ItemID);
        Assert.Equal(2f, boat.M_Tank.FuelAmount);
        Assert.Equal(0, Fuel);
    }

    [Fact]
    public void PlayerBoardsAFuelledBoatDrivesItAndStepsOffWhereItWas()
    {
        StationRig.Enter();
        Fixtures.Run(Fixtures.GiveItem("Bottle Of Fuel"));
        var boat = Place<Boat>("Motorboat");
        Face(boat.M_Tank);
        Fixtures.Run("hold F 0.2");
        Face(boat);

        Fixtures.Run("hold F 0.2");
        Assert.Same(boat, Global.code.Player.drivingObject);
        Assert.Same(boat.FPSLocator, FPSPlayer.code.transform.parent);
        Assert.True(boat.EngineOn);

        Fixtures.Run("hold W 0.5");
        Assert.True(Vector3.Dot(boat.Rigid.velocity, boat.transform.forward) > 0);
        Assert.True(boat.M_Tank.FuelAmount < 1f);

        Fixtures.Run("key C", "wait 0.1");
        Assert.Null(Global.code.Player.drivingObject);
        Assert.Null(FPSPlayer.code.transform.parent);
        Assert.Equal(boat.StayPos, FPSPlayer.code.transform.position);
        Assert.False(boat.EngineOn);
    }

    [Fact]
    public void BuoyFlagCyclesItsColoursAndItsScreenMarkerFollows()
    {
        StationRig.Enter();
        var buoy = Place<Buoy>("Buoy");
        Face(buoy);
        var marker = buoy.M_Buoy.GetComponent<UnityEngine.UI.Image>();
        Assert.Equal(Color.red, marker.color);

        Fixtures.Run("hold F 0.2");
        Assert.Equal(Color.green, marker.color);

        Fixtures.Run("hold F 0.2", "hold F 0.2");
        Assert.Equal(Color.red, marker.color);
    }

    [Fact]
    public void SailLoweredInAFollowingWindDrivesTheBoatAndTurnsOnlyToItsLimit()
    {
        StationRig.Enter();
        var boat = Place<Boat>("Sailboat");
        Face(boat);
        WorldScene.code.Wind.forward = boat.M_Sail.SailObj.forward;

        Fixtures.Run("hold F 0.2", "key Q", "wait 0.1");
        Assert.True(boat.M_Sail.SailAnimation["SailDown"].enabled);
        Fixtures.Run("wait 1");
        Assert.True(Vector3.Dot(boat.Rigid.velocity, boat.transform.forward) > 0);

        Fixtures.Run("hold X 2");
        Assert.Equal(60f, boat.M_Sail.SailObj.localEulerAngles.y, 2);

        Fixtures.Run("key C", "wait 0.1");
        Assert.True(boat.M_Sail.SailAnimation["SailUp"].enabled);
    }

    [Fact]
    public void PilotFuelsTheHelicopterFliesItUpOnFullRotorAndLandsOutAtItsDoor()
    {
        StationRig.Enter();
        var cam = RPGCamera.code.cam;
        Fixtures.Run(Fixtures.GiveItem("Bottle Of Fuel"));
        var heli = Place<HelicopterController>("Helicopter");
        Face(heli.M_Tank);
        Fixtures.Run("hold F 0.2");
        Face(heli);

        Fixtures.Run("hold F 0.2");
        Assert.Same(heli, Global.code.Player.CurHelicopter);
        Assert.Same(heli.HelicopeterCamera, Crest.OceanRenderer.Instance.ViewCamera);
        Assert.True(heli.EngineOn);

        Fixtures.Run("hold W 1");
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
        StationRig.Enter();
        var lamp = PlayerWeapons.code.HeadLight;
        Fixtures.Run(Fixtures.GiveItem("Headlamp"));
        var item = Global.code.Player.playerStorage.Items.Single(i => i && i.GetComponent<HeadLightItem>());
        Global.code.Player.TryEquipItem(item, PlayerEquipmentSlotType.Helmet);

        Fixtures.Run("wait 10");
        Assert.True(lamp.M_Light.enabled);
        Assert.InRange(item.Condition, 99.6f, 99.8f);

        Fixtures.Run("key L", "wait 1");
        Assert.False(lamp.M_Light.enabled);
    }

    [Fact]
    public void RowerTakesTheOarRowsTheRaftForwardAndLetsGo()
    {
        StationRig.Enter();
        var cam = RPGCamera.code.cam;
        var oar = Place<Oar>("Raft");
        Face(oar);

        Fixtures.Run("hold F 0.2");
        Assert.Equal(StationRig.Runner.LocalPlayer, oar.ControllerId);
        Assert.Same(oar.OarCamera, Crest.OceanRenderer.Instance.ViewCamera);
        Assert.True(Global.code.Player.IsBusy);

        Fixtures.Run("hold W 0.5");
        Assert.True(oar.ForceObj.velocity.z > 0);

        Fixtures.Run("key C", "wait 0.1");
        Assert.NotEqual(StationRig.Runner.LocalPlayer, oar.ControllerId);
        Assert.Same(cam, Crest.OceanRenderer.Instance.ViewCamera);
        Assert.False(Global.code.Player.IsBusy);
    }
}
