using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Building: the build menu, the ghost preview, placing (which pays the recipe), picking up, demolishing, recycling.
public class BuildingTests : GameTest
{
    // The build menu's entry for a piece, on its tab.
    internal static BuildingIcon MenuEntry(BuildType tab, int buildingId)
    {
        Fixtures.Run("click UIBuilding.ChangeSpecificType " + (int)tab);
        return Object.FindObjectsOfType<BuildingIcon>().SingleOrDefault(i => i.gameObject.activeInHierarchy && i.M_BuildingPiece.BuildingID == buildingId);
    }

    // The typed line that presses the build button of a piece's entry, which shows the piece, on the open tab.
    internal static string BuildLine(int buildingId) => "click BuildingIcon:" + RM.code.AllBuildings.First(b => b.BuildingID == buildingId).name.Replace(" ", "") + ".Build";

    static string NeededPlanks() => Global.code.uiCombat.NeedMaRoot.GetChild(0).Find("Count").GetComponent<Text>().text;

    // B, the floors tab, the floor's entry: its ghost is shown.
    static void SelectFloor()
    {
        Fixtures.Run("key B");
        Assert.True(Global.code.uiBuilding.gameObject.activeSelf);
        Assert.NotNull(MenuEntry(BuildType.S_FloorAndRoof, CraftingWorld.WoodFloor));
        Fixtures.Run("click BuildingIcon.Build", "wait 0.1");
        Assert.True(Global.code.Player.MyBuildController.m_BuildingHelpers.PreviewExists());
    }

    [Fact]
    public void PlacingAFloorPaysItsPlanks()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Plank, 3);
        SelectFloor();
        Assert.Equal("3/2", NeededPlanks());

        Fixtures.Run("key Mouse0", "wait 0.1");

        var floor = Assert.Single(Global.code.PlayerBuildings, b => b.BuildingID == CraftingWorld.WoodFloor);
        Assert.Equal(PieceState.Placed, floor.State);
        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Plank));
        Assert.Equal("1/2", NeededPlanks());
    }

    // Too few planks: the ghost turns red and a click places nothing.
    [Fact]
    public void PlacementIsRefusedWithoutTheMaterials()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Plank, 1);
        SelectFloor();

        var helpers = Global.code.Player.MyBuildController.m_BuildingHelpers;
        Assert.Equal(Color.red, helpers.CurrentPreviewPiece.Renderers[0].material.color);
        Fixtures.Run("key Mouse0", "wait 0.1");

        Assert.DoesNotContain(Global.code.PlayerBuildings, b => b.BuildingID == CraftingWorld.WoodFloor);
        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Plank));
    }

    // While placing, the right button goes back to the build menu and drops the ghost.
    [Fact]
    public void RightClickReturnsToTheBuildMenu()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Plank, 2);
        SelectFloor();

        Fixtures.Run("key Mouse1", "wait 0.1");

        Assert.True(Global.code.uiBuilding.gameObject.activeSelf);
        Assert.False(Global.code.Player.MyBuildController.m_BuildingHelpers.PreviewExists());
        Assert.Null(Global.code.Player.MyBuildController.M_SelectedPiece);
    }

    // A placed floor in front, and a tool (in the bag's first slot) drawn with a right click on it.
    static BuildingPiece PlaceFloorAndDraw(Item tool)
    {
        CraftingWorld.Give(tool.ItemID, 1);
        CraftingWorld.Give(CraftingWorld.Plank, 2);
        SelectFloor();
        Fixtures.Run("key Mouse0", "wait 0.1", "key Tab", "click BagSlot0 right", "key Tab", "wait 0.1");
        Assert.Equal(tool.ItemID, Global.code.Player.weaponInHand._item.ItemID);
        return Global.code.PlayerBuildings.Single();
    }

    // Demolishing: the repair hammer drawn, the right button held on the piece, then confirmed; the piece leaves
    // the world and the lists.
    [Fact]
    public void DemolishedPieceIsRemoved()
    {
        CraftingWorld.EnterWorld();
        var floor = PlaceFloorAndDraw(RM.code.ReparingHammer);

        Fixtures.Run("hold Mouse1 0.6", "click UIConfirmation.btnConfirm", "wait 0.1");

        Assert.True(floor == null);
        Assert.Empty(Global.code.PlayerBuildings);
    }

    // Recycling: the building-storage tool drawn, the right button on the piece, confirmed: the piece comes back
    // into the bag as a building item.
    [Fact]
    public void RecycledPieceComesBackIntoTheBag()
    {
        CraftingWorld.EnterWorld();
        var floor = PlaceFloorAndDraw(RM.code.BuildingStorage);

        Fixtures.Run("hold Mouse1 0.2", "click UIConfirmation.btnConfirm", "wait 0.1");

        Assert.True(floor == null);
        var item = Assert.Single(Global.code.Player.playerStorage.Items, i => i && i.GetComponent<BuildingItem>());
        Assert.Equal(CraftingWorld.WoodFloor, item.GetComponent<BuildingItem>().BuildingID);
    }

    // F on a placed piece that is also an item (a stool) takes it back into the bag, once.
    [Fact]
    public void PlacedStoolIsPickedUpIntoTheBag()
    {
        CraftingWorld.EnterWorld();
        CraftingWorld.Give(CraftingWorld.Plank, 2);
        var stool = CraftingWorld.Build<BuildingPiece>(BuildType.O_Furniture, CraftingWorld.Stool);

        Fixtures.Run("hold F 0.3");

        Assert.True(stool == null);
        Assert.Equal(1, Global.code.Player.playerStorage.Items.Count(i => i && i.GetComponent<BuildingPiece>()?.BuildingID == CraftingWorld.Stool));
        Assert.DoesNotContain(Global.code.PlayerBuildings, b => b && b.BuildingID == CraftingWorld.Stool);
    }

    // A world saved with a log pile, then a floor with a second floor in its socket, comes back after the log pile
    // stopped being shipped: the floor's socket still holds the floor placed in it.
    [Fact]
    public void SocketKeepsItsPieceWhenAnEarlierPieceIsNoLongerShipped()
    {
        CraftingWorld.EnterWorld();
        new GameObject("Socket", typeof(Socket)).transform.SetParent(RM.code.AllBuildingDic[CraftingWorld.WoodFloor].transform, false);
        CraftingWorld.Give(CraftingWorld.Plank, 6);
        CraftingWorld.Build<BuildingPiece>(BuildType.O_Furniture, 3005);
        SelectFloor();
        Fixtures.Run("key Mouse0", "wait 0.1", "key Mouse0", "wait 0.1", "key Escape");
        Fixtures.Run(Fixtures.SaveAndQuit);

        Object.DestroyImmediate(Resources.LoadAll<BuildingPiece>("Buildings").Single(b => b.BuildingID == 3005).gameObject);
        Fixtures.Run(Fixtures.StartSavedWorld);

        var floors = Global.code.PlayerBuildings.Where(b => b.BuildingID == CraftingWorld.WoodFloor).OrderBy(b => b.PieceID).ToList();
        Assert.Equal(floors[1], Assert.Single(floors[0].Sockets.Single().m_OccupiedPieces));
    }
}
