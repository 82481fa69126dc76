/*
 * A friend-invite panel. It rebuilds its entry list each time it is enabled and empties the list
 * when disabled. Closing it, by the back button or Escape, hides the panel and reopens the game
 * menu.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public sealed class UIInviteSteamFriend : MonoBehaviour, ISunkenlandUI {
  // Class Methods
  private void Awake() {
    btnBack.onClick.AddListener(Close);
  }

  private void OnEnable() {
    RefreshFriendList();
  }

  private void OnDisable() {
    friendsListRoot.DestroyAllChildren();
  }

  private void RefreshFriendList() {
    friendsListRoot.DestroyAllChildren();

    // Without an initialized Steam client, the list stays empty after being cleared.
    if (!SteamManager.Initialized) return;

    // Get Steam friends that are online
    var friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
    // Every state other than offline, such as away or busy, still gets an entry.
    for (var i = 0; i < friendCount; ++i) {
      var steamID = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
      // Check if the friend is online
      if (SteamFriends.GetFriendPersonaState(steamID) != EPersonaState.k_EPersonaStateOffline)
        Instantiate(pfSteamFriendEntry, friendsListRoot).Init(steamID);
    }
  }

  public void Open() {
    gameObject.SetActive(true);
  }

  public void Close() {
    gameObject.SetActive(false);
    Global.code.uiGameMenu.Open();
  }

  private void Update() {
    // Checked every frame while the panel is active; once Close deactivates the object, Update
    // stops running.
    if (Input.GetKeyDown(KeyCode.Escape)) Close();
  }

  // Variables & Properties
  [SerializeField]
  private Transform friendsListRoot;

  [SerializeField]
  private UISteamFriendEntry pfSteamFriendEntry;

  [SerializeField]
  private Button btnBack;
}
