using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The map (M), the view at night, and the squad panel of the inventory.
public class CraftingPanelsTests : GameTest
{
    static Vector2 PlayersIcon() => Global.code.UIMap.GetComponentsInChildren<UIMapIcon>().Single(icon => icon.name == "").GetComponent<RectTransform>().anchoredPosition;

    // The player's icon stands where the player does, a map unit for every two metres.
    [Fact]
    public void MKeyOpensAndClosesTheMapWithThePlayersIconWhereThePlayerIs()
    {
        Fixtures.EnterWorld();

        Fixtures.Run("key M", "wait 0.2");
        Assert.True(Global.code.UIMap.gameObject.activeSelf);
        var (icon, at) = (PlayersIcon(), Global.code.Player.transform.position);
        Fixtures.Run("key M", "mouse 90 0", "hold W 2", "key M", "wait 0.2");

        var walked = Global.code.Player.transform.position - at;
        Assert.True(walked.x > 5);
        Assert.Equal(walked.x / 2, PlayersIcon().x - icon.x, 3);
        Assert.Equal(walked.z / 2, PlayersIcon().y - icon.y, 3);
        Player.Execute("key M");
        Assert.False(Global.code.UIMap.gameObject.activeSelf);
    }

    // At night (the cold shakes the view) the player still focuses the station in front of them and uses it; the clock
    // starts at 21:00, as a saved world's would.
    [Fact]
    public void AtNightFOnTheStationInFrontOpensIt()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Log, 2);
        CraftingWorld.Build<Workstation>(BuildType.O_Workstation, CraftingWorld.ResearchTable);
        EnviroSkyMgr.instance.SetTimeOfDay(21);

        Fixtures.Run("wait 60", "hold F 0.3");

        Assert.Equal(22, EnviroSkyMgr.instance.GetCurrentHour());
        Assert.True(Global.code.uiWorkstation.gameObject.activeSelf);
    }

    // A squad needs a name: the Build button makes the player its leader, with the capacity chosen.
    [Theory]
    [InlineData("Crew", true)]
    [InlineData("", false)]
    public void SquadIsBuiltOnlyWithAName(string name, bool built)
    {
        CraftingWorld.EnterWorld();
        Fixtures.Run("key Tab", "click UIInventory.ShowSquadPenalBtn", "type UIInventory.SquadNameTxt " + name,
            "set UIInventory.SquadCapacitySlider 3", "click UIInventory.SquadBtn");

        var data = Mainframe.code.M_GlobalData;
        Assert.Equal(built, data.IsSqaudLeader);
        if (built)
        {
            Assert.Equal("Crew", data.SquadName);
            Assert.Equal(3, data.SquadCapcity);
            Assert.Contains("Ava", data.MembersName);
            Assert.Equal("Ava", Global.code.uiCombat.MemberRoot.GetComponentInChildren<Text>().text);
        }
    }
}

// The HUD wishlist: a recipe added from a list shows with have/need counts; its button crafts it (at a
// matching station within 5 m for station recipes), and a made wish leaves the list.
public class CraftingWishlistTests : GameTest
{
    static WishlistIcon Shown() => Global.code.uiCombat.wishlistGroup.GetComponentsInChildren<WishlistIcon>().Single(i => i);

    // Without the materials the button is off and makes nothing.
    [Theory]
    [InlineData(2, 2)]
    [InlineData(1, 0)]
    public void WishedPlankIsCraftedFromTheHud(int logs, int planks)
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Log, logs);

        Fixtures.Run("key Tab", "click materials", "click CraftingIcon.AddWishlist", "key Tab");
        Assert.Equal(logs + "/2", Shown().NeedMaRoot.GetChild(0).GetComponent<RequiredItemIcon>().CountTxt.text);
        Fixtures.Run("click buttonCraft");

        Assert.Equal(planks, CraftingWorld.Count(CraftingWorld.Plank));
        Assert.Equal(logs - planks, CraftingWorld.Count(CraftingWorld.Log));
        Assert.Equal(1 - planks / 2, Global.code.uiCombat.wishlist.Count);
    }

    // The beam is pinned from the workbench's list (research set free in the game menu), then made from the HUD where
    // the player stands.
    [Theory]
    [InlineData("wait 0", 1)]
    [InlineData("hold S 1.5", 0)]
    public void WishedBeamNeedsAWorkbenchWithinFiveMetres(string step, int beams)
    {
        CraftingWorld.EnterWorld();
        Fixtures.Run("key Escape", "click UIGameMenu.CheatFreeResearch");
        CraftingWorld.Give(CraftingWorld.Log, 3);
        var bench = CraftingWorld.Build<Workstation>(BuildType.O_Workstation, CraftingWorld.Workbench);
        CraftingWorld.Give(CraftingWorld.Plank, 2);

        Fixtures.Run("hold F 0.3", "click WorkstationCraftButton.AddWishlist", "key Escape", step, "click buttonCraft");

        Assert.Equal(beams == 1, bench.IsWorking);
        Assert.Equal(1 - beams, Global.code.uiCombat.wishlist.Count);
    }
}
