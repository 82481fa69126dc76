/*
 * Plays conversations through simulated input. Each test builds its dialogue assets in code, with
 * nodes linked to their children by name. It puts an NPC holding that dialogue in front of the
 * camera, presses F to start talking and clicks to move on. It then checks the manager's current
 * node, the dialogue and combat UI, quest progress, the dialogue state machine, and the NPC's
 * call-out audio. Every test calls EnterWorld first, because both the Dialogues property and Npc
 * read objects that exist only once the world is loaded.
 */
using System.Collections.Generic;
using System.Linq;
using DialogueSystem;
using QuestSystem;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// Talking to an NPC: the interaction starts the dialogue, clicks move through its lines, node actions raise
// dialogue states that scene listeners react to, and node conditions pick the branch.
public class DialogueTests : GameTest
{
    /// <summary>
    /// Read from Global.code on every access, so it is valid only after EnterWorld.
    /// </summary>
    static DialogueManager Dialogues => Global.code.DialogueManager;

    static void EnterWorld() => QuestTests.EnterWorld();

    /// <summary>
    /// Children are listed by node name, not by reference, so each name given here must match the
    /// name of another node passed to NewDialogue.
    /// </summary>
    static T Node<T>(string name, params string[] children) where T : DialogueNode
    {
        var node = ScriptableObject.CreateInstance<T>();
        node.name = name;
        node.Children.AddRange(children);
        return node;
    }

    /// <summary>
    /// By default the NPC speaks, with no condition and no action. The condition and action fields
    /// are written only when given, so otherwise the asset keeps its own defaults. A single action
    /// is wrapped in a one-element list.
    /// </summary>
    static DialogueNodeBasic Line(string name, bool byPlayer = false, Condition.Condition condition = null,
        NodeAction action = null, params string[] children)
    {
        var line = Node<DialogueNodeBasic>(name, children);
        EngineHost.SetField(line, "isPlayerSpeaking", byPlayer);
        if (condition != null) EngineHost.SetField(line, "condition", condition);
        if (action != null) EngineHost.SetField(line, "actions", new List<NodeAction> { action });
        return line;
    }

    /// <summary>
    /// Nodes are stored in the order passed, with the start node first in every test.
    /// </summary>
    static Dialogue NewDialogue(params DialogueNode[] nodes)
    {
        var dialogue = ScriptableObject.CreateInstance<Dialogue>();
        EngineHost.SetField(dialogue, "nodes", nodes.ToList());
        return dialogue;
    }

    // An NPC the player can talk to, as its prefab holds the dialogue, standing in front of the player.
    static DialogueInteractable Npc(Dialogue dialogue)
    {
        // Interaction's root is set to the prefab itself, so interacting targets this object.
        var prefab = EngineHost.CreatePrefab("Npc", typeof(DialogueInteractable), typeof(Interaction));
        prefab.GetComponent<Interaction>().root = prefab.transform;
        EngineHost.SetField(prefab.GetComponent<DialogueInteractable>(), "dialogue", dialogue);
        EngineHost.SetField(prefab.GetComponent<DialogueInteractable>(), "dialogueManager", Dialogues);
        // Placed 1.5 m ahead of the view camera, where the player's focus lands.
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        var npc = Object.Instantiate(prefab, cam.position + cam.forward * 1.5f, Quaternion.identity).GetComponent<DialogueInteractable>();
        // The frames run here let the focus settle on the NPC before a test presses F.
        Player.Run(0.2f);
        return npc;
    }

    /// <summary>
    /// One left mouse press moves the conversation to the current node's child.
    /// </summary>
    static void Click() => Fixtures.Run("key Mouse0");

    [Fact]
    public void TalkingToAnNpcHidesTheHudWhileTheLinesRunAndShowsItAfter()
    {
        EnterWorld();
        var greeting = Line("greeting", children: "answer");
        var answer = Line("answer", byPlayer: true);
        Npc(NewDialogue(Node<DialogueNodeStart>("start", "greeting"), greeting, answer));

        // The start node is never shown, so holding F lands straight on its child.
        Fixtures.Run("hold F 0.1");

        Assert.Same(greeting, Dialogues.CurrentNode);
        Assert.False(Global.code.uiCombat.gameObject.activeSelf);
        Assert.True(Global.code.uiDialogue.IsActive);

        Click();
        Assert.Same(answer, Dialogues.CurrentNode);
        // A player line shows the player's name as speaker; the field is private and read by
        // reflection.
        Assert.Equal("Ava", Field<TMPro.TextMeshProUGUI>(Global.code.uiDialogue, "tmpSpeakerName").text);
        // The answer has no children, so this click ends the conversation.
        Click();

        Assert.False(Dialogues.IsInDialogue);
        Assert.False(Global.code.uiDialogue.IsActive);
        Assert.True(Global.code.uiCombat.gameObject.activeSelf);
    }

    /// <summary>
    /// GetField returns null for an unknown name, so a misspelt field name throws
    /// NullReferenceException here.
    /// </summary>
    static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

    /// <summary>
    /// An NPC line's action fires as the line appears, so the quest is given before any click. A
    /// player line's action fires only on the click, so the quest arrives after it.
    /// </summary>
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void ALineActionRaisesItsStateAndTheSceneListenerHandsOutTheQuest(bool byPlayer, bool givenWhenShown)
    {
        EnterWorld();
        var offer = ScriptableObject.CreateInstance<DialogueState>();
        offer.name = "OfferQuest";
        // The action's actionName "OfferQuest" matches this single state's name.
        EngineHost.SetField(Field<DialogueStateMachine>(Dialogues, "dialogueStateMachine"), "states", new List<DialogueState> { offer });
        // The scene's quest board: on the state, its UnityEvent calls the quest giver.
        var board = new GameObject("QuestBoard");
        // The board stays inactive while its components' fields are written, and is switched on
        // only once the listener has its channel and entries.
        board.SetActive(false);
        var giver = board.AddComponent<QuestGiverSingleFixed>();
        EngineHost.SetField(giver, "quest", QuestTests.NewQuest<NormalQuest>("q.board"));
        EngineHost.SetField(giver, "questManager", Mainframe.code.QuestManager);
        var entry = new DialogueStateListenerEntry { state = offer, unityEvent = new UnityEvent() };
        entry.unityEvent.AddListener(giver.GiveQuest);
        EngineHost.SetField(board.AddComponent<DialogueStateListener>(), "channel", Field<DialogueEventChannel>(Dialogues, "dialogueEventChannel"));
        EngineHost.SetField(board.GetComponent<DialogueStateListener>(), "entries", new[] { entry });
        board.SetActive(true);
        var action = new NodeAction { actionName = "OfferQuest", isPlayerAction = byPlayer };
        Npc(NewDialogue(Node<DialogueNodeStart>("start", "line"), Line("line", action: action)));

        Fixtures.Run("hold F 0.1");
        Assert.Equal(givenWhenShown, Mainframe.code.QuestManager.CheckHasInProgressQuestByQuestID("q.board"));

        Click();
        Assert.True(Mainframe.code.QuestManager.CheckHasInProgressQuestByQuestID("q.board"));
        // The raised state is still current after the conversation ends.
        Assert.Same(offer, Field<DialogueStateMachine>(Dialogues, "dialogueStateMachine").CurrentState);
    }

    [Theory]
    [InlineData(false, "ask")]
    [InlineData(true, "thanks")]
    public void TheNpcAnswersWithTheFirstLineWhoseConditionHolds(bool questDone, string expected)
    {
        EnterWorld();
        // Giving a Log is expected to complete the GatherWood quest that the condition checks.
        if (questDone) Fixtures.Run(Fixtures.GiveItem("Log"));
        var done = new Condition.Condition();
        EngineHost.SetField(done, "predicate", "QuestCompleted");
        EngineHost.SetField(done, "parameters", new[] { "GatherWood" });
        // Start lists "thanks" before "ask". With the quest not done, "thanks" fails its condition
        // and "ask" is chosen; with it done, "thanks" wins.
        Npc(NewDialogue(Node<DialogueNodeStart>("start", "thanks", "ask"), Line("thanks", condition: done), Line("ask")));

        Fixtures.Run("hold F 0.1");

        Assert.Equal(expected, Dialogues.CurrentNode.name);
    }

    [Fact]
    public void TalkingAgainMidConversationKeepsTheLineAndEscapeEndsIt()
    {
        EnterWorld();
        Npc(NewDialogue(Node<DialogueNodeStart>("start", "one"), Line("one", children: "two"), Line("two")));
        Fixtures.Run("hold F 0.1");
        Click();

        // Pressing F again mid-conversation must not restart it at "one".
        Fixtures.Run("hold F 0.1");
        Assert.Equal("two", Dialogues.CurrentNode.name);

        Fixtures.Run("key Escape");

        Assert.False(Dialogues.IsInDialogue);
        Assert.True(Global.code.uiCombat.gameObject.activeSelf);
    }

    [Fact]
    public void AnNpcCallsOutToThePlayerComingNearOnceUntilItsCooldownEnds()
    {
        EnterWorld();
        // The NPC's fields are set while its object is inactive, so it starts with them in place.
        var npcObject = new GameObject("Trader", typeof(Animator));
        npcObject.SetActive(false);
        var npc = npcObject.AddComponent<NPC>();
        (npc.idleAnimIndex, npc.noticeVoice) = (1, new[] { new AudioClip { name = "hello", length = 300 } });
        var home = FPSPlayer.code.transform.position + Vector3.forward * 3;
        npcObject.transform.position = home;
        npcObject.SetActive(true);
        // Counts the AudioSources in the scene holding the notice clip, one for each call-out.
        int Calls() => Object.FindObjectsOfType<AudioSource>().Count(s => s.clip == npc.noticeVoice[0]);

        Player.Run(2.5f);
        Assert.Equal(1, Calls());
        Player.Run(3f);
        Assert.Equal(1, Calls());

        // The player walks off and comes back before the cooldown is over: no second call.
        npcObject.transform.position = home + Vector3.forward * 20;
        Player.Run(2f);
        npcObject.transform.position = home;
        Player.Run(2f);
        Assert.Equal(1, Calls());
    }
}
