/*
 * Steps through the first option list with next and previous buttons, clamping the index,
 * disabling the button at each end and raising a change event on every refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[System.Serializable]
public class SelectorOption
{
    public string[] options;
}


public class Selector : MonoBehaviour
{
    [SerializeField]
    public SelectorOption[] selectorOptions;
    public int curOptionIndex;
    public Button buttonNext;
    public Button buttonPrevious;
    public Text txtOption;

    public UnityEvent SelectorChangedEvent;

    // Start is called before the first frame update
    void Start()
    {
        Refresh();
    }

    /// <summary>
    /// Clamps curOptionIndex into the first options array only; e.g. with three options an index of
    /// 5 becomes 2 and disables Next. The text and event update even when nothing changed.
    /// </summary>
    private void Refresh()
    {
        if (curOptionIndex <= 0)
        {
            curOptionIndex = 0;
            buttonPrevious.interactable = false;
            buttonNext.interactable = true;
        }
        else if (curOptionIndex >= selectorOptions[0].options.Length - 1)
        {
            curOptionIndex = selectorOptions[0].options.Length - 1;
            buttonNext.interactable = false;
            buttonPrevious.interactable = true;
        }
        else
        {
            buttonNext.interactable = true;
            buttonPrevious.interactable = true;
        }

        txtOption.text = selectorOptions[0].options[curOptionIndex];

        // Also fires from Start, so listeners run once before any button press.
        SelectorChangedEvent.Invoke();
    }

    public void ButtonNext()
    {
        curOptionIndex++;
        Refresh();
    }

    public void ButtonPrevious()
    {
        curOptionIndex--;
        Refresh();
    }

    public void ChangeIndex(int index)
    {
        curOptionIndex = index;
        Refresh();
    }
}
