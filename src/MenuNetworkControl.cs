/*
 * Hands the scene's matchmaking component to the menu mainframe on enable and sends session list
 * updates to the join-server UI until disabled.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

public sealed class MenuNetworkControl : MonoBehaviour
{
    [SerializeField] private Matchmaking matchmaking;

    private async void OnEnable()
    {
        // Waits one frame before touching Mainframe.code.
        await UniTask.Yield();
        Mainframe.code.Matchmaking = matchmaking;
        matchmaking.SessionListUpdated += Mainframe.code.UIJoinServer.OnSessionListUpdated;
    }

    private void OnDisable()
    {
        matchmaking.SessionListUpdated -= Mainframe.code.UIJoinServer.OnSessionListUpdated;
    }
}
