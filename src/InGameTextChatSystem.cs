/*
 * Delivers chat lines to the local chat UI. The RPC can be sent from any peer and runs on every
 * peer, while the plain method updates only the local UI. Both return early when Global.code is
 * missing.
 */
using Fusion;
using UnityEngine;

#pragma warning disable 649

public sealed class InGameTextChatSystem : NetworkBehaviour
{
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void SendMessage_RPC(string sender, string message)
    {
        if (!Global.code) return;

        Global.code.uiCombat.UIInGameTextChat.AddChatMessageAndShow((sender, message));
    }

    public void AddChatMessageAndShow((string, string) message)
    {
        if (!Global.code) return;

        Global.code.uiCombat.UIInGameTextChat.AddChatMessageAndShow(message);
    }
}
