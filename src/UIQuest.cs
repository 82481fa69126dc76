using QuestSystem.UI;
using UnityEngine;

/// <summary>
/// The quest window as the rest of the game opens and closes it; the quest panel on the same
/// object does the work.
/// </summary>
[RequireComponent(typeof(UIQuestPanel))]
public sealed class UIQuest : MonoBehaviour
{
    private UIQuestPanel _panel;

    private UIQuestPanel Panel => _panel ? _panel : _panel = GetComponent<UIQuestPanel>();

    public void Open()
    {
        Panel.Open();
    }

    public void Close()
    {
        Panel.Close();
    }
}
