/*
 * Keeps a list of UI buttons as a single-choice group: selecting one shows its child object named
 * "select" and hides it on every other member, and can also recolor and bold the labels. Inspector
 * buttons get their click listener in Awake and runtime ones in AddButton, both routing to
 * ClickOneButton; index and name lookups select from code, and the Cancel and Clear methods reset
 * visuals. Every member needs a "select" child, since it is looked up with Find and used directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ButtonGroup : MonoBehaviour
{
    [Header("每个按钮必须有 select 图片")]
    public List<Button> Buttons = new List<Button>();

    [Tooltip("再次点击是否取消选中状态")]
    public bool SecClickChange;

    [Header("选中时启用反转文本颜色")]
    public bool IsSetColor;
    public Color SelectColor;
    public Color UnSelectColor;

    public bool IsSetBold;

    public void Awake()
    {
        // In current C# each foreach pass gets its own btn variable, so every lambda captures its
        // own button rather than the last one.
        foreach (var btn in Buttons)
        {
            btn.onClick.AddListener(() => ClickOneButton(btn)); //多余处理，用于兼容未绑方法的按钮
        }
    }

    public void AddButton(Button _button)
    {
        // The Contains check keeps a button, and its click listener, from being added twice.
        if (!Buttons.Contains(_button))
        {
            Buttons.Add(_button);
            // New buttons start unselected.
            _button.transform.Find("select").gameObject.SetActive(false);
            _button.onClick.AddListener(() => ClickOneButton(_button)); //多余处理，用于兼容未绑方法的按钮
        }


        Buttons.ClearNull();
    }

    //多余处理
    public void ClickOneButton(Button _button)
    {

        // Buttons outside the group are ignored, so a listener left on a cleared button changes
        // nothing.
        if (!Buttons.Contains(_button))
        {
            return;
        }
        foreach (var b in Buttons)
        {
            if (b == _button)
            {
                b.transform.Find("select").gameObject.SetActive(true);

                // Text is looked up first on the button itself, then on a direct child named
                // "Text"; if neither exists, only the select marker changes.
                if (IsSetColor)
                {
                    if (b.transform.GetComponent<Text>())
                    {
                        b.transform.GetComponent<Text>().color = SelectColor;
                        if (IsSetBold)
                            b.transform.GetComponent<Text>().fontStyle = FontStyle.Bold;
                    }
                    else if (b.transform.Find("Text") != null)
                    {
                        b.transform.Find("Text").GetComponent<Text>().color = SelectColor;
                        if (IsSetBold)
                            b.transform.Find("Text").GetComponent<Text>().fontStyle = FontStyle.Bold;
                    }
                }
            }
            else
            {
                b.transform.Find("select").gameObject.SetActive(false);

                if (IsSetColor)
                {
                    if (b.transform.GetComponent<Text>())
                    {
                        b.transform.GetComponent<Text>().color = UnSelectColor;
                        if (IsSetBold)
                            b.transform.GetComponent<Text>().fontStyle = FontStyle.Normal;
                    }
                    else if (b.transform.Find("Text") != null)
                    {
                        b.transform.Find("Text").GetComponent<Text>().color = UnSelectColor;
                        if (IsSetBold)
                            b.transform.Find("Text").GetComponent<Text>().fontStyle = FontStyle.Normal;
                    }
                }
            }
        }
    }

    public void ClickButtonByIndex(int index)
    {
        // With 3 buttons, index 3 or higher is ignored.
        if (Buttons.Count > index)
        {
            ClickOneButton(Buttons[index]);
        }
    }

    public void ClickButtonByName(string name)
    {
        // Matches the GameObject name exactly and selects only the first match.
        foreach (var b in Buttons)
        {
            if (name == b.name)
            {
                ClickOneButton(b);
                break;
            }
        }
    }

    public void ClearButtons()
    {
        // Visuals are reset before clearing, because CancelSelect acts only on buttons still in
        // the list.
        CancelAllButtons();
        Buttons.Clear();
    }

    //用于和 ClickOneButton 绑定
    public void CancelSelect(Button _button)
    {
        // Unlike ClickOneButton, this touches only the given button and leaves the rest of the
        // group as it is.
        if (Buttons.Contains(_button))
        {
            _button.transform.Find("select").gameObject.SetActive(false);

            if (IsSetColor)
            {
                if (_button.transform.GetComponent<Text>())
                {
                    _button.transform.GetComponent<Text>().color = UnSelectColor;
                    if (IsSetBold)
                        _button.transform.GetComponent<Text>().fontStyle = FontStyle.Normal;
                }
                else if (_button.transform.Find("Text") != null)
                {
                    _button.transform.Find("Text").GetComponent<Text>().color = UnSelectColor;
                    if (IsSetBold)
                        _button.transform.Find("Text").GetComponent<Text>().fontStyle = FontStyle.Normal;
                }
            }
        }
    }

    public void CancelAllButtons()
    {
        foreach (var b in Buttons)
        {
            CancelSelect(b);
        }
    }

    public int GetButtonIndex(Button button)
    {
        for (var i = 0; i < Buttons.Count; i++)
        {
            if (button == Buttons[i])
            {
                return i;
            }
        }
        // A button that is not found also yields 0, the same as the first button.
        return 0;
    }
}
