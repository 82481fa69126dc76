using Fusion;
using UnityEngine;
using Xunit;

// Shooting, melee and damage; heavy weapons; explosives, hazards and breakables.
public class CombatTests : GameTest
{
    static PlayerDummy Dummy => Global.code.Player.playerDummy;

    // A soldier standing at the offset from the player, facing them.
    static Character SpawnSoldier(Vector3 offset, float damage = 10, WeaponType type = WeaponType.Rifle)
    {
        var at = Dummy.transform.position + offset;
        var c = Stage.Runner.Spawn(Stage.SoldierPrefab(damage, type).GetComponent<NetworkObject>(), at,
            Quaternion.LookRotation(-new Vector3(offset.x, 0, offset.z))).GetComponent<Character>();
        return c;
    }

    [Fact]
    public void SoldierWhoSeesThePlayerShootsAndTheBulletHurtsThem()
    {
        Stage.Enter();
        var soldier = SpawnSoldier(new Vector3(0, 0, 15));
        var health = Global.code.Player.Health;

        EngineHost.Run(8);

        Assert.Equal(Dummy.transform, soldier.target);
        Assert.True(Global.code.Player.Health < health);
    }

    // A hit zone passes its zone to the owner: head shots count three times; a soldier's bullet never hurts
    // another soldier, and a hit without damage is dropped.
    [Theory]
    [InlineData(false, DamageableBodyPartType.Head, 10f, 30f)]
    [InlineData(false, DamageableBodyPartType.Body, 10f, 10f)]
    [InlineData(true, DamageableBodyPartType.Body, 10f, 0f)]
    [InlineData(false, DamageableBodyPartType.Body, 0f, 0f)]
    public void HitZoneForwardsDamageByZoneAndBlocksFriendlyFire(bool bySoldier, DamageableBodyPartType zone, float damage, float loss)
    {
        Stage.Enter();
        var soldier = SpawnSoldier(new Vector3(0, 0, 40));
        var other = SpawnSoldier(new Vector3(3, 0, 40));
        EngineHost.Run(1.2f);
        var part = Stage.BodyPart(soldier.transform, zone, new Vector3(0, 1.7f, 0));
        var before = soldier.health;

        part.ApplyDamage(new DamageInfo(damage, bySoldier ? other.transform : Global.code.Player.transform));

        Assert.Equal(before - loss, soldier.health);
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

    // A mounted machine gun in front of the player, barrel along +z, with the belt it eats and its handle to take it by.
    static HeavyWeaponController SpawnHmg(int maxHeat)
    {
        var root = EngineHost.CreatePrefab("HMG", typeof(NetworkObject), typeof(Ballistics.Weapon), typeof(HeavyWeaponController));
        var hmg = root.GetComponent<HeavyWeaponController>();
        var handle = Stage.Child(root.transform, "Handle", typeof(Interaction)).GetComponent<Interaction>();
        handle.transform.localPosition = Vector3.up;
        handle.root = root.transform;
        hmg.M_HWType = HWType.HMG;
        hmg.WeaponCamera = Stage.Child(root.transform, "WeaponCamera", typeof(Camera), typeof(CameraSpring)).GetComponent<Camera>();
        hmg.GunBarrel = Stage.Child(root.transform, "Barrel").transform;
        hmg.GunBarrel.localPosition = new Vector3(0, 1, 1);
        hmg.Muzzle = Stage.Child(hmg.GunBarrel, "Muzzle").transform;
        hmg.MuzzleFlash = EngineHost.CreatePrefab("Flash").transform;
        hmg.shellPrefab = EngineHost.CreatePrefab("Shell", typeof(Rigidbody));
        hmg.EjectPos = hmg.Muzzle;
        hmg.BeltAnim = Stage.Child(root.transform, "Belt", typeof(Animation)).GetComponent<Animation>();
        hmg.HMGAnimation = hmg.BeltAnim;
        hmg.HeatGroup = Stage.Child(root.transform, "Heat");
        hmg.SndUnsilenced = hmg.EmptySound = new AudioClip();
        hmg.HMGBullet = RM.code.ItemDictionary[HmgBelt];
        hmg.MuzzleSpeed = 600;
        hmg.Interval = 0.1f;
        hmg.HMGDamage = 20;
        hmg.MaxHeat = maxHeat;
        root.GetComponent<Ballistics.Weapon>().bulletInfo = ScriptableObject.CreateInstance<Ballistics.BulletInfo>();
        root.GetComponent<Ballistics.Weapon>().bulletSpawnPoint = hmg.Muzzle;
        return Stage.Runner.Spawn(root, Dummy.transform.position + new Vector3(0, 0, 2)).GetComponent<HeavyWeaponController>();
    }

    [Fact]
    public void MountedGunTakesTheViewFiresBeltRoundsAtWhatItAimsAndOverheats()
    {
        Stage.Enter();
        for (int i = 0; i < 4; i++) Fixtures.Run(Fixtures.GiveItem("HMG Bullet"));
        var hmg = SpawnHmg(maxHeat: 3);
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

        Fixtures.Run("key C", "wait 0.1");
        Assert.False(Global.code.Player.IsBusy);
        Assert.NotEqual(Stage.Runner.LocalPlayer, hmg.ControlledId);
    }

    static Siren SpawnSiren(Vector3 at)
    {
        var root = EngineHost.CreatePrefab("Siren", typeof(NetworkObject), typeof(WireComponent), typeof(AudioSource), typeof(Siren));
        var siren = root.GetComponent<Siren>();
        siren.WarningLamp = Stage.Child(root.transform, "Lamp", typeof(Animation), typeof(Light)).GetComponent<Animation>();
        siren.PointLight = Stage.Child(root.transform, "Point", typeof(Light)).GetComponent<Light>();
        siren.Bar = Stage.Child(root.transform, "Bar", typeof(Animation)).GetComponent<Animation>();
        siren.WarningAudioSource = root.GetComponent<AudioSource>();
        EngineHost.SetField(siren, "interaction", Stage.Child(root.transform, "Switch", typeof(Interaction)).GetComponent<Interaction>());
        return Stage.Runner.Spawn(root, at).GetComponent<Siren>();
    }

    // A detector arms the nearest siren once a living raider stands inside its box; a dead one does not.
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void DetectorArmsTheNearestSirenWhenALivingRaiderIsInside(bool raiderDead, bool armed)
    {
        Stage.Enter();
        var siren = SpawnSiren(Dummy.transform.position + new Vector3(5, 0, 0));
        var detector = EngineHost.CreatePrefab("Detector", typeof(NetworkObject), typeof(BuildingPiece), typeof(Detector));
        detector.GetComponent<Detector>().CheckLayerMask = ~0;
        EngineHost.SetField(detector.GetComponent<Detector>(), "m_Bounds", new Bounds(Vector3.zero, Vector3.one * 8));
        Stage.Runner.Spawn(detector, Dummy.transform.position + new Vector3(0, 0, 60));
        var raider = SpawnSoldier(new Vector3(0, 0, 61));
        EngineHost.Run(0.5f);
        if (raiderDead) raider.IsDead = true;

        EngineHost.Run(3);

        Assert.Equal(armed, siren.IsReady);
    }

    static Breakable PlaceCrate(bool acceptBlade, bool acceptPickaxe)
    {
        var crate = new GameObject("Crate", typeof(BoxCollider)).AddComponent<Breakable>();
        crate.transform.position = Dummy.transform.position + new Vector3(0, 0, 1.5f);
        crate.acceptBlade = acceptBlade;
        crate.acceptPickaxe = acceptPickaxe;
        crate.health = 50;
        crate.fxCutTree = EngineHost.CreatePrefab("Chips").transform;
        crate.sndChop = new AudioClip[0];
        EngineHost.Step();
        return crate;
    }

    static PlayerMeleeWeaponProcessor Tool(bool blade, bool pickaxe)
    {
        var tool = EngineHost.CreatePrefab("Tool", typeof(PlayerMeleeWeaponProcessor)).GetComponent<PlayerMeleeWeaponProcessor>();
        tool.isBlade = blade;
        tool.isPickaxe = pickaxe;
        return tool;
    }

    // A blow counts only with a tool the object accepts; one that accepts both takes any tool.
    [Theory]
    [InlineData(true, false, true, false, 30f)]
    [InlineData(false, true, true, false, 50f)]
    [InlineData(false, true, false, true, 30f)]
    [InlineData(false, false, true, true, 30f)]
    public void ChopCountsOnlyWithAnAcceptedTool(bool blade, bool pickaxe, bool acceptBlade, bool acceptPickaxe, float left)
    {
        Stage.Enter();
        var crate = PlaceCrate(acceptBlade, acceptPickaxe);

        crate.Chop(20, crate.transform.position, Tool(blade, pickaxe));

        Assert.Equal(left, crate.health);
    }

    [Fact]
    public void ChoppedThroughCrateBreaksApartForEveryone()
    {
        Stage.Enter();
        var crate = PlaceCrate(true, false);
        var axe = Tool(true, false);

        crate.Chop(30, crate.transform.position, axe);
        Assert.True(crate.gameObject.activeSelf);
        crate.Chop(30, crate.transform.position, axe);
        EngineHost.Run(0.1f);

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
        var brute = SpawnSoldier(new Vector3(0, 0, 1.5f), damage: 12, type: WeaponType.Melee);
        var other = SpawnSoldier(new Vector3(1.5f, 0, 1.5f));
        EngineHost.Run(1.2f);
        var blade = brute.rGrip.GetComponentInChildren<WeaponRaycast>();
        var edge = new GameObject("Edge", typeof(BoxCollider)).GetComponent<BoxCollider>();
        EngineHost.SetField(blade, "meleeWeaponCollider", edge);
        var zone = (hitsPlayer ? Dummy.bones[0] : other.bones[0]).GetComponent<DamageableBodyPart>();
        var (player, soldier) = (Global.code.Player.Health, other.health);

        blade.SwitchMeleeWeaponColliders(true);
        typeof(WeaponRaycast).GetMethod("OnTriggerEnter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(blade, new object[] { zone.GetComponent<Collider>() });

        Assert.Equal(hitsPlayer, Global.code.Player.Health < player);
        Assert.Equal(hitsPlayer, !edge.enabled);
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
        spikes.Damage = 15;
        var enter = typeof(CollisionDamage).GetMethod("OnTriggerEnter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        var health = soldier.health;

        enter.Invoke(spikes, new object[] { soldier.bones[0].GetComponent<Collider>() });
        var once = soldier.health;
        enter.Invoke(spikes, new object[] { soldier.bones[0].GetComponent<Collider>() });

        Assert.True(once < health);
        Assert.Equal(once, soldier.health);
    }
}
