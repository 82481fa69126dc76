using System.Collections.Generic;

using TMPro;

using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// The base for all prompts. It draws the current key binding sprites, so changed bindings show on
/// the next refresh.
/// </summary>
public abstract class InteractionIndicator : MonoBehaviour
{
    [SerializeField]
    private List<Image> InteractTxts;
    [SerializeField]
    private List<Image> InteractSecondaryTxts;
    [SerializeField]
    private Image SelectPreviousItemTxt;
    [SerializeField]
    private Image SelectNextItemTxts;
    /// <summary>
    /// Overrides must call base to keep the key sprites current.
    /// </summary>
    public virtual void Refresh(Interaction interaction)
    {
        RefreshKeyCode();
    }
    private void RefreshKeyCode()
    {
        for (int i = 0; i < InteractTxts.Count; i++)
        {
            InteractTxts[i].sprite = InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.InteractKeyAction.keyCode);
        }

        for (int i = 0; i < InteractSecondaryTxts.Count; i++)
        {
            InteractSecondaryTxts[i].sprite = InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.InteractSecondaryKeyAction.keyCode);
        }

        // The previous and next sprites are optional; the lists must be assigned.
        if (SelectPreviousItemTxt)
        {
            SelectPreviousItemTxt.sprite = InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.BuildingSelectPreviousItemKeyAction.keyCode);
        }
        if (SelectNextItemTxts)
        {
            SelectNextItemTxts.sprite = InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.BuildingSelectNextItemKeyAction.keyCode);
        }

    }


    /// <summary>
    /// Input hooks with no behavior by default.
    /// </summary>
    public virtual void ClickBtn(KeyCode keyCode)
    {

    }

    public virtual void HoldBtn(KeyCode keyCode, bool isOn)
    {

    }
}
