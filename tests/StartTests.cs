/*
 * Follows a brand-new user from character creation into a single-player world, through save and
 * quit and back into the saved world. Files in the save folder and the live scene are checked at
 * each stage. A second test uses the in-game menu to save manually, autosave and then load the
 * autosave, and uses the sky clock and the inventory to tell the two saves apart.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void NewUserReachesAWorldSavesQuitsAndComesBackToWhatWasSaved()
    {
        var saves = Fixtures.NewSaveFolder();
        Player.Boot(TextWriter.Null);
        Fixtures.Run(Fixtures.NewCharacter);
        // Exactly one Character.json must exist under Characters once a character has been
        // created.
        Assert.Single(Directory.GetFiles(Path.Combine(saves, "Characters"), "Character.json", SearchOption.AllDirectories));

        Fixtures.Run(Fixtures.NewSinglePlayerWorld);
        Assert.Equal("World", SceneManager.GetActiveScene().name);
        Assert.NotNull(Global.code.Player.playerDummy);
        Fixtures.Run(Fixtures.GiveItem("Wood Plank"));
        Fixtures.Run("hold W 1", "hold D 0.5");
        var walked = FPSPlayer.code.transform.position;
        // Holding W for 1 s and then D for 0.5 s must carry the player past z 3 and x 1, and on
        // failure the message shows the actual position.
        Assert.True(walked.z > 3 && walked.x > 1, walked.ToString());
        Assert.True(Mainframe.code.M_GlobalData.CanSleep);

        Fixtures.Run(Fixtures.SaveAndQuit);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        var world = Directory.GetFiles(Path.Combine(saves, "Worlds"), "World.json", SearchOption.AllDirectories).Single();
        Assert.True(ES3.Load<bool>("CanSleep", world));
        // After save and quit the Characters folder holds two .json files, against the single
        // Character.json found earlier.
        Assert.Equal(2, Directory.GetFiles(Path.Combine(saves, "Characters"), "*.json", SearchOption.AllDirectories).Length);

        Fixtures.Run(Fixtures.StartSavedWorld);
        Assert.Equal("World", SceneManager.GetActiveScene().name);
        // Reload has to put the player back at exactly the saved position, with no tolerance.
        Assert.Equal(walked, FPSPlayer.code.transform.position);
        Assert.Contains(Global.code.Player.playerStorage.Items, i => i && i.name.StartsWith("Wood Plank"));
    }

    [Fact]
    public void TheGameMenuLoadsTheAutoSaveBackAndNotTheManualSave()
    {
        Fixtures.EnterWorld();
        Fixtures.Run("key Escape", "click UIGameMenu.btnSaveGame", "wait 1", "key Escape", "wait 3");
        Fixtures.Run("key Escape", "click UIGameMenu.btnTriggerAutoSave", "wait 1");
        // The clock is recorded right after the autosave, and the 3 s wait that follows moves game
        // time on, so a match after loading points to the autosave rather than the earlier manual
        // save.
        var autoSaved = (EnviroSkyMgr.instance.GetCurrentHour(), EnviroSkyMgr.instance.GetCurrentMinute());
        Fixtures.Run("key Escape", "wait 3");
        // The plank is given after both saves, so loading the autosave must remove it.
        Fixtures.Run(Fixtures.GiveItem("Wood Plank"));

        Fixtures.Run("key Escape", "click UIGameMenu.btnLoadAutoSave", "wait 0.5");

        Assert.Equal(autoSaved, (EnviroSkyMgr.instance.GetCurrentHour(), EnviroSkyMgr.instance.GetCurrentMinute()));
        Assert.DoesNotContain(Global.code.Player.playerStorage.Items, i => i && i.name.StartsWith("Wood Plank"));
    }
}
