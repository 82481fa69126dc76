using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Shared steps for the crafting and building jobs: the world, the player's materials, and what stands in front of him.
static class CraftingWorld
{
    public const int Log = 2001, Plank = 2002, Beam = 2003;
    public const int WoodFloor = 3001, Workbench = 3002, ResearchTable = 3003, StorageChest = 3004, Stool = 3006;

    public static StringWriter EnterWorld()
    {
        var log = new StringWriter();
        Fixtures.EnterWorld(log);
        Player.Run(0.1f);
        return log;
    }

    // One unit a click of the cheat panel.
    public static void Give(int itemId, int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            Fixtures.Run(Fixtures.GiveItem(RM.code.ItemDictionary[itemId].name));
        }
        Fixtures.Run("wait 0.1");
    }

    // B, the piece's entry on its tab, Mouse0 places it 4 m ahead; a few steps bring it in reach.
    public static T Build<T>(BuildType tab, int buildingId) where T : Component
    {
        Fixtures.Run("key B", "click UIBuilding.ChangeSpecificType " + (int)tab, BuildingTests.BuildLine(buildingId));
        Fixtures.Run("wait 0.1", "key Mouse0", "key Escape", "hold W 0.6", "wait 5");
        return Global.code.PlayerBuildings.Last(b => b.BuildingID == buildingId).GetComponent<T>();
    }

    // A networked object standing in front of the player, as a level scene or the server places it; once the player
    // has looked around (every 5 s), it is in reach.
    public static T Spawn<T>(string path) where T : Component
    {
        var prefab = Resources.LoadAll<Fusion.NetworkObject>(path)[0];
        var runner = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner;
        var spawned = runner.Spawn(prefab, Global.code.Player.transform.position + Vector3.forward * 2).GetComponent<T>();
        Player.Run(5f);
        return spawned;
    }

    public static List<WorkstationCraftButton> Entries(Transform root) =>
        root.GetComponentsInChildren<WorkstationCraftButton>().Where(b => b).ToList();

    public static int Count(int itemId) => Global.code.Player.GetItemAmountByID(itemId);

    public static T Field<T>(object target, string name)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new System.MissingFieldException(name);
    }
}

public class CraftingTests : GameTest
{
    // Tab, then the materials tab of the inventory's craft list.
    static List<CraftingIcon> OpenCraftList()
    {
        Fixtures.Run("key Tab", "click materials");
        return Object.FindObjectsOfType<CraftingIcon>().Where(i => i.gameObject.activeInHierarchy).ToList();
    }

    static Text Needed(CraftingIcon icon) => icon.requirementIconGroup.GetChild(0).GetChild(0).GetComponent<Text>();

    [Fact]
    public void HandCraftTurnsLogsIntoPlanks()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Log, 5);

        var plank = Assert.Single(OpenCraftList());
        Assert.Equal("Wood Plank", plank.item.name);
        Assert.Equal("5/2", Needed(plank).text);
        Fixtures.Run("click CraftingIcon.Craft");

        Assert.Equal(3, CraftingWorld.Count(CraftingWorld.Log));
        Assert.Equal(2, CraftingWorld.Count(CraftingWorld.Plank));
    }

    [Fact]
    public void HandCraftWithTooFewLogsMakesNothing()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Log, 1);
        Assert.Equal(Color.red, Needed(Assert.Single(OpenCraftList())).color);

        Fixtures.Run("click CraftingIcon.Craft");

        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Log));
        Assert.Equal(0, CraftingWorld.Count(CraftingWorld.Plank));
    }
}

public class CraftingWorkstationTests : GameTest
{
    static Workstation EnterWithWorkbench()
    {
        // The research table, the workbench studied at it, past the table, the workbench: 2 + 2 + 3 logs.
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Log, 7);
        CraftingWorld.Build<Workstation>(BuildType.O_Workstation, CraftingWorld.ResearchTable);
        Fixtures.Run("hold F 0.3", "click WorkstationCraftButton.StudyBtn", "key Escape", "hold W 1.5");
        return CraftingWorld.Build<Workstation>(BuildType.O_Workstation, CraftingWorld.Workbench);
    }

    // The beam takes its craft time: the planks are paid when it is queued, F while the bench works opens nothing,
    // and once the time has run F takes the beam.
    [Fact]
    public void WorkbenchQueuesABeamThatFTakesOnceItsTimeHasRun()
    {
        var bench = EnterWithWorkbench();
        CraftingWorld.Give(CraftingWorld.Plank, 5);

        Fixtures.Run("hold F 0.3");
        Assert.True(Global.code.uiWorkstation.gameObject.activeSelf);
        Assert.Equal(CraftingWorld.Beam, Assert.Single(CraftingWorld.Entries(Global.code.uiWorkstation.CraftSeedRoot)).M_Craftable.GetComponent<Item>().ItemID);
        Fixtures.Run("click WorkstationCraftButton.StudyBtn");
        Assert.True(bench.IsWorking);
        Assert.False(Global.code.uiWorkstation.gameObject.activeSelf);
        Assert.Equal(3, CraftingWorld.Count(CraftingWorld.Plank));

        Fixtures.Run("hold F 0.3");
        Assert.False(Global.code.uiWorkstation.gameObject.activeSelf);
        Assert.Equal(0, CraftingWorld.Count(CraftingWorld.Beam));

        Fixtures.Run("wait 5");
        Assert.True(bench.IsFinished);
        Fixtures.Run("hold F 0.3");

        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Beam));
        Assert.False(bench.IsFinished);
    }

    // One user at a time: while another player holds the screen, F is refused; Escape closes it and frees the station.
    [Fact]
    public void WorkbenchServesOneUserAtATime()
    {
        var bench = EnterWithWorkbench();
        bench.ControllingUI = true;
        Fixtures.Run("hold F 0.3");
        Assert.False(Global.code.uiWorkstation.gameObject.activeSelf);

        bench.ControllingUI = false;
        Fixtures.Run("hold F 0.3");
        Assert.True(bench.ControllingUI);
        Fixtures.Run("key Escape");
        Assert.False(Global.code.uiWorkstation.gameObject.activeSelf);
        Assert.False(bench.ControllingUI);
    }
}

public class CraftingResearchTests : GameTest
{
    static Workstation EnterWithResearchTable()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Log, 2);
        return CraftingWorld.Build<Workstation>(BuildType.O_Workstation, CraftingWorld.ResearchTable);
    }

    [Fact]
    public void ResearchUnlocksTheWorkbench()
    {
        EnterWithResearchTable();
        CraftingWorld.Give(CraftingWorld.Log, 3);
        var workbench = RM.code.AllBuildingDic[CraftingWorld.Workbench].M_Craftable;
        Assert.False(workbench.IsAvailable());

        Fixtures.Run("hold F 0.3");
        var entry = Assert.Single(CraftingWorld.Entries(Global.code.uiWorkstation.ResearchSeedRoot));
        Assert.Equal(workbench.transform, entry.M_Craftable);
        Fixtures.Run("click WorkstationCraftButton.StudyBtn", "wait 0.1");

        Assert.True(workbench.IsAvailable());
        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Log));
        Assert.Empty(CraftingWorld.Entries(Global.code.uiWorkstation.ResearchSeedRoot));
        Fixtures.Run("key Escape", "key B");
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

        Fixtures.Run("hold F 0.3", "click UIWorkstation.ChangeShowList " + tab, "click UIWorkstation.LevelUpBtn");

        Assert.Equal(levelAfter, table.Level);
        Assert.Equal(levelAfter, Mainframe.code.M_GlobalData.ResearchLevel);
        Assert.Equal(levelAfter == 2 ? logs - 4 : logs, CraftingWorld.Count(CraftingWorld.Log));
    }
}
