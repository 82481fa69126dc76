using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Shared set-up for the crafting and building jobs: the world, the player's materials, and the list-entry
// prefabs the screens instantiate (the scene's prefabs, built here as the editor would hold them).
static class CraftingWorld
{
    public const int Log = 2001, Plank = 2002, Beam = 2003;
    public const int WoodFloor = 3001, Workbench = 3002, ResearchTable = 3003, StorageChest = 3004, Stool = 3006;

    public static StringWriter EnterWorld()
    {
        var log = new StringWriter();
        Fixtures.EnterWorld(log);
        EngineHost.SetField(RM.code, "NeedMaPrefab", RequirementRow("NeedMaPrefab"));
        // The "+n item" line the HUD shows for what goes into the bag.
        var hint = Prefab<RollHintEffect>("rollHintTextPrefab");
        new GameObject("Count", typeof(Text)).transform.SetParent(hint.transform, false);
        new GameObject("Icon", typeof(RawImage)).transform.SetParent(hint.transform, false);
        new GameObject("Name", typeof(Text)).transform.SetParent(hint.transform, false);
        Global.code.uiCombat.rollHintTextPrefab = hint.transform;
        Player.Run(0.1f);
        return log;
    }

    // A requirement row: icon, count text as first child (CraftingIcon) and in RequiredItemIcon.CountTxt.
    public static Transform RequirementRow(string name)
    {
        var row = EngineHost.CreatePrefab(name, typeof(RawImage), typeof(RequiredItemIcon));
        var count = new GameObject("Count", typeof(Text));
        count.transform.SetParent(row.transform, false);
        var icon = new GameObject("Icon", typeof(RawImage));
        icon.transform.SetParent(row.transform, false);
        var req = row.GetComponent<RequiredItemIcon>();
        req.CountTxt = count.GetComponent<Text>();
        req.Icon = row.GetComponent<RawImage>();
        return row.transform;
    }

    public static T Prefab<T>(string name, params Type[] more) where T : Component
    {
        var go = EngineHost.CreatePrefab(name, new[] { typeof(T) }.Concat(more).ToArray());
        return Placeholders.Fill(go.GetComponent<T>(), 2);
    }

    public static void Give(int itemId, int amount)
    {
        var item = Utility.Instantiate(RM.code.ItemDictionary[itemId]);
        item.Amount = amount;
        Global.code.Player.playerStorage.AddItem(item);
    }

    // A station (or other networked piece) standing in front of the player, as the server spawns it.
    public static T Spawn<T>(string path) where T : Component
    {
        var prefab = Resources.LoadAll<Fusion.NetworkObject>(path)[0];
        var runner = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner;
        return runner.Spawn(prefab, Global.code.Player.transform.position + Vector3.forward * 2).GetComponent<T>();
    }

    // F on the focused object.
    public static void Interact(Component target)
    {
        Global.code.Player.FocusedInteraction = target.GetComponent<Interaction>();
        Global.code.Player.GetInteractionResult();
        Player.Run(0.1f);
    }

    // The station screen's list entry, with its craft/research button and requirement rows.
    public static void UseWorkstationScreen()
    {
        var seed = Prefab<WorkstationCraftButton>("Seed");
        new GameObject("Craft").transform.SetParent(seed.StudyBtn.transform, false);
        new GameObject("Research").transform.SetParent(seed.StudyBtn.transform, false);
        seed.NeedMaPrefab = RequirementRow("NeedMaPrefab");
        Global.code.uiWorkstation.Seed = seed.transform;
        Global.code.uiWorkstation.EmptySeed = EngineHost.CreatePrefab("EmptySeed").transform;
        Global.code.uiWorkstation.LevelUpMaterialSeed = RequirementRow("LevelUpMaterialSeed");
        Global.code.uiWorkstation.LevelUpMaterialBGSeed = EngineHost.CreatePrefab("LevelUpMaterialBGSeed").transform;
    }

    public static List<WorkstationCraftButton> Entries(Transform root) =>
        root.GetComponentsInChildren<WorkstationCraftButton>().Where(b => b).ToList();

    public static int Count(int itemId) => Global.code.Player.GetItemAmountByID(itemId);

    public static void SetField(object target, string name, object value) => EngineHost.SetField(target, name, value);

    public static T Field<T>(object target, string name)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new MissingFieldException(name);
    }
}

public class CraftingTests : GameTest
{
    // The inventory's craft list as the user sees it on the materials tab.
    static List<CraftingIcon> OpenCraftList()
    {
        EngineHost.SetField(Global.code.uiInventory, "craftingIconPrefab", CraftingWorld.Prefab<CraftingIcon>("craftingIconPrefab").transform);
        Player.Execute("key Tab");
        Global.code.uiInventory.ButtonChangeCraftingCategory("materials");
        Player.Run(0.1f);
        var group = CraftingWorld.Field<Transform>(Global.code.uiInventory, "craftingIconGroup");
        return group.GetComponentsInChildren<CraftingIcon>().ToList();
    }

    [Fact]
    public void HandCraftTurnsLogsIntoPlanks()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Log, 5);
        Item crafted = null;
        CraftingWorld.Field<CraftItemEventChannel>(Global.code.uiInventory, "craftItemEventChannel").OnCraftItem += i => crafted = i;

        var plank = OpenCraftList().Single(i => i.item.name == "Wood Plank");
        Assert.Equal("5/2", plank.requirementIconGroup.GetChild(0).GetChild(0).GetComponent<Text>().text);
        plank.Craft();

        Assert.Equal(3, CraftingWorld.Count(CraftingWorld.Log));
        Assert.Equal(2, CraftingWorld.Count(CraftingWorld.Plank));
        Assert.Equal(CraftingWorld.Plank, crafted.ItemID);
    }

    // The hand list holds only recipes made by hand: the workbench's beam and the buildings stay off it.
    [Fact]
    public void HandCraftListLeavesOutStationRecipesAndBuildings()
    {
        CraftingWorld.EnterWorld();
        var listed = OpenCraftList().Select(i => i.item.name).ToList();
        Assert.Contains("Wood Plank", listed);
        Assert.DoesNotContain("Beam", listed);
        Assert.DoesNotContain("Workbench", listed);
    }

    [Fact]
    public void HandCraftWithTooFewLogsMakesNothing()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Log, 1);
        var plank = OpenCraftList().Single(i => i.item.name == "Wood Plank");
        Assert.Equal(Color.red, plank.requirementIconGroup.GetChild(0).GetChild(0).GetComponent<Text>().color);

        plank.Craft();

        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Log));
        Assert.Equal(0, CraftingWorld.Count(CraftingWorld.Plank));
    }
}

public class CraftingWorkstationTests
{
    static Workstation EnterWithWorkbench()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.UseWorkstationScreen();
        return CraftingWorld.Spawn<Workstation>("Buildings/Crafting/Workbench");
    }

    static WorkstationCraftButton BeamEntry() =>
        Assert.Single(CraftingWorld.Entries(Global.code.uiWorkstation.CraftSeedRoot), b => b.M_Craftable.GetComponent<Item>().ItemID == CraftingWorld.Beam);

    [Fact]
    public void WorkbenchCraftsABeamFromPlanks()
    {
        var bench = EnterWithWorkbench();
        CraftingWorld.Give(CraftingWorld.Plank, 5);

        CraftingWorld.Interact(bench);
        Assert.True(Global.code.uiWorkstation.gameObject.activeSelf);
        BeamEntry().StudyBtn.onClick.Invoke();

        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Beam));
        Assert.Equal(3, CraftingWorld.Count(CraftingWorld.Plank));
    }

    [Fact]
    public void TimedRecipeIsTakenWithFOnceItsTimeHasRun()
    {
        var bench = EnterWithWorkbench();
        RM.code.ItemDictionary[CraftingWorld.Beam].GetComponent<Craftable>().NeedTime = 3;
        CraftingWorld.Give(CraftingWorld.Plank, 2);

        CraftingWorld.Interact(bench);
        BeamEntry().StudyBtn.onClick.Invoke();
        Assert.True(bench.IsWorking);
        Assert.False(Global.code.uiWorkstation.gameObject.activeSelf);
        Assert.Equal(0, CraftingWorld.Count(CraftingWorld.Plank));
        Assert.Equal(0, CraftingWorld.Count(CraftingWorld.Beam));

        Player.Run(3.5f);
        Assert.True(bench.IsFinished);
        CraftingWorld.Interact(bench);

        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Beam));
        Assert.False(bench.IsFinished);
    }

    // One user at a time: while the screen is held, F is refused; closing it frees the station.
    [Fact]
    public void WorkbenchServesOneUserAtATime()
    {
        var bench = EnterWithWorkbench();
        CraftingWorld.Interact(bench);
        Global.code.uiWorkstation.gameObject.SetActive(false);

        CraftingWorld.Interact(bench);
        Assert.False(Global.code.uiWorkstation.gameObject.activeSelf);

        Global.code.uiWorkstation.Close(false);
        CraftingWorld.Interact(bench);
        Assert.True(Global.code.uiWorkstation.gameObject.activeSelf);
    }
}

public class CraftingResearchTests : GameTest
{
    static Workstation EnterWithResearchTable()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.UseWorkstationScreen();
        return CraftingWorld.Spawn<Workstation>("Buildings/Crafting/ResearchTable");
    }

    [Fact]
    public void ResearchUnlocksTheWorkbench()
    {
        var table = EnterWithResearchTable();
        CraftingWorld.Give(CraftingWorld.Log, 3);
        var workbench = RM.code.AllBuildingDic[CraftingWorld.Workbench].M_Craftable;
        Assert.False(workbench.IsAvailable());

        CraftingWorld.Interact(table);
        var entry = Assert.Single(CraftingWorld.Entries(Global.code.uiWorkstation.ResearchSeedRoot), e => e.M_Craftable == workbench.transform);
        entry.StudyBtn.onClick.Invoke();
        Player.Run(0.1f);

        Assert.True(workbench.IsAvailable());
        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Log));
        Assert.Contains(CraftingWorld.Workbench, Global.code.Player.UnlockedItems);
        Assert.DoesNotContain(CraftingWorld.Entries(Global.code.uiWorkstation.ResearchSeedRoot), e => e.M_Craftable == workbench.transform);
        BuildingTests.UseBuildingScreen();
        Player.Execute("key B");
        Assert.NotNull(BuildingTests.MenuEntry(BuildType.O_Workstation, CraftingWorld.Workbench));
    }

    // A level tab shows its cost (level 2: 4 logs, level 3: 6); only the next level can be bought, and only with the cost.
    [Theory]
    [InlineData(2, 5, 2)]
    [InlineData(2, 3, 1)]
    [InlineData(3, 20, 1)]
    public void LevelUpNeedsTheCostOfTheNextLevel(int tab, int logs, int levelAfter)
    {
        var table = EnterWithResearchTable();
        CraftingWorld.Give(CraftingWorld.Log, logs);
        CraftingWorld.Interact(table);

        Global.code.uiWorkstation.ChangeShowList(tab);
        Player.Click("UIWorkstation.LevelUpBtn");

        Assert.Equal(levelAfter, table.Level);
        Assert.Equal(levelAfter, Mainframe.code.M_GlobalData.ResearchLevel);
        Assert.Equal(levelAfter == 2 ? logs - 4 : logs, CraftingWorld.Count(CraftingWorld.Log));
    }
}
