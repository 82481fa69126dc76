using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuestSystem;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// Quests: taken at world load or from a giver, objectives met through the game's event channels, completion
// and rewards, tracking on the HUD, and the puzzle gates that quest progress opens.
public class QuestTests : GameTest
{
    const int Log = 2001, Plank = 2002;

    static QuestManager Quests => Mainframe.code.QuestManager;

    // A reward that counts how often the quest manager handed it out.
    public sealed class CountingReward : QuestReward
    {
        public int Given;
        public override void GiveReward() => Given++;
    }

    public static T NewQuest<T>(string id, params QuestObjective[] objectives) where T : Quest
    {
        var quest = ScriptableObject.CreateInstance<T>();
        quest.name = id;
        EngineHost.SetField(quest, "id", id);
        quest.questObjectives = objectives.ToList();
        return quest;
    }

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
        return Quests.AllQuests.Single(q => q.ID == quest.ID);
    }

    // The world as a living player stands in it.
    public static void EnterWorld()
    {
        Fixtures.EnterWorld();
        Player.Run(0.1f);
    }

    static object Member(object owner, string name)
    {
        const System.Reflection.BindingFlags all = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
        return owner.GetType().GetField(name, all)?.GetValue(owner) ?? owner.GetType().GetProperty(name, all)?.GetValue(owner);
    }

    static Quest Taken(string id) => Quests.AllQuests.Single(q => q.ID == id);

    [Fact]
    public void ANewWorldStartsWithItsShippedQuestsOnce()
    {
        EnterWorld();

        Assert.Equal(new[] { "GatherWood", "FirstFloor" }, Quests.InProgressQuests.Select(q => q.ID));
        Assert.NotSame(RM.code.QuestsDict["GatherWood"], Taken("GatherWood"));
        Assert.Equal(QuestStatus.NotGiven, RM.code.QuestsDict["GatherWood"].status);

        // Loading the world again (a host migration, a rejoin) takes nothing twice.
        Quests.OnWorldSceneLoaded();
        Assert.Equal(2, Quests.AllQuests.Count);
    }

    [Fact]
    public void ObtainingTheTargetCompletesTheQuestAndGivesItsRewards()
    {
        EnterWorld();
        var reward = ScriptableObject.CreateInstance<CountingReward>();
        var quest = NewQuest<CompleteAllObjectiveQuest>("q.wood", ObtainObjective(Log), ObtainObjective(Plank));
        EngineHost.SetField(quest, "rewards", new List<QuestReward> { reward });
        var taken = Give(quest);
        var completedActions = 0;
        taken.onQuestCompletedActions.AddListener(() => completedActions++);

        Fixtures.Run(Fixtures.GiveItem("Log"));
        Assert.Equal(QuestObjectiveStatus.Completed, taken.questObjectives[0].Status);
        Assert.Equal(QuestStatus.InProgress, taken.status);
        Fixtures.Run(Fixtures.GiveItem("Wood Plank"));

        Assert.Equal(QuestStatus.Completed, taken.status);
        Assert.Equal(1, reward.Given);
        Assert.Equal(1, completedActions);
        // The authored objectives stay untouched for the next player who takes the quest.
        Assert.Equal(QuestObjectiveStatus.NotGiven, quest.questObjectives[0].Status);
    }

    [Fact]
    public void QuestsAndTheirProgressComeBackWhenTheSavedWorldStartsAgain()
    {
        EnterWorld();
        Fixtures.Run(Fixtures.GiveItem("Log"));
        var before = Taken("FirstFloor");

        Fixtures.Run("key Escape", "click UIGameMenu.btnSaveGame", "wait 1", "click UIGameMenu.btnQuitAndSave", "click UIConfirmation.btnConfirm", "wait 2",
            "click UIMenu.ButtonNewGame", "wait 0.5", "click btnSinglePlayer", "wait 0.5", "click btnStartGame", "wait 3");

        Assert.Equal(2, Quests.AllQuests.Count);
        Assert.Equal(QuestStatus.Completed, Taken("GatherWood").status);
        var loaded = Taken("FirstFloor");
        Assert.NotSame(before, loaded);
        Assert.Equal(QuestStatus.InProgress, loaded.status);
        Assert.All(loaded.questObjectives, o => Assert.Equal(QuestObjectiveStatus.InProgress, o.Status));
    }

    static BuildingPiece Piece(int buildingId)
    {
        var piece = EngineHost.CreatePrefab("Piece" + buildingId, typeof(BuildingPiece)).GetComponent<BuildingPiece>();
        piece.BuildingID = buildingId;
        return piece;
    }

    [Theory]
    [InlineData(3001, QuestObjectiveStatus.Completed)]
    [InlineData(3002, QuestObjectiveStatus.InProgress)]
    public void BuildingThePieceMeetsTheBuildObjective(int builtId, QuestObjectiveStatus expected)
    {
        EnterWorld();
        var objective = Objective<QuestObjectiveBuildBuilding>("buildingEventChannel",
            Global.code.EventChannelManager.BuildingEventChannel, "targetBuilding", Piece(3001));
        var taken = Give(NewQuest<BuildOrCraftQuest>("q.build", objective));

        // What the builder raises when a new piece is placed.
        Global.code.Player.MyBuildController.BuiltEvent.Invoke(Piece(builtId));

        Assert.Equal(expected, taken.questObjectives[0].Status);
    }

    [Fact]
    public void AQuestItemMeetsItsObjectiveWithoutTakingAnInventorySlot()
    {
        EnterWorld();
        var letter = EngineHost.CreatePrefab("Letter", typeof(Item), typeof(QuestItem));
        EngineHost.SetField(letter.GetComponent<QuestItem>(), "questItemID", "letter");
        var objective = Objective<QuestObjectiveObtainQuestItem>("obtainQuestItemEventChannel",
            Global.code.EventChannelManager.ObtainQuestItemEventChannel, "targetQuestItemItem", letter.GetComponent<QuestItem>());
        var taken = Give(NewQuest<CompleteAllObjectiveQuest>("q.letter", objective));
        var picked = 0;
        var found = Utility.Instantiate(letter.GetComponent<Item>());
        found.GetComponent<QuestItem>().OnObtainQuestItem.AddListener(() => picked++);

        Assert.True(Global.code.Player.playerStorage.AddItem(found));

        Assert.Equal(QuestStatus.Completed, taken.status);
        Assert.Equal(1, picked);
        Assert.True(Global.code.Player.playerStorage.IsEmpty());
    }

    [Fact]
    public void GivingAQuestTwiceKeepsOneEntryAndItsProgress()
    {
        EnterWorld();
        var quest = NewQuest<CompleteAllObjectiveQuest>("q.twice", ObtainObjective(Log), ObtainObjective(Plank));
        var taken = Give(quest);
        Fixtures.Run(Fixtures.GiveItem("Log"));

        Give(quest);

        Assert.Same(taken, Quests.AllQuests.Single(q => q.ID == "q.twice"));
        Assert.Equal(QuestObjectiveStatus.Completed, taken.questObjectives[0].Status);
    }

    [Fact]
    public void TrackingAQuestShowsItOnTheHudUntilCleared()
    {
        EnterWorld();
        var hud = Object.FindObjectsOfType<CurrentTrackingQuestLabel>(true).Single();

        Fixtures.Run("key J", "click btnTrackQuest");

        Assert.Contains(Quests.CurrentTrackingQuest, Quests.InProgressQuests);
        Assert.True(hud.gameObject.activeSelf);

        Fixtures.Run("key J", "click btnClearCurrentTrackingQuest");

        Assert.Null(Quests.CurrentTrackingQuest);
        Assert.False(hud.gameObject.activeSelf);
    }

    // A networked puzzle piece as the server spawns it; its prompt is left out (a disabled Interaction).
    static T Spawn<T>(GameObject prefab) where T : Component
    {
        var runner = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner;
        var spawned = runner.Spawn(prefab.GetComponent<Fusion.NetworkObject>(), Global.code.Player.transform.position + Vector3.forward * 3);
        EngineHost.Step();
        return spawned.GetComponent<T>();
    }

    static GameObject PuzzlePrefab(string name, params System.Type[] types)
    {
        var prefab = EngineHost.CreatePrefab(name, new[] { typeof(Fusion.NetworkObject), typeof(Interaction) }.Concat(types).ToArray());
        prefab.GetComponent<Interaction>().enabled = false;
        return prefab;
    }

    [Fact]
    public void TheMainConsoleSwitchOpensTheGatedDoorAndLightsTheGatedLamp()
    {
        EnterWorld();
        var consolePrefab = PuzzlePrefab("Console", typeof(QuestProgressCondition), typeof(MainConsole));
        var console = consolePrefab.GetComponent<MainConsole>();
        (console.M_Interaction, console.Switch, console.ToggleGroup) =
            (consolePrefab.GetComponent<Interaction>(), consolePrefab.AddComponent<Animation>(), new GameObject("Lights"));
        console.ToggleGroup.transform.SetParent(consolePrefab.transform, false);
        console = Spawn<MainConsole>(consolePrefab);
        var gate = console.GetComponent<QuestProgressCondition>();

        var doorPrefab = PuzzlePrefab("GateDoor", typeof(ConditionalDoor));
        var door = doorPrefab.GetComponent<ConditionalDoor>();
        (door.M_Interaction, door.M_Animation, door.ClipName, door.M_Precondition) =
            (doorPrefab.GetComponent<Interaction>(), doorPrefab.AddComponent<Animation>(), "Open", gate);
        door = Spawn<ConditionalDoor>(doorPrefab);

        var lampPrefab = PuzzlePrefab("GateLamp", typeof(ElectricLamp));
        var light = new GameObject("Light");
        light.transform.SetParent(lampPrefab.transform, false);
        EngineHost.SetField(lampPrefab.GetComponent<ElectricLamp>(), "lampLightSource", light);
        lampPrefab.GetComponent<ElectricLamp>().M_Precondition = gate;
        var lamp = Spawn<ElectricLamp>(lampPrefab);

        door.OpenDoor();
        Player.Run(1.5f);
        Assert.False(door.IsOpen);
        Assert.False(lamp.isOn);

        console.ToggleLights();
        Player.Run(1.5f);
        door.OpenDoor();
        Player.Run(0.1f);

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
        EngineHost.SetField(prefab.GetComponent<GenericQuestGiver>(), "questGenerationCooldown", 10f);
        var giver = Object.Instantiate(prefab).GetComponent<GenericQuestGiver>();

        giver.TryGenerateGenericQuest();
        giver.GiveCurrentNotGivenQuest();
        Quests.CompleteQuest(Quests.AllQuests.Last());
        giver.TryGenerateGenericQuest();
        Assert.Null(giver.CurrentNotGivenQuest);

        Player.Run(11f);
        giver.TryGenerateGenericQuest();
        giver.GiveCurrentNotGivenQuest();

        var generated = Quests.AllQuests.OfType<GenericQuest>().ToList();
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
        UIQuestLabel[] Listed(string root) => ((Transform)Member(panel, root)).GetComponentsInChildren<UIQuestLabel>();
        Assert.Equal("FirstFloor", Assert.Single(Listed("inProgressQuestLabelRoot")).Quest.ID);
        var done = Assert.Single(Listed("endedQuestLabelRoot"));
        Assert.Equal("GatherWood", done.Quest.ID);
        Assert.False(((GameObject)Member(panel, "questDisplayRoot")).activeSelf);

        ((UnityEngine.UI.Button)typeof(UIBuildingLabel).GetField("btnLabel", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(done)).onClick.Invoke();

        Assert.True(((GameObject)Member(panel, "questDisplayRoot")).activeSelf);
    }
}
