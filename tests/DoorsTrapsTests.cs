using System.Reflection;
using UnityEngine;
using Xunit;
using static StationBench;

public class DoorsTrapsTests : GameTest
{
    // Opens a locked gate's picking screen (the world's lock panel), puts the pointer on or far from the sweet spot
    // and holds the turn for `seconds`.
    static (LPLockActivator, LPLockpicking) PickLock(bool onSweetSpot, float seconds)
    {
        EnterWorld();
        Give("Lockpick", 1);
        var panel = Global.code.LockObjects[0];
        var activator = StationRig.Spawn<LPLockActivator>(StationRig.Prefab("LockedGate", typeof(LPLockActivator)));
        Key(KeyCode.F);
        Assert.True(panel.gameObject.activeSelf);

        var sweet = (float)typeof(LPLockpicking).GetField("_sweetspotAngle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
        var angle = onSweetSpot ? Mathf.Clamp(sweet, 2, 178) : sweet < 90 ? 178 : 2;
        Input.HostSetMousePosition(new Vector3(angle / 180f * Screen.width, 0, 0));
        EngineHost.Run(0.1f);
        Player.Execute($"hold Mouse0 {seconds}");
        EngineHost.Run(1.5f);
        return (activator, panel);
    }

    [Fact]
    public void TurningTheLockWithThePickAtItsSweetSpotOpensIt()
    {
        var (activator, panel) = PickLock(true, 12f);

        Assert.True(activator.isUnlocked);
        Assert.False(panel.gameObject.activeSelf);
        Assert.Equal(1, Count("Lockpick"));
    }

    [Fact]
    public void ForcingTheLockFarFromItsSweetSpotBreaksThePick()
    {
        var (activator, panel) = PickLock(false, 2f);

        Assert.False(activator.isUnlocked);
        Assert.Equal(0, Count("Lockpick"));
        Assert.True(panel.transform.Find("NoLockpick").gameObject.activeSelf);
    }

    [Theory]
    [InlineData(0f, "ForwardOpen", "ForwardClose")]
    [InlineData(180f, "BackOpen", "BackClose")]
    public void DoorOpensAwayFromTheSideThePlayerFacesAndClosesTheSameWay(float doorYaw, string openClip, string closeClip)
    {
        EnterWorld();
        var door = Place<Door>("Door");
        // Turned as the mouse wheel turns the piece while placing it.
        door.transform.Rotate(0, doorYaw, 0);

        Key(KeyCode.F);
        Assert.True(door.Opening);
        Assert.True(door._animation[openClip].enabled);

        Key(KeyCode.F);
        Assert.False(door.Opening);
        Assert.True(door._animation[closeClip].enabled);
    }

    [Fact]
    public void ElectronicDoorOpensAndClosesItselfAfterItsDelay()
    {
        EnterWorld();
        var door = Place<ElectronicDoor>("ElectronicDoor");

        Key(KeyCode.F);
        Assert.True(door.IsOpen);
        Assert.True(door.M_Animation[door.DoorOpenClip].enabled);
        Wait(door.ResetTiem + 0.2f);
        Assert.False(door.IsOpen);
        Assert.True(door.M_Animation[door.DoorCloseClip].enabled);
    }

    // Its key (a battery) opens it and is taken; without it the door stays shut and takes nothing.
    [Theory]
    [InlineData("Battery", true)]
    [InlineData("Coal", false)]
    public void ConditionalDoorOpensOnlyForItsKeyAndTakesIt(string held, bool opens)
    {
        EnterWorld();
        var door = Place<ConditionalDoor>("ConditionalDoor");
        Give(held, 1);

        Key(KeyCode.F);

        Assert.Equal(opens, door.IsOpen);
        Assert.Equal(opens ? 0 : 1, Count(held));
    }

    [Fact]
    public void DynamiteOnAnExplosiveDoorBlowsItOpenAfterItsFuse()
    {
        EnterWorld();
        Give("Chemical Substance", 1);
        var door = Place<ExplosiveDoor>("ExplosiveDoor");

        Key(KeyCode.F);
        Assert.True(door.HasDynamite);
        Assert.True(door.Dynamite.activeSelf);
        Assert.Equal(0, Count("Chemical Substance"));
        Assert.False(door.BrokenModel.activeSelf);

        Wait(door.ExplodeTime + 0.2f);
        Assert.True(door.BrokenModel.activeSelf);
        Assert.False(door.Dynamite.activeSelf);
    }

    [Fact]
    public void RaiderTripsTheWallTrapAndAPlankRearmsIt()
    {
        EnterWorld();
        Give("Wood Plank", 1);
        var trap = Place<WallTrapState>("WallTrap");

        // A raider walks into the trap's trigger (placed as a level's raid places it).
        Runner.Spawn(Stage.SoldierPrefab(), trap.GetComponentInChildren<TrapTrigger>().transform.position - Vector3.up);
        EngineHost.Run(0.2f);

        Assert.True(trap.Falling);
        Assert.False(trap.WoodModel.activeSelf);
        Assert.Contains(Object.FindObjectsOfType<Rigidbody>(), body => body.name.StartsWith("FallingLog") && !body.isKinematic);

        Key(KeyCode.F);
        Assert.True(trap.IsReady);
        Assert.True(trap.WoodModel.activeSelf);
        Assert.Equal(0, Count("Wood Plank"));
    }

    // Spikes hurt a raider who stays in them once per cooldown.
    [Fact]
    public void SpikesHurtACharacterInThemOncePerCooldown()
    {
        EnterWorld();
        var spikes = Place<WallSpike>("WallSpike");
        var spot = spikes.transform.position - Vector3.up;
        var raider = Runner.Spawn(Stage.SoldierPrefab(), spot).GetComponent<Character>();
        var cooldown = Get<float>(spikes, "DamageSameDamageableCooldown");
        Wait(cooldown);
        var hit = raider.maxHealth - raider.health;
        Assert.True(hit > 0);

        // The raider stays in the spikes (put back where it stood after each dodge).
        for (float t = 0; t < cooldown; t += 0.2f)
        {
            raider.transform.position = spot;
            EngineHost.Run(0.2f);
        }
        Assert.Equal(raider.maxHealth - 2 * hit, raider.health);

        // Spikes switched off and on again keep hurting it.
        spikes.gameObject.SetActive(false);
        spikes.gameObject.SetActive(true);
        for (float t = 0; t < cooldown; t += 0.2f)
        {
            raider.transform.position = spot;
            EngineHost.Run(0.2f);
        }
        Assert.Equal(raider.maxHealth - 3 * hit, raider.health);
    }

    [Fact]
    public void SpikesSpareACharacterJustOutsideThem()
    {
        EnterWorld();
        var spikes = Place<WallSpike>("WallSpike");
        var raider = Runner.Spawn(Stage.SoldierPrefab(), spikes.transform.position - Vector3.up + Vector3.right * 1.5f).GetComponent<Character>();

        Wait(Get<float>(spikes, "DamageSameDamageableCooldown"));

        Assert.Equal(raider.maxHealth, raider.health);
    }

    [Fact]
    public void RepairStationMendsWornGearButNotWhatIsWhole()
    {
        EnterWorld();
        var worn = Utility.Instantiate(ItemOf("Jacket"));
        worn.Condition = 50;
        var whole = Utility.Instantiate(ItemOf("Jacket"));
        whole.Condition = 100;
        Global.code.Player.playerStorage.AddItem(worn);
        Global.code.Player.playerStorage.AddItem(whole);
        Place<RepairStation>("RepairStation");

        Key(KeyCode.F);

        Assert.Equal(70, worn.Condition);
        Assert.Equal(100, whole.Condition);
    }

    // A quest's broken machine (placed as the level places it) is repaired with its parts, which completes its step.
    [Fact]
    public void BrokenMachineIsRepairedWithItsPartsAndCompletesItsQuestStep()
    {
        EnterWorld();
        Give("Battery", 1);
        var prefab = StationRig.Prefab("BrokenPump", typeof(RepairObject), typeof(QuestProgressCondition));
        var machine = prefab.GetComponent<RepairObject>();
        (machine.M_Interaction, machine.GoodModel, machine.BrokenModel) = (prefab.GetComponent<Interaction>(), Child(prefab, "Good"), Child(prefab, "Broken"));
        machine.NeedItems.Add(RM.code.Battery);
        machine = StationRig.Spawn<RepairObject>(prefab);

        Key(KeyCode.F);

        Assert.True(machine.IsFixed);
        Assert.True(machine.GoodModel.activeSelf);
        Assert.False(machine.BrokenModel.activeSelf);
        Assert.True(machine.GetComponent<QuestProgressCondition>().IsOK);
        Assert.Equal(0, Count("Battery"));
    }

    // The welder from the cheat panel, drawn from quick slot 1 and held (Mouse0) on a damaged wall, restores its
    // durability at its repair speed a second and drains its charge; it stops when let go.
    [Fact]
    public void WelderHeldOnADamagedWallRestoresItsDurabilityAndDrainsItsCharge()
    {
        EnterWorld();
        var piece = Place<BuildingPiece>("WoodFloor");
        piece.Durability = 50;
        Give("Welding", 1);
        Fixtures.Run("key Tab", "drag BagSlot0 QuickSlot0", "key Tab", "key Alpha1");
        var tool = Me.weaponInHand._item;

        Fixtures.Run("hold Mouse0 1");

        Assert.InRange(piece.Durability, 59, 60);
        Assert.True(tool.Condition < 100);
        Assert.False(tool.GetComponentInChildren<Welding>(true).Working);
    }
}
