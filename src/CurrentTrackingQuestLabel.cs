/*
 * Shows the quest QuestManager is currently tracking, with a button that clears tracking and hides
 * the label. Init fills in the label and shows it, and Start hides it when nothing is tracked.
 */
using QuestSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class CurrentTrackingQuestLabel : MonoBehaviour {
  // Class Methods
  private void Awake() {
    btnClearCurrentTrackingQuest.onClick.AddListener(ClearCurrentTrackingQuest);
  }

  private void Start() {
    // The label is visible at startup only when a tracked quest exists; a later Init call shows it
    // again.
    gameObject.SetActive(Mainframe.code.QuestManager.CurrentTrackingQuest != null);
  }

  public void Init(string questName, Sprite questIcon = null) {
    imgQuestIcon.sprite = questIcon;
    tmpQuestName.text = questName;

    gameObject.SetActive(true);
  }

  private void ClearCurrentTrackingQuest() {
    Mainframe.code.QuestManager.CurrentTrackingQuest = null;
    gameObject.SetActive(false);
  }

  // Variables & Properties
  [SerializeField]
  private Image imgQuestIcon;

  [SerializeField]
  private TextMeshProUGUI tmpQuestName;

  [SerializeField]
  private Button btnClearCurrentTrackingQuest;
}
