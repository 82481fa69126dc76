/*
 * Sets its text label to the player name passed to Init.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class VoiceChatIndicator : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI tmpPlayerName;

    public void Init(string playerName)
    {
        tmpPlayerName.text = playerName;
    }
}
