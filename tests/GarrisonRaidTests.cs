/*
 * Tests of enemy garrisons (Army), locations, factions and raids (GameLogics). Each test starts
 * from Stage.Enter and moves time on with EngineHost.Run or typed wait lines. SpawnArmy and
 * PlaceLocation put garrisons and locations at a chosen offset from the player's body, so the
 * distance to the player decides what the game's range checks see. RaidStage builds a base and a
 * raid director on a set day and hour. The garrison and raid difficulties live on the world
 * setting profile, and the tests write them before making the objects that read them.
 */
using System.Linq;
using Fusion;
using UnityEngine;
using Xunit;

// Enemy garrisons, factions and locations; raids on the player's base.
public class GarrisonRaidTests : GameTest
{
    /// <summary>
    /// The player's body in the world, which all spawn offsets and distance checks use.
    /// </summary>
    static Transform PlayerBody => Global.code.Player.playerDummy.transform;

    // A garrison at the offset from the player with the given number of spawn points.
    static Army SpawnArmy(Vector3 offset, int maxUnits, int spawnPoints, EnemyGarrisonDifficulty difficulty = EnemyGarrisonDifficulty.Mid)
    {
        // The difficulty goes on the world profile before the garrison spawns, and the tests then
        // read the strength the garrison took from it. Mid keeps the cap as set, Low turns 10 into
        // 7, High turns 3 into 4, and None gives 0.
        Mainframe.code.WorldManager.CurrentWorldSettingProfile.enemyGarrisonDifficulty = difficulty;
        var prefab = EngineHost.CreatePrefab("Garrison", typeof(NetworkObject), typeof(Army));
        var army = prefab.GetComponent<Army>();
        army.maxUnitsAmount = maxUnits;
        // The only kind of unit the garrison can raise is the stage's soldier.
        army.PossibleCharacters = new[] { Stage.SoldierPrefab().transform };
        // Each spawn point is a child of the garrison, 2 m apart along x (0, 2, 4, ...). SetParent
        // with false keeps that local offset, so the points move with the garrison.
        for (int i = 0; i < spawnPoints; i++)
        {
            var point = EngineHost.CreatePrefab("Spawn " + i, typeof(UnitSpawnPoint));
            point.transform.SetParent(prefab.transform, false);
            point.transform.localPosition = new Vector3(i * 2, 0, 0);
        }
        // The garrison is spawned through the network runner, not just instantiated.
        return Stage.Runner.Spawn(prefab, PlayerBody.position + offset).GetComponent<Army>();
    }

    [Theory]
    [InlineData(EnemyGarrisonDifficulty.None, 0)]
    [InlineData(EnemyGarrisonDifficulty.Low, 7)]
    public void GarrisonStrengthFollowsTheWorldsGarrisonDifficulty(EnemyGarrisonDifficulty difficulty, int expected)
    {
        Stage.Enter();

        // Ten units asked for: Low lowers this to 7 and None to 0, both in the cap and in the
        // current count.
        var army = SpawnArmy(new Vector3(0, 0, 500), 10, 1, difficulty);
        EngineHost.Run(0.1f);

        Assert.Equal(expected, army.maxUnitsAmount);
        Assert.Equal(expected, army.unitsAmount);
        // Spawning alone enrolls the garrison in the scene's list of army spawners.
        Assert.Contains(army, WorldScene.code.ArmySpawners);
    }

    [Fact]
    public void GarrisonFillsItsSpawnPointsWhenThePlayerApproachesAndClearsWhenTheyLeave()
    {
        Stage.Enter();
        var army = SpawnArmy(new Vector3(0, 0, 100), 3, 3);

        // Fourteen seconds covers the garrison's checks at 100 m, enough for a full fill.
        EngineHost.Run(14);

        var units = army.generatedCharacters.items.Select(t => t.GetComponent<Character>()).ToList();
        Assert.Equal(3, units.Count);
        Assert.All(units, c => Assert.Same(army, c.Army));
        // Three units on three distinct points means a fill never puts two units on one point.
        Assert.Equal(3, units.Select(c => c.unitSpawnPoint).Distinct().Count());
        // Each unit remembers its own spawn point's position as its original position.
        Assert.All(units, c => Assert.Equal(c.unitSpawnPoint.transform.position, c.originalPosition));
        Assert.Equal(3, army.Power);

        // At 300 m the player is out of the garrison's range, and within six seconds its units are
        // gone.
        army.transform.position = PlayerBody.position + new Vector3(0, 0, 300);
        EngineHost.Run(6);
        // t => t uses Unity's bool conversion, which is false for a destroyed object, so this
        // passes only when every listed unit has been destroyed.
        Assert.DoesNotContain(army.generatedCharacters.items, t => t);
    }

    // High difficulty raises the garrison to 4 units, one more than its spawn points: a fill takes each point once, and
    // the next fill brings the last unit.
    [Fact]
    public void GarrisonWithMoreUnitsThanSpawnPointsFillsUpOverItsChecks()
    {
        Stage.Enter();
        var army = SpawnArmy(new Vector3(0, 0, 100), 3, 3, EnemyGarrisonDifficulty.High);

        EngineHost.Run(14);

        // Three points and a cap of 4: the first fill takes 3, and a later check adds the fourth.
        Assert.Equal(4, army.generatedCharacters.items.Count);
        Assert.All(Object.FindObjectsOfType<Character>(), c => Assert.Same(army, c.Army));
    }

    [Fact]
    public void GarrisonUnitThatDiesLowersTheArmysStrength()
    {
        Stage.Enter();
        var army = SpawnArmy(new Vector3(0, 0, 100), 3, 3);
        EngineHost.Run(14);
        var unit = army.generatedCharacters.items[0].GetComponent<Character>();

        // A death takes the unit out of the list and lowers both the count and the power, from 3
        // to 2.
        unit.Die();

        Assert.Equal(2, army.unitsAmount);
        Assert.Equal(2, army.Power);
        Assert.DoesNotContain(army.generatedCharacters.items, t => t == unit.transform);
    }

    // A location joins its faction with its garrisons at start, and the player discovers it on walking into range.
    [Fact]
    public void LocationJoinsItsFactionAndIsDiscoveredWhenThePlayerComesNear()
    {
        Stage.Enter();
        // The faction is registered first, so the location can find it when it starts.
        var faction = AddFaction(FactionType.Marauders);
        var location = PlaceLocation("Harbor", FactionType.Marauders, new Vector3(0, 0, 300));
        var garrison = location.ArmySpawners[0];
        EngineHost.Run(0.5f);

        Assert.Same(faction, location.CurFaction);
        Assert.Contains(location, faction.Locations);
        Assert.Contains(garrison, faction.Armys);
        // At 300 m, beyond its 100 m discovery range, the location is still undiscovered.
        Assert.DoesNotContain("Harbor", Global.code.Player.DiscoveredLocations);

        // At 50 m, inside the 100 m range, discovery follows within 1.5 s.
        location.transform.position = Global.code.Player.transform.position + new Vector3(0, 0, 50);
        EngineHost.Run(1.5f);
        Assert.Contains("Harbor", Global.code.Player.DiscoveredLocations);
    }

    static Location PlaceLocation(string name, FactionType faction, Vector3 offset, int garrisons = 1)
    {
        var site = new GameObject(name);
        // The site stays inactive while its fields are set. Unity runs Awake on the added Location
        // and Army components only when the object is activated, so they start up with the name,
        // faction and garrisons already in place.
        site.SetActive(false);
        site.transform.position = PlayerBody.position + offset;
        var location = site.AddComponent<Location>();
        location.locationName = name;
        location.MyFactionType = faction;
        location.mapLocator = site.transform;
        location.discoveryRange = 100;
        for (int i = 0; i < garrisons; i++)
        {
            // Each garrison is a child at the site's origin with a cap of 4. The location lists
            // these children as its ArmySpawners.
            var army = new GameObject("Garrison " + i).AddComponent<Army>();
            army.maxUnitsAmount = 4;
            army.transform.SetParent(site.transform, false);
        }
        site.SetActive(true);
        // The location is also added to the scene's list of locations.
        WorldScene.code.locationsList.Add(location);
        return location;
    }

    static Faction AddFaction(FactionType id, bool hidden = false)
    {
        var faction = new GameObject(id.ToString()).AddComponent<Faction>();
        faction.FactionID = id;
        faction.hidden = hidden;
        WorldScene.code.Factions.Add(faction);
        return faction;
    }

    [Fact]
    public void FactionPanelListsTheVisibleFactionsWithTheirStrengthAndTerritories()
    {
        Stage.Enter();
        AddFaction(FactionType.Marauders);
        // Krakens is hidden, so the panel should show Marauders alone.
        AddFaction(FactionType.Krakens, hidden: true);
        var harbor = PlaceLocation("Harbor", FactionType.Marauders, new Vector3(0, 0, 3000));
        PlaceLocation("Mill", FactionType.Marauders, new Vector3(0, 0, -3000));
        EngineHost.Run(0.5f);
        // The power is set after the 0.5 s start-up run, so the panel's strength of 4 comes from
        // this value.
        harbor.ArmySpawners[0].Power = 4;
        var ui = Global.code.uiFaction;

        Fixtures.Run("key Tab", "click UIMain.ButtonFaction");

        var shown = ui.iconGroup.GetComponentsInChildren<FactionIcon>();
        Assert.True(ui.gameObject.activeSelf);
        var only = Assert.Single(shown);
        Assert.Equal("4", only.txtStrength.text);
        // Territories is 2, for Harbor and Mill, the two locations of Marauders.
        Assert.Equal("2", only.txtTerritories.text);
    }

    // Once a game day a location shares five new units among its garrisons, in order, up to each one's cap.
    [Fact]
    public void LocationRefillsItsGarrisonsWithFiveUnitsADay()
    {
        Stage.Enter();
        // Mid keeps each garrison's cap at the 4 that PlaceLocation sets.
        Mainframe.code.WorldManager.CurrentWorldSettingProfile.enemyGarrisonDifficulty = EnemyGarrisonDifficulty.Mid;
        var location = PlaceLocation("Harbor", FactionType.Marauders, new Vector3(0, 0, 3000), garrisons: 2);
        EngineHost.Run(0.1f);
        var armies = location.ArmySpawners;
        // Both garrisons see a player in their spawning band (what their own check would set).
        void Weaken() { foreach (var a in armies) { a.unitsAmount = 1; a.CanChangeUnitsAmount = true; } }
        Weaken();

        EngineHost.Run(6);
        // The day's five units are handed out in order: the first garrison takes 3 (1 to its cap
        // of 4) and the second takes the other 2 (1 to 3).
        Assert.Equal(new[] { 4, 3 }, armies.Select(a => a.unitsAmount));
        Weaken();
        EngineHost.Run(6);
        // The same day, a second weakening gets no refill: both stay at 1.
        Assert.Equal(new[] { 1, 1 }, armies.Select(a => a.unitsAmount));
        // Moving the sky clock on one day starts a new day's share of five, so the 4 and 3 come
        // back.
        EnviroSkyMgr.instance.SetDays(EnviroSkyMgr.instance.GetCurrentDay() + 1);
        EngineHost.Run(6);
        Assert.Equal(new[] { 4, 3 }, armies.Select(a => a.unitsAmount));
    }

    // A player's base (a floor built from the menu, or walked 100 m away from) and the raid director, on the given day
    // and hour.
    static GameLogics RaidStage(int day, int hour, bool atHome = true)
    {
        Stage.Enter();
        // Two planks pay for one wood floor, built through the build menu; it becomes the player's
        // base.
        CraftingWorld.Give(CraftingWorld.Plank, 2);
        CraftingWorld.Build<BuildingPiece>(BuildType.S_FloorAndRoof, CraftingWorld.WoodFloor);
        // Walking backwards for 30 s takes the player about 100 m from the base.
        if (!atHome) Fixtures.Run("hold S 30");
        EnviroSkyMgr.instance.SetDays(day);
        EnviroSkyMgr.instance.SetTimeOfDay(hour);
        Mainframe.code.WorldManager.CurrentWorldSettingProfile.enemyRaidDifficulty = EnemyRaidDifficulty.Mid;
        var logics = new GameObject("GameLogics").AddComponent<GameLogics>();
        // One wave of 3 soldiers that ends on day 30.
        logics.waves = new[] { new Wave(new[] { Stage.SoldierPrefab().transform }, 3) { endDay = 30 } };
        EngineHost.Run(1);
        return logics;
    }

    // Past the last wave's end day, the last wave comes again.
    [Fact]
    public void SiegeLandsRaidersOnTheGroundAwayFromPlayersHeadingForTheBase()
    {
        // Day 40 is past the wave's end day of 30, yet its 3 raiders still come.
        var logics = RaidStage(40, 20);
        var home = Global.code.PlayerBuildings[0].transform.position;

        logics.CommenceSiege();

        var raiders = logics.generatedEnemies.items.Select(t => t.GetComponent<Character>()).ToList();
        Assert.Equal(3, raiders.Count);
        // The raiders stand on the ground, at height 0.
        Assert.All(raiders, r => Assert.Equal(0, r.transform.position.y, 3));
        // None lands within 50 m of the player.
        Assert.All(raiders, r => Assert.True(Vector3.Distance(r.transform.position, PlayerBody.position) > 50));
        // Each raider's nav agent is sent to within 60 m of the base.
        Assert.All(raiders, r => Assert.True(Vector3.Distance(r.GetComponent<UnityEngine.AI.NavMeshAgent>().destination, home) < 60));
    }

    // Where no ground is found, no raiders come.
    [Fact]
    public void SiegeWithoutGroundBringsNoRaiders()
    {
        var logics = RaidStage(3, 20);
        // With the Sand object turned off, the siege finds no ground and spawns nobody.
        GameObject.Find("Sand").SetActive(false);

        logics.CommenceSiege();

        Assert.Empty(logics.generatedEnemies.items);
    }

    // The roaming countdown runs by the second from day 3; when it runs out raiders come, and it starts again.
    [Fact]
    public void RoamingAttackComesWhenItsCountdownRunsOut()
    {
        var logics = RaidStage(3, 20);
        logics.roamingAttackWaves = new[] { new Wave(new[] { Stage.SoldierPrefab().transform }, 2) { endDay = 30 } };
        // MapTime 100 puts the world past day 3, from which the roaming countdown runs.
        WorldScene.code.MapTime = 100;
        // Three seconds left, so the 4 s wait runs it out.
        logics.roamingAttackCD = 3;

        Fixtures.Run("wait 4");

        Assert.Equal(2, logics.generatedEnemies.items.Count);
        // Once the attack comes, the countdown starts again from a long value, above 1000.
        Assert.True(logics.roamingAttackCD > 1000);
    }

    // The minute check (once a real minute, an hour of game time) raids only from day 2, between 06:00 and midnight, and
    // while a player is near their base: at night a fifth of the checks raid, so one comes within 30, and none in 8 otherwise.
    [Theory]
    [InlineData(1, 20, true, false)]
    [InlineData(3, 3, true, false)]
    [InlineData(3, 20, false, false)]
    [InlineData(3, 20, true, true)]
    public void MinuteCheckRaidsOnlyByDayTimeAndPresenceAtHome(int day, int hour, bool atHome, bool raid)
    {
        var logics = RaidStage(day, hour, atHome);

        // The loop ends at the first raid. A raid case tries up to 30 checks and the others 8.
        // With a 1 in 5 chance a check, all 30 miss only about once in 800 runs (0.8^30 ≈ 0.0012).
        for (int check = 0; check < (raid ? 30 : 8) && logics.generatedEnemies.items.Count == 0; check++)
        {
            Fixtures.Run("wait 60");
            // Each minute check moves the clock an hour on, so the hour is set back to hold it at
            // the case's hour.
            EnviroSkyMgr.instance.SetTimeOfDay(hour);
        }

        // The cases are: day 1 is too early, 03:00 is before 06:00, away from home means no player
        // near the base, and day 3 at 20:00 at home raids.
        Assert.Equal(raid, logics.generatedEnemies.items.Count > 0);
        Assert.Equal(raid, logics.enemyAttacked);
    }

    [Fact]
    public void ClearingARaidRaisesThePlayersDifficultyBalancer()
    {
        var logics = RaidStage(3, 20);
        // Day 99 puts the next siege day far past the stage's day 3.
        logics.nextSiegeDay = 99;
        logics.CommenceSiege();
        var balancer = Global.code.Player.DifficultyBalancer;

        Fixtures.Run("wait 60");
        // While raiders are alive, a minute check leaves the balancer unchanged.
        Assert.Equal(balancer, Global.code.Player.DifficultyBalancer);
        // The list is copied first, since a death takes the unit out of its spawner's list, as the
        // garrison death test shows.
        foreach (var raider in logics.generatedEnemies.items.ToList())
            raider.GetComponent<Character>().Die();
        Fixtures.Run("wait 60");

        // Once every raider is dead, the next minute check raises the balancer by exactly one.
        Assert.Equal(balancer + 1, Global.code.Player.DifficultyBalancer);
        Assert.Empty(logics.generatedEnemies.items);
    }
}
