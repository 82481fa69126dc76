using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
    static readonly string[] SaveAndQuit =
    {
        "key Escape", "click UIGameMenu.btnSaveGame", "wait 1", "click UIGameMenu.btnQuitAndSave", "click UIConfirmation.btnConfirm", "wait 2",
    };

    static readonly string[] StartSavedWorld =
    {
        "click UIMenu.ButtonNewGame", "wait 0.5", "click btnSinglePlayer", "wait 0.5", "click btnStartGame", "wait 3",
    };

    [Fact]
    public void NewUserReachesAWorldSavesQuitsAndComesBackToWhatWasSaved()
    {
        var saves = Fixtures.NewSaveFolder();
        Player.Boot(TextWriter.Null);
        Fixtures.Run(Fixtures.NewCharacter);
        Assert.Single(Directory.GetFiles(Path.Combine(saves, "Characters"), "Character.json", SearchOption.AllDirectories));

        Fixtures.Run(Fixtures.NewSinglePlayerWorld);
        Assert.Equal("World", SceneManager.GetActiveScene().name);
        Assert.NotNull(Global.code.Player.playerDummy);
        var plank = Resources.LoadAll<Item>("Items/Crafting/Wood Plank")[0];
        Global.code.Player.playerStorage.AddItem(Object.Instantiate(plank));
        FPSPlayer.code.transform.position = new Vector3(12, 3, -7);
        Player.Run(0.5f);

        Fixtures.Run(SaveAndQuit);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.Single(Directory.GetFiles(Path.Combine(saves, "Worlds"), "World.json", SearchOption.AllDirectories));
        Assert.Equal(2, Directory.GetFiles(Path.Combine(saves, "Characters"), "*.json", SearchOption.AllDirectories).Length);

        Fixtures.Run(StartSavedWorld);
        Assert.Equal("World", SceneManager.GetActiveScene().name);
        Assert.Equal(new Vector3(12, 3, -7), FPSPlayer.code.transform.position);
        Assert.Contains(Global.code.Player.playerStorage.Items, i => i && i.ItemID == plank.ItemID);
    }
}
