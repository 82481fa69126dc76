using UnityEngine;
using Xunit;

public class VehiclesTests
{
    [Fact]
    public void FuelBottlePouredIntoATankFillsIt()
    {
        StationRig.Enter();
        var fuel = StationRig.Give(RM.code.bottleOfFuel, 9001, 2);
        var prefab = StationRig.Prefab<NullIIndicator>("FuelTank", typeof(Tank));
        prefab.GetComponent<Tank>().MaxFualAmount = 10;
        EngineHost.SetField(prefab.GetComponent<Tank>(), "interaction", prefab.GetComponent<Interaction>());
        var tank = StationRig.Spawn<Tank>(prefab);

        StationRig.Press(StationRig.F);
        StationRig.Press(StationRig.F);

        Assert.Equal(2f, tank.FuelAmount);
        Assert.Equal(0, StationRig.Count(fuel));
    }

    [Fact]
    public void HeadlampDrainsItsBatteryPerSecondAndTheLightKeySwitchesItOff()
    {
        StationRig.Enter();
        var lamp = PlayerWeapons.code.HeadLight;
        if (!lamp.M_Light) lamp.M_Light = lamp.gameObject.AddComponent<Light>();
        var item = EngineHost.CreatePrefab("Headlamp", typeof(Item), typeof(HeadLightItem)).GetComponent<Item>();
        (item.ItemID, item.MaxCondition, item.stackAmount) = (9201, 100, 1);
        item = Utility.Instantiate(item);
        item.Condition = 100;
        Global.code.Player.playerStorage.AddItem(item);
        item.GetComponent<HeadLightItem>().Equip(PlayerEquipmentSlotType.Helmet);

        EngineHost.Run(10f);
        Assert.True(lamp.M_Light.enabled);
        Assert.InRange(item.Condition, 99.6f, 99.8f);

        StationRig.Press(InputManager.Instance.LightKeyAction.keyCode);
        EngineHost.Run(1f);
        Assert.False(lamp.M_Light.enabled);
    }

    static Boat Boat(bool withTank, bool withSail = false)
    {
        var prefab = StationRig.Prefab<NullIIndicator>("Dinghy", typeof(Rigidbody), typeof(Fusion.NetworkPositionRotation), typeof(Boat));
        var boat = prefab.GetComponent<Boat>();
        (boat.FPSLocator, boat.TPSlocator) = (StationRig.Child(prefab, "FPS").transform, StationRig.Child(prefab, "TPS").transform);
        (boat.enginePower, boat.ConsumeFuelAmount, boat.engineForward) = (10f, 0.1f, prefab.transform);
        EngineHost.SetField(boat, "interaction", prefab.GetComponent<Interaction>());
        if (withTank)
        {
            boat.M_Tank = prefab.AddComponent<Tank>();
            boat.M_Tank.MaxFualAmount = 10;
            EngineHost.SetField(boat.M_Tank, "interaction", prefab.GetComponent<Interaction>());
        }
        if (withSail)
        {
            var sail = boat.M_Sail = prefab.AddComponent<Sail>();
            (sail.M_Boat, sail.MaxRotationAngle, sail.RotateSpeed, sail.MaxWaveValue, sail.WaveRadio) = (boat, 60f, 2f, 1f, 1f);
            (sail.SailObj, sail.SailAnimation) = (StationRig.Child(prefab, "Canvas").transform, prefab.AddComponent<Animation>());
            (sail.M_AudioSource, sail.M_SailWavingSource) = (prefab.AddComponent<AudioSource>(), StationRig.Child(prefab, "Flap", typeof(AudioSource)).GetComponent<AudioSource>());
            sail.SailMeshRenderer = sail.SailObj.gameObject.AddComponent<MeshRenderer>();
            sail.SailMeshRenderer.sharedMaterials = new[] { new Material((Shader)null), new Material((Shader)null) };
        }
        return StationRig.Spawn<Boat>(prefab);
    }

    [Fact]
    public void PlayerTakesTheHelmOfABoatAndStepsOffWhereItWas()
    {
        StationRig.Enter();
        var boat = Boat(false);
        var aboard = boat.transform.position;

        StationRig.Press(StationRig.F);
        Assert.Same(boat, Global.code.Player.drivingObject);
        Assert.Equal(StationRig.Runner.LocalPlayer, boat.ControllerID);
        Assert.Same(boat.FPSLocator, FPSPlayer.code.transform.parent);
        Assert.True(boat.EngineOn);

        Input.HostSetKey(InputManager.Instance.MoveForwardKeyAction.keyCode, true);
        EngineHost.Run(0.5f);
        Input.HostSetKey(InputManager.Instance.MoveForwardKeyAction.keyCode, false);
        Assert.True(Vector3.Dot(boat.Rigid.velocity, boat.transform.forward) > 0);
        // The move key's last frame reaches the walker once the player stands again.
        EngineHost.Run(0.1f);

        StationRig.Press(StationRig.C);
        Assert.Null(Global.code.Player.drivingObject);
        Assert.Null(FPSPlayer.code.transform.parent);
        Assert.Equal(aboard, FPSPlayer.code.transform.position);
        Assert.False(boat.EngineOn);
    }

    [Fact]
    public void LoadingASavedBoatRestoresItsFuelWithoutTakingTheLoadersBottle()
    {
        StationRig.Enter();
        var fuel = StationRig.Give(RM.code.bottleOfFuel, 9001, 1);
        var boat = Boat(true);

        boat.LoadBoat(new BoatData { Position = Vector3.one, Rotation = Quaternion.identity, StayPos = Vector3.one, HaveTank = true, FuelAmount = 6 });

        Assert.Equal(6f, boat.M_Tank.FuelAmount);
        Assert.Equal(1, StationRig.Count(fuel));
    }

    [Fact]
    public void BuoyFlagCyclesItsColoursAndItsScreenMarkerFollows()
    {
        StationRig.Enter();
        var ui = Global.code.uiCombat;
        if (!ui.BuoySeed.GetComponent<UnityEngine.UI.Image>()) ui.BuoySeed = EngineHost.CreatePrefab("BuoyMarker", typeof(RectTransform), typeof(UnityEngine.UI.Image)).transform;
        var prefab = StationRig.Prefab<NullIIndicator>("Buoy", typeof(Buoy));
        var buoy = prefab.GetComponent<Buoy>();
        buoy.Flagcolors.AddRange(new[] { Color.red, Color.green, Color.blue });
        buoy.M_MarkerType = MarkerType.Buoy;
        buoy = StationRig.Spawn<Buoy>(prefab);
        var marker = buoy.M_Buoy.GetComponent<UnityEngine.UI.Image>();
        Assert.Equal(Color.red, marker.color);

        StationRig.Press(StationRig.F);
        Assert.Equal(1, buoy.FlagColor);
        Assert.Equal(Color.green, marker.color);

        StationRig.Press(StationRig.F);
        StationRig.Press(StationRig.F);
        Assert.Equal(0, buoy.FlagColor);
        Assert.Equal(Color.red, marker.color);
    }

    [Fact]
    public void SailLoweredInAFollowingWindDrivesTheBoatAndTurnsOnlyToItsLimit()
    {
        StationRig.Enter();
        WorldScene.code.Wind ??= StationRig.Child(WorldScene.code.gameObject, "Wind").transform;
        var boat = Boat(false, withSail: true);
        WorldScene.code.Wind.forward = boat.M_Sail.SailObj.forward;

        StationRig.Press(StationRig.F);
        StationRig.Press(InputManager.Instance.BoatSailControlKeyAction.keyCode);
        Assert.True(boat.M_Sail.SailAnimation["SailDown"].enabled);
        EngineHost.Run(1f);
        Assert.True(Vector3.Dot(boat.Rigid.velocity, boat.transform.forward) > 0);

        Input.HostSetKey(InputManager.Instance.BoatSailRotateRightKeyAction.keyCode, true);
        EngineHost.Run(2f);
        Input.HostSetKey(InputManager.Instance.BoatSailRotateRightKeyAction.keyCode, false);
        Assert.Equal(60f, boat.M_Sail.SailObj.localEulerAngles.y, 2);

        StationRig.Press(StationRig.C);
        Assert.True(boat.M_Sail.SailAnimation["SailUp"].enabled);
    }

    [Fact]
    public void PilotFliesTheHelicopterUpOnFullRotorAndLandsOutAtItsDoor()
    {
        StationRig.Enter();
        var cam = RPGCamera.code.cam;
        var prefab = StationRig.Prefab<NullIIndicator>("Helicopter", typeof(Rigidbody), typeof(Fusion.NetworkPositionRotation), typeof(HelicopterController));
        var heli = prefab.GetComponent<HelicopterController>();
        (heli.locator, heli.LeftPedal, heli.RightPedal, heli.Rocker) = (StationRig.Child(prefab, "Seat").transform, StationRig.Child(prefab, "LeftPedal").transform, StationRig.Child(prefab, "RightPedal").transform, StationRig.Child(prefab, "Rocker").transform);
        heli.HelicopeterCamera = StationRig.Child(prefab, "HeliCam", typeof(Camera)).GetComponent<Camera>();
        heli.HelicopterSound = StationRig.Child(prefab, "Sound", typeof(AudioSource)).GetComponent<AudioSource>();
        heli.interaction = prefab.GetComponent<Interaction>();
        heli.ascentRPM = 4000f;
        heli = StationRig.Spawn<HelicopterController>(prefab);

        StationRig.Press(StationRig.F);
        Assert.Same(heli, Global.code.Player.CurHelicopter);
        Assert.Same(heli.HelicopeterCamera, Crest.OceanRenderer.Instance.ViewCamera);
        Assert.True(heli.EngineOn);

        Input.HostSetKey(InputManager.Instance.MoveForwardKeyAction.keyCode, true);
        EngineHost.Run(1f);
        Input.HostSetKey(InputManager.Instance.MoveForwardKeyAction.keyCode, false);
        Assert.Equal(4000f, heli.TargetRPM);
        Assert.True(heli.Rigid.velocity.y > 0);
        // The move key's last frame reaches the walker once the player stands again.
        EngineHost.Run(0.1f);

        StationRig.Press(StationRig.C);
        Assert.Null(Global.code.Player.CurHelicopter);
        Assert.Same(cam, Crest.OceanRenderer.Instance.ViewCamera);
        Assert.Equal(heli.locator.position, FPSPlayer.code.transform.position);
        Assert.False(heli.EngineOn);
    }

    [Fact]
    public void RowerTakesTheOarRowsTheRaftForwardAndLetsGo()
    {
        StationRig.Enter();
        var cam = RPGCamera.code.cam;
        var raft = new GameObject("Raft", typeof(Rigidbody)).GetComponent<Rigidbody>();
        var prefab = StationRig.Prefab<NullIIndicator>("Oar", typeof(Oar));
        var oar = prefab.GetComponent<Oar>();
        (oar.ForceObj, oar.interaction, oar.Power, oar.OarAnim) = (raft, prefab.GetComponent<Interaction>(), 50f, prefab.AddComponent<Animation>());
        oar.OarCamera = StationRig.Child(prefab, "OarCam", typeof(Camera), typeof(SteeringWheelCamera)).GetComponent<Camera>();
        oar.sfxUseOar = new[] { new AudioClip() };
        oar = StationRig.Spawn<Oar>(prefab);
        oar.OarCamera.transform.forward = Vector3.forward;

        StationRig.Press(StationRig.F);
        Assert.Equal(StationRig.Runner.LocalPlayer, oar.ControllerId);
        Assert.Same(oar.OarCamera, Crest.OceanRenderer.Instance.ViewCamera);
        Assert.True(Global.code.Player.IsBusy);

        Input.HostSetKey(InputManager.Instance.MoveForwardKeyAction.keyCode, true);
        EngineHost.Run(0.5f);
        Input.HostSetKey(InputManager.Instance.MoveForwardKeyAction.keyCode, false);
        Assert.True(raft.velocity.z > 0);

        StationRig.Press(StationRig.C);
        Assert.NotEqual(StationRig.Runner.LocalPlayer, oar.ControllerId);
        Assert.Same(cam, Crest.OceanRenderer.Instance.ViewCamera);
        Assert.False(Global.code.Player.IsBusy);
    }
}
