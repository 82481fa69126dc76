/*
 * One row in the player list: it shows a name and a kick button that asks for confirmation before
 * disconnecting that player. Init supplies the name, the PlayerRef to disconnect and the callback
 * to run after a kick.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;

public sealed class UIServerConsolePlayerEntry : MonoBehaviour
{
    [SerializeField] private Button btnKick;
    [SerializeField] private TextMeshProUGUI tmpPlayerName;

    [SerializeField] private LocalizedString removePlayerConfirmationTitle;
    [SerializeField] private LocalizedString removePlayerConfirmationMessage;

    private System.Action _kickPlayerCallback;
    private PlayerRef _playerRef;

    private void Awake()
    {
        btnKick.onClick.AddListener(ButtonKick);
    }

    private void ButtonKick()
    {
        var title = removePlayerConfirmationTitle.GetLocalizedString();
        var message = removePlayerConfirmationMessage.GetLocalizedString();
        // The confirmation is parented under the server console and runs KickPlayer when
        // confirmed.
        var confirmation = Instantiate(RM.code.PrefabUIConfirmation, Global.code.UIServerConsole.transform);
        confirmation.Init(title, KickPlayer, message);
    }
    
    private void KickPlayer()
    {
        // Nothing happens, and the callback does not run, unless global data is valid and this
        // peer is the server in a game session.
        if (!GlobalDataHelper.IsGlobalDataValid())
        {
            return;
        }

        if (!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            return;
        }
        
        // The RPC carries the removal reason, and the callback runs right after the RPC is sent.
        Mainframe.code.M_GlobalData.RPC_DisconnectPlayer(_playerRef, RunnerShutdownExtraReason.RemovedFromGameByServer);
        _kickPlayerCallback?.Invoke();
    }

    public void Init(string playerName, PlayerRef playerRef, System.Action kickPlayerCallback)
    {
        tmpPlayerName.text = playerName;
        _playerRef = playerRef;
        _kickPlayerCallback = kickPlayerCallback;
    }
}
