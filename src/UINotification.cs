/*
 * One-button notification popup with a title and content. Clicking confirm raises OnConfirm and
 * then destroys the popup.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class UINotification : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI tmpTitle;
    [SerializeField] private TextMeshProUGUI tmpContent;
    [SerializeField] private Button btnConfirm;
    public event Action OnConfirm;

    private void Awake()
    {
        btnConfirm.onClick.AddListener(ButtonConfirm);
    }

    private void ButtonConfirm()
    {
        // Subscribers run before Destroy, which Unity applies at the end of the frame.
        OnConfirm?.Invoke();
        Destroy(gameObject);
    }

    public void Init(string title, string content)
    {
        tmpTitle.text = title;
        tmpContent.text = content;
    }
}
