using System.Collections.Generic;
using System.Linq;
using QuestSystem;
using UnityEngine;
using Xunit;

// Quests: taken at world load or from a giver, objectives met through the game's event channels, completion
// and rewards, tracking on the HUD, and the puzzle gates that quest progress opens.
public class QuestTests : GameTest
{
    /// <summary>
    /// Item ids, the keys of RM.code.ItemDictionary. Fixtures.GiveItem takes names instead, so
    /// "Log" and "Wood Plank" must be the items with these ids, or the obtain objectives never see
    /// them.
    /// </summary>
    const int Log = 2001, Plank = 2002;

    /// <summary>
    /// Read on every use, so after a saved world starts again this is the manager now in charge,
    /// not one from before the load.
    /// </summary>
    static QuestManager Quests => Mainframe.code.QuestManager;

    /// <summary>
    /// Builds an unsaved quest asset from scratch. Its id goes in through SetField, and the manager
    /// matches entries by that id.
    /// </summary>
    public static T NewQuest<T>(string id, params QuestObjective[] objectives) where T : Quest
    {
        var quest = ScriptableObject.CreateInstance<T>();
        quest.name = id;
        EngineHost.SetField(quest, "id", id);
        quest.questObjectives = objectives.ToList();
        return quest;
    }

    /// <summary>
    /// An objective counts only what arrives on the channel it is wired to, and only for its
    /// target. Both fields are set directly.
    /// </summary>
    static T Objective<T>(string channelField, object channel, string targetField, Object target) where T : QuestObjective
    {
        var objective = ScriptableObject.CreateInstance<T>();
        EngineHost.SetField(objective, channelField, channel);
        EngineHost.SetField(objective, targetField, target);
        return objective;
    }

    static QuestObjectiveObtainItem ObtainObjective(int itemId) => Objective<QuestObjectiveObtainItem>(
        "obtainItemEventChannel", Global.code.EventChannelManager.ObtainItemEventChannel, "targetItem", RM.code.ItemDictionary[itemId]);

    // The giver an NPC or a trigger holds; GiveQuest is what its UnityEvent calls.
    static Quest Give(Quest quest)
    {
        var giver = new GameObject("Giver").AddComponent<QuestGiverSingleFixed>();
        EngineHost.SetField(giver, "quest", quest);
        EngineHost.SetField(giver, "questManager", Quests);
        giver.GiveQuest();
        // Returns the manager's own entry, not the asset passed in. Single also fails if giving
        // left no entry or two of them.
        return Quests.AllQuests.Single(q => q.ID == quest.ID);
    }

    // The world as a living player stands in it.
    public static void EnterWorld()
    {
        Fixtures.EnterWorld();
        // A tenth of a second of play after the load, before the test acts.
        Player.Run(0.1f);
    }

    /// <summary>
    /// Gets a field, else a property, public or not. A field that exists but holds null falls
    /// through to a property of the same name. Returns null if neither is found.
    /// </summary>
    static object Member(object owner, string name)
    {
        const System.Reflection.BindingFlags all = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
        return owner.GetType().GetField(name, all)?.GetValue(owner) ?? owner.GetType().GetProperty(name, all)?.GetValue(owner);
    }

    /// <summary>
    /// Single also checks that the id appears exactly once.
    /// </summary>
    static Quest Taken(string id) => Quests.AllQuests.Single(q => q.ID == id);

    [Fact]
    public void ANewWorldStartsWithItsShippedQuestsOnce()
    {
        EnterWorld();

        // The sequence is compared in order, so GatherWood must come before FirstFloor.
        Assert.Equal(new[] { "GatherWood", "FirstFloor" }, Quests.InProgressQuests.Select(q => q.ID));
        // The manager holds a copy; the shipped asset in QuestsDict is never given.
        Assert.NotSame(RM.code.QuestsDict["GatherWood"], Taken("GatherWood"));
        Assert.Equal(QuestStatus.NotGiven, RM.code.QuestsDict["GatherWood"].status);

        // Loading the world again (a host migration, a rejoin) takes nothing twice.
        Quests.OnWorldSceneLoaded();
        // Still the two shipped quests.
        Assert.Equal(2, Quests.AllQuests.Count);
    }

    [Fact]
    public void ObtainingEveryTargetCompletesTheQuestOnce()
    {
        EnterWorld();
        var quest = NewQuest<CompleteAllObjectiveQuest>("q.wood", ObtainObjective(Log), ObtainObjective(Plank));
        var taken = Give(quest);
        var completedActions = 0;
        taken.onQuestCompletedActions.AddListener(() => completedActions++);

        Fixtures.Run(Fixtures.GiveItem("Log"));
        Assert.Equal(QuestObjectiveStatus.Completed, taken.questObjectives[0].Status);
        // With only one of its two objectives met, a complete-all quest stays in progress.
        Assert.Equal(QuestStatus.InProgress, taken.status);
        Fixtures.Run(Fixtures.GiveItem("Wood Plank"));

        Assert.Equal(QuestStatus.Completed, taken.status);
        // Completion actions run once, not once per objective.
        Assert.Equal(1, completedActions);
        // The authored objectives stay untouched for the next player who takes the quest.
        Assert.Equal(QuestObjectiveStatus.NotGiven, quest.questObjectives[0].Status);
    }

    [Fact]
    public void QuestsAndTheirProgressComeBackWhenTheSavedWorldStartsAgain()
    {
        EnterWorld();
        // The two logs complete GatherWood, and crafting the planks meets FirstFloor's first
        // objective.
        Fixtures.Run(Fixtures.GiveItem("Log"));
        Fixtures.Run(Fixtures.GiveItem("Log"));
        Fixtures.Run(CraftPlanks);
        // Held only to show that loading builds new instances; references taken before a save are
        // stale afterwards.
        var before = Taken("FirstFloor");

        Fixtures.Run(Fixtures.SaveAndQuit);
        Fixtures.Run(Fixtures.StartSavedWorld);

        // The saved quests come back without the shipped ones being added on top.
        Assert.Equal(2, Quests.AllQuests.Count);
        Assert.Equal(QuestStatus.Completed, Taken("GatherWood").status);
        var loaded = Taken("FirstFloor");
        Assert.NotSame(before, loaded);
        Assert.Equal(QuestStatus.InProgress, loaded.status);
        Assert.Equal(new[] { QuestObjectiveStatus.Completed, QuestObjectiveStatus.InProgress }, loaded.questObjectives.Select(o => o.Status));
    }

    /// <summary>
    /// Opens the inventory, picks the materials tab, crafts, and closes it again. The steps must
    /// run in this order.
    /// </summary>
    static readonly string[] CraftPlanks = { "key Tab", "click materials", "click CraftingIcon.Craft", "key Tab" };

    [Fact]
    public void CraftingThePlanksAndBuildingTheFloorCompleteTheFirstFloorQuest()
    {
        EnterWorld();
        Fixtures.Run(Fixtures.GiveItem("Log"));
        Fixtures.Run(Fixtures.GiveItem("Log"));
        var quest = Taken("FirstFloor");

        Fixtures.Run(CraftPlanks);
        Assert.Equal(new[] { QuestObjectiveStatus.Completed, QuestObjectiveStatus.InProgress }, quest.questObjectives.Select(o => o.Status));
        Assert.Equal(QuestStatus.InProgress, quest.status);

        // Opens the build menu, selects the floor type by its enum value, builds, and places with
        // a click. The waits give the game time between these steps.
        Fixtures.Run("key B", "click UIBuilding.ChangeSpecificType " + (int)BuildType.S_FloorAndRoof, "click BuildingIcon.Build", "wait 0.1",
            "key Mouse0", "wait 0.1");

        Assert.Equal(QuestObjectiveStatus.Completed, quest.questObjectives[1].Status);
        Assert.Equal(QuestStatus.Completed, quest.status);
        // Its shipped reward, four logs, is given once, however often its completion is reached.
        Quests.CompleteQuest(quest);
        Assert.Equal(4, Global.code.Player.GetItemAmountByID(Log));
    }

    [Fact]
    public void CraftingAtAWorkbenchMeetsTheCraftObjective()
    {
        EnterWorld();
        var taken = Give(NewQuest<BuildOrCraftQuest>("q.beam", Objective<QuestObjectiveCraftItem>("craftItemEventChannel",
            Global.code.EventChannelManager.CraftItemEventChannel, "targetItem", RM.code.ItemDictionary[CraftingWorld.Beam])));
        Fixtures.Run(Fixtures.GiveItem("Wood Plank"));
        Fixtures.Run(Fixtures.GiveItem("Wood Plank"));
        CraftingWorld.Spawn<Workstation>("Buildings/Crafting/Workbench");

        // Holding F opens the workbench; StudyBtn is the button that crafts.
        Fixtures.Run("hold F 0.3", "click WorkstationCraftButton.StudyBtn");

        Assert.Equal(QuestStatus.Completed, taken.status);
    }

    [Fact]
    public void AFoundQuestItemMeetsItsObjectiveWithoutTakingABagSlot()
    {
        EnterWorld();
        // Takes the first letter found; the test fails if there is none.
        var letter = Resources.LoadAll<QuestItem>("Items/Quest/Letter")[0];
        var taken = Give(NewQuest<CompleteAllObjectiveQuest>("q.letter", Objective<QuestObjectiveObtainQuestItem>("obtainQuestItemEventChannel",
            Global.code.EventChannelManager.ObtainQuestItemEventChannel, "targetQuestItemItem", letter)));
        // The letter lies in front of the player, where the level places it.
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        // 1.5 m ahead of the camera, in reach of F. The 0.2 s of play that follows lets it settle
        // before the press.
        Object.Instantiate(letter.gameObject, cam.position + cam.forward * 1.5f, Quaternion.identity);
        Player.Run(0.2f);

        Fixtures.Run("hold F 0.3");

        Assert.Equal(QuestStatus.Completed, taken.status);
        // Picked up straight into the quest without entering storage, and the world object is
        // gone.
        Assert.True(Global.code.Player.playerStorage.IsEmpty());
        Assert.Empty(Object.FindObjectsOfType<QuestItem>());
    }

    [Fact]
    public void GivingAQuestTwiceKeepsOneEntryAndItsProgress()
    {
        EnterWorld();
        var quest = NewQuest<CompleteAllObjectiveQuest>("q.twice", ObtainObjective(Log), ObtainObjective(Plank));
        var taken = Give(quest);
        Fixtures.Run(Fixtures.GiveItem("Log"));

        // Giving again neither adds an entry nor resets progress.
        Give(quest);

        Assert.Same(taken, Quests.AllQuests.Single(q => q.ID == "q.twice"));
        Assert.Equal(QuestObjectiveStatus.Completed, taken.questObjectives[0].Status);
    }

    [Fact]
    public void TrackingAQuestShowsItOnTheHudUntilCleared()
    {
        EnterWorld();
        // true includes inactive objects; the label is hidden until a quest is tracked.
        var hud = Object.FindObjectsOfType<CurrentTrackingQuestLabel>(true).Single();

        // J opens the quest window.
        Fixtures.Run("key J", "click btnTrackQuest");

        Assert.Contains(Quests.CurrentTrackingQuest, Quests.InProgressQuests);
        Assert.True(hud.gameObject.activeSelf);

        Fixtures.Run("key J", "click btnClearCurrentTrackingQuest");

        Assert.Null(Quests.CurrentTrackingQuest);
        Assert.False(hud.gameObject.activeSelf);
    }

    // A networked puzzle piece as the server spawns it, this far ahead of the player's view (behind him if negative).
    static T Spawn<T>(GameObject prefab, float ahead) where T : Component
    {
        var runner = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner;
        var cam = Crest.OceanRenderer.Instance.ViewCamera.transform;
        // The runner spawns from the NetworkObject, which every puzzle prefab carries.
        var spawned = runner.Spawn(prefab.GetComponent<Fusion.NetworkObject>(), cam.position + cam.forward * ahead);
        // One engine step so the spawned piece is live in the scene before the test uses it.
        EngineHost.Step();
        return spawned.GetComponent<T>();
    }

    static GameObject PuzzlePrefab(string name, params System.Type[] types)
    {
        // NetworkObject lets the runner spawn the piece, and Interaction makes it answer F.
        return EngineHost.CreatePrefab(name, new[] { typeof(Fusion.NetworkObject), typeof(Interaction) }.Concat(types).ToArray());
    }

    // F on the piece in view, and time for it to move; turning round with the mouse.
    static readonly string[] PressF = { "wait 0.2", "hold F 0.1", "wait 1.5" };

    /// <summary>
    /// A half turn swaps between the console 1.5 m behind and the door 1.5 m ahead.
    /// </summary>
    static void TurnRound() => Player.Execute("mouse 180 0");

    [Fact]
    public void TheMainConsoleSwitchOpensTheGatedDoorAndLightsTheGatedLamp()
    {
        EnterWorld();
        var consolePrefab = PuzzlePrefab("Console", typeof(QuestProgressCondition), typeof(MainConsole));
        var console = consolePrefab.GetComponent<MainConsole>();
        (console.M_Interaction, console.Switch, console.ToggleGroup) =
            (consolePrefab.GetComponent<Interaction>(), consolePrefab.AddComponent<Animation>(), new GameObject("Lights"));
        // The lights are parented to the console so they spawn with it.
        console.ToggleGroup.transform.SetParent(consolePrefab.transform, false);
        // The spawned console's condition is the gate that both the door and the lamp read.
        var gate = Spawn<MainConsole>(consolePrefab, -1.5f).GetComponent<QuestProgressCondition>();

        var doorPrefab = PuzzlePrefab("GateDoor", typeof(ConditionalDoor));
        var door = doorPrefab.GetComponent<ConditionalDoor>();
        (door.M_Interaction, door.M_Animation, door.ClipName, door.M_Precondition) =
            (doorPrefab.GetComponent<Interaction>(), doorPrefab.AddComponent<Animation>(), "Open", gate);
        door = Spawn<ConditionalDoor>(doorPrefab, 1.5f);

        var lampPrefab = PuzzlePrefab("GateLamp", typeof(ElectricLamp));
        // The lamp can't be pressed and stands 20 m away, so only the gate can light it.
        lampPrefab.GetComponent<Interaction>().enabled = false;
        var light = new GameObject("Light");
        light.transform.SetParent(lampPrefab.transform, false);
        EngineHost.SetField(lampPrefab.GetComponent<ElectricLamp>(), "lampLightSource", light);
        lampPrefab.GetComponent<ElectricLamp>().M_Precondition = gate;
        var lamp = Spawn<ElectricLamp>(lampPrefab, 20f);

        // The first press hits the door while the gate is still closed.
        Fixtures.Run(PressF);
        Assert.False(door.IsOpen);
        Assert.False(lamp.isOn);

        TurnRound();
        // Facing the console: this throws the switch.
        Fixtures.Run(PressF);
        TurnRound();
        // Facing the door again; it now opens.
        Fixtures.Run(PressF);

        Assert.True(gate.IsOK);
        Assert.True(door.IsOpen);
        Assert.True(lamp.isOn);
    }

    [Fact]
    public void AGenericGiverOffersANewQuestOnlyAfterTheCooldownAndTheLastQuestEnded()
    {
        EnterWorld();
        var entry = new RandomItemEntry();
        EngineHost.SetField(entry, "item", RM.code.ItemDictionary[Log]);
        var pool = ScriptableObject.CreateInstance<RandomItemPool>();
        EngineHost.SetField(pool, "randomItemEntries", new[] { entry });
        var template = ScriptableObject.CreateInstance<QuestTemplateGatherSupply>();
        EngineHost.SetField(template, "randomItemPool", pool);
        var prefab = EngineHost.CreatePrefab("Trader", typeof(GenericQuestGiver));
        EngineHost.SetField(prefab.GetComponent<GenericQuestGiver>(), "questTemplates", new List<QuestTemplate> { template });
        EngineHost.SetField(prefab.GetComponent<GenericQuestGiver>(), "questManager", Quests);
        // Ten seconds. Run(11f) below passes it by one second.
        EngineHost.SetField(prefab.GetComponent<GenericQuestGiver>(), "questGenerationCooldown", 10f);
        var giver = Object.Instantiate(prefab).GetComponent<GenericQuestGiver>();

        giver.TryGenerateGenericQuest();
        giver.GiveCurrentNotGivenQuest();
        // The given quest is the last one added. Completing it leaves only the cooldown in the
        // way, so the next try generates nothing.
        Quests.CompleteQuest(Quests.AllQuests.Last());
        giver.TryGenerateGenericQuest();
        Assert.Null(giver.CurrentNotGivenQuest);

        Player.Run(11f);
        giver.TryGenerateGenericQuest();
        giver.GiveCurrentNotGivenQuest();

        var generated = Quests.AllQuests.OfType<GenericQuest>().ToList();
        // One generated quest has been completed and the other is in progress.
        Assert.Equal(2, generated.Count);
        Assert.Single(generated, q => q.status == QuestStatus.InProgress);
    }

    [Fact]
    public void TheQuestWindowListsQuestsInProgressAndEndedAndShowsTheOnePicked()
    {
        EnterWorld();
        Fixtures.Run(Fixtures.GiveItem("Log"));
        var panel = Global.code.UIQuest.GetComponent<QuestSystem.UI.UIQuestPanel>();

        Fixtures.Run("key J");

        Assert.True(panel.gameObject.activeSelf);
        // The label roots are read by member name. A missing member makes the cast yield null and
        // the lookup fail.
        UIQuestLabel[] Listed(string root) => ((Transform)Member(panel, root)).GetComponentsInChildren<UIQuestLabel>();
        Assert.Equal("FirstFloor", Assert.Single(Listed("inProgressQuestLabelRoot")).Quest.ID);
        var done = Assert.Single(Listed("endedQuestLabelRoot"));
        Assert.Equal("GatherWood", done.Quest.ID);
        // Details are hidden until a label is picked.
        Assert.False(((GameObject)Member(panel, "questDisplayRoot")).activeSelf);

        // Picks the label by its quest's id.
        Fixtures.Run("click UIQuestLabel:GatherWood.btnLabel");

        Assert.True(((GameObject)Member(panel, "questDisplayRoot")).activeSelf);
    }
}
