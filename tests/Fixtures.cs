using System;
using System.IO;
using UnityEngine;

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

    // Launch, create a character and a world, and start it in single player.
    public static void EnterWorld(TextWriter output = null)
    {
        NewSaveFolder();
        Player.Boot(output ?? TextWriter.Null);
        Run(NewCharacter);
        Run(NewSinglePlayerWorld);
    }
}
