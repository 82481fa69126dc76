/*
 * A join dialog for one listed session. Init reads the session's custom properties to fill in the
 * world settings, server name, description and password prompt. The join button hands the typed
 * password to NetworkManager and then asks UIJoinServer to join the stored session. Cancel and
 * join both destroy the dialog, and Init must run before join is pressed because _sessionInfo is
 * only set there.
 */
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public sealed class UIJoinServerConfirmation : MonoBehaviour {
  // Class Methods
  private void Awake() {
    btnCancel.onClick.AddListener(() => Destroy(gameObject));
    btnJoinServer.onClick.AddListener(OnButtonJoinServer);
  }

  public void Init(SessionInfo sessionInfo) {
    _sessionInfo = sessionInfo;

    // When this property is absent, the whole world-settings block is skipped and every setting
    // entry keeps its prefab text.
    if (sessionInfo.Properties.TryGetValue(SessionPropertyKeyHelper.GetKey(SessionPropertyKey.WorldSettings),
            out var serializedWorldSettings)) {
      // The property holds a serialized settings profile as a string, which is rebuilt here into a
      // profile object whose fields feed the entries below.
      var settingProfile = WorldSettingProfile.GetCopyFromStringRepresentation((string)serializedWorldSettings);

      // Obtain specific settings

      var worldManager = Mainframe.code.WorldManager;

      // Enemy Difficulty
      uiWorldSettingEntryDisplayEnemyDifficulty.Init(
          worldManager.GetEnemyDifficultyLevelLocalizedString(settingProfile.enemyDifficulty));

      // Enemy Garrison Difficulty
      uiWorldSettingEntryDisplayEnemyGarrisonDifficulty.Init(
          worldManager.GetEnemyGarrisonDifficultyLevelLocalizedString(settingProfile.enemyGarrisonDifficulty));

      // Enemy Raid Difficulty
      uiWorldSettingEntryDisplayEnemyRaidDifficulty.Init(
          worldManager.GetEnemyRaidDifficultyLevelLocalizedString(settingProfile.enemyRaidDifficulty));

      // Survival Difficulty
      uiWorldSettingEntryDisplaySurvivalDifficulty.Init(
          worldManager.GetSurvivalDifficultyLevelLocalizedString(settingProfile.survivalDifficulty));

      // Friendly Fire
      uiWorldSettingEntryDisplayIsFriendlyFireEnabled.Init(
          worldManager.GetToggleLocalizedString(settingProfile.isFriendlyFireEnabled));

      // Research Shared
      uiWorldSettingEntryDisplayIsResearchShared.Init(
          worldManager.GetToggleLocalizedString(settingProfile.isResearchShared));

      // Map Shared
      uiWorldSettingEntryDisplayIsMapShared.Init(
          worldManager.GetToggleLocalizedString(settingProfile.isMapShared));

      // Flag Shared
      uiWorldSettingEntryDisplayIsFlagShared.Init(
          worldManager.GetToggleLocalizedString(settingProfile.isFlagShared));

      // Spawn Point Shared
      uiWorldSettingEntryDisplayIsSpawnPointShared.Init(
          worldManager.GetToggleLocalizedString(settingProfile.isSpawnPointShared));

      // Using Random Spawn Points
      uiWorldSettingEntryDisplayIsUsingRandomSpawnPoints.Init(
          worldManager.GetToggleLocalizedString(settingProfile.isUsingRandomSpawnPoints));

      // Respawn Time
      uiWorldSettingEntryDisplayRespawnTime.Init(settingProfile.respawnTime.ToString());

      // Loot Respawn Interval In Days
      uiWorldSettingEntryDisplayLootRespawnIntervalInDays.Init(
          settingProfile.lootRespawnIntervalInDays.ToString());
    }

    // Both the field and the stored client password are cleared on each Init, so a password typed
    // for an earlier server is not carried over to this one.
    tmpInputFieldPassword.text = string.Empty;
    Mainframe.code.NetworkManager.ClientInputPassword = string.Empty;

    // Is Password Protected
    var isPasswordProtected = false;
    // HasPassword is stored as an int, and only the value 1 counts as protected. A missing
    // property means no password, which hides the input.
    if (sessionInfo.Properties.TryGetValue(SessionPropertyKeyHelper.GetKey(SessionPropertyKey.HasPassword),
            out var hasPassword)) isPasswordProtected = (int)hasPassword == 1;

    serverPasswordInputRoot.SetActive(isPasswordProtected);

    // World Name
    if (sessionInfo.Properties.TryGetValue(SessionPropertyKeyHelper.GetKey(SessionPropertyKey.DisplayName),
            out var displayName)) tmpServerName.text = (string)displayName;

    // World Description
    if (sessionInfo.Properties.TryGetValue(SessionPropertyKeyHelper.GetKey(SessionPropertyKey.WorldDescription),
            out var worldDescription)) tmpWorldDescription.text = (string)worldDescription;

    // worldDescription stays null when the property is absent, so a missing description and an
    // empty one both get the localized placeholder. A missing display name instead leaves
    // tmpServerName unchanged.
    if (string.IsNullOrEmpty((string)worldDescription))
      tmpWorldDescription.text = noServerDescriptionText.GetLocalizedString();
  }

  private void OnButtonJoinServer() {
    // The password is stored before JoinServer is called, so it is already set during that call.
    Mainframe.code.NetworkManager.ClientInputPassword = tmpInputFieldPassword.text;
    Mainframe.code.UIJoinServer.JoinServer(_sessionInfo);

    // The dialog is destroyed right after the join call returns.
    Destroy(gameObject);
  }

  // Variables & Properties
  [SerializeField]
  private TextMeshProUGUI tmpServerName;

  [SerializeField]
  [Header("Server Description")]
  private TextMeshProUGUI tmpWorldDescription;

  /// <summary>
  /// Fallback text for a session whose description is missing or empty.
  /// </summary>
  [SerializeField]
  private LocalizedString noServerDescriptionText;

  [SerializeField]
  [Header("Buttons")]
  private Button btnCancel;

  [SerializeField]
  private Button btnJoinServer;

  /// <summary>
  /// Shown only for password-protected sessions.
  /// </summary>
  [SerializeField]
  private GameObject serverPasswordInputRoot;

  [SerializeField]
  private TMP_InputField tmpInputFieldPassword;

  /// <summary>
  /// The session chosen by Init; it is null until Init runs.
  /// </summary>
  private SessionInfo _sessionInfo;

  [SerializeField]
  private GameObject pfServerPasswordWrongNotification;

  // World Setting Display Entries

  [SerializeField]
  [Header("World Setting")]
  private UISingleWorldSettingEntryDisplay uiWorldSettingEntryDisplayEnemyDifficulty;

  [SerializeField]
  private UISingleWorldSettingEntryDisplay uiWorldSettingEntryDisplayEnemyGarrisonDifficulty;

  [SerializeField]
  private UISingleWorldSettingEntryDisplay uiWorldSettingEntryDisplayEnemyRaidDifficulty;

  [SerializeField]
  private UISingleWorldSettingEntryDisplay uiWorldSettingEntryDisplaySurvivalDifficulty;

  [SerializeField]
  private UISingleWorldSettingEntryDisplay uiWorldSettingEntryDisplayIsFriendlyFireEnabled;

  [SerializeField]
  private UISingleWorldSettingEntryDisplay uiWorldSettingEntryDisplayIsResearchShared;

  [SerializeField]
  private UISingleWorldSettingEntryDisplay uiWorldSettingEntryDisplayIsMapShared;

  [SerializeField]
  private UISingleWorldSettingEntryDisplay uiWorldSettingEntryDisplayIsFlagShared;

  [SerializeField]
  private UISingleWorldSettingEntryDisplay uiWorldSettingEntryDisplayIsSpawnPointShared;

  [SerializeField]
  private UISingleWorldSettingEntryDisplay uiWorldSettingEntryDisplayIsUsingRandomSpawnPoints;

  /// <summary>
  /// Respawn time and loot interval show the raw number as text; the other entries use
  /// WorldManager's localized strings.
  /// </summary>
  [SerializeField]
  private UISingleWorldSettingEntryDisplay uiWorldSettingEntryDisplayRespawnTime;

  [SerializeField]
  private UISingleWorldSettingEntryDisplay uiWorldSettingEntryDisplayLootRespawnIntervalInDays;
}
