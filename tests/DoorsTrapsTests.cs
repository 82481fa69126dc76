using System.Reflection;
using UnityEngine;
using Xunit;

public class DoorsTrapsTests : GameTest
{
    // The lock-picking screen as the scene's canvas holds it, put in Global.LockObjects.
    static LPLockpicking LockPanel(Item lockpick)
    {
        var go = new GameObject("LockPanel", typeof(AudioSource));
        go.SetActive(false);
        var panel = go.AddComponent<LPLockpicking>();
        var profile = new LockDifficultyProfile { sweetspotRange = 5, sweetspotExtendRange = 25, lockpickMinTimeToBreak = 1, lockpickMaxTimeToBreak = 3 };
        EngineHost.SetField(panel, "lockDifficultyProfiles", new[] { profile, profile, profile, profile });
        foreach (var part in new[] { "cylinder", "lockpickRoot", "imgLockpick" })
            EngineHost.SetField(panel, part, StationRig.Child(go, part, typeof(RectTransform)).GetComponent<RectTransform>());
        EngineHost.SetField(panel, "noLockpickHint", StationRig.Child(go, "NoLockpick"));
        EngineHost.SetField(panel, "lockpick", lockpick);
        EngineHost.SetField(Global.code, "lockObjects", new[] { panel });
        return panel;
    }

    // Opens a locked gate's picking screen, puts the pointer on or far from the sweet spot and holds the turn for `seconds`.
    static (LPLockActivator, LPLockpicking, Item) PickLock(bool onSweetSpot, float seconds)
    {
        StationRig.Enter();
        var pick = StationRig.Give(RM.code.Rubber, 9101, 1);
        var panel = LockPanel(pick);
        var activator = StationRig.Spawn<LPLockActivator>(StationRig.Prefab<NullIIndicator>("LockedGate", typeof(LPLockActivator)));
        activator.winEvents = new UnityEngine.Events.UnityEvent();
        StationRig.Press(StationRig.F);
        Assert.True(panel.gameObject.activeSelf);

        var sweet = (float)typeof(LPLockpicking).GetField("_sweetspotAngle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
        var angle = onSweetSpot ? Mathf.Clamp(sweet, 2, 178) : sweet < 90 ? 178 : 2;
        Input.HostSetMousePosition(new Vector3(angle / 180f * Screen.width, 0, 0));
        EngineHost.Run(0.1f);
        Input.HostSetKey(KeyCode.Mouse0, true);
        EngineHost.Run(seconds);
        Input.HostSetKey(KeyCode.Mouse0, false);
        EngineHost.Run(1.5f);
        return (activator, panel, pick);
    }

    [Fact]
    public void TurningTheLockWithThePickAtItsSweetSpotOpensIt()
    {
        var (activator, panel, pick) = PickLock(true, 12f);

        Assert.True(activator.isUnlocked);
        Assert.False(panel.gameObject.activeSelf);
        Assert.Equal(1, StationRig.Count(pick));
    }

    [Fact]
    public void ForcingTheLockFarFromItsSweetSpotBreaksThePick()
    {
        var (activator, panel, pick) = PickLock(false, 2f);

        Assert.False(activator.isUnlocked);
        Assert.Equal(0, StationRig.Count(pick));
        Assert.True(panel.transform.Find("NoLockpick").gameObject.activeSelf);
    }

    [Theory]
    [InlineData(0f, "FwdOpen", "FwdClose")]
    [InlineData(180f, "BackOpen", "BackClose")]
    public void DoorOpensAwayFromTheSideThePlayerFacesAndClosesTheSameWay(float doorYaw, string openClip, string closeClip)
    {
        StationRig.Enter();
        var prefab = StationRig.Prefab<NullIIndicator>("Door", typeof(Door));
        var door = prefab.GetComponent<Door>();
        door._animation = prefab.AddComponent<Animation>();
        (door.ForwardOpenClipName, door.ForwardCloseClipName, door.BackOpenClipName, door.BackCloseClipName) = ("FwdOpen", "FwdClose", "BackOpen", "BackClose");
        door.Forward = StationRig.Child(prefab, "Forward").transform;
        EngineHost.SetField(door, "interaction", prefab.GetComponent<Interaction>());
        door = StationRig.Spawn<Door>(prefab);
        door.Forward.rotation = FPSPlayer.code.transform.rotation * Quaternion.Euler(0, doorYaw, 0);

        StationRig.Press(StationRig.F);
        Assert.True(door.Opening);
        Assert.True(door._animation[openClip].enabled);

        StationRig.Press(StationRig.F);
        Assert.False(door.Opening);
        Assert.True(door._animation[closeClip].enabled);
    }

    [Fact]
    public void ElectronicDoorOpensAndClosesItselfAfterItsDelay()
    {
        StationRig.Enter();
        var prefab = StationRig.Prefab<NullIIndicator>("BunkerDoor", typeof(ElectronicDoor));
        var door = prefab.GetComponent<ElectronicDoor>();
        (door.M_Animation, door.Switch, door.M_Interaction) = (prefab.AddComponent<Animation>(), StationRig.Child(prefab, "Switch", typeof(Animation)).GetComponent<Animation>(), prefab.GetComponent<Interaction>());
        (door.DoorOpenClip, door.DoorCloseClip, door.ResetTiem) = ("Open", "Close", 3f);
        door = StationRig.Spawn<ElectronicDoor>(prefab);

        StationRig.Press(StationRig.F);
        Assert.True(door.IsOpen);
        Assert.True(door.M_Animation["Open"].enabled);
        EngineHost.Run(3.2f);
        Assert.False(door.IsOpen);
        Assert.True(door.M_Animation["Close"].enabled);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ConditionalDoorOpensOnlyForItsKeyAndTakesIt(bool hasKey)
    {
        StationRig.Enter();
        var key = StationRig.Give(RM.code.Battery, 9102, hasKey ? 1 : 0);
        var prefab = StationRig.Prefab<NullIIndicator>("VaultDoor", typeof(ConditionalDoor));
        var door = prefab.GetComponent<ConditionalDoor>();
        (door.M_Animation, door.M_Interaction, door.ClipName) = (prefab.AddComponent<Animation>(), prefab.GetComponent<Interaction>(), "Open");
        door.NeedItems.Add(key);
        door = StationRig.Spawn<ConditionalDoor>(prefab);

        StationRig.Press(StationRig.F);

        Assert.Equal(hasKey, door.IsOpen);
        Assert.Equal(0, StationRig.Count(key));
    }

    [Fact]
    public void DynamiteOnAnExplosiveDoorBlowsItOpenAfterItsFuse()
    {
        StationRig.Enter();
        var dynamite = StationRig.Give(RM.code.ChemicalSubstance, 9103, 1);
        var prefab = StationRig.Prefab<NullIIndicator>("BlastDoor", typeof(ExplosiveDoor));
        var door = prefab.GetComponent<ExplosiveDoor>();
        (door.Dynamite, door.GoodModel, door.ExploreEffect, door.BrokenModel) = (StationRig.Child(prefab, "Dynamite"), StationRig.Child(prefab, "Good"), StationRig.Child(prefab, "Effect"), StationRig.Child(prefab, "Broken"));
        (door.M_Interaction, door.Light, door.DynamiteAudio, door.ExplodeTime) = (prefab.GetComponent<Interaction>(), prefab.AddComponent<Animation>(), prefab.AddComponent<AudioSource>(), 4f);
        door = StationRig.Spawn<ExplosiveDoor>(prefab);

        StationRig.Press(StationRig.F);
        Assert.True(door.HasDynamite);
        Assert.True(door.Dynamite.activeSelf);
        Assert.Equal(0, StationRig.Count(dynamite));
        Assert.False(door.BrokenModel.activeSelf);

        EngineHost.Run(4.2f);
        Assert.True(door.BrokenModel.activeSelf);
        Assert.False(door.Dynamite.activeSelf);
    }

    [Fact]
    public void RaiderTripsTheWallTrapAndAPlankRearmsIt()
    {
        StationRig.Enter();
        var plank = StationRig.Give(RM.code.WoodPlank, 9104, 1);
        var prefab = StationRig.Prefab<NullIIndicator>("WallTrap", typeof(WallTrapState));
        var trap = prefab.GetComponent<WallTrapState>();
        (trap.WoodModel, trap.M_Interaction) = (StationRig.Child(prefab, "Log"), prefab.GetComponent<Interaction>());
        trap.FallWood = EngineHost.CreatePrefab("FallingLog", typeof(Rigidbody)).transform;
        StationRig.Child(prefab, "Trigger", typeof(BoxCollider), typeof(TrapTrigger));
        trap = StationRig.Spawn<WallTrapState>(prefab);
        trap.GetComponentInChildren<TrapTrigger>().WallTrap = trap;

        var raider = new GameObject("Raider");
        raider.SetActive(false);
        raider.AddComponent<Character>();
        var leg = new GameObject("Leg", typeof(BoxCollider), typeof(DamageableBodyPart));
        leg.GetComponent<DamageableBodyPart>().mainObj = raider;
        typeof(TrapTrigger).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(trap.GetComponentInChildren<TrapTrigger>(), new object[] { leg.GetComponent<BoxCollider>() });
        EngineHost.Step();

        Assert.True(trap.Falling);
        Assert.False(trap.WoodModel.activeSelf);
        Assert.Contains(Object.FindObjectsOfType<Rigidbody>(), body => body.name.StartsWith("FallingLog") && !body.isKinematic);

        StationRig.Press(StationRig.F);
        Assert.True(trap.IsReady);
        Assert.True(trap.WoodModel.activeSelf);
        Assert.Equal(0, StationRig.Count(plank));
    }

    [Fact]
    public void RepairStationMendsWornGearButNotWhatIsWhole()
    {
        StationRig.Enter();
        var gear = EngineHost.CreatePrefab("Jacket", typeof(Item), typeof(Equipment)).GetComponent<Item>();
        (gear.ItemID, gear.MaxCondition, gear.stackAmount) = (9105, 100, 1);
        var worn = Utility.Instantiate(gear);
        worn.Condition = 50;
        var whole = Utility.Instantiate(gear);
        whole.Condition = 100;
        Global.code.Player.playerStorage.AddItem(worn);
        Global.code.Player.playerStorage.AddItem(whole);
        StationRig.Spawn<RepairStation>(StationRig.Prefab<NullIIndicator>("RepairBench", typeof(RepairStation)));

        StationRig.Press(StationRig.F);

        Assert.Equal(70, worn.Condition);
        Assert.Equal(100, whole.Condition);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BrokenMachineIsRepairedOnlyWithItsPartsAndCompletesItsQuestStep(bool hasParts)
    {
        StationRig.Enter();
        var part = StationRig.Give(RM.code.Battery, 9106, hasParts ? 1 : 0);
        var prefab = StationRig.Prefab<NullIIndicator>("BrokenPump", typeof(RepairObject), typeof(QuestProgressCondition));
        var machine = prefab.GetComponent<RepairObject>();
        (machine.M_Interaction, machine.GoodModel, machine.BrokenModel) = (prefab.GetComponent<Interaction>(), StationRig.Child(prefab, "Good"), StationRig.Child(prefab, "Broken"));
        machine.NeedItems.Add(part);
        machine = StationRig.Spawn<RepairObject>(prefab);

        StationRig.Press(StationRig.F);

        Assert.Equal(hasParts, machine.IsFixed);
        Assert.Equal(hasParts, machine.GoodModel.activeSelf);
        Assert.Equal(!hasParts, machine.BrokenModel.activeSelf);
        Assert.Equal(hasParts, machine.GetComponent<QuestProgressCondition>().IsOK);
        Assert.Equal(0, StationRig.Count(part));
    }

    [Fact]
    public void WelderHeldOnADamagedWallRestoresItsDurabilityAndDrainsItsCharge()
    {
        StationRig.Enter();
        var tool = EngineHost.CreatePrefab("WelderItem", typeof(Item), typeof(WeaponRaycast)).GetComponent<Item>();
        (tool.ItemID, tool.MaxCondition) = (RM.code.Welding.ItemID = 9107, 100);
        tool = Utility.Instantiate(tool);
        tool.Condition = 100;
        Global.code.Player.weaponInHand = tool.GetComponent<WeaponRaycast>();
        var go = new GameObject("Welder");
        go.SetActive(false);
        var welder = go.AddComponent<Welding>();
        EngineHost.SetField(welder, "Effect", StationRig.Child(go, "Sparks"));
        EngineHost.SetField(welder, "PowerImage", StationRig.Child(go, "Power", typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>());
        EngineHost.SetField(welder, "AudioSource", go.AddComponent<AudioSource>());
        EngineHost.SetField(welder, "RepairSpeed", 0.5f);
        EngineHost.SetField(welder, "PowerConsumingRate", 2f);
        go.SetActive(true);

        var wall = EngineHost.CreatePrefab("Wall", typeof(Fusion.NetworkObject), typeof(BoxCollider), typeof(BuildingPiece));
        wall.layer = LayerMask.NameToLayer("Building Piece");
        var piece = StationRig.Runner.Spawn(wall.GetComponent<Fusion.NetworkObject>(), RPGCamera.code.transform.position + RPGCamera.code.cam.transform.forward * 2f, Quaternion.identity).GetComponent<BuildingPiece>();
        piece.Durability = 50;

        welder.SetWorkingState(true, tool);
        Input.HostSetKey(KeyCode.Mouse0, true);
        EngineHost.Run(1f);
        Input.HostSetKey(KeyCode.Mouse0, false);
        EngineHost.Run(0.1f);

        Assert.Equal(80, piece.Durability);
        Assert.InRange(tool.Condition, 97.9f, 98.1f);
        Assert.False(welder.Working);
    }
}
