/*
 * Turns a Steam persona state into display text. It looks up the state's string-table key, then
 * fetches that key from the "SteamPersonaState" table in the locale selected at call time.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public static class SteamFriendHelper
{
    const string
        SteamPersonaStateLocalizationStringTableName = "SteamPersonaState";

    /// <summary>
    /// Lists each state including the Max value. Any state missing from this map is logged as an
    /// error, and the method returns an empty string.
    /// </summary>
    public static readonly Dictionary<EPersonaState, string> SteamPersonaStateAndStringTableKey = new()
    {
        { EPersonaState.k_EPersonaStateOffline, "Offline" },
        { EPersonaState.k_EPersonaStateOnline, "Online" },
        { EPersonaState.k_EPersonaStateBusy, "Busy" },
        { EPersonaState.k_EPersonaStateAway, "Away" },
        { EPersonaState.k_EPersonaStateSnooze, "Snooze" },
        { EPersonaState.k_EPersonaStateLookingToTrade, "LookingToTrade" },
        { EPersonaState.k_EPersonaStateLookingToPlay, "LookingToPlay" },
        { EPersonaState.k_EPersonaStateInvisible, "Invisible" },
        { EPersonaState.k_EPersonaStateMax, "Max" }
    };

    public static string GetPersonaStateLocalizedString(EPersonaState friendPersonaState)
    {
        if (!SteamPersonaStateAndStringTableKey.TryGetValue(friendPersonaState, out var personaStateStringTableKey))
        {
            Debug.LogError(
                $"PersonaState {friendPersonaState} not found in PersonaStateAndStringTableKey");
            return string.Empty;
        }

        var locale = LocalizationSettings.SelectedLocale;
        // A synchronous lookup, so the returned text is fixed to the locale selected now and does
        // not update if the locale changes later.
        var localizedString = LocalizationSettings.StringDatabase.GetLocalizedString(
            SteamPersonaStateLocalizationStringTableName, personaStateStringTableKey,
            locale);
        return localizedString;
    }
}
