/*
 * Shows the quest journal: one label per in-progress quest and one per ended quest, built from
 * QuestManager's lists, plus a detail area for the selected quest. Every refresh destroys and
 * rebuilds all labels, so the selection is kept as an index into one of the two label lists rather
 * than as a label. Awake subscribes RefreshPanel to OnUpdateInProgressQuests, and OnDestroy
 * unsubscribes it. A click records the label's list and index, and RefreshQuestDisplay turns that
 * index back into a label.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuestSystem.UI
{
    public class UIQuestPanel : MonoBehaviour
    {
        private UIQuestLabel _currentQuestLabel;
        
        [SerializeField] private Transform inProgressQuestLabelRoot;
        [SerializeField] private UIQuestLabel pfInProgressQuestLabel;

        /// <summary>
        /// At most one of the two selection indexes is set, because OnLabelClicked clears the
        /// other.
        /// </summary>
        private int? _selectedInProgressQuestLabelIndex;
        private readonly List<UIQuestLabel> _inProgressQuestLabels = new List<UIQuestLabel>();
        
        [SerializeField] private Transform endedQuestLabelRoot;
        [SerializeField] private UIQuestLabel pfEndedQuestLabel;
        
        private int? _selectedEndedQuestLabelIndex;
        private readonly List<UIQuestLabel> _endedQuestLabels = new List<UIQuestLabel>();

        [SerializeField] private GameObject questDisplayRoot;
        [SerializeField] private TextMeshProUGUI tmpQuestTitle;
        [SerializeField] private TextMeshProUGUI tmpQuestDescription;
        [SerializeField] private TextMeshProUGUI tmpQuestObjectiveDescription;
        [SerializeField] private Transform questClueRoot;
        [SerializeField] private Image imgQuestClue;
        
        [SerializeField] private QuestManager questManager;

        #region Main

        private void OnValidate()
        {
        }

        private void Awake()
        {
            // Subscribing in Awake keeps the labels rebuilt on every quest change, even while the
            // panel is inactive.
            questManager.OnUpdateInProgressQuests += RefreshPanel;
            RefreshPanel();
        }

        private void OnDestroy()
        {
            // The manager is an asset that can outlive this panel; without this line its event
            // would keep calling a destroyed panel.
            questManager.OnUpdateInProgressQuests -= RefreshPanel;
        }

        #endregion

        #region Switch UI

        public void Open()
        {
            Global.code.CloseAllUI();

            gameObject.SetActive(true);
            Global.code.uiMain.Open(3);

            // Refreshes on open so the panel matches the manager's current lists.
            RefreshPanel();
        }

        public void Close()
        {
            gameObject.SetActive(false);
            Global.code.uiMain.Close();
        }

        #endregion

        #region Refresh Visual

        public void RefreshPanel()
        {
            RefreshQuestLabels();
            RefreshQuestDisplay();
        }

        private void RefreshQuestLabels()
        {
            RefreshQuestLabels(inProgressQuestLabelRoot, pfInProgressQuestLabel, _inProgressQuestLabels, questManager.InProgressQuests);
            RefreshQuestLabels(endedQuestLabelRoot, pfEndedQuestLabel, _endedQuestLabels, questManager.EndedQuests);

            // A quest that moved to the other list takes its selection with it.
            if (_selectedInProgressQuestLabelIndex >= _inProgressQuestLabels.Count)
                _selectedInProgressQuestLabelIndex = null;
            // A null index compares false here, so no selection stays as it is; for example, index
            // 2 with 2 labels left becomes null.
            if (_selectedEndedQuestLabelIndex >= _endedQuestLabels.Count)
                _selectedEndedQuestLabelIndex = null;
        }

        /// <summary>
        /// Labels are created in the order of the quests, so label index i shows quests[i]; each
        /// new label is wired to OnLabelClicked.
        /// </summary>
        private void RefreshQuestLabels(Transform root, UIQuestLabel pfLabel, List<UIQuestLabel> labels, List<Quest> quests)
        {
            root.DestroyAllChildren();
            labels.Clear();
            foreach (var quest in quests)
            {
                var label = Instantiate(pfLabel, root);
                label.Init(quest);
                label.OnLabelClicked += OnLabelClicked;
                labels.Add(label);
            }
        }

        private void RefreshQuestDisplay()
        {
            if (_selectedInProgressQuestLabelIndex.HasValue)
            {
                // An in-progress selection wins if both indexes were set.
                _currentQuestLabel = _inProgressQuestLabels[_selectedInProgressQuestLabelIndex.Value];
            }

            else if (_selectedEndedQuestLabelIndex.HasValue)
            {
                _currentQuestLabel = _endedQuestLabels[_selectedEndedQuestLabelIndex.Value];
            }

            else
            {
                _currentQuestLabel = null;
                // With nothing selected, the detail area is hidden and the current label is
                // cleared.
                questDisplayRoot.SetActive(false);
                return;
            }

            questDisplayRoot.SetActive(true);

            var quest = _currentQuestLabel.Quest;
            tmpQuestTitle.text = quest.DisplayName;
            tmpQuestDescription.text = quest.Description;
            tmpQuestObjectiveDescription.text = quest.Description;
        }
        #endregion

        #region Events

        /// <summary>
        /// Labels report clicks as UIBuildingLabel; any label that is not a UIQuestLabel is
        /// ignored.
        /// </summary>
        private void OnLabelClicked(UIBuildingLabel label)
        {
            if (label is not UIQuestLabel questLabel)
                return;
            
            if (_inProgressQuestLabels.Contains(questLabel))
            {
                _selectedInProgressQuestLabelIndex = _inProgressQuestLabels.IndexOf(questLabel);
                _selectedEndedQuestLabelIndex = null;
            }
            else if (_endedQuestLabels.Contains(questLabel))
            {
                _selectedEndedQuestLabelIndex = _endedQuestLabels.IndexOf(questLabel);
                _selectedInProgressQuestLabelIndex = null;
            }
            else
            {
                Debug.LogError("Quest Label not found in Quest Panel");
            }

            // Runs even for an unknown label. The rebuild destroys the clicked label, and the
            // stored index then picks the label created at that position.
            RefreshPanel();
        }

        #endregion
    }
}
