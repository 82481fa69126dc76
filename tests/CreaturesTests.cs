/*
 * Tests wildlife: wolves and boars on land, sharks and piranhas in the sea, item spawners and a
 * gull in a flock. Each creature is built in code as a prefab from a list of components, its
 * fields are set, and it is spawned through the Fusion runner. Time then moves forward with
 * EngineHost.Run and Step or the Fixtures script, and the test checks the creature's state, the
 * player's health and the bag. Every test calls Stage.Enter first. The static Stage class holds
 * the setup that the combat and garrison tests use as well: the runner, child objects, hit zones,
 * a soldier prefab, a blade and ballistic materials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// Wildlife: networked animals, sea creatures, offline animals, spawners and birds.
public class CreaturesTests : GameTest
{
    /// <summary>
    /// Spawn points and distances are measured from the player's dummy, not from the Player
    /// object's own transform.
    /// </summary>
    static Transform PlayerBody => Global.code.Player.playerDummy.transform;

    // What the level's creatures and spawners give: a shipped item (raw fish).
    const int Loot = 7106;
    /// <summary>
    /// The item's prefab transform from the resource dictionary, used both as a PossibleItem drop
    /// and as a spawner entry.
    /// </summary>
    static Transform LootItem => RM.code.ItemDictionary[Loot].transform;

    /// <summary>
    /// Builds a prefab with the components every networked creature here needs, then any extra
    /// types, then T last. It gives the BallisticObject a material and clears the three sound
    /// fields on the prefab before the runner spawns a copy at the given point.
    /// </summary>
    static T SpawnCreature<T>(Vector3 at, params Type[] extra) where T : NetworkBehaviour
    {
        var types = new List<Type> { typeof(NetworkObject), typeof(Animator), typeof(NavMeshAgent), typeof(Interaction), typeof(Ballistics.BallisticObject) };
        types.AddRange(extra);
        types.Add(typeof(T));
        var prefab = EngineHost.CreatePrefab(typeof(T).Name, types.ToArray());
        Stage.Impact(prefab);
        var c = prefab.GetComponent<T>();
        // The clip fields are set by name with empty arrays, so the creature has no sound clips.
        foreach (var clips in new[] { "sndAttacks", "sndSteps", "sndIdles" }) EngineHost.SetField(c, clips, new AudioClip[0]);
        return Stage.Runner.Spawn(prefab, at).GetComponent<T>();
    }

    // The bite lands only on a player inside attackDistance and attackAngle of the animal's facing.
    [Fact]
    public void AnimalChargesBitesDiesAndIsLooted()
    {
        Stage.Enter();
        // The wolf starts 8 m ahead of the player along z, well beyond its 3 m attack distance, so
        // it has to charge first.
        var wolf = SpawnCreature<Animal>(PlayerBody.position + new Vector3(0, 0, 8));
        wolf.aggressive = true;
        wolf.attackDistance = 3;
        wolf.PossibleLoots.Add(new PossibleItem { item = LootItem, minCount = 2, maxCount = 2 });
        var health = Global.code.Player.Health;

        // Four seconds of engine time are enough for the aggressive wolf to close from 8 m to
        // under 3 m.
        EngineHost.Run(4);
        Assert.True(Vector3.Distance(wolf.transform.position, PlayerBody.position) < 3);
        wolf.DealDamage();
        Assert.True(Global.code.Player.Health < health);
        health = Global.code.Player.Health;
        // The wolf now stands 2 m ahead and faces +z, away from the player, so the player is 180°
        // off its facing and the second bite must miss.
        wolf.transform.SetPositionAndRotation(PlayerBody.position + Vector3.forward * 2, Quaternion.identity);
        wolf.DealDamage();
        Assert.Equal(health, Global.code.Player.Health);

        // A 150-point hit kills it. The Interaction stays enabled so the body can be looted.
        wolf.TakeDamage(new DamageInfo(150, PlayerBody));
        EngineHost.Run(0.1f);
        Assert.True(wolf.IsDead);
        Assert.True(wolf.GetComponent<Interaction>().enabled);

        // Holding F for 1 s loots exactly 2 units (min and max count are both 2). The wolf object
        // is then destroyed, which Unity's bool check reports as false.
        Fixtures.Run("hold F 1");
        Assert.Equal(2, Global.code.Player.playerStorage.GetItemAmountByID(Loot));
        Assert.False(wolf);
    }

    [Fact]
    public void BoarChargesAtFullSpeedBitesAndDiesLootable()
    {
        Stage.Enter();
        // The boar also gets an Outline, which the test expects to turn on once the boar dies.
        var boar = SpawnCreature<Boar>(PlayerBody.position + new Vector3(0, 0, 8), typeof(Outline));
        boar.aggressive = true;
        boar.NomalSpeed = 1;
        boar.ChaseOrAtackSpeed = 6;
        boar.RotationSpeed = 10;
        boar.attackEffectDistance = 3;
        boar.damage = 10;
        boar.AttackPoint = boar.transform;

        // Within 1.2 s the boar is attacking, and its agent runs at ChaseOrAtackSpeed (6), not
        // NomalSpeed (1).
        EngineHost.Run(1.2f);
        Assert.Equal(AnimalState.AttackPlayer, boar.CurState);
        Assert.Equal(6, boar.GetComponent<NavMeshAgent>().speed);
        // The boar is set 1.5 m ahead, turned back toward the player, which is inside its 3 m
        // attackEffectDistance.
        boar.transform.SetPositionAndRotation(PlayerBody.position + new Vector3(0, 0, 1.5f), Quaternion.LookRotation(Vector3.back));
        var health = Global.code.Player.Health;
        boar.DealDamage();
        Assert.True(Global.code.Player.Health < health);

        // When dead, the boar keeps its Interaction and Outline on for looting, and its
        // NavMeshAgent is off.
        boar.TakeDamage(new DamageInfo(150, PlayerBody));
        EngineHost.Run(0.1f);
        Assert.True(boar.GetComponent<Interaction>().enabled);
        Assert.True(boar.GetComponent<Outline>().enabled);
        Assert.False(boar.GetComponent<NavMeshAgent>().enabled);
    }

    /// <summary>
    /// The object stays inactive while spots and fields are set. Because of that, the
    /// LocalSpawner's Awake and OnEnable only run at SetActive(true), when every field is already
    /// filled in.
    /// </summary>
    static LocalSpawner PlaceSpawner(Vector3 offset, int amount, int locators, bool ground)
    {
        var go = new GameObject("Shell Spawner");
        go.SetActive(false);
        go.transform.position = PlayerBody.position + offset;
        // Each spot is a child kept at its local transform, so these spots all share one position
        // under the spawner.
        for (int i = 0; i < locators; i++)
            new GameObject("Spot " + i).transform.SetParent(go.transform, false);
        var spawner = go.AddComponent<LocalSpawner>();
        spawner.PossibleItems = new[] { LootItem };
        spawner.maxAmount = amount;
        spawner.isGroundSpawner = ground;
        spawner.generatedItems = new List<Transform>();
        go.SetActive(true);
        return spawner;
    }

    [Fact]
    public void SpawnerFillsItsSpotsWhileThePlayerIsNearAndClearsThemWhenFar()
    {
        Stage.Enter();
        var spawner = PlaceSpawner(new Vector3(0, 0, 40), 2, 3, false);

        // Two seconds after it is placed 40 m away, the spawner has registered itself and made its
        // 2 items, each on one of its 3 spots.
        EngineHost.Run(2);

        Assert.Contains(spawner, WorldScene.code.AllLocalSpawners);
        Assert.Equal(2, spawner.generatedItems.Count);
        Assert.All(spawner.generatedItems, t => Assert.Contains(spawner.locators, l => l.position == t.position));
        // Moved 400 m away, the spawner destroys its items within 6 s. The predicate t => t
        // matches only items that are still alive.
        spawner.transform.position = PlayerBody.position + new Vector3(0, 0, 400);
        EngineHost.Run(6);
        Assert.DoesNotContain(spawner.generatedItems, t => t);
    }

    // Without spots, a ground spawner drops its items onto the terrain below random points.
    [Fact]
    public void GroundSpawnerSnapsItemsOntoTheTerrain()
    {
        Stage.Enter();
        // A 1 m thick box centred 4.5 m above the player has its top face at +5 m. That top face
        // is the height the items are expected at.
        var terrain = new GameObject("Terrain", typeof(BoxCollider)) { layer = LayerMask.NameToLayer("Terrain") };
        terrain.transform.position = PlayerBody.position + new Vector3(0, 4.5f, 0);
        terrain.GetComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);
        var spawner = PlaceSpawner(new Vector3(0, 0, 40), 3, 0, true);

        EngineHost.Run(2);

        Assert.Equal(3, spawner.generatedItems.Count);
        // 4.5 m centre plus 0.5 m half thickness gives player y + 5, checked to three decimals.
        Assert.All(spawner.generatedItems, t => Assert.Equal(PlayerBody.position.y + 5, t.position.y, 3));
    }

    /// <summary>
    /// A trigger cube of the given side length, centred on the player, so the player starts inside
    /// it.
    /// </summary>
    static BoxCollider Zone(float size)
    {
        var zone = new GameObject("Zone", typeof(BoxCollider)).GetComponent<BoxCollider>();
        zone.isTrigger = true;
        zone.transform.position = PlayerBody.position;
        zone.size = Vector3.one * size;
        return zone;
    }

    /// <summary>
    /// The shark is spawned 12 m ahead and 1 m up. The player is inside both its 80 m action zone
    /// and its 40 m attack zone.
    /// </summary>
    static FishAI SpawnShark(bool aggressive)
    {
        var prefab = EngineHost.CreatePrefab("Shark", typeof(NetworkObject), typeof(Animator), typeof(NetworkTransform),
            typeof(Interaction), typeof(Ballistics.BallisticObject), typeof(FishAI));
        Stage.Impact(prefab);
        var fish = prefab.GetComponent<FishAI>();
        fish.OriginAggressive = aggressive;
        fish.ZoneOfAction = Zone(80);
        fish.ZoneOfAttacking = Zone(40);
        fish.NomalSwimSpeed = 3;
        fish.AttackSwimSpeed = fish.EscapeSwimSpeed = 8;
        fish.NomalRotationSpeed = fish.AttackRotationSpeed = fish.EscapeRotationSpeed = 6;
        fish.Accelerate = 4;
        fish.GargeBiteDis = 2;
        fish.AttackDis = 1.5f;
        fish.MaxPatrolTime = 10;
        fish.damage = 20;
        fish.AttackPoint = prefab.transform;
        return Stage.Runner.Spawn(prefab, PlayerBody.position + new Vector3(0, 1, 12)).GetComponent<FishAI>();
    }

    [Fact]
    public void SharkHuntsTheSwimmerBitesAndOnceShotDeadIsLooted()
    {
        Stage.Enter();
        var shark = SpawnShark(aggressive: true);
        shark.PossibleLoots.Add(new PossibleItem { item = LootItem, minCount = 3, maxCount = 3 });
        var health = Global.code.Player.Health;

        // After 6 s the shark is hunting the player and is within 2 m of a point 1 m above the
        // player's body.
        EngineHost.Run(6);
        Assert.Equal(PlayerBody, shark.TargetToAttack);
        Assert.Equal(AnimalState.AttackPlayer, shark.CurState);
        Assert.True(Vector3.Distance(shark.transform.position, PlayerBody.position + Vector3.up) < 2);
        // One engine step after Bite is needed before the lowered health can be seen.
        shark.Bite();
        EngineHost.Step();
        Assert.True(Global.code.Player.Health < health);

        shark.TakeDamage(new DamageInfo(150, Global.code.Player.transform));
        EngineHost.Run(0.1f);
        Assert.True(shark.IsDead);
        // Death takes the shark out of the scene's fish list.
        Assert.DoesNotContain(WorldScene.code.fishes.items, t => t == shark.transform);
        StationBench.Aim(shark);
        Fixtures.Run("hold F 0.3");
        Assert.Equal(3, Global.code.Player.playerStorage.GetItemAmountByID(Loot));
        Assert.False(shark);
    }

    [Fact]
    public void ShyFishShotByThePlayerFleesFromThem()
    {
        Stage.Enter();
        var fish = SpawnShark(aggressive: false);
        EngineHost.Run(1);

        // The 10-point hit leaves the shy fish at 90 health, hiding from the shooter.
        fish.TakeDamage(new DamageInfo(10, Global.code.Player.transform));

        Assert.Equal(PlayerBody, fish.TargetToHide);
        Assert.Equal(AnimalState.Escape, fish.CurState);
        Assert.Equal(90, fish.Health);
    }

    // A school of piranhas as the level places it: its spawner keeps two alive while the player is near.
    [Fact]
    public void KilledPiranhaIsReplacedByItsSpawner()
    {
        Stage.Enter();
        // The piranha prefab's own transform serves as its AttackPoint.
        var prefab = EngineHost.CreatePrefab("Piranha", typeof(NetworkObject), typeof(Animator), typeof(Rigidbody), typeof(Interaction),
            typeof(Outline), typeof(Ballistics.BallisticObject), typeof(Piranha));
        prefab.GetComponent<Piranha>().AttackPoint = prefab.transform;
        // The spawner box is 20 m wide, placed 5 m below and 60 m ahead. It stays inactive until
        // its fields are set.
        var go = new GameObject("Piranha Spawner", typeof(BoxCollider));
        go.SetActive(false);
        go.transform.position = PlayerBody.position + new Vector3(0, -5, 60);
        go.GetComponent<BoxCollider>().size = Vector3.one * 20;
        var spawner = go.AddComponent<FishSpawner>();
        spawner.FishPrefa = prefab.transform;
        spawner.generatedItems = new CommonArray();
        spawner.generatedItemsGroup = new GameObject("School");
        // maxAmount and regenerationInterval are set by name through EngineHost.SetField.
        EngineHost.SetField(spawner, "maxAmount", 2);
        EngineHost.SetField(spawner, "regenerationInterval", 3);
        go.SetActive(true);
        Fixtures.Run("wait 6");
        Assert.Equal(2, spawner.generatedItems.items.Count);

        spawner.generatedItems.items[0].GetComponent<Piranha>().TakeDamage(new DamageInfo(150, Global.code.Player.transform));
        Fixtures.Run("wait 8");

        // Only live, non-dead fish are counted. This way the check holds whether or not the killed
        // piranha is still listed.
        Assert.Equal(2, spawner.generatedItems.items.Count(t => t && !t.GetComponent<Piranha>().IsDead));
    }

    [Fact]
    public void ShotBirdFallsAsARagdollLeavesItsFlockOnceAndIsLooted()
    {
        Stage.Enter();
        var flock = new GameObject("Flock").AddComponent<FlockController>();
        // The flock counts start at 5, so leaving the flock shows as 4.
        flock.amount = flock._activeChildren = 5;
        var go = new GameObject("Gull", typeof(SphereCollider), typeof(Animation), typeof(FlockChild), typeof(Ballistics.BallisticObject));
        go.SetActive(false);
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        // The gull is placed 1.5 m in front of the ocean view camera.
        go.transform.position = cam.position + cam.forward * 1.5f;
        Stage.Impact(go);
        var wing = new GameObject("Wing", typeof(Rigidbody), typeof(BoxCollider));
        wing.transform.SetParent(go.transform, false);
        // The loot Interaction sits on a child, and its root points back to the gull.
        Stage.Child(go.transform, "Loot", typeof(Interaction)).GetComponent<Interaction>().root = go.transform;
        var bird = go.AddComponent<Bird>();
        bird.anim = go.GetComponent<Animation>();
        bird.bones = new[] { wing.transform };
        bird.buoyancy = new GameObject("Float");
        bird._spawner = flock;
        bird.PossibleLoots.Add(new PossibleItem { item = LootItem, minCount = 4, maxCount = 4 });
        go.SetActive(true);
        EngineHost.Step();
        Assert.Contains(WorldScene.code.birds.items, t => t == bird.transform);

        bird.TakeDamage(new DamageInfo(100, Global.code.Player.transform));
        // The second hit on an already dead bird must not lower the flock counts again: they read
        // 4, not 3.
        bird.TakeDamage(new DamageInfo(100, Global.code.Player.transform));

        // The wing bone turns into a falling rigidbody, which is the ragdoll.
        Assert.False(wing.GetComponent<Rigidbody>().isKinematic);
        Assert.True(wing.GetComponent<Rigidbody>().useGravity);
        Assert.True(bird.GetComponentInChildren<Interaction>().enabled);
        Assert.Equal((4, 4), (flock.amount, flock._activeChildren));
        Assert.DoesNotContain(WorldScene.code.birds.items, t => t == bird.transform);
        Fixtures.Run("wait 0.2", "hold F 0.3");
        Assert.Equal(4, Global.code.Player.playerStorage.GetItemAmountByID(Loot));
        Assert.False(bird);
    }
}

// Setup shared by the combat, creature and garrison tests: the world the user enters, and what a level places in it.
static class Stage
{
    /// <summary>
    /// Read from the networking helper on each access, not cached.
    /// </summary>
    public static NetworkRunner Runner => Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner;

    // The world as the user enters it.
    public static void Enter()
    {
        Fixtures.EnterWorld();
        // A tenth of a second of engine time follows entering the world.
        EngineHost.Run(0.1f);
    }

    /// <summary>
    /// The object is created like a prefab and parented with its local transform kept.
    /// </summary>
    public static GameObject Child(Transform parent, string name, params Type[] types)
    {
        var go = EngineHost.CreatePrefab(name, types);
        go.transform.SetParent(parent, false);
        return go;
    }

    // A hit zone: a box collider whose DamageableBodyPart forwards damage to its owner.
    public static DamageableBodyPart BodyPart(Transform owner, DamageableBodyPartType type, Vector3 local, float size = 0.6f)
    {
        var go = Child(owner, type + " zone", typeof(BoxCollider), typeof(DamageableBodyPart));
        go.transform.localPosition = local;
        go.GetComponent<BoxCollider>().size = Vector3.one * size;
        var part = go.GetComponent<DamageableBodyPart>();
        part.crashtype = type;
        part.mainObj = owner.gameObject;
        return part;
    }

    // An enemy soldier prefab as the game's would be built: loot chest, buoyancy, grip, eye, a trained aim and the shipped rifle
    // (or the weapon given).
    public static Character SoldierPrefab(float damage = 10, WeaponRaycast weapon = null)
    {
        var root = EngineHost.CreatePrefab("Soldier", typeof(NetworkObject), typeof(Animator), typeof(NavMeshAgent), typeof(NetworkTransform), typeof(Character));
        var c = root.GetComponent<Character>();
        c.lootInteraction = Child(root.transform, "Loot", typeof(Storage), typeof(Chest), typeof(Interaction));
        c.buoyancy = Child(root.transform, "Buoyancy");
        c.rGrip = Child(root.transform, "RightHand").transform;
        c.eye = Child(root.transform, "Eye").transform;
        c.eye.localPosition = new Vector3(0, 1.6f, 0);
        c.maxHealth = 100;
        c.skill = 80;
        c.damage = damage;
        c.sndBanditBattlecry = c.sndBanditHit = c.sndBanditDie = new AudioClip[0];
        // Without a weapon argument, the first WeaponRaycast under the rifle resource path is
        // used.
        c.weapon = weapon ?? Resources.LoadAll<WeaponRaycast>("Items/Weapons/Rifle")[0];
        // The single spine zone, 1 m up, also gets a rigidbody and a ballistic material, and it is
        // the only entry added to bones.
        var spine = BodyPart(root.transform, DamageableBodyPartType.Body, new Vector3(0, 1, 0)).gameObject;
        spine.AddComponent<Rigidbody>();
        Impact(spine);
        c.bones.Add(spine.transform);
        return c;
    }

    // A brute's blade (the shipped machete is the player's): its edge is a trigger that the swing switches on.
    public static WeaponRaycast Blade()
    {
        var blade = EngineHost.CreatePrefab("Blade", typeof(BoxCollider), typeof(WeaponRaycast));
        var (edge, wr) = (blade.GetComponent<BoxCollider>(), blade.GetComponent<WeaponRaycast>());
        (edge.isTrigger, edge.enabled, wr.weaponType, wr.firingSounds) = (true, false, WeaponType.Melee, new AudioClip[0]);
        // The melee collider field is set through EngineHost.SetField.
        EngineHost.SetField(wr, "meleeWeaponCollider", edge);
        return wr;
    }

    // A surface's ballistic material with a blank impact effect.
    public static Ballistics.BallisticObject Impact(GameObject go)
    {
        // Each call makes a new HitFx prefab and material. An existing BallisticObject on the
        // object is reused instead of adding a second one.
        var fx = EngineHost.CreatePrefab("HitFx", typeof(Ballistics.ImpactObject));
        var mat = ScriptableObject.CreateInstance<Ballistics.BallisticMaterial>();
        mat.impactObject = fx.GetComponent<Ballistics.ImpactObject>();
        var b = go.GetComponent<Ballistics.BallisticObject>() ?? go.AddComponent<Ballistics.BallisticObject>();
        b.ballisticMaterial = mat;
        return b;
    }
}
