using System.Linq;
using Photon.Voice.Unity;
using Steamworks;
using TMPro;
using UnityEngine;
using Xunit;

// Talking to other players: text chat, voice chat transmit rules, Steam invites; and the language switch.
public class ChatSocialTests : GameTest
{
    /// <summary>
    /// Walks from the runtime type up through each base type with DeclaredOnly, so a private field
    /// declared on a base class is still found. It throws MissingFieldException when no level
    /// declares the name, so a renamed field fails the test at once instead of yielding a default
    /// value.
    /// </summary>
    static T Field<T>(object target, string name)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new System.MissingFieldException(name);
    }

    // A new world hosted for others to join, as a user starts one.
    static void HostWorld()
    {
        // The order matters: a fresh save folder, then boot, then a new character, then the
        // host-game menu path. The final three-second wait gives the session time to start before
        // the test reads it.
        Fixtures.NewSaveFolder();
        Player.Boot(System.IO.TextWriter.Null);
        Fixtures.Run(Fixtures.NewCharacter);
        Fixtures.Run("click btnHostGame", "wait 0.5", "click btnNewWorld", "type UIWorldCreation.inputFieldWorldName Isle",
            "click UIWorldCreation.btnConfirm", "wait 0.5", "click btnStartGame", "wait 3");
    }

    /// <summary>
    /// Whitespace-only input must close the chat without adding a line to the history.
    /// </summary>
    [Theory]
    [InlineData("hello all", true)]
    [InlineData("   ", false)]
    public void EnterOpensTheChatAndEnterAgainSendsTheLineToEveryone(string typed, bool sent)
    {
        HostWorld();
        var chat = Global.code.uiCombat.UIInGameTextChat;
        // The history text and the root holding on-screen message bubbles are private, so they are
        // read through Field and captured before typing.
        var history = Field<TextMeshProUGUI>(chat, "tmpMessages");
        var shownRoot = Field<Transform>(chat, "chatMessageDisplayRoot");
        var before = history.text;
        var shownBefore = shownRoot.childCount;

        Fixtures.Run("key Return");
        Assert.True(chat.IsChatInputActive);
        Fixtures.Run("type UIInGameTextChat.inputFieldChat " + typed, "key Return");

        Assert.False(chat.IsChatInputActive);
        // Growth of the history text stands for "sent", so the blank case proves nothing was
        // appended.
        Assert.Equal(sent, history.text.Length > before.Length);
        if (!sent) return;
        // The sender's name ends with a closing color tag, so this only matches the tail of the
        // formatted line.
        Assert.EndsWith("Ava</color>: hello all\n", history.text);
        Assert.Equal(shownBefore + 1, shownRoot.childCount);
        // After 5.5 s the bubble under the display root is gone, while the history text keeps the
        // line.
        Player.Run(5.5f);
        Assert.Equal(0, shownRoot.childCount);
    }

    /// <summary>
    /// J normally opens the quest panel. With chat input active, the key must go to the text field
    /// instead.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WhileTypingInTheChatTheMenuKeysTypeInsteadOfOpening(bool typing)
    {
        HostWorld();
        if (typing) Fixtures.Run("key Return");

        Fixtures.Run("key J");

        Assert.Equal(!typing, Global.code.UIQuest.gameObject.activeSelf);
    }

    [Fact]
    public void OpeningTheChatWhileWalkingStopsThePlayer()
    {
        HostWorld();
        // W is held at host level so it stays down across the Enter press. The position is taken
        // after release, and a further second must show no movement and zero forward input.
        Input.HostSetKey(KeyCode.W, true);
        Fixtures.Run("wait 0.5", "key Return");
        Input.HostSetKey(KeyCode.W, false);
        var at = FPSPlayer.code.myTransform.position;

        Fixtures.Run("wait 1");

        Assert.True(Global.code.uiCombat.UIInGameTextChat.IsChatInputActive);
        Assert.Equal(0, InputManager.Instance.MoveY);
        Assert.Equal(at, FPSPlayer.code.myTransform.position);
    }

    /// <summary>
    /// Voice off never transmits. Voice on without push-to-talk transmits. Push-to-talk with no key
    /// held does not.
    /// </summary>
    [Theory]
    [InlineData(false, false, false)]
    [InlineData(true, false, true)]
    [InlineData(true, true, false)]
    public void TheMicrophoneTransmitsAsTheVoiceSettingsAndPushToTalkKeySay(bool voiceOn, bool pushToTalk, bool transmits)
    {
        QuestTests.EnterWorld();
        var voice = Global.code.VoiceChatManager.FusionVoiceClient;

        Fixtures.Run("key Escape", "click UIGameMenu.ButtonSettings", $"set UISettings.toggleEnableVoiceChat {voiceOn}",
            $"set UISettings.toggleEnableVoiceChatPushToTalk {pushToTalk}", "wait 0.1");

        Assert.Equal(transmits, voice.PrimaryRecorder.TransmitEnabled);
    }

    [Fact]
    public void HoldingTInAHostedSessionShowsTheSpeakingIndicatorInTheSessionsVoiceRoom()
    {
        HostWorld();
        // The voice client's nickname is the character name, and its room is named after the
        // Fusion session's name.
        var client = Global.code.VoiceChatManager.FusionVoiceClient.Client;
        Assert.Equal("Ava", client.NickName);
        Assert.Equal(Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.SessionInfo.Name, client.CurrentRoom.Name);
        var indicator = Field<VoiceChatIndicator>(Global.code.uiCombat, "_selfVoiceChatIndicator").gameObject;
        Fixtures.Run("wait 0.1");
        Assert.False(indicator.activeSelf);
        // Counts the frames on which the self indicator is visible while T is held.
        var shownFrames = 0;
        void Count() => shownFrames += indicator.activeSelf ? 1 : 0;

        EngineHost.FrameEnded += Count;
        Fixtures.Run("hold T 0.5");
        EngineHost.FrameEnded -= Count;

        // A range rather than an exact count allows for the frames the indicator takes to appear
        // and hide around the half-second hold.
        Assert.InRange(shownFrames, 10, 20);
        Fixtures.Run("wait 0.1");
        Assert.False(indicator.activeSelf);
    }

    [Fact]
    public void InvitingAnOnlineFriendSendsThemTheSessionToJoin()
    {
        HostWorld();
        SteamManager.Initialized = true;
        SteamUser.SteamID = new CSteamID(7);
        SteamFriends.Friends.Add(new SteamFriend { Id = new CSteamID(11), Name = "Bo", State = EPersonaState.k_EPersonaStateOnline, MediumAvatar = 5 });
        SteamFriends.Friends.Add(new SteamFriend { Id = new CSteamID(12), Name = "Cy", State = EPersonaState.k_EPersonaStateOffline });
        // A 1x2 avatar as Steam gives it, top row first: red over blue.
        SteamUtils.Images[5] = (1, 2, new byte[] { 255, 0, 0, 255, 0, 0, 255, 255 });

        Fixtures.Run("key Escape", "click UIGameMenu.btnInviteSteamFriend", "wait 0.1");

        // Only the online friend, "Bo", may get an entry.
        var entry = Assert.Single(Field<Transform>(Global.code.UIInviteSteamFriend, "friendsListRoot").GetComponentsInChildren<UISteamFriendEntry>());
        Assert.Equal("Bo", Field<TextMeshProUGUI>(entry, "tmpFriendName").text);
        var avatar = (Texture2D)Field<UnityEngine.UI.RawImage>(entry, "imgAvatar").texture;
        // Unity textures have their origin at the bottom-left, so Steam's top row must land at y =
        // 1. Red there and blue at y = 0 shows the rows were flipped on import.
        Assert.Equal((Color.red, Color.blue), (avatar.GetPixel(0, 1), avatar.GetPixel(0, 0)));
        Fixtures.Run("click UISteamFriendEntry.btnInviteToGame");

        var session = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.SessionInfo;
        var invite = Assert.Single(SteamFriends.SentInvites);
        Assert.Equal(new CSteamID(11), invite.friend);
        // The connect string carries the inviter's Steam ID (7), then the session's name, its
        // region and the running application version.
        Assert.Equal($"-steamInviteUserToGame 7 {session.Name} {session.Region} {Application.version}", invite.connect);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AcceptingAFriendsInviteJoinsTheirSessionOnlyFromTheSameVersion(bool sameVersion)
    {
        Fixtures.NewSaveFolder();
        Player.Boot(System.IO.TextWriter.Null);
        Fixtures.Run(Fixtures.NewCharacter);
        SteamManager.Initialized = true;
        SteamFriends.Friends.Add(new SteamFriend { Id = new CSteamID(11), Name = "Bo", State = EPersonaState.k_EPersonaStateOnline });
        // A callbacks processor is created before the join request is raised, so the request has a
        // component to receive it.
        new GameObject("SteamCallbacks").AddComponent<SteamCallbacksProcessor>();
        // The refused case sends a version string other than the running one.
        var version = sameVersion ? Application.version : "0.0.1";

        Callback<GameRichPresenceJoinRequested_t>.Raise(new GameRichPresenceJoinRequested_t
            { m_steamIDFriend = new CSteamID(11), m_rgchConnect = $"-steamInviteUserToGame 11 Isle eu {version}" });

        var entry = Assert.Single(Object.FindObjectsOfType<SteamFriendInvitationEntry>());
        Assert.Equal("Bo", Field<TextMeshProUGUI>(entry, "tmpUserName").text);
        Fixtures.Run("click btnAccept");

        // A join refused for its version leaves the character selection open and keeps a
        // notification on the entry.
        Assert.Equal(!sameVersion, Mainframe.code.uiCharacterSelection.gameObject.activeSelf);
        // The cast uses Unity's object-to-bool conversion, which is false for a null or destroyed
        // object.
        Assert.Equal(!sameVersion, (bool)Field<UINotification>(entry, "_uiNotification"));
        Player.Run(0.5f);
        // The entry goes once the join has started; a refused one stays for the user to reject.
        Assert.Equal(sameVersion, !entry);
    }

    [Fact]
    public void PickingALanguageInTheSettingsSwitchesTheGameToIt()
    {
        Fixtures.NewSaveFolder();
        Player.Boot(System.IO.TextWriter.Null);
        Fixtures.Run("click btnContinue", "wait 0.5", "click UIMenu.ButtonSettings");
        var dropdown = Field<TMP_Dropdown>(Mainframe.code.uiSettings, "dropdownLanguage");
        // Two languages are offered, and the first is selected on a fresh save.
        Assert.Equal(2, dropdown.options.Count);
        Assert.Equal(0, dropdown.value);

        Fixtures.Run("set UISettings.dropdownLanguage 1", "wait 0.1");

        // Choosing index 1 must change both the active localization locale and the stored setting.
        Assert.Equal("zh-Hans", UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal("zh-Hans", Mainframe.code.SettingManager.LocaleCode);
        // Closing and reopening the settings shows the dropdown restored to the stored choice.
        Fixtures.Run("click UISettings.btnClose", "click UIMenu.ButtonSettings", "wait 0.1");
        Assert.Equal(1, dropdown.value);
    }

    [Fact]
    public void KOpensAndClosesTheEntryScreenWithEachEntryListedOnce()
    {
        QuestTests.EnterWorld();
        // A blueprint brings its entry; the two kinds of entry are the screen's categories.
        Fixtures.Run(Fixtures.GiveItem("ChestBlueprint"));
        // The same blueprint given twice must not add a second row.
        Fixtures.Run(Fixtures.GiveItem("ChestBlueprint"));
        var bank = Global.code.uiIDataBank;
        // Passing true also counts inactive rows, so hidden rows are not missed.
        int Rows() => bank.ParentPartFirstLevel.GetComponentsInChildren<BaseLevelPartObj>(true).Length;

        Fixtures.Run("key K");
        Assert.True(bank.gameObject.activeSelf);
        Assert.Equal(3, Rows());
        Fixtures.Run("key K");
        Assert.False(bank.gameObject.activeSelf);
        // The screen is opened by K again before the main panel's tab is clicked. The screen must
        // still be open, with no rows added by the second path.
        Fixtures.Run("key K");
        // The main panel's entry tab while the screen is open.
        Fixtures.Run("click UIMain.ButtonEntry");

        Assert.True(bank.gameObject.activeSelf);
        Assert.Equal(3, Rows());
    }

    [Fact]
    public void AGuideTabShowsItsOwnPageEvenPastChildrenThatAreNoTabs()
    {
        QuestTests.EnterWorld();
        var guide = Object.FindObjectOfType<UIGuidePanel>();

        Fixtures.Run("click Tab1");

        // Only the clicked tab's page is active among contentRoot's direct children. Labels are
        // gathered by component, so children that are not tabs are skipped.
        Assert.Equal(new[] { false, true }, Field<Transform>(guide, "contentRoot").Cast<Transform>().Select(p => p.gameObject.activeSelf));
        Assert.Equal(new[] { false, true }, Field<Transform>(guide, "labelRoot").GetComponentsInChildren<UIBuildingLabel>().Select(t => Field<GameObject>(t, "selectionIndicator").activeSelf));
    }

    /// <summary>
    /// Only a "Player"-tagged object within range switches to combat. The same 10 m with tag "D"
    /// does not, and neither does a player 60 m away.
    /// </summary>
    [Theory]
    [InlineData(10f, "Player", true)]
    [InlineData(60f, "Player", false)]
    [InlineData(10f, "D", false)]
    public void MusicTurnsToCombatWhileALivingCharacterIsNear(float distance, string tag, bool combat)
    {
        QuestTests.EnterWorld();
        var music = new GameObject("Music");
        // Components added to an inactive object do not run Awake until it is activated, so both
        // audio sources are assigned first.
        music.SetActive(false);
        var player = music.AddComponent<MusicPlayer>();
        player.audioSourcePeaceful = music.AddComponent<AudioSource>();
        player.audioSourceCombat = music.AddComponent<AudioSource>();
        music.SetActive(true);
        var raider = new GameObject("Raider") { tag = tag };
        raider.transform.position = FPSPlayer.code.myTransform.position + Vector3.right * distance;
        WorldScene.code.allCharacters.AddItem(raider.transform);

        // Ten seconds gives the volumes time to cross the 0.9 and 0.1 thresholds.
        Player.Run(10f);

        Assert.Equal(combat, player.isInCombat);
        Assert.Equal(combat, player.audioSourceCombat.volume > 0.9f);
        Assert.Equal(combat, player.audioSourcePeaceful.volume < 0.1f);
    }

    /// <summary>
    /// An override of 0 leaves the clip audible to 20 m. A nonzero override such as 50 sets that
    /// maximum distance.
    /// </summary>
    [Theory]
    [InlineData(0f, 20f)]
    [InlineData(50f, 50f)]
    public void ARandomSoundPlaysOneOfItsClipsWhereItStands(float maxDistanceOverride, float heardUpTo)
    {
        QuestTests.EnterWorld();
        var sound = new GameObject("Splash").AddComponent<RandomSound>();
        sound.transform.position = new Vector3(3, 0, 4);
        sound.audioClip = new[] { new AudioClip { name = "a" }, new AudioClip { name = "b" } };
        sound.maxDistanceOverride = maxDistanceOverride;

        sound.Do();

        // The temporary source is found by the name Unity gives objects created for one-shot clips
        // played at a point.
        var played = Assert.Single(Object.FindObjectsOfType<AudioSource>(), s => s.name == "One shot audio");
        Assert.Contains(played.clip, sound.audioClip);
        Assert.Equal(sound.transform.position, played.transform.position);
        Assert.Equal(heardUpTo, played.maxDistance);
    }

    [Fact]
    public void AnOptionStepperStopsAtBothEndsAndReportsEachStep()
    {
        var root = new GameObject("selectorGraphicPreset");
        // The stepper is configured while inactive, so its options, buttons and label are set
        // before it initializes.
        root.SetActive(false);
        var selector = root.AddComponent<LocalizeSelector>();
        EngineHost.SetField(selector, "options", new[] { new UnityEngine.Localization.LocalizedString(), new UnityEngine.Localization.LocalizedString(), new UnityEngine.Localization.LocalizedString() });
        var next = new GameObject("btnNext").AddComponent<UnityEngine.UI.Button>();
        var previous = new GameObject("btnPrevious").AddComponent<UnityEngine.UI.Button>();
        EngineHost.SetField(selector, "btnNext", next);
        EngineHost.SetField(selector, "btnPrevious", previous);
        EngineHost.SetField(selector, "tmpOption", new GameObject("tmpOption", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        var reported = new System.Collections.Generic.List<int>();
        selector.SelectorChangedEvent.AddListener(reported.Add);
        root.SetActive(true);
        // One engine step lets it initialize at index 0, where "previous" is disabled.
        EngineHost.Step();
        Assert.False(previous.interactable);

        next.onClick.Invoke();
        next.onClick.Invoke();

        // Two steps over three options report indices 1 and 2. At index 2 "next" is disabled, and
        // stepping back to 1 re-enables both buttons.
        Assert.Equal(new[] { 1, 2 }, reported);
        Assert.False(next.interactable);
        previous.onClick.Invoke();
        Assert.Equal(1, selector.CurrentOptionIndex);
        Assert.True(next.interactable && previous.interactable);
    }
}
