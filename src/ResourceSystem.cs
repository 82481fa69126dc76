/*
 * Component holding inspector-assigned quest, dialogue and condition objects. On Awake, after its
 * base type's Awake, it appends every Quest asset found under the Resources path
 * QuestSystem/Quests to its quests list.
 */
using System.Collections.Generic;
using UnityEngine;
using QuestSystem;
using DialogueSystem;
using Condition;

public class ResourceSystem : StaticInstance<ResourceSystem>
{
    [Header("SingletonScriptableObjects")]
    public QuestManager questManager;
    public DialogueManager dialogueManager;
    public DialogueStateMachine dialogueStateMachine;
    public ConditionEvaluator conditionEvaluator;

    public List<Quest> quests = new List<Quest>();

    private void OnValidate()
    {
    }

    protected override void Awake()
    {
        base.Awake();
        AssembleResources();
    }
    private void AssembleResources()
    {
        // AddRange appends, so quests assigned in the inspector stay, and one that is also loaded
        // here appears twice.
        quests.AddRange(Resources.LoadAll<Quest>("QuestSystem/Quests"));
    }
}
