using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Building: the build menu, the ghost preview, placing (which pays the recipe), picking up, demolishing.
public class BuildingTests : GameTest
{
    // The build menu's entry prefab, the HUD's material row, and the holder a new building starts.
    internal static void UseBuildingScreen()
    {
        Global.code.uiBuilding.BuildingPrefab = CraftingWorld.Prefab<BuildingIcon>("BuildingPrefab").transform;
        var row = EngineHost.CreatePrefab("MaPrefab");
        new GameObject("Icon", typeof(RawImage)).transform.SetParent(row.transform, false);
        new GameObject("Count", typeof(Text)).transform.SetParent(row.transform, false);
        Global.code.uiCombat.MaPrefab = row.transform;
        // Blank art: each piece's model has a material (the preview tints it).
        foreach (var r in RM.code.AllBuildings.SelectMany(b => b.GetComponentsInChildren<Renderer>(true))) r.sharedMaterial = new Material((Shader)null);
        var holder = EngineHost.CreatePrefab("BuildingHolder", typeof(BuildingHolder), typeof(AreaNavBaker), typeof(UnityEngine.AI.NavMeshSurface));
        holder.GetComponent<AreaNavBaker>().Surface = holder.GetComponent<UnityEngine.AI.NavMeshSurface>();
        Global.code.Player.MyBuildController.BuildingHolder = holder.GetComponent<BuildingHolder>();
    }

    internal static BuildingIcon MenuEntry(BuildType tab, int buildingId)
    {
        Global.code.uiBuilding.ChangeSpecificType((int)tab);
        return Global.code.uiBuilding.LayoutRootRight.GetComponentsInChildren<BuildingIcon>()
            .Concat(Global.code.uiBuilding.LayoutRootLeft.GetComponentsInChildren<BuildingIcon>())
            .SingleOrDefault(i => i && i.M_BuildingPiece.BuildingID == buildingId);
    }

    [Fact]
    public void PlacingAFloorPaysItsPlanks()
    {
        CraftingWorld.EnterWorld();
        UseBuildingScreen();
        CraftingWorld.Give(CraftingWorld.Plank, 3);

        Player.Execute("key B");
        Assert.True(Global.code.uiBuilding.gameObject.activeSelf);
        var entry = MenuEntry(BuildType.S_FloorAndRoof, CraftingWorld.WoodFloor);
        Assert.True(entry.buttonBuild.interactable);
        entry.Build();
        Player.Run(0.1f);
        Assert.True(Global.code.Player.MyBuildController.m_BuildingHelpers.PreviewExists());
        Assert.Equal("3/2", Global.code.uiCombat.NeedMaRoot.GetChild(0).Find("Count").GetComponent<Text>().text);

        Player.Execute("key Mouse0");
        Player.Run(0.1f);

        var floor = Assert.Single(Global.code.PlayerBuildings, b => b.BuildingID == CraftingWorld.WoodFloor);
        Assert.Equal(PieceState.Placed, floor.State);
        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Plank));
        Assert.Equal("1/2", Global.code.uiCombat.NeedMaRoot.GetChild(0).Find("Count").GetComponent<Text>().text);
    }

    // Too few planks: the ghost turns red and a click places nothing.
    [Fact]
    public void PlacementIsRefusedWithoutTheMaterials()
    {
        CraftingWorld.EnterWorld();
        UseBuildingScreen();
        CraftingWorld.Give(CraftingWorld.Plank, 1);
        Player.Execute("key B");
        MenuEntry(BuildType.S_FloorAndRoof, CraftingWorld.WoodFloor).Build();
        Player.Run(0.1f);

        var helpers = Global.code.Player.MyBuildController.m_BuildingHelpers;
        Assert.Equal(Color.red, helpers.CurrentPreviewPiece.Renderers[0].material.color);
        Player.Execute("key Mouse0");
        Player.Run(0.1f);

        Assert.DoesNotContain(Global.code.PlayerBuildings, b => b.BuildingID == CraftingWorld.WoodFloor);
        Assert.Equal(1, CraftingWorld.Count(CraftingWorld.Plank));
    }

    // Demolishing (repair tool, right button held) deals 10000 damage: the piece leaves the world and the lists.
    [Fact]
    public void DemolishedPieceIsRemoved()
    {
        CraftingWorld.EnterWorld();
        var floor = CraftingWorld.Spawn<BuildingPiece>("Buildings/Crafting/WoodFloor");
        Assert.Contains(floor, Global.code.PlayerBuildings);

        floor.TakeDamage(new DamageInfo(10000, Global.code.Player.transform, true));
        Player.Run(0.1f);

        Assert.True(floor == null);
        Assert.DoesNotContain(Global.code.PlayerBuildings, b => b && b.BuildingID == CraftingWorld.WoodFloor);
    }

    // F on a placed piece that is also an item (a stool) takes it back into the bag, once.
    [Fact]
    public void PlacedStoolIsPickedUpIntoTheBag()
    {
        CraftingWorld.EnterWorld();
        var stool = CraftingWorld.Spawn<BuildingPiece>("Buildings/Crafting/Stool");

        CraftingWorld.Interact(stool);

        Assert.True(stool == null);
        Assert.Equal(1, Global.code.Player.playerStorage.Items.Count(i => i && i.GetComponent<BuildingPiece>()?.BuildingID == CraftingWorld.Stool));
        Assert.DoesNotContain(Global.code.PlayerBuildings, b => b && b.BuildingID == CraftingWorld.Stool);
    }

    // While placing, the right button goes back to the build menu and drops the ghost.
    [Fact]
    public void RightClickReturnsToTheBuildMenu()
    {
        CraftingWorld.EnterWorld();
        UseBuildingScreen();
        CraftingWorld.Give(CraftingWorld.Plank, 2);
        Player.Execute("key B");
        MenuEntry(BuildType.S_FloorAndRoof, CraftingWorld.WoodFloor).Build();
        Player.Run(0.1f);

        Player.Execute("key Mouse1");
        Player.Run(0.1f);

        Assert.True(Global.code.uiBuilding.gameObject.activeSelf);
        Assert.False(Global.code.Player.MyBuildController.m_BuildingHelpers.PreviewExists());
        Assert.Null(Global.code.Player.MyBuildController.M_SelectedPiece);
    }
}
