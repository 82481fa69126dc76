using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The way into the game for the tests: the start program, driven by typed lines as a user drives it.
public static class Fixtures
{
    public static readonly string[] NewCharacter =
    {
        "click btnContinue", "wait 0.5", "click UIMenu.ButtonNewGame", "click btnNewCharacter",
        "type UICharacterCreation.characterNameField Ava", "click btnFemale", "click btnDone", "wait 0.5",
    };

    public static readonly string[] NewSinglePlayerWorld =
    {
        "click btnSinglePlayer", "wait 0.5", "click btnNewWorld", "type UIWorldCreation.inputFieldWorldName Isle",
        "click UIWorldCreation.btnConfirm", "wait 0.5", "click btnStartGame", "wait 3",
    };

    public static readonly string[] SaveAndQuit =
    {
        "key Escape", "click UIGameMenu.btnSaveGame", "wait 1", "click UIGameMenu.btnQuitAndSave", "click UIConfirmation.btnConfirm", "wait 2",
    };

    public static readonly string[] StartSavedWorld =
    {
        "click UIMenu.ButtonNewGame", "wait 0.5", "click btnSinglePlayer", "wait 0.5", "click btnStartGame", "wait 3",
    };

    // A fresh save folder for each test, so no test sees another's files.
    public static string NewSaveFolder()
    {
        var path = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", path);
        return path;
    }

    public static void Run(params string[] lines)
    {
        foreach (var line in lines)
        {
            Player.Execute(line);
        }
    }

    // What a user types to get a shipped item (its file name under Resources/Items) in the bag: the cheat panel (F9)
    // lists the shipped items in the order of their files.
    public static string[] GiveItem(string name)
    {
        return new[] { "key F9", $"click UICheat.AddCustomItem {Array.FindIndex(Resources.LoadAll<Item>("Items"), i => i.name == name)}", "key Escape" };
    }

    // Launch, create a character and a world, and start it in single player.
    public static void EnterWorld(TextWriter output = null)
    {
        NewSaveFolder();
        Player.Boot(output ?? TextWriter.Null);
        Run(NewCharacter);
        Run(NewSinglePlayerWorld);
    }
}

// A test of the game fails when the game logged an exception (Debug.LogException) that the test does not expect.
public abstract class GameTest : IDisposable
{
    readonly List<string> logged = new();
    readonly List<string> expected = new();

    protected GameTest()
    {
        EngineHost.Logged += Record;
    }

    void Record(string line)
    {
        if (line.StartsWith("Exception:"))
        {
            logged.Add(line);
        }
    }

    // The test expects an exception whose line holds this text.
    protected void ExpectException(string text) => expected.Add(text);

    public void Dispose()
    {
        EngineHost.Logged -= Record;
        var unexpected = logged.Where(line => !expected.Any(line.Contains)).Distinct().ToList();
        Assert.True(unexpected.Count == 0, "The game logged:\n" + string.Join("\n", unexpected));
    }
}
