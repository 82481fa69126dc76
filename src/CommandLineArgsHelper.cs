/*
 * Builds and parses a space-separated invite argument that carries a Steam ID, session name,
 * region code and version. It also looks up named flags in the process command line. One method
 * produces the invite string, and its partner reads it back and rejects anything that does not
 * split into exactly five tokens. The lookup helpers re-read Environment.GetCommandLineArgs on
 * each call and take the value from the token right after a matching name.
 */
using System;

public static class CommandLineArgsHelper
{
    public const string SteamInviteUserToGameAppendArg = "-steamInviteUserToGame";

    public static bool TryGetSteamInviteUserToGameFullArg(ulong steamID, string sessionName, string regionCode, string applicationVersion, out string fullArg)
    {
        fullArg = string.Empty;
        // A null or empty session name yields false with fullArg left empty; no other value is
        // checked.
        if (string.IsNullOrEmpty(sessionName)) {
            return false;
        }
        // A session name or other value containing a space adds tokens. For example, session "My
        // Game" gives six tokens, which the parser below rejects.
        fullArg = $"{SteamInviteUserToGameAppendArg} {steamID} {sessionName} {regionCode} {applicationVersion}";
        return true;
    }

    public static bool TryGetSteamInviteUserToGameValue(string fullArg, out string steamID, out string sessionName, out string regionCode, out string applicationVersion)
    {
        steamID = string.Empty;
        sessionName = string.Empty;
        regionCode = string.Empty;
        applicationVersion = string.Empty;
        if (string.IsNullOrEmpty(fullArg)) {
            return false;
        }
        if (!fullArg.StartsWith(SteamInviteUserToGameAppendArg)) {
            return false;
        }
        string[] array = fullArg.Split(' ');
        // Five tokens means the flag plus four values; doubled spaces produce empty tokens that
        // also count toward the five.
        if (array.Length != 5) {
            return false;
        }
        steamID = array[1];
        sessionName = array[2];
        regionCode = array[3];
        applicationVersion = array[4];
        return true;
    }

    public static bool HasCommandLineArgument(string name)
    {
        string[] commandLineArgs = Environment.GetCommandLineArgs();
        foreach (string text in commandLineArgs) {
            if (text == name) {
                return true;
            }
        }
        return false;
    }

    public static bool TryGetCommandLineArgumentIndex(string name, out int argumentIndex)
    {
        string[] commandLineArgs = Environment.GetCommandLineArgs();
        for (int i = 0; i < commandLineArgs.Length; i++) {
            // A name given as the last argument has no value and is skipped, so a later repeat of
            // the name can still match.
            if (commandLineArgs[i] == name && commandLineArgs.Length > i + 1) {
                argumentIndex = i + 1;
                return true;
            }
        }
        // -1 marks "not found" and is never a valid index into the argument array.
        argumentIndex = -1;
        return false;
    }

    public static bool GetCommandLineArgument(string name, out string argument)
    {
        string[] commandLineArgs = Environment.GetCommandLineArgs();
        for (int i = 0; i < commandLineArgs.Length; i++) {
            if (commandLineArgs[i] == name && commandLineArgs.Length > i + 1) {
                argument = commandLineArgs[i + 1];
                return true;
            }
        }
        argument = null;
        return false;
    }

    public static bool GetCommandLineArgument(string name, out int argument)
    {
        string[] commandLineArgs = Environment.GetCommandLineArgs();
        for (int i = 0; i < commandLineArgs.Length; i++) {
            // A match whose next token isn't an integer is skipped, and the scan moves on to later
            // occurrences of the name.
            if (commandLineArgs[i] == name && commandLineArgs.Length > i + 1 && int.TryParse(commandLineArgs[i + 1], out var result)) {
                argument = result;
                return true;
            }
        }
        argument = 0;
        return false;
    }
}
