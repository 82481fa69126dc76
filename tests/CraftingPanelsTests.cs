using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The map (M) and the squad panel of the inventory.
public class CraftingPanelsTests : GameTest
{
    [Fact]
    public void MKeyOpensAndClosesTheMapWithThePlayersIcon()
    {
        Fixtures.EnterWorld();

        Fixtures.Run("key M", "wait 0.2");
        Assert.True(Global.code.UIMap.gameObject.activeSelf);
        Assert.Single(Global.code.UIMap.GetComponentsInChildren<UIMapIcon>(), icon => icon.name == "");
        Player.Execute("key M");
        Assert.False(Global.code.UIMap.gameObject.activeSelf);
    }

    // A squad needs a name: the Build button makes the player its leader, with the capacity chosen.
    [Theory]
    [InlineData("Crew", true)]
    [InlineData("", false)]
    public void SquadIsBuiltOnlyWithAName(string name, bool built)
    {
        CraftingWorld.EnterWorld();
        Player.Execute("key Tab");
        Player.Click("UIInventory.ShowSquadPenalBtn");
        // A legacy input field (the start's "type" fills only text-mesh fields): typing, then leaving the field.
        var field = CraftingWorld.Field<InputField>(Global.code.uiInventory, "SquadNameTxt");
        field.text = name;
        field.onEndEdit.Invoke(name);
        CraftingWorld.Field<Slider>(Global.code.uiInventory, "SquadCapacitySlider").value = 3;
        Player.Click("UIInventory.SquadBtn");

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

    [Fact]
    public void WishedPlankIsCraftedFromTheHud()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Log, 2);

        Fixtures.Run("key Tab", "click materials", "click CraftingIcon.AddWishlist", "key Tab");
        var shown = Shown();
        Assert.Equal("2/2", shown.NeedMaRoot.GetChild(0).GetComponent<RequiredItemIcon>().CountTxt.text);
        Assert.True(shown.buttonCraft.interactable);
        Fixtures.Run("click WishlistIcon.ButtonCraft");

        Assert.Equal(2, CraftingWorld.Count(CraftingWorld.Plank));
        Assert.Empty(Global.code.uiCombat.wishlist);
    }

    [Theory]
    [InlineData(2f, 1)]
    [InlineData(8f, 0)]
    public void WishedBeamNeedsAWorkbenchWithinFiveMetres(float distance, int beams)
    {
        CraftingWorld.EnterWorld();
        var bench = CraftingWorld.Spawn<Workstation>("Buildings/Crafting/Workbench");
        bench.transform.position = Global.code.Player.transform.position + Vector3.forward * distance;
        CraftingWorld.Give(CraftingWorld.Plank, 2);

        Global.code.uiCombat.AddWishlist(RM.code.ItemDictionary[CraftingWorld.Beam].GetComponent<Craftable>(), false);
        Fixtures.Run("wait 0.1", "click WishlistIcon.ButtonCraft");

        Assert.Equal(beams == 1, bench.IsWorking);
        Assert.Equal(1 - beams, Global.code.uiCombat.wishlist.Count);
    }
}
