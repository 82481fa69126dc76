/*
 * Keeps the runtime list of taken quests in a singleton asset. Authored quests are cloned when
 * taken or loaded, and the status queries match list entries by ID. The list is cleared whenever
 * the asset is validated or enabled, so it starts empty each time. OnWorldSceneLoaded adds any
 * initial quests not yet held, then runs the client sync checks. Adding, loading and completing a
 * quest each raise OnUpdateInProgressQuests, which the quest panel uses to rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace QuestSystem
{
    public sealed class QuestManager: SingletonScriptableObject
    {
        #region Field & Property

        private Quest _currentTrackingQuest;

        /// <summary>
        /// Setting this raises OnUpdateCurrentTrackingQuest first, then updates the combat UI label
        /// only when Global.code exists, so the property can be set before that object is present.
        /// </summary>
        public Quest CurrentTrackingQuest
        {
            get => _currentTrackingQuest;
            set
            {
                _currentTrackingQuest = value;
                OnUpdateCurrentTrackingQuest?.Invoke();
                
                if (Global.code)
                    Global.code.uiCombat.SetupCurrentTrackingQuestLabel(value);
            }
        }

        public event Action OnUpdateCurrentTrackingQuest;

        [SerializeField] private Quest[] initialQuests;

        [SerializeField] private List<Quest> allQuests = new List<Quest>();

        [SerializeField] private DialogueSystem.DialogueManager dialogueManager;

        public List<Quest> AllQuests => allQuests;

        /// <summary>
        /// Each access filters allQuests into a new list; NotGiven quests appear in neither
        /// InProgressQuests nor EndedQuests.
        /// </summary>
        public List<Quest> InProgressQuests => allQuests.Where(quest => quest.status == QuestStatus.InProgress).ToList();

        public event Action OnUpdateInProgressQuests;

        public List<Quest> EndedQuests => allQuests
            .Where(quest => quest.status == QuestStatus.Completed || quest.status == QuestStatus.Failed).ToList();

        /// <summary>
        /// Set from outside; CompleteCurrentDialogueQuest completes whatever quest this holds.
        /// </summary>
        public Quest CurrentDialogueQuest { get; set; }

        #endregion

        #region Main

        /// <summary>
        /// Clearing here drops every runtime clone. OnEnable calls this, so the list is empty each
        /// time the asset is enabled, and any inspector edit empties it too.
        /// </summary>
        private void OnValidate()
        {
            allQuests.Clear();
        }

        private void OnEnable()
        {
            OnValidate();
        }

        #endregion

        #region Initialize

        public void OnWorldSceneLoaded()
        {
            BrideBexLogger.Log(this, "QuestManager: OnWorldSceneLoaded");
            ServerCheckInitialQuests();
            ClientRequestSyncQuests();
        }

        /// <summary>
        /// Check if any initial quests are not in progress or ended
        /// </summary>
        public void ServerCheckInitialQuests()
        {
            if (!Global.code)
                return;
            
            BrideBexLogger.Log(this, "<color=red>CheckInitialQuests</color>");

            if (initialQuests == null || initialQuests.Length == 0)
            {
                return;
            }
            
            // Null entries are skipped, and any quest whose ID matches one already in progress or
            // ended is not added.
            foreach (var quest in initialQuests)
            {
                if (!quest)
                    continue;
                
                if (CheckHasInProgressQuest(quest) || CheckHasEndedQuest(quest))
                    continue;

                AddNewQuest(quest);
            }
        }

        /// <summary>
        /// 房间内的玩家操作
        /// </summary>
        private void ClientRequestSyncQuests()
        {
            if (!Global.code)
                return;
            
            // Only a client inside a game session gets past these two checks.
            if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
                return;

            if (!Mainframe.code.GlobalNetworkingHelper.IsClientAndInGameSession)
                return;
            
            var globalData = Mainframe.code.M_GlobalData;
            var runner = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner;

            if (globalData == null || runner == null)
            {
                BrideBexLogger.LogError(this, "ClientRequestSyncQuests: globalData or runner is null");
                return;
            }
        }

        #endregion

        /// <summary>
        /// Returns silently when the same quest object is already listed, before AddNewQuest would
        /// log a warning about it.
        /// </summary>
        public void AddNewQuestAndPropagate(Quest questToAdd)
        {
            if (allQuests.Contains(questToAdd))
                return;
            
            AddNewQuest(questToAdd);
        }

        /// <summary>
        /// Add a quest which has not been taken
        /// </summary>
        /// <param name="questToAdd"></param>
        public void AddNewQuest(Quest questToAdd)
        {
            Debug.Log("<color=red>Try Add Quest</color> " + questToAdd.ID);

            if (allQuests.Contains(questToAdd))
            {
                BrideBexLogger.LogWarning(this, "Quest " + questToAdd.ID + " already taken");
                return;
            }
            
            // The list holds this clone, not the authored asset; its status is set to InProgress
            // before OnTakeQuest runs.
            var questToAddRuntime = questToAdd.Clone();

            questToAddRuntime.status = QuestStatus.InProgress;
            allQuests.Add(questToAddRuntime);
            
            Debug.Log("Quest " + questToAddRuntime.ID + " Added");
            questToAddRuntime.OnTakeQuest();

            OnUpdateInProgressQuests?.Invoke();
        }

        /// <summary>
        /// Takes a saved quest again with its saved progress. An ended quest keeps the authored
        /// objectives, so nothing it waits for can complete it (and reward it) a second time.
        /// </summary>
        public void AddLoadedQuest(QuestInfo questInfo)
        {
            // Gives up when the saved ID is not a key in QuestsDict, or when the quest found under
            // it is already listed.
            if (!RM.code.QuestsDict.TryGetValue(questInfo.ID, out var quest) || allQuests.Contains(quest))
            {
                BrideBexLogger.LogWarning(this, "Loaded quest " + questInfo.ID + " unknown or already taken");
                return;
            }

            var loadedQuest = quest.Clone();
            loadedQuest.status = questInfo.Status;
            allQuests.Add(loadedQuest);
            Debug.Log("Quest " + loadedQuest.ID + " Loaded " + loadedQuest.status);

            // An ended quest gets no OnTakeQuest call and keeps the objective statuses of its
            // clone.
            if (!loadedQuest.IsEnded)
            {
                loadedQuest.OnTakeQuest();
                // Restores statuses pairwise up to the shorter of the two lists: with 3 saved
                // statuses and 2 objectives, only indexes 0 and 1 are set. In-progress entries are
                // not written, because setting InProgress through the setter calls
                // OnEnableQuestObjective.
                for (var i = 0; i < loadedQuest.questObjectives.Count && i < questInfo.ObjectiveStatuses.Count; i++)
                {
                    if (questInfo.ObjectiveStatuses[i] != QuestObjectiveStatus.InProgress)
                        loadedQuest.questObjectives[i].Status = questInfo.ObjectiveStatuses[i];
                }
            }

            OnUpdateInProgressQuests?.Invoke();
        }

        /// <summary>
        /// Runs CompleteQuest, then writes a log line naming the quest.
        /// </summary>
        public void CompleteQuestAndSync(Quest quest)
        {
            CompleteQuest(quest);
            BrideBexLogger.Log(this, "Send QuestManagerCompleteQuestEvent to other players for quest " + quest.name);
        }

        public void CompleteQuest(Quest quest)
        {
            // Only a quest held in the list can complete; any other quest logs an error.
            if (!AllQuests.Contains(quest))
            {
                Debug.LogError($"Cannot find quest {quest} in progress");
                return;
            }

            // A quest that is already Completed returns here, so its actions and rewards run once;
            // any other status, Failed included, goes on.
            if (quest.status == QuestStatus.Completed)
                return;
    
            BrideBexLogger.LogSuccess(this, $"Complete Quest <color=yellow>{quest.name}</color>");
            
            // OnCompleteQuest runs while the old status is still set. The status then becomes
            // Completed before onQuestCompletedActions and the rewards run.
            quest.OnCompleteQuest();
            quest.status = QuestStatus.Completed;
            quest.onQuestCompletedActions.Invoke();

            // Give out rewards
            foreach (var rwd in quest.Rewards)
            {
                // Each reward in Rewards is given in turn.
                rwd.GiveReward();
            }
    
            // Raised after the rewards, so subscribers such as the quest panel find the quest
            // among EndedQuests.
            OnUpdateInProgressQuests?.Invoke();
        }

        /// <summary>
        /// CurrentDialogueQuest must hold a listed quest for this call to complete anything.
        /// </summary>
        public void CompleteCurrentDialogueQuest()
        {
            CompleteQuestAndSync(CurrentDialogueQuest);
        }

        #region Check Quest Status

        public bool CheckHasInProgressQuest(Quest quest)
        {
            // Matches by ID rather than by reference, so a listed clone matches the authored asset
            // whenever the two share an ID.
            return InProgressQuests.Exists(x => x.ID == quest.ID);
        }

        public bool CheckHasEndedQuest(Quest quest)
        {
            return EndedQuests.Exists(x => x.ID == quest.ID);
        }

        public bool CheckHasInProgressQuestByQuestID(string questID)
        {
            return InProgressQuests.Exists(x => x.ID == questID);
        }

        #endregion

        #region Auto Complete Quest by Events

        public void CompleteQuestIfAllQuestObjectivesAreCompleted(QuestObjective questObjective)
        {
            if (!questObjective)
            {
                BrideBexLogger.Log(this, "QuestObjective is null");
                return;
            }

            if (!questObjective.Quest)
            {
                BrideBexLogger.Log(this, $"{questObjective.DisplayName} Quest is null");
                return;
            }

            // All returns true for an empty list, so a quest with no objectives completes on the
            // first call that reaches here; CompleteQuest still skips a quest that is already
            // completed.
            if (questObjective.Quest.questObjectives.All(x => x.Status == QuestObjectiveStatus.Completed))
            {
                CompleteQuestAndSync(questObjective.Quest);
            }
        }

        #endregion
    }
}
