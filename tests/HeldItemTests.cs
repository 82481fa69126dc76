using System.Linq;
using Fusion;
using UnityEngine;
using Xunit;

// The item in the player's hands: drawn from a quick slot, then fire (Mouse0) and reload (R).
public class HeldItemTests : GameTest
{
    static PlayerCharacter Me => Global.code.Player;

    static void Enter() => Fixtures.EnterWorld();

    // Shipped items from the cheat panel (F9); with quickSlot, the user drags them to quick slot 1.
    static void Give(string name, int count = 1, bool quickSlot = false)
    {
        for (int i = 0; i < count; i++) Fixtures.Run(Fixtures.GiveItem(name));
        if (!quickSlot) return;
        var id = Resources.LoadAll<Item>("Items").First(i => i.name == name).ItemID;
        var slot = Me.playerStorage.Items.ToList().FindIndex(i => i && i.ItemID == id);
        Fixtures.Run("key Tab", $"drag BagSlot{slot} QuickSlot0", "key Tab");
    }

    // An enemy soldier that a level scene places in front of the player, here with a head hit zone at the eye line.
    static Character Soldier(float distance, float health = 100)
    {
        var prefab = Stage.SoldierPrefab();
        prefab.maxHealth = health;
        Stage.BodyPart(prefab.transform, DamageableBodyPartType.Head, new Vector3(0, 1.7f, 0));
        var at = Me.transform.position + Me.transform.forward * distance;
        return Stage.Runner.Spawn(prefab.GetComponent<NetworkObject>(), at, Quaternion.LookRotation(-Me.transform.forward)).GetComponent<Character>();
    }

    [Fact]
    public void DrawnRifleFiresSpendsRoundsReloadsAndRefusesWhenEmpty()
    {
        Enter();
        Give("Rifle", quickSlot: true);
        Give("Rifle Ammo", 12);
        var soldier = Soldier(8, 1000);
        Fixtures.Run("wait 1.2", "key Alpha1");
        Assert.Equal("12", Global.code.uiCombat.ammoText.text);
        var health = soldier.health;

        Fixtures.Run("hold Mouse0 0.05");
        Assert.Equal(11, Me.GetAmmoAmount());
        Assert.True(soldier.health < health);
        Fixtures.Run("hold Mouse0 3");
        Assert.Equal(2, Me.GetAmmoAmount());
        Assert.Equal("2", Global.code.uiCombat.ammoText.text);
        Fixtures.Run("key R", "hold Mouse0 1");
        Assert.Equal(0, Me.GetAmmoAmount());

        Fixtures.Run("key Alpha1");
        Assert.Null(Me.weaponInHand);
        Assert.Equal("∞", Global.code.uiCombat.ammoText.text);
    }

    [Fact]
    public void MacheteSwingHurtsTheSoldierInFront()
    {
        Enter();
        Give("Machete", quickSlot: true);
        var soldier = Soldier(1.5f);
        Fixtures.Run("wait 1.2", "key Alpha1");
        var health = soldier.health;

        Fixtures.Run("hold Mouse0 0.3");

        Assert.Equal(health - 20, soldier.health);
    }

    // A tree that a level scene places in front of the player: three blows of the axe break it.
    [Fact]
    public void AxeChopsATreeUntilItBreaks()
    {
        Enter();
        Give("Axe", quickSlot: true);
        var prefab = EngineHost.CreatePrefab("Tree", typeof(NetworkObject), typeof(BoxCollider), typeof(Choppable));
        prefab.GetComponent<BoxCollider>().size = new Vector3(1, 10, 1);
        var tree = prefab.GetComponent<Choppable>();
        (tree.acceptBlade, tree.maxChopAmount, tree.sndChop, tree.fxCutTree) = (true, 30, new[] { new AudioClip() }, EngineHost.CreatePrefab("Chips").transform);
        tree = Stage.Runner.Spawn(prefab, Me.transform.position + Me.transform.forward * 1.5f).GetComponent<Choppable>();
        Fixtures.Run("key Alpha1");

        Fixtures.Run("hold Mouse0 1.5");
        Assert.Equal(10, tree.ChopAmount);
        Assert.False(tree.isChopped);
        Fixtures.Run("hold Mouse0 1");

        Assert.True(tree.isChopped);
        Assert.False(tree.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void ThrownGrenadeHurtsTheSoldierNearIt()
    {
        Enter();
        Give("Grenade", 3, quickSlot: true);
        var soldier = Soldier(4);
        Fixtures.Run("wait 1.2", "key Alpha1");
        var health = soldier.health;

        Fixtures.Run("key Mouse0");
        Assert.Equal(2, Me.GetItemAmountByID(1104));
        Fixtures.Run("wait 2.5");

        Assert.True(soldier.health < health);
    }

    // The scooter pulls while the fire button is held, with its light on, and drains its charge; holstered it stops.
    [Fact]
    public void DrawnScooterPullsWhileFireIsHeldAndStopsWhenHolstered()
    {
        Enter();
        Give("Scooter", quickSlot: true);
        Fixtures.Run("key Alpha1");
        var scooter = Me.weaponInHand.GetComponent<HandheldSwimmer>();

        Input.HostSetKey(KeyCode.Mouse0, true);
        Fixtures.Run("wait 1");
        Assert.True(FPSPlayer.code.SwimmerMove);
        Assert.True(scooter.M_Light.intensity > 0.5f);
        Input.HostSetKey(KeyCode.Mouse0, false);
        Fixtures.Run("wait 0.1");
        Assert.False(FPSPlayer.code.SwimmerMove);
        Assert.True(scooter.GetComponent<Item>().Condition < 100);

        Fixtures.Run("key Alpha1", "hold Mouse0 0.5");
        Assert.False(scooter.StartWorking);
        Assert.False(FPSPlayer.code.SwimmerMove);
    }

    // The detector reads the distance to the nearest ore of the kind chosen with the mouse buttons while held, and
    // drains its charge; holstered it stops.
    [Fact]
    public void DrawnMetalDetectorReadsTheNearestOreOfTheChosenKind()
    {
        Enter();
        Give("Metal Detector", quickSlot: true);
        foreach (var (kind, distance) in new[] { (ChoppableType.MineCopper, 12f), (ChoppableType.MineCopper, 40f), (ChoppableType.MineSulfur, 3f) })
        {
            var ore = EngineHost.CreatePrefab("Vein", typeof(NetworkObject), typeof(BoxCollider), typeof(Choppable));
            ore.GetComponent<Choppable>().M_ChoppableType = kind;
            Stage.Runner.Spawn(ore, Me.transform.position + Me.transform.forward * distance);
        }
        Fixtures.Run("key Alpha1", "wait 2");
        var detector = PlayerWeapons.code.CurrentWeaponBehaviorComponent.MetalDetector;

        Assert.True(detector.Working);
        Assert.Equal("12.1", detector.DistanceTxt.text);
        Assert.InRange(detector.ItemMetalDetector.Condition, 98.9f, 99.1f);
        Fixtures.Run("key Mouse1", "key Mouse1");
        Assert.Equal(ChoppableType.MineSulfur, detector.CurType);
        Assert.Equal("3.4", detector.DistanceTxt.text);

        Fixtures.Run("key Alpha1");
        Assert.False(detector.StartWorking);
        Assert.Equal("∞", detector.DistanceTxt.text);
    }
}
