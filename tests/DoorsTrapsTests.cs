using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class DoorsTrapsTests : GameTest
{
    static Item ItemOf(string name) => RM.code.allItems.items.Single(t => t.name == name).GetComponent<Item>();

    // Opens a locked gate's picking screen (the world's lock panel), puts the pointer on or far from the sweet spot
    // and holds the turn for `seconds`.
    static (LPLockActivator, LPLockpicking, Item) PickLock(bool onSweetSpot, float seconds)
    {
        StationRig.Enter();
        var pick = ItemOf("Lockpick");
        StationRig.Give(pick, 1);
        var panel = Global.code.LockObjects[0];
        var activator = StationRig.Spawn<LPLockActivator>(StationRig.Prefab<NullIIndicator>("LockedGate", typeof(LPLockActivator)));
        StationRig.Press(StationRig.F);
        Assert.True(panel.gameObject.activeSelf);

        var sweet = (float)typeof(LPLockpicking).GetField("_sweetspotAngle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
        var angle = onSweetSpot ? Mathf.Clamp(sweet, 2, 178) : sweet < 90 ? 178 : 2;
        Input.HostSetMousePosition(new Vector3(angle / 180f * Screen.width, 0, 0));
        EngineHost.Run(0.1f);
        Player.Execute($"hold Mouse0 {seconds}");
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
    [InlineData(0f, "ForwardOpen", "ForwardClose")]
    [InlineData(180f, "BackOpen", "BackClose")]
    public void DoorOpensAwayFromTheSideThePlayerFacesAndClosesTheSameWay(float doorYaw, string openClip, string closeClip)
    {
        StationRig.Enter();
        var door = StationRig.Spawn<Door>(StationRig.Load("Door"));
        door.transform.rotation = FPSPlayer.code.transform.rotation * Quaternion.Euler(0, doorYaw, 0);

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
        var door = StationRig.Spawn<ElectronicDoor>(StationRig.Load("ElectronicDoor"));

        StationRig.Press(StationRig.F);
        Assert.True(door.IsOpen);
        Assert.True(door.M_Animation[door.DoorOpenClip].enabled);
        EngineHost.Run(door.ResetTiem + 0.2f);
        Assert.False(door.IsOpen);
        Assert.True(door.M_Animation[door.DoorCloseClip].enabled);
    }

    [Fact]
    public void ConditionalDoorOpensForItsKeyAndTakesIt()
    {
        StationRig.Enter();
        StationRig.Give(RM.code.Battery, 1);
        var door = StationRig.Spawn<ConditionalDoor>(StationRig.Load("ConditionalDoor"));

        StationRig.Press(StationRig.F);

        Assert.True(door.IsOpen);
        Assert.Equal(0, StationRig.Count(RM.code.Battery));
    }

    [Fact]
    public void DynamiteOnAnExplosiveDoorBlowsItOpenAfterItsFuse()
    {
        StationRig.Enter();
        StationRig.Give(RM.code.ChemicalSubstance, 1);
        var door = StationRig.Spawn<ExplosiveDoor>(StationRig.Load("ExplosiveDoor"));

        StationRig.Press(StationRig.F);
        Assert.True(door.HasDynamite);
        Assert.True(door.Dynamite.activeSelf);
        Assert.Equal(0, StationRig.Count(RM.code.ChemicalSubstance));
        Assert.False(door.BrokenModel.activeSelf);

        EngineHost.Run(door.ExplodeTime + 0.2f);
        Assert.True(door.BrokenModel.activeSelf);
        Assert.False(door.Dynamite.activeSelf);
    }

    [Fact]
    public void RaiderTripsTheWallTrapAndAPlankRearmsIt()
    {
        StationRig.Enter();
        StationRig.Give(RM.code.WoodPlank, 1);
        var trap = StationRig.Spawn<WallTrapState>(StationRig.Load("WallTrap"));

        // A raider walks into the trap's trigger (placed as a level's raid places it).
        StationRig.Runner.Spawn(Stage.SoldierPrefab(), trap.GetComponentInChildren<TrapTrigger>().transform.position - Vector3.up);
        EngineHost.Run(0.2f);

        Assert.True(trap.Falling);
        Assert.False(trap.WoodModel.activeSelf);
        Assert.Contains(Object.FindObjectsOfType<Rigidbody>(), body => body.name.StartsWith("FallingLog") && !body.isKinematic);

        StationRig.Press(StationRig.F);
        Assert.True(trap.IsReady);
        Assert.True(trap.WoodModel.activeSelf);
        Assert.Equal(0, StationRig.Count(RM.code.WoodPlank));
    }

    // Spikes hurt a raider who stays in them once per cooldown.
    [Fact]
    public void SpikesHurtACharacterInThemOncePerCooldown()
    {
        StationRig.Enter();
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        var spot = cam.position + cam.forward * 1.5f - Vector3.up;
        var raider = StationRig.Runner.Spawn(Stage.SoldierPrefab(), spot).GetComponent<Character>();
        EngineHost.Run(1.2f);
        var spikes = StationRig.Spawn<WallSpike>(StationRig.Load("WallSpike"));
        var cooldown = StationRig.Get<float>(spikes, "DamageSameDamageableCooldown");
        EngineHost.Run(1.2f);
        var hit = raider.maxHealth - raider.health;
        Assert.True(hit > 0);

        // The raider stays in the spikes (put back where it stood after each dodge).
        for (float t = 0; t < cooldown; t += 0.2f)
        {
            raider.transform.position = spot;
            EngineHost.Run(0.2f);
        }
        Assert.Equal(raider.maxHealth - 2 * hit, raider.health);
    }

    [Fact]
    public void RepairStationMendsWornGearButNotWhatIsWhole()
    {
        StationRig.Enter();
        var worn = Utility.Instantiate(ItemOf("Jacket"));
        worn.Condition = 50;
        var whole = Utility.Instantiate(ItemOf("Jacket"));
        whole.Condition = 100;
        Global.code.Player.playerStorage.AddItem(worn);
        Global.code.Player.playerStorage.AddItem(whole);
        StationRig.Spawn<RepairStation>(StationRig.Load("RepairStation"));

        StationRig.Press(StationRig.F);

        Assert.Equal(70, worn.Condition);
        Assert.Equal(100, whole.Condition);
    }

    // A quest's broken machine (placed as the level places it) is repaired with its parts, which completes its step.
    [Fact]
    public void BrokenMachineIsRepairedWithItsPartsAndCompletesItsQuestStep()
    {
        StationRig.Enter();
        StationRig.Give(RM.code.Battery, 1);
        var prefab = StationRig.Prefab<NullIIndicator>("BrokenPump", typeof(RepairObject), typeof(QuestProgressCondition));
        var machine = prefab.GetComponent<RepairObject>();
        (machine.M_Interaction, machine.GoodModel, machine.BrokenModel) = (prefab.GetComponent<Interaction>(), StationRig.Child(prefab, "Good"), StationRig.Child(prefab, "Broken"));
        machine.NeedItems.Add(RM.code.Battery);
        machine = StationRig.Spawn<RepairObject>(prefab);

        StationRig.Press(StationRig.F);

        Assert.True(machine.IsFixed);
        Assert.True(machine.GoodModel.activeSelf);
        Assert.False(machine.BrokenModel.activeSelf);
        Assert.True(machine.GetComponent<QuestProgressCondition>().IsOK);
        Assert.Equal(0, StationRig.Count(RM.code.Battery));
    }

    // The welder from the cheat panel, drawn from quick slot 1 and held (Mouse0) on a damaged wall, restores its
    // durability and drains its charge; it stops when let go.
    [Fact]
    public void WelderHeldOnADamagedWallRestoresItsDurabilityAndDrainsItsCharge()
    {
        StationRig.Enter();
        Fixtures.Run(Fixtures.GiveItem("Welding"));
        Fixtures.Run("key Tab", "drag BagSlot0 QuickSlot0", "key Tab", "key Alpha1");
        var tool = Global.code.Player.weaponInHand._item;
        var cam = RPGCamera.code.cam.transform;
        var piece = StationRig.Runner.Spawn(Resources.LoadAll<Fusion.NetworkObject>("Buildings/Crafting/WoodFloor")[0], cam.position + cam.forward * 2f, Quaternion.identity).GetComponent<BuildingPiece>();
        piece.Durability = 50;

        Fixtures.Run("hold Mouse0 1");

        Assert.InRange(piece.Durability, 51, 100);
        Assert.True(tool.Condition < 100);
        Assert.False(tool.GetComponentInChildren<Welding>(true).Working);
    }
}
