/*
 * Base for the interaction prompts. Its Refresh sets every configured key image to the sprite
 * InputManager gives for the current interact, secondary-interact and building previous/next
 * bindings; subclasses call base.Refresh first to get these glyphs. SetStringVariable gives
 * subclasses a guarded way to write a Smart-string variable, and ClickBtn and HoldBtn are empty
 * hooks for subclasses to override.
 */
using System.Collections.Generic;

using TMPro;

using UnityEngine;
using UnityEngine.UI;


public abstract class InteractionIndicator : MonoBehaviour
{
    /// <summary>
    /// Every image in both lists is updated, so the lists must be assigned; the two single images
    /// may be left empty.
    /// </summary>
    [SerializeField]
    private List<Image> InteractTxts;
    [SerializeField]
    private List<Image> InteractSecondaryTxts;
    [SerializeField]
    private Image SelectPreviousItemTxt;
    [SerializeField]
    private Image SelectNextItemTxts;
    public virtual void Refresh(Interaction interaction)
    {
        RefreshKeyCode();
    }
    /// <summary>
    /// Sets a Smart-string variable of a prompt; a prompt without that variable is left as it is.
    /// </summary>
    protected static void SetStringVariable(UnityEngine.Localization.Components.LocalizeStringEvent stringEvent, string name, string value)
    {
        if (stringEvent && stringEvent.StringReference.TryGetValue(name, out var variable) &&
            variable is UnityEngine.Localization.SmartFormat.PersistentVariables.StringVariable stringVariable)
        {
            stringVariable.Value = value;
        }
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

        // A missing previous or next image is skipped.
        if (SelectPreviousItemTxt)
        {
            SelectPreviousItemTxt.sprite = InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.BuildingSelectPreviousItemKeyAction.keyCode);
        }
        if (SelectNextItemTxts)
        {
            SelectNextItemTxts.sprite = InputManager.Instance.GetSpriteForKeycode(InputManager.Instance.BuildingSelectNextItemKeyAction.keyCode);
        }

    }


    public virtual void ClickBtn(KeyCode keyCode)
    {

    }

    public virtual void HoldBtn(KeyCode keyCode, bool isOn)
    {

    }
}
