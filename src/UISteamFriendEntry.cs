/*
 * One row in the invite list for a Steam friend. Init shows the friend's name, online state and
 * avatar. The invite button sends a Steam game invite carrying a connect string for the current
 * session. An avatar-loaded callback registered in OnEnable fills in avatars that were not ready
 * during Init.
 */
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;

public sealed class UISteamFriendEntry : MonoBehaviour {
  private CSteamID _steamID;

  // Class Methods
  private void Awake() {
    btnInviteToGame.onClick.AddListener(ButtonInviteFriendToGame);
  }

  private void ButtonInviteFriendToGame() {
    // Steam and the running session's global data must both be available; otherwise the click does
    // nothing and the button text stays the same.
    if (!SteamManager.Initialized) return;

    if (!GlobalDataHelper.IsGlobalDataValid()) return;

    var sessionInfo = Mainframe.code.M_GlobalData.Runner.SessionInfo;

    // Get Connect String
    var worldName = sessionInfo.Name;
    var region = sessionInfo.Region;
    var gameVersion = Application.version;
    // The connect string combines the inviter's SteamID, the session name, the region and the game
    // version.
    CommandLineArgsHelper.TryGetSteamInviteUserToGameFullArg(
        SteamUser.GetSteamID().m_SteamID,
        worldName,
        region,
        gameVersion,
        out var connectString);

    // Invite friend
    _ = SteamFriends.InviteUserToGame(_steamID, connectString);
    BrideBexLogger.Log(this, $"ButtonInviteFriendToGame {_steamID} {connectString}");

    // After an invite the label switches to the sent text; an empty localized string blanks the
    // label instead.
    btnInviteToGameText.text =
        localizedStringInvitationSent.IsEmpty
            ? string.Empty
            : localizedStringInvitationSent.GetLocalizedString();
  }

  private void OnEnable() {
    if (SteamManager.Initialized)
      _avatarImageLoadedCallback =
          Callback<AvatarImageLoaded_t>.Create(OnAvatarImageLoaded);

    // Re-enabling the row resets the label to the invite text.
    btnInviteToGameText.text =
        localizedStringInvite.IsEmpty
            ? string.Empty
            : localizedStringInvite.GetLocalizedString();
  }

  public void Init(CSteamID steamID) {
    _steamID = steamID;

    // Set name
    var personaName = SteamFriends.GetFriendPersonaName(steamID);
    tmpFriendName.text = personaName;

    // Get Online Status
    var personaState = SteamFriends.GetFriendPersonaState(steamID);

    void SetFriendOnlineStatus() {
      var text = SteamFriendHelper.GetPersonaStateLocalizedString(personaState);
      tmpFriendOnlineState.text = text;
    }

    SetFriendOnlineStatus();

    // Get avatar
    var handle = SteamFriends.GetMediumFriendAvatar(steamID);
    // A handle of 0 means the friend has no avatar, so the image is left unchanged. Any other
    // handle goes to GetFriendAvatar. If that image is not ready yet, the call fails and returns
    // null, and OnAvatarImageLoaded supplies the image later.
    if (handle == 0) return;

    imgAvatar.texture = GetFriendAvatar(handle);
  }

  private void OnAvatarImageLoaded(AvatarImageLoaded_t callback) {
    // The callback fires for any user's avatar, so only this row's friend is handled.
    if (callback.m_steamID != _steamID) return;
    imgAvatar.texture = GetFriendAvatar(callback.m_iImage);
  }

  private Texture2D GetFriendAvatar(int imageHandle) {
    if (SteamUtils.GetImageSize(imageHandle, out var width, out var height)) {
      // Four bytes per pixel for RGBA, so a 64 by 64 avatar needs 16384 bytes.
      var imageData = new byte[width * height * 4];
      var success = SteamUtils.GetImageRGBA(imageHandle, imageData, imageData.Length);
      if (success) {
        var avatar = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false, true);
        avatar.LoadRawTextureData(imageData);
        avatar.Apply();
        // Steam supplies the top row first, while Texture2D rows start at the bottom, so the image
        // is flipped.
        avatar = FlipTextureVertically(avatar);
        return avatar;
      }
    }

    BrideBexLogger.LogWarning(this, "Failed to get friend's avatar.");
    return null;
  }

  private Texture2D FlipTextureVertically(Texture2D original) {
    var flippedTexture = new Texture2D(original.width, original.height);

    var pixelRowIndex = 0;
    // Source row height-1 lands in row 0. With a height of 64, row 63 becomes row 0 and row 0
    // becomes row 63.
    for (var y = original.height - 1; y >= 0; y--) {
      var pixels = original.GetPixels(0, y, original.width, 1);
      flippedTexture.SetPixels(0, pixelRowIndex++, original.width, 1, pixels);
    }

    flippedTexture.Apply();
    return flippedTexture;
  }

  // Variables & Properties
  [SerializeField]
  private RawImage imgAvatar;

  [SerializeField]
  private TextMeshProUGUI tmpFriendName;

  [SerializeField]
  private TextMeshProUGUI tmpFriendOnlineState;

  [Header("Button Invite To Game")]
  [SerializeField]
  private Button btnInviteToGame;

  [SerializeField]
  private TextMeshProUGUI btnInviteToGameText;

  [SerializeField]
  [Header("Localized String")]
  private LocalizedString localizedStringInvite;

  [SerializeField]
  private LocalizedString localizedStringInvitationSent;

  private Callback<AvatarImageLoaded_t> _avatarImageLoadedCallback;
}
