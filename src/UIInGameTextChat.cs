/*
 * Drives the in-game text chat UI: a history label, a toggleable input field and short-lived
 * message popups spawned from a prefab. Each line is a colored sender name followed by the text,
 * using colorSelf when the sender matches the local character name and colorOther otherwise.
 * Outgoing text goes to the networked chat system's RPC, and incoming lines arrive through
 * AddChatMessageAndShow or the UpdateMessagesDisplay overloads.
 */
using System.Text;
using Photon.Chat;
using TMPro;
using UnityEngine;

public sealed class UIInGameTextChat : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI tmpMessages;
    [SerializeField] private GameObject chatHistoryDisplay;

    [SerializeField] private TMP_InputField inputFieldChat;

    [SerializeField] private SingleChatMessageDisplay pfChatMessage;
    [SerializeField] private Transform chatMessageDisplayRoot;

    [SerializeField] private Color colorSelf;
    [SerializeField] private Color colorOther;

    [System.NonSerialized] public bool IsChatInputActive;

    private void Awake()
    {
        tmpMessages.text = string.Empty;
        inputFieldChat.text = string.Empty;
    }

    private void SendChatMessage(string inputLine)
    {
        if (string.IsNullOrEmpty(inputLine))
        {
            return;
        }

        // IsNullOrWhiteSpace also covers the empty case above, so blank or whitespace-only input
        // sends nothing.
        if (string.IsNullOrWhiteSpace(inputLine))
        {
            return;
        }

        Global.code.inGameTextChatSystem.SendMessage_RPC(Global.code.Player.CharacterName, inputLine);
    }

    public void OnChatStateChange(ChatState state)
    {
    }

    // ReSharper disable Unity.PerformanceAnalysis
    public void UpdateMessagesDisplay(string messages)
    {
        tmpMessages.text = messages;
    }

    // ReSharper disable Unity.PerformanceAnalysis
    public void UpdateMessagesDisplay(ChatChannel channel)
    {
        var sb = new StringBuilder();

        var messages = channel.Messages;
        var senders = channel.Senders;
        for (var i = 0; i < messages.Count; i++)
        {
            // Messages and Senders are read as parallel lists sharing the same index.
            var color = senders[i] == Global.code.Player.CharacterName ? colorSelf : colorOther;
            // ToHtmlStringRGB drops alpha, so the color's transparency is not applied.
            sb.AppendLine(
                $"<color=#{ColorUtility.ToHtmlStringRGB(color)}>{senders[i]}</color>: {messages[i]}");
        }

        tmpMessages.text = sb.ToString();
    }

    /// <summary>
    /// Adds the line to the chat history and shows it briefly over the HUD.
    /// </summary>
    public void AddChatMessageAndShow((string sender, string message) chatMessage)
    {
        var color = chatMessage.sender == Global.code.Player.CharacterName ? colorSelf : colorOther;
        // Appends to the existing history text instead of rebuilding it.
        tmpMessages.text += $"<color=#{ColorUtility.ToHtmlStringRGB(color)}>{chatMessage.sender}</color>: {chatMessage.message}\n";
        SpawnChatMessage(chatMessage.sender, chatMessage.message);
    }

    public void SpawnChatMessage(string sender, string message)
    {
        var display = Instantiate(pfChatMessage, chatMessageDisplayRoot);

        var color = sender == Global.code.Player.CharacterName ? colorSelf : colorOther;
        display.Init($"<color=#{ColorUtility.ToHtmlStringRGB(color)}>{sender}</color>: {message}");
    }

    public void ToggleChatInput()
    {
        // The three states are flipped independently, so they stay in step only if they start in
        // step.
        chatHistoryDisplay.SetActive(!chatHistoryDisplay.activeSelf);
        IsChatInputActive = !IsChatInputActive;
        inputFieldChat.gameObject.SetActive(!inputFieldChat.gameObject.activeSelf);
        
        if (IsChatInputActive)
        {
            inputFieldChat.ActivateInputField();
        }

        // Submitting on every toggle sends the text when the chat closes; when it opens, the field
        // was cleared by the previous toggle, so nothing goes out.
        SubmitInputField();
    }

    private void SubmitInputField()
    {
        SendChatMessage(inputFieldChat.text.Trim());
        inputFieldChat.text = "";
    }
}
