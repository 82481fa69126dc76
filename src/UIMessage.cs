/*
 * A message's text and sprite, and the panel that shows one.
 */
using UnityEngine;
using UnityEngine.UI;

public class Message
{
    public string text;
    public Sprite image;
}

public class UIMessage : MonoBehaviour
{
#pragma warning disable CS0649 // Field '' is never assigned to, and will always have its default value
    public Text txtMessage;
    public Image pic;
#pragma warning restore CS0649 // Field '' is never assigned to, and will always have its default value

    /// <summary>
    /// Shows the panel and copies the message's text and sprite.
    /// </summary>
    public void Open(Message message)
    {
        gameObject.SetActive(true);
        txtMessage.text = message.text;
        pic.sprite = message.image;
    }
    public void Close()
    {
        gameObject.SetActive(false);
    }
}
