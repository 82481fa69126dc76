/*
 * One row in the server browser. Init shows the session's display name, or the session's own name
 * when none is set, along with the description and a player count such as 3/8 for 3 of 8 players.
 * Clicking the row passes the stored session to UIJoinServer.OnServerEntrySelected.
 */
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public sealed class UISingleServerEntry : MonoBehaviour {
  // Class Methods
  private void Awake() {
    btnEntry.onClick.AddListener(() =>
        Mainframe.code.UIJoinServer.OnServerEntrySelected(_sessionInfo));
  }

  public void Init(SessionInfo sessionInfo) {
    // The click handler reads this stored session when clicked, so Init must run before any click.
    _sessionInfo = sessionInfo;

    // Server Display Name
    if (sessionInfo.Properties.TryGetValue(SessionPropertyKeyHelper.GetKey(SessionPropertyKey.DisplayName),
            out var property))
      tmpServerName.text = (string)property;
    else
      tmpServerName.text = sessionInfo.Name;

    // World Description
    if (sessionInfo.Properties.TryGetValue(SessionPropertyKeyHelper.GetKey(SessionPropertyKey.WorldDescription),
            out var worldDescription)) {
      // A null, empty or whitespace-only description shows the localized placeholder, the same as
      // a missing one.
      if (!string.IsNullOrEmpty((string)worldDescription) && !string.IsNullOrWhiteSpace((string)worldDescription))
        tmpWorldDescription.text = (string)worldDescription;
      else
        tmpWorldDescription.text = noWorldDescriptionText.GetLocalizedString();
    }
    else {
      tmpWorldDescription.text = noWorldDescriptionText.GetLocalizedString();
    }

    // Player Count
    tmpServerPlayerCount.text =
        sessionInfo.PlayerCount.ToString() +
        "/" +
        sessionInfo.MaxPlayers.ToString();
  }

  // Variables & Properties
  [SerializeField]
  private Button btnEntry;

  [SerializeField]
  [Header("Display")]
  private TextMeshProUGUI tmpServerName;

  [SerializeField]
  private TextMeshProUGUI tmpWorldDescription;

  [SerializeField]
  private TextMeshProUGUI tmpServerPlayerCount;

  [SerializeField]
  private LocalizedString noWorldDescriptionText;

  private SessionInfo _sessionInfo;
}
