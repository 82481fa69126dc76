/*
 * Generates quests from a randomly chosen template and hands them out. TryGenerateGenericQuest
 * fills CurrentNotGivenQuest only when nothing is pending, the cooldown has passed and the last
 * given quest has ended. GiveCurrentNotGivenQuest then passes the pending quest to the quest
 * manager. It keeps the manager's stored instance, so a new generation stays blocked until that
 * quest ends.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using DialogueSystem;
using UnityEngine.Serialization;
using UnityEngine.Localization;

namespace QuestSystem
{
    public sealed class GenericQuestGiver : MonoBehaviour
    {
        /// <summary>
        /// Measured in seconds of Time.time; 360 means a new quest at most every six minutes.
        /// </summary>
        [SerializeField] private float questGenerationCooldown = 360f;
        [SerializeField] private List<QuestTemplate> questTemplates;
        /// <summary>
        /// Holds the manager's instance rather than the generated one, so its IsEnded reflects the
        /// live quest.
        /// </summary>
        private Quest _currentGivenQuest;
        [SerializeField] private QuestManager questManager;
        [SerializeField] private DialogueManager dialogueManager;

        private string _cashedDialogueLineTemplate;

        public float QuestGenerationCooldown => questGenerationCooldown;

        public float LastQuestGenerationTime { get; private set; }

        public Quest CurrentNotGivenQuest { get; private set; }

        private void OnValidate()
        {
        }

        private void Awake()
        {
            // Time.time minus float.MinValue is about 3.4e38, so the very first cooldown check
            // always passes.
            LastQuestGenerationTime = float.MinValue;
        }

        /// <summary>
        /// Example: a quest generated at t=100 with cooldown 360 allows the next one only after
        /// t=460, and only once the given quest is Completed or Failed. The negations use Unity's
        /// object truth test, so destroyed quest objects count as absent.
        /// </summary>
        public bool IsQuestGenerationAvailable => !CurrentNotGivenQuest &&
                                                  Time.time - LastQuestGenerationTime > questGenerationCooldown &&
                                                  (!_currentGivenQuest || _currentGivenQuest.IsEnded);
        
        /// <summary>
        /// Evaluates the same three conditions as the property and logs each one before returning.
        /// </summary>
        public bool IsQuestGenerationAvailableM() {
            Debug.Log($"!CurrentNotGivenQuest: {!CurrentNotGivenQuest}");
            Debug.Log($"(Time.time - _lastQuestGenerationTime > questGenerationCooldown): {Time.time - LastQuestGenerationTime > questGenerationCooldown}");
            Debug.Log($"(!_currentGivenQuest || _currentGivenQuest.IsEnded): {!_currentGivenQuest || _currentGivenQuest.IsEnded}");
            return !CurrentNotGivenQuest &&
                                                  Time.time - LastQuestGenerationTime > questGenerationCooldown &&
                                                  (!_currentGivenQuest || _currentGivenQuest.IsEnded);
        }

        public void TryGenerateGenericQuest()
        {
            Debug.Log($"GenericQuestGiver {name} is trying to generate a quest");
            if(!IsQuestGenerationAvailable)
                return;
            Debug.Log($"QuestGenerationAvailable!");
            CurrentNotGivenQuest = GenerateQuestFromRandomTemplates();
            // The timestamp is set even when generation returned null for lack of templates, so
            // the cooldown restarts either way.
            LastQuestGenerationTime = Time.time;
        }

        private Quest GenerateQuestFromRandomTemplates()
        {
            if (questTemplates.Count == 0)
            {
                Debug.LogError($"No quest templates found for quest giver {name}");
                return null;
            }

            // Random.Range with int bounds excludes the maximum, so any index from 0 to Count-1
            // can be drawn. The giver's object name is passed to the template.
            return questTemplates[UnityEngine.Random.Range(0, questTemplates.Count)].GenerateQuest(name);
        }

        public void GiveCurrentNotGivenQuest()
        {
            if (!CurrentNotGivenQuest)
            {
                return;
            }
            Debug.Log($"Gave Quest {CurrentNotGivenQuest.DisplayName}");

            questManager.AddNewQuestAndPropagate(CurrentNotGivenQuest);
            // Looks the quest up by ID through Equals and takes the latest match. The result is
            // null if the manager did not store it.
            _currentGivenQuest = questManager.AllQuests.LastOrDefault(q => q.Equals(CurrentNotGivenQuest));
            CurrentNotGivenQuest = null;
        }

        /// <summary>
        /// Works only while a quest is pending and the current dialogue node is a
        /// DialogueNodeBasic.
        /// </summary>
        public void FillDialogueLineWithQuestInfo()
        {
            if (!CurrentNotGivenQuest)
            {
                return;
            }
            var currentDialogueNodeBasic = dialogueManager.CurrentNode as DialogueNodeBasic;
            if(currentDialogueNodeBasic is null)
                return;
            Debug.Log($"Filling dialogue line with quest info");

            // The first non-empty node text is kept as the template, and later calls never
            // overwrite it.
            if (string.IsNullOrEmpty(_cashedDialogueLineTemplate))
            {
                _cashedDialogueLineTemplate = currentDialogueNodeBasic.LocalizedText;
            }

            switch (CurrentNotGivenQuest)
            {
                case null:
                    Debug.LogError($"No quest to give from {name}");
                    return;
                default:
                    Debug.LogError($"Quest type {CurrentNotGivenQuest.GetType()} not supported");
                    break;
            }
        }
    }
}
