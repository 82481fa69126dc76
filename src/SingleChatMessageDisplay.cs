/*
 * Shows one chat line in a text label and destroys its own object destroyAfterSeconds after Init.
 */
using TMPro;
using UnityEngine;

public sealed class SingleChatMessageDisplay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI tmpMessage;
    [SerializeField] private float destroyAfterSeconds = 5.0f;

    public void Init(string message)
    {
        tmpMessage.text = message;

        Destroy(gameObject, destroyAfterSeconds);
    }
}
