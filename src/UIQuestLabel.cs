/*
 * A quest list row built on the tab label. Init binds a quest, and the track button makes that
 * quest QuestManager's tracked quest. Refresh colours the track icon by whether this row's quest
 * is the tracked one, and it reruns whenever QuestManager reports a tracking change.
 */
using System;
using QuestSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class UIQuestLabel : UIBuildingLabel {
  // Class Methods
  public void Init(Quest quest) {
    Quest = quest;
    tmpLabelName.text = Quest.DisplayName;

    // The listeners are cleared first so a row that calls Init again keeps a single track action.
    btnTrackQuest.onClick.RemoveAllListeners();
    btnTrackQuest.onClick.AddListener(TrackQuest);

    Refresh();

    Mainframe.code.QuestManager.OnUpdateCurrentTrackingQuest += Refresh;

    var hasPosition = quest.Position.HasValue;
    btnCenterOnMap.gameObject.SetActive(hasPosition);

    // A quest without a position gets no visible map button and no map listener.
    if (!hasPosition) return;

    btnCenterOnMap.onClick.RemoveAllListeners();
    btnCenterOnMap.onClick.AddListener(() => {
      Global.code.UIMap.CenterMapToWorldPosition((Vector3)quest.Position);
    });
  }

  private void TrackQuest() {
    Mainframe.code.QuestManager.CurrentTrackingQuest = Quest;
    OnTrackedQuestChange?.Invoke();
    Refresh();
    Global.code.UIMap.Refresh();
  }

  public void Refresh() {
    imgTrackQuestBtnIcon.color =
        Mainframe.code.QuestManager.CurrentTrackingQuest == Quest
            ? colorTrackingThisQuest
            : colorTrackingOtherQuest;
  }

  /// <summary>
  /// Unsubscribes so that QuestManager no longer calls Refresh on a destroyed row.
  /// </summary>
  private void OnDestroy() {
    Mainframe.code.QuestManager.OnUpdateCurrentTrackingQuest -= Refresh;
  }

  // Class Properties
  [field: SerializeField]
  public Quest Quest {
    get;
    private set;
  }

  public Action OnTrackedQuestChange;

  // Variables && Properties
  [SerializeField]
  private Button btnCenterOnMap;

  [SerializeField]
  private Button btnTrackQuest;

  [SerializeField]
  private Image imgTrackQuestBtnIcon;

  [SerializeField]
  private Color colorTrackingOtherQuest = Color.white;

  [SerializeField]
  private Color colorTrackingThisQuest = Color.white;
}
