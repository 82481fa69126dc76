/*
 * Shows incoming Steam friend invitations as entries that can each be accepted or rejected. The
 * display parses the sender's Steam ID, looks up their persona name and creates an entry holding
 * the session name, region and sender's app version. Init writes both versions into the variables
 * of the mismatch message. Accept shows a notification and stops if the versions differ, character
 * selection is not open or no character is chosen. Otherwise it closes selection, shows the
 * loading screen, waits a frame and joins the session.
 */
using Cysharp.Threading.Tasks;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

public sealed class SteamFriendInvitationEntry : MonoBehaviour
{
    private string _sessionNameToJoin;
    private string _regionCode;
    private string _friendApplicationVersion;
    
    [SerializeField] private TextMeshProUGUI tmpUserName;
    [SerializeField] private Button btnReject;
    [SerializeField] private Button btnAccept;
    /// <summary>
    /// Names of the local variables expected in the mismatch message; they must exist there as
    /// StringVariable entries to receive values.
    /// </summary>
    private const string KEY_FRIEND_VERSION = "friendVersion";
    private const string KEY_YOUR_VERSION = "yourVersion";
    
    [Header("Localized String")]
    [SerializeField]
    private LocalizedString localizedStringError;
    [SerializeField]
    private LocalizedString localizedStringHintEnterUICharacterSelection;
    [SerializeField]
    private LocalizedString localizedStringHintSelectCharacter;
    [SerializeField]
    private LocalizedString localizedStringSteamInviteVersionMismatchErrorTitle;
    [SerializeField]
    private LocalizedString localizedStringSteamInviteVersionMismatchErrorMessage;

    private UINotification _uiNotification;

    private void Awake()
    {
        btnReject.onClick.AddListener(Reject);
        btnAccept.onClick.AddListener(Accept);
    }

    public void Init(string steamFriendName, string sessionNameToJoin, string regionCode, string friendApplicationVersion)
    {
        tmpUserName.text = steamFriendName;
        _sessionNameToJoin = sessionNameToJoin;
        _regionCode = regionCode;
        _friendApplicationVersion = friendApplicationVersion;
        // Setting the StringVariable means a later GetLocalizedString substitutes the version. A
        // missing key only logs an error, and a variable of another type is left unchanged.
        if (localizedStringSteamInviteVersionMismatchErrorMessage.TryGetValue(KEY_FRIEND_VERSION, out var friendVersion))
        {
            if (friendVersion is StringVariable stringVariable)
            {
                stringVariable.Value = _friendApplicationVersion;
            }
        }
        else
        {
            this.LogError($"Cannot find key {KEY_FRIEND_VERSION} in {nameof(localizedStringSteamInviteVersionMismatchErrorMessage)}");
        }
        if (localizedStringSteamInviteVersionMismatchErrorMessage.TryGetValue(KEY_YOUR_VERSION, out var yourVersion))
        {
            if (yourVersion is StringVariable stringVariable)
            {
                stringVariable.Value = UnityEngine.Application.version;
            }
        }
        else
        {
            this.LogError($"Cannot find key {KEY_YOUR_VERSION} in {nameof(localizedStringSteamInviteVersionMismatchErrorMessage)}");
        }
    }

    private async void Accept()
    {
        // Further clicks do nothing while this entry's notification exists; once the popup is
        // destroyed the check is false again, so Accept can be retried.
        if (_uiNotification)
        {
            return;
        }
        
        // 如果加入者和游戏者的版本并不一致 就不允许加入
        if (_friendApplicationVersion != UnityEngine.Application.version)
        {
            // An unset localized string yields empty text instead of a lookup.
            var title = localizedStringSteamInviteVersionMismatchErrorTitle.IsEmpty
                ? string.Empty
                : localizedStringSteamInviteVersionMismatchErrorTitle.GetLocalizedString();
            var message = localizedStringSteamInviteVersionMismatchErrorMessage.IsEmpty
                ? string.Empty
                : localizedStringSteamInviteVersionMismatchErrorMessage.GetLocalizedString();
            _uiNotification = Mainframe.code.ShowNotification(title, message);
            return;
        }

        // The invitation can only be accepted while the character selection screen is open.
        if (!Mainframe.code.uiCharacterSelection.gameObject.activeSelf)
        {
            var titleError = localizedStringError.IsEmpty
                ? string.Empty
                : localizedStringError.GetLocalizedString();
            var messageHintEnterUICharacterSelection = localizedStringHintEnterUICharacterSelection.IsEmpty
                ? string.Empty
                : localizedStringHintEnterUICharacterSelection.GetLocalizedString();
            _uiNotification = Mainframe.code.ShowNotification(titleError, messageHintEnterUICharacterSelection);
            return;
        }

        // A character must also be selected before joining.
        if (!Mainframe.code.SaveManager.IsAnyCharacterSelected)
        {
            var titleError = localizedStringError.IsEmpty
                ? string.Empty
                : localizedStringError.GetLocalizedString();
            var messageHintSelectCharacter = localizedStringHintSelectCharacter.IsEmpty
                ? string.Empty
                : localizedStringHintSelectCharacter.GetLocalizedString();
            _uiNotification = Mainframe.code.ShowNotification(titleError, messageHintSelectCharacter);
            return;
        }

        Mainframe.code.uiCharacterSelection.Close();
        Mainframe.code.uiLoadingScreen.Open();
        // Yields to the next player-loop update so the loading screen can show before the join
        // starts.
        await UniTask.Yield();
        Mainframe.code.Matchmaking.JoinSteamInviteSession(_sessionNameToJoin, _regionCode);
        // The entry removes itself once the join has been requested; Reject removes it without
        // joining.
        Destroy(gameObject);
    }

    private void Reject()
    {
        Destroy(gameObject);
    }
}

public sealed class UISteamFriendInvitationDisplay : MonoBehaviour
{
    [SerializeField] private SteamFriendInvitationEntry pfSteamFriendInvitationEntry;
    [SerializeField] private Transform invitationListRoot;

    private void Awake()
    {
        // Removes any children already under the root when the display wakes.
        invitationListRoot.DestroyAllChildren();
    }

    public void AddNewInvitationEntry(string stringSteamID, string sessionName, string regionCode, string applicationVersion)
    {
        // Steam must be initialized to resolve the friend's name, so invitations are ignored
        // otherwise.
        if (!SteamManager.Initialized)
        {
            return;
        }

        // The Steam ID arrives as a decimal string; an unparseable one is dropped silently.
        if (!ulong.TryParse(stringSteamID, out var steamID))
        {
            return;
        }
        
        this.Log($"AddNewInvitationEntry: {steamID} {sessionName} {regionCode}");
        
        var cSteamID = new CSteamID(steamID);
        var entry = Instantiate(pfSteamFriendInvitationEntry, invitationListRoot);
        // Resolves the display name from the Steam ID through the Steamworks friends API.
        var steamFriendName = SteamFriends.GetFriendPersonaName(cSteamID);
        entry.Init(steamFriendName, sessionName, regionCode, applicationVersion);
    }
}
