using Fusion;
using UnityEngine;
using Xunit;

// Shooting, melee and damage; heavy weapons; explosives, hazards and breakables.
public class CombatTests : GameTest
{
    static PlayerDummy Dummy => Global.code.Player.playerDummy;

    // A soldier standing at the offset from the player, facing them.
    static Character SpawnSoldier(Vector3 offset, float damage = 10, WeaponRaycast weapon = null)
    {
        var at = Dummy.transform.position + offset;
        var c = Stage.Runner.Spawn(Stage.SoldierPrefab(damage, weapon).GetComponent<NetworkObject>(), at,
            Quaternion.LookRotation(-new Vector3(offset.x, 0, offset.z))).GetComponent<Character>();
        return c;
    }

    [Fact]
    public void SoldierWhoSeesThePlayerShootsAndTheBulletHurtsThem()
    {
        Stage.Enter();
        // Away from the origin: the soldier sees the player's eye where the player is.
        Fixtures.Run("hold W 10");
        var soldier = SpawnSoldier(new Vector3(0, 0, 15));
        var health = Global.code.Player.Health;

        EngineHost.Run(8);

        Assert.Equal(Dummy.transform, soldier.target);
        Assert.True(Global.code.Player.Health < health);
    }

    // A hit zone passes its zone to the owner: head shots count three times; a soldier's bullet never hurts
    // another soldier, and a hit without damage is dropped before the owner sees who hit it.
    [Theory]
    [InlineData(false, DamageableBodyPartType.Head, 30f)]
    [InlineData(false, DamageableBodyPartType.Body, 10f)]
    [InlineData(true, DamageableBodyPartType.Body, 0f)]
    public void HitZoneForwardsDamageByZoneAndBlocksFriendlyFire(bool bySoldier, DamageableBodyPartType zone, float loss)
    {
        Stage.Enter();
        var soldier = SpawnSoldier(new Vector3(0, 0, 40));
        var other = SpawnSoldier(new Vector3(3, 0, 40));
        EngineHost.Run(1.2f);
        var part = Stage.BodyPart(soldier.transform, zone, new Vector3(0, 1.7f, 0));
        var (before, by) = (soldier.health, bySoldier ? other.transform : Global.code.Player.transform);

        part.ApplyDamage(new DamageInfo(0, by));
        Assert.Null(soldier.damageSource);
        part.ApplyDamage(new DamageInfo(10, by));

        Assert.Equal(before - loss, soldier.health);
        Assert.Equal(bySoldier ? null : by, soldier.damageSource);
    }

    // Before it draws its weapon (its first second) a soldier dies of its wounds as well.
    [Fact]
    public void SoldierKilledBeforeItDrawsItsWeaponDies()
    {
        Stage.Enter();
        var soldier = SpawnSoldier(new Vector3(0, 0, 40));
        EngineHost.Run(0.1f);
        var part = soldier.bones[0].GetComponent<DamageableBodyPart>();

        for (int i = 0; i < 5; i++) part.ApplyDamage(new DamageInfo(30, Global.code.Player.transform));
        EngineHost.Run(0.1f);

        Assert.True(soldier.IsDead);
        Assert.True(soldier.CompareTag("D"));
    }

    [Fact]
    public void ThrownGrenadeExplodesOnItsFuseAndHurtsOnlySoldiersInsideItsRadius()
    {
        Stage.Enter();
        var near = SpawnSoldier(new Vector3(0, 0, 30));
        var far = SpawnSoldier(new Vector3(0, 0, 90));
        EngineHost.Run(1.2f);
        // The shipped grenade: a 2 s fuse and a radius of 8.
        var grenade = Utility.Instantiate(Resources.LoadAll<Item>("Items/Weapons/Grenade")[0].GetComponent<WeaponRaycast>().projectile).GetComponent<Grenade>();
        var (nearHealth, farHealth) = (near.health, far.health);

        grenade.Init(near.transform.position + new Vector3(0, 0, 4), Vector3.forward, true);
        EngineHost.Run(1.5f);
        Assert.Equal(nearHealth, near.health);
        EngineHost.Run(0.7f);

        Assert.False(grenade);
        Assert.True(near.health < nearHealth);
        Assert.Equal(farHealth, far.health);
    }

    [Fact]
    public void FireBurnsSoldiersInItsRadiusEverySecond()
    {
        Stage.Enter();
        var inside = SpawnSoldier(new Vector3(0, 0, 30));
        var outside = SpawnSoldier(new Vector3(0, 0, 40));
        EngineHost.Run(1.2f);
        var fire = new GameObject("Fire").AddComponent<Fire>();
        fire.transform.position = inside.transform.position + new Vector3(2, 0, 0);
        fire.radius = 5;
        fire.damage = 4;
        fire.HasDamage = true;
        var (a, b) = (inside.health, outside.health);

        EngineHost.Run(1.1f);

        Assert.True(inside.health < a);
        Assert.Equal(5, inside.onFire);
        Assert.Equal(b, outside.health);
    }

    const int HmgBelt = 8101;

    [Fact]
    public void MountedGunTakesTheViewFiresBeltRoundsAtWhatItAimsOverheatsAndCools()
    {
        Stage.Enter();
        for (int i = 0; i < 4; i++) Fixtures.Run(Fixtures.GiveItem("HMG Bullet"));
        CraftingWorld.Give(CraftingWorld.Plank, 2);
        var hmg = CraftingWorld.Build<HeavyWeaponController>(BuildType.O_Defence, 3050);
        var target = SpawnSoldier(new Vector3(0, 0, 25));
        EngineHost.Run(1.2f);
        target.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = false;
        target.transform.position = Dummy.transform.position + new Vector3(0, 0, 25);
        var health = target.health;

        Fixtures.Run("hold F 0.3");
        Assert.Equal(Stage.Runner.LocalPlayer, hmg.ControlledId);
        Assert.True(Global.code.Player.IsBusy);
        Assert.True(hmg.WeaponCamera.gameObject.activeSelf);
        Fixtures.Run("hold Mouse0 1");

        Assert.Equal(1, Global.code.Player.GetItemAmountByID(HmgBelt));
        Assert.Equal(health - 3 * 20, target.health);
        Assert.True(hmg.HeatGroup.activeSelf);

        // It cools 3 s after the last round, then the last belt round fires.
        Fixtures.Run("wait 9");
        Assert.False(hmg.HeatGroup.activeSelf);
        Fixtures.Run("hold Mouse0 0.5");
        Assert.Equal(0, Global.code.Player.GetItemAmountByID(HmgBelt));

        Fixtures.Run("key C", "wait 0.1");
        Assert.False(Global.code.Player.IsBusy);
        Assert.NotEqual(Stage.Runner.LocalPlayer, hmg.ControlledId);
    }

    // A detector arms the nearest siren once a living raider stands inside its box; a dead one does not.
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void DetectorArmsTheNearestSirenWhenALivingRaiderIsInside(bool raiderDead, bool armed)
    {
        Stage.Enter();
        for (int i = 0; i < 3; i++) Fixtures.Run(Fixtures.GiveItem("Copper Ingot"));
        var siren = CraftingWorld.Build<Siren>(BuildType.O_Defence, 3117);
        var detector = CraftingWorld.Build<Detector>(BuildType.O_Defence, 3125);
        var raider = SpawnSoldier(detector.transform.position - Dummy.transform.position);
        EngineHost.Run(0.5f);
        if (raiderDead) raider.IsDead = true;

        EngineHost.Run(3);

        Assert.Equal(armed, siren.IsReady);
    }

    // A crate stacked in front of the player, at eye height.
    static Breakable PlaceCrate(bool acceptBlade, bool acceptPickaxe)
    {
        var crate = new GameObject("Crate", typeof(BoxCollider)).AddComponent<Breakable>();
        crate.transform.position = Dummy.transform.position + new Vector3(0, 1.5f, 1.5f);
        crate.acceptBlade = acceptBlade;
        crate.acceptPickaxe = acceptPickaxe;
        crate.health = 50;
        crate.fxCutTree = EngineHost.CreatePrefab("Chips").transform;
        crate.sndChop = new AudioClip[0];
        EngineHost.Step();
        return crate;
    }

    // A blow of the shipped pickaxe counts only where a pickaxe is accepted (a blade's blow: the next test).
    [Theory]
    [InlineData(true, false, 50f)]
    [InlineData(false, true, 40f)]
    public void ChopCountsOnlyWithAnAcceptedTool(bool acceptBlade, bool acceptPickaxe, float left)
    {
        Stage.Enter();
        var crate = PlaceCrate(acceptBlade, acceptPickaxe);
        Fixtures.Run(Fixtures.GiveItem("Pickaxe"));
        Fixtures.Run("key Tab", "drag BagSlot0 QuickSlot0", "key Tab", "key Alpha1");

        Fixtures.Run("hold Mouse0 0.3");

        Assert.Equal(left, crate.health);
    }

    [Fact]
    public void ChoppedThroughCrateBreaksApartForEveryone()
    {
        Stage.Enter();
        var crate = PlaceCrate(true, false);
        Fixtures.Run(Fixtures.GiveItem("Machete"));
        Fixtures.Run("key Tab", "drag BagSlot0 QuickSlot0", "key Tab", "key Alpha1");

        Fixtures.Run("hold Mouse0 0.3");
        Assert.True(crate.health < 50 && crate.gameObject.activeSelf);
        Fixtures.Run("hold Mouse0 3");

        Assert.False(crate.GetComponent<Collider>().enabled);
        Assert.False(crate && crate.gameObject.activeSelf);
    }

    // A swing's blade meets a hit zone: the player is hurt and the blade goes dull for the rest of the swing;
    // another soldier is never hurt by it.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MeleeSwingHurtsThePlayerOnceButNeverAnotherSoldier(bool hitsPlayer)
    {
        Stage.Enter();
        var brute = SpawnSoldier(new Vector3(0, 0, 1.5f), 12, Stage.Blade());
        var other = SpawnSoldier(new Vector3(1.5f, 0, 1.5f));
        EngineHost.Run(1.2f);
        var blade = brute.rGrip.GetComponentInChildren<WeaponRaycast>();
        var zone = hitsPlayer ? Dummy.bones[0] : other.bones[0];
        var (player, soldier) = (Global.code.Player.Health, other.health);

        // The swing switches the edge on and brings the blade to the zone.
        blade.SwitchMeleeWeaponColliders(true);
        blade.transform.position = zone.position;
        EngineHost.Run(0.1f);

        Assert.Equal(hitsPlayer, Global.code.Player.Health < player);
        Assert.Equal(hitsPlayer, !blade.GetComponent<Collider>().enabled);
        Assert.Equal(soldier, other.health);
    }

    // A damaging volume (blades, spikes) hurts each soldier that enters it once, on the server.
    [Fact]
    public void DamagingVolumeHurtsASoldierOnceHoweverOftenTheyEnter()
    {
        Stage.Enter();
        var soldier = SpawnSoldier(new Vector3(0, 0, 40));
        EngineHost.Run(1.2f);
        var spikes = new GameObject("Spikes", typeof(BoxCollider)).AddComponent<CollisionDamage>();
        (spikes.GetComponent<Collider>().isTrigger, spikes.Damage) = (true, 15);
        var health = soldier.health;

        // The soldier's body enters the volume, leaves it and enters it again.
        spikes.transform.position = soldier.bones[0].position;
        EngineHost.Run(0.1f);
        var once = soldier.health;
        spikes.transform.position += Vector3.up * 10;
        EngineHost.Run(0.1f);
        spikes.transform.position = soldier.bones[0].position;
        EngineHost.Run(0.1f);

        Assert.True(once < health);
        Assert.Equal(once, soldier.health);
    }
}
