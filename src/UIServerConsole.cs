/*
 * Panel that lists the other players, each with a kick entry. Refresh rebuilds the list from the
 * world's player dummies. It runs on Open, when the runner reports that a player left, and after a
 * kick from any entry. Escape or the back button closes the panel and reopens the game menu.
 */
using System.Linq;
using Fusion;
using UnityEngine;
using UnityEngine.UI;

public sealed class UIServerConsole : MonoBehaviour
{
    [SerializeField] private Transform playerListRoot;
    [SerializeField] private UIServerConsolePlayerEntry pfPlayerEntry;

    [SerializeField] private Button btnBack;
    
    private void Awake()
    {
        btnBack.onClick.AddListener(Close);
        // Removing before adding avoids a double subscription; OnDestroy removes the handler
        // again.
        Mainframe.code.NetworkRunnerCallbackManager.PlayerLeft -= Refresh;
        Mainframe.code.NetworkRunnerCallbackManager.PlayerLeft += Refresh;
    }

    private void OnDestroy()
    {
        Mainframe.code.NetworkRunnerCallbackManager.PlayerLeft -= Refresh;
    }

    /// <summary>
    /// Default parameters let the method serve as the PlayerLeft handler and also be called
    /// directly; it ignores both arguments.
    /// </summary>
    private void Refresh(NetworkRunner networkRunner = null, PlayerRef playerRef = default)
    {
        // Old entries are cleared first, so repeated refreshes do not duplicate rows and the list
        // stays empty when there is no runner.
        playerListRoot.DestroyAllChildren();

        if (!Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner)
        {
            return;
        }

        var allPlayerDummy = WorldScene.code.allPlayerDummies.items.ToList();
        foreach (var playerTransform in allPlayerDummy)
        {
            // Skips destroyed or inactive dummies, dummies without a component or network Object,
            // and the local player's own dummy.
            if (!playerTransform || !playerTransform.gameObject.activeSelf)
            {
                continue;
            }
            
            var playerDummy = playerTransform.GetComponent<PlayerDummy>();
            if (!playerDummy || !playerDummy.Object)
            {
                continue;
            }
            
            if (playerDummy == Global.code.Player.playerDummy)
            {
                continue;
            }

            var entry = Instantiate(pfPlayerEntry, playerListRoot);
            // The callback rebuilds the whole list after this player is kicked.
            entry.Init(playerDummy.CharacterName, playerDummy.PlayerRef, () =>
            {
                Refresh();
            });
        }
    }

    public void Open()
    {
        Refresh();
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
        Global.code.uiGameMenu.Open();
    }
    
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Close();
        }
    }
}
