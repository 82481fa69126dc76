/*
 * Shows the key icon for the KeyAction whose keyName equals this GameObject's name. On click, it
 * hands itself to the settings UI as the button being rebound, and Refresh can be run again after
 * a binding changes.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LocalizedKeybindingButton : MonoBehaviour
{
    [HideInInspector]public string keyName;
    
    [SerializeField] private Image imgKey;
    [SerializeField] private Button btnKey;
    
    public GameObject flashGameObject;
    
    private void Awake()
    {
        btnKey.onClick.AddListener(() => { Mainframe.code.uiSettings.SetCurrentKeybindingButton(this); });
    }

    public void Start()
    {
        keyName = gameObject.name;
        Refresh();
        flashGameObject.SetActive(false);
    }

    public void Refresh()
    {
        foreach (KeyAction keyAction in InputManager.Instance.keyActions)
        {
            // The first matching action wins, and no match leaves the current sprite in place.
            if (keyAction.keyName != keyName) continue;

            imgKey.sprite = InputManager.Instance.GetSpriteForKeycode(keyAction.keyCode);
            break;
        }
    }
}
