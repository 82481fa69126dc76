/*
 * Receives Steam rich-presence join requests and turns each one into either an error notification
 * or a new invitation entry. OnEnable registers the handler only when SteamManager is initialized.
 * The handler checks initialization again and parses the connect string through
 * CommandLineArgsHelper. If parsing fails, it shows the localized version-mismatch title and
 * message. If it succeeds, it forwards the version, session name, build id and game code to the
 * invitation display.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.Localization;

public sealed class SteamCallbacksProcessor : MonoBehaviour
{
    [SerializeField]
    LocalizedString localizedStringSteamInviteVersionMissmatchErrorTitle;

    [SerializeField]
    LocalizedString localizedStringSteamInviteVersionMissmatchErrorMessage;

    /// <summary>
    /// Held in a field so the callback registration stays referenced for as long as this component
    /// lives.
    /// </summary>
    Callback<GameRichPresenceJoinRequested_t> _gameRichPresenceJoinRequested;

    void OnEnable()
    {
        // If Steam is not ready when the component is enabled, no callback is created, and nothing
        // here retries later, so join requests are not received.
        if (!SteamManager.Initialized)
            return;

        _gameRichPresenceJoinRequested =
            Callback<GameRichPresenceJoinRequested_t>.Create(OnGameRichPresenceJoinRequested);
    }

    void OnGameRichPresenceJoinRequested(GameRichPresenceJoinRequested_t param)
    {
        BrideBexLogger.Log(this, $"OnGameRichPresenceJoinRequested {param}");
        if (!SteamManager.Initialized)
        {
            BrideBexLogger.LogWarning(this, $"SteamManager is not Initialized");
            return;
        }

        Debug.Log(param);
        Debug.Log($"SteamIDFriend: {param.m_steamIDFriend}");
        Debug.Log($"Connect: {param.m_rgchConnect}");

        if (!CommandLineArgsHelper.TryGetSteamInviteUserToGameValue(
                param.m_rgchConnect,
                out var version,
                out var sessionName,
                out var buildId,
                out var gameCode
            ))
        {
            // An unset LocalizedString becomes an empty string instead of being resolved, so the
            // notification still shows with whichever text is present.
            var errorTitle = localizedStringSteamInviteVersionMissmatchErrorTitle.IsEmpty
                ? string.Empty
                : localizedStringSteamInviteVersionMissmatchErrorTitle.GetLocalizedString();

            var errorMessage = localizedStringSteamInviteVersionMissmatchErrorMessage.IsEmpty
                ? string.Empty
                : localizedStringSteamInviteVersionMissmatchErrorMessage.GetLocalizedString();

            Mainframe.code.ShowNotification(errorTitle, errorMessage, true);
            return;
        }

        BrideBexLogger.Log(this,
            $"OnGameRichPresenceJoinRequested {param.m_steamIDFriend} {sessionName} {buildId} {gameCode}");
        Mainframe.code.UISteamFriendInvitationDisplay.AddNewInvitationEntry(
            version,
            sessionName,
            buildId,
            gameCode);
    }
}
