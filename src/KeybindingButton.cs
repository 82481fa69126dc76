/*
 * Labels a keybinding button with its GameObject name and shows the key code bound to that name in
 * InputManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class KeybindingButton : MonoBehaviour
{
    [HideInInspector]
    public string keyName;

    public Text txtkey;
    public Text txtTitle;

    public GameObject flash;

    // Start is called before the first frame update
    public void Start()
    {
        keyName = transform.name;
        txtTitle.text = keyName;
        Refresh();
        flash.SetActive(false);
    }

    public void Refresh()
    {
        bool isFound = false;
        // The first matching action wins; with no match txtkey keeps its previous text.
        foreach (KeyAction keyAction in InputManager.Instance.keyActions)
        {
            if (keyAction.keyName == keyName)
            {
                txtkey.text = keyAction.keyCode.ToString();
                isFound = true;
                break;
            }
        }

    }

    public void Click()
    {

    }
}
