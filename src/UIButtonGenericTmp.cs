/*
 * Wraps a button and its label: Init sets the text and adds a click action.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public sealed class UIButtonGenericTmp : MonoBehaviour
{
    [SerializeField]
    Button btn;

    [SerializeField]
    TextMeshProUGUI tmp;

    public Button Btn => btn;

    public TextMeshProUGUI Tmp => tmp;

    public void Init(string text, UnityAction action)
    {
        tmp.text = text;
        // AddListener appends, so calling Init twice keeps both actions.
        btn.onClick.AddListener(action);
    }
}
