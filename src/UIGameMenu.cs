/*
 * Drives the in-game menu: Awake binds every button once, and Open chooses which buttons show from
 * the current networking session before making the menu visible. Both quit buttons first check
 * that the player is alive and no save is running, then spawn a confirmation dialog. The dialog's
 * callback runs QuitWithoutSave or QuitAndSave, which close and hide the session if hosting, ask
 * the server to drop this peer if a client, await the runner shutdown and load the Menu scene. The
 * remaining handlers are cheats, which flip the public flags or player stats, and save/load test
 * calls that go straight to SaveManager.
 */
#define ENABLE_LOGS
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Localization;

public sealed class UIGameMenu : MonoBehaviour
{
    [SerializeField] Button btnSaveGame;
    [SerializeField] LocalizedString localizedStringGameSaved;
    [SerializeField] LocalizedString localizedStringSaveGameLater;
    [SerializeField] GameObject PauseObject;
    [SerializeField] Button btnInviteSteamFriend;
    [SerializeField] Button btnServerConsole;
    [SerializeField] Button btnQuitAndSave;
    [SerializeField] LocalizedString quitWithoutSaveConfirmationTitle;
    [SerializeField] LocalizedString quitWithoutSaveConfirmationMessage;
    [SerializeField] Button btnQuitWithoutSaving;
    [SerializeField] LocalizedString logoutConfirmationTitle;
    [SerializeField] LocalizedString logoutConfirmationMessage;
    [SerializeField] LocalizedString logoutHintMustRespawnFirst;
    [SerializeField] LocalizedString logoutHintWaitForSavingToFinish;
    [SerializeField] Button toggleUICombat;
    [SerializeField] Text toggleUICombatTxt;



    /// <summary>
    /// Starts hidden because Awake deactivates it.
    /// </summary>
    public GameObject CheatPanelRoot;

    /// <summary>
    /// Toggled by the cheat methods and by CinematicMode; within this class only CheatUnlimitedAir
    /// and CheatInvincible also change player stats.
    /// </summary>
    public bool unlimitedAir;
    public bool invincible;
    public bool fastertime;
    /// <summary>
    /// Holds the active state HideUI applies on its next call, not whether the UI is currently
    /// hidden.
    /// </summary>
    public bool hideUI;

    /// <summary>
    /// Indexed by AddCustomItem; a missing or null slot is logged and skipped.
    /// </summary>
    [SerializeField] Item[] customItems;
    [SerializeField] Button btnMillionDamage;

    [SerializeField] Button btnTestSaveGame;
    [SerializeField] Button btnLoadGame;
    [SerializeField] Button btnSavePlayer;
    [SerializeField] Button btnLoadAllPlayers;

    [SerializeField] Button btnSaveWorld;
    [SerializeField] Button btnLoadWorld;

    [SerializeField] Button btnTriggerAutoSave;
    [SerializeField] Button btnLoadAutoSave;

    [SerializeField] Button btnTestSave;
    [SerializeField] Button btnTestLoad;

    /// <summary>
    /// Listeners are added once per component lifetime; other public handlers here, such as
    /// ButtonSettings and most cheats, are not bound in this method.
    /// </summary>
    private void Awake()
    {
        btnSaveGame.onClick.AddListener(ButtonSaveGame);
        btnServerConsole.onClick.AddListener(ButtonServerConsole);
        btnInviteSteamFriend.onClick.AddListener(ButtonInviteSteamFriend);
        btnQuitAndSave.onClick.AddListener(ButtonQuitAndSave);
        btnQuitWithoutSaving.onClick.AddListener(ButtonQuitWithoutSave);
        btnMillionDamage.onClick.AddListener(MillionDamage);

        btnTestSaveGame.onClick.AddListener(ButtonTestSaveGame);
        btnLoadGame.onClick.AddListener(LoadGame);
        btnSavePlayer.onClick.AddListener(SavePlayer);
        btnLoadAllPlayers.onClick.AddListener(LoadAllPlayers);

        btnSaveWorld.onClick.AddListener(SaveWorld);
        btnLoadWorld.onClick.AddListener(LoadWorld);

        btnTriggerAutoSave.onClick.AddListener(TriggerAutoSave);
        btnLoadAutoSave.onClick.AddListener(LoadAutoSave);

        btnTestSave.onClick.AddListener(TestSave);
        btnTestLoad.onClick.AddListener(TestLoad);

        toggleUICombat.onClick.AddListener(ButtonToggleUICombat);

        // The cheat panel is hidden at start, whatever its state in the scene.
        CheatPanelRoot.SetActive(false);
    }

    private async void ButtonSaveGame()
    {
        // No save is started while a world is loading; the player only gets a hint.
        if (Mainframe.code.SaveManager.IsLoadingWorld)
        {
            Global.code.uiCombat.AddHint(localizedStringSaveGameLater.GetLocalizedString(), Color.red, -99f, null);
            return;
        }

        // False here, where TriggerAutoSave passes true to the same call.
        await Mainframe.code.SaveManager.SaveGameAsync(false);

        // Shown only after the awaited save finishes; if the save throws, no hint appears.
        Global.code.uiCombat.AddHint(localizedStringGameSaved.GetLocalizedString(), Color.red, -99f, null);
    }

    private void ButtonServerConsole()
    {
        // The other panel opens first, then this menu hides itself.
        Global.code.UIServerConsole.Open();

        Close();
    }

    private void ButtonInviteSteamFriend()
    {
        Global.code.UIInviteSteamFriend.Open();

        Close();
    }

    public void Open()
    {
        var networkingHelper = Mainframe.code.GlobalNetworkingHelper;

        // The server console and quit-without-saving buttons appear only for the host in a
        // session, and inviting is hidden in single player.
        btnServerConsole.gameObject.SetActive(networkingHelper.IsServerAndInGameSession);
        btnInviteSteamFriend.gameObject.SetActive(!networkingHelper.IsInSinglePlayerGameSession);
        btnQuitWithoutSaving.gameObject.SetActive(networkingHelper.IsServerAndInGameSession);

        // Unity's bool conversion treats destroyed objects as false, so a missing player or build
        // controller leaves the label as it was.
        if (Global.code.Player && Global.code.Player.MyBuildController)
        {
            // The label names the action a click will perform: an inactive combat root gets the
            // "show" text, an active one the "hide" text.
            if (!Global.code.uiCombat.CombatRoot.activeSelf)
            {
                toggleUICombatTxt.text = Global.code.Player.MyBuildController.ShowUICombat.GetLocalizedString();
            }
            else
            {
                toggleUICombatTxt.text = Global.code.Player.MyBuildController.HdieUICombat.GetLocalizedString();
            }

        }

        // The pause object is shown only in single-player sessions and hidden otherwise.
        PauseObject.SetActive(networkingHelper.IsInSinglePlayerGameSession);

        gameObject.SetActive(true);
    }


    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void ButtonQuitWithoutSave()
    {
        // A dead player (Health 0 or below, e.g. -5) must respawn before quitting; the hint
        // replaces the dialog.
        if (Global.code.Player.Health <= 0f)
        {
            // An unset LocalizedString yields an empty hint instead of being looked up.
            var localizedString = logoutHintMustRespawnFirst.IsEmpty ? string.Empty : logoutHintMustRespawnFirst.GetLocalizedString();

            Global.code.uiCombat.AddHint(localizedString, Color.red, -99f, null);
            return;
        }

        // Quitting is refused while a save is running, so the shutdown does not overlap it.
        if (Mainframe.code.SaveManager.IsSaving)
        {
            var localizedString = logoutHintWaitForSavingToFinish.IsEmpty ? string.Empty : logoutHintWaitForSavingToFinish.GetLocalizedString();

            Global.code.uiCombat.AddHint(localizedString, Color.red, -99f, null);
            return;
        }

        string title = quitWithoutSaveConfirmationTitle.IsEmpty
            ? string.Empty : quitWithoutSaveConfirmationTitle.GetLocalizedString();
        string message = quitWithoutSaveConfirmationMessage.IsEmpty
            ? string.Empty : quitWithoutSaveConfirmationMessage.GetLocalizedString();

        // The dialog is parented to this menu; QuitWithoutSave runs only if the player confirms.
        UIConfirmation o = Instantiate(RM.code.PrefabUIConfirmation, transform);
        o.Init(title, QuitWithoutSave, message, null);
    }

    async void QuitWithoutSave()
    {
        var globalData = Mainframe.code.M_GlobalData;

        // The menu is hidden and the loading screen shown before any awaited work starts.
        Close();

        Mainframe.code.uiLoadingScreen.Open();
       
        // Start to hide the session on all clients.
        if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            // Closing and hiding the session before disconnecting clients stops it from being
            // joined or listed while the host leaves.
            Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.SessionInfo.IsOpen = false;
            Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.SessionInfo.IsVisible = false;
            globalData.DisconnectAllClients();
        }

        // Set before Shutdown is awaited so the reason is in place when the runner stops.
        Mainframe.code.NetworkManager.LastExtraShutdownReason = RunnerShutdownExtraReason.LogOutFromWorld;

        // Removing before adding keeps exactly one subscription even if this runs twice; removing
        // an absent handler does nothing.
        Mainframe.code.MenuSceneLoaded -= Mainframe.code.BackFromWorldToMenu;
        Mainframe.code.MenuSceneLoaded += Mainframe.code.BackFromWorldToMenu;

        // Clean everything in world
        Global.code.InvokeOnLogoutFromSceneWorld();

        // A client asks the server to drop it before its own runner shuts down.
        if (Mainframe.code.GlobalNetworkingHelper.IsClientAndInGameSession)
        {
            globalData.RPC_ClientRequestServerToDisconnectMe(globalData.Runner.LocalPlayer);
        }

        // The Menu scene loads only after the runner has fully shut down.
        await globalData.Runner.Shutdown();

        Mainframe.code.LoadScene("Menu");
    }

    private void ButtonQuitAndSave()
    {
        if (Global.code.Player.Health <= 0f)
        {
            var localizedString = logoutHintMustRespawnFirst.IsEmpty ? string.Empty : logoutHintMustRespawnFirst.GetLocalizedString();

            Global.code.uiCombat.AddHint(localizedString, Color.red, -99f, null);
            return;
        }

        if (Mainframe.code.SaveManager.IsSaving)
        {
            var localizedString = logoutHintWaitForSavingToFinish.IsEmpty ? string.Empty : logoutHintWaitForSavingToFinish.GetLocalizedString();

            Global.code.uiCombat.AddHint(localizedString, Color.red, -99f, null);
            return;
        }

        string title = logoutConfirmationTitle.IsEmpty
            ? string.Empty : logoutConfirmationTitle.GetLocalizedString();
        string message = logoutConfirmationMessage.IsEmpty
            ? string.Empty : logoutConfirmationMessage.GetLocalizedString();

        UIConfirmation o = Instantiate(RM.code.PrefabUIConfirmation, transform);
        o.Init(title, QuitAndSave, message, null);
    }

    async void QuitAndSave()
    {
        var globalData = Mainframe.code.M_GlobalData;

        Close();

        Mainframe.code.uiLoadingScreen.Open();

        // The save is awaited while the session is still open and before clients are disconnected.
        await Mainframe.code.SaveManager.SaveGameAsync(false);

        // Start to hide the session on all clients.
        if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.SessionInfo.IsOpen = false;
            Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.SessionInfo.IsVisible = false;
            globalData.DisconnectAllClients();
        }

        // Yields to the next player-loop tick after the disconnects; QuitWithoutSave has no such
        // pause.
        await Cysharp.Threading.Tasks.UniTask.Yield();

        Mainframe.code.NetworkManager.LastExtraShutdownReason = RunnerShutdownExtraReason.LogOutFromWorld;

        Mainframe.code.MenuSceneLoaded -= Mainframe.code.BackFromWorldToMenu;
        Mainframe.code.MenuSceneLoaded += Mainframe.code.BackFromWorldToMenu;

        // Clean everything in world
        Global.code.InvokeOnLogoutFromSceneWorld();

        if (Mainframe.code.GlobalNetworkingHelper.IsClientAndInGameSession)
        {
            globalData.RPC_ClientRequestServerToDisconnectMe(globalData.Runner.LocalPlayer);
        }

        await globalData.Runner.Shutdown();

        Mainframe.code.LoadScene("Menu");
    }

    public void ButtonSettings()
    {
        // Settings open first, then this menu closes.
        Mainframe.code.uiSettings.Open(false);

        Close();
    }

    public void ButtonToggleUICombat()
    {
        // Flips the combat UI root; the button label is refreshed by the next Open.
        if (Global.code.uiCombat.CombatRoot.activeSelf)
        {
            Global.code.uiCombat.CombatRoot.SetActive(false);
        }
        else
        {
            Global.code.uiCombat.CombatRoot.SetActive(true);
        }
        Close();
    }

    public void CheatAddOneDay()
    {
        // Reads the day, sets it one higher and logs both, e.g. 4 -> 5.
        var oldDay = EnviroSkyMgr.instance.GetCurrentDay();
        EnviroSkyMgr.instance.SetDays(oldDay + 1);

        BrideBexLogger.Log(this, $"UIGameMenu CheatAddOneDay: {oldDay} -> {EnviroSkyMgr.instance.GetCurrentDay()}");
    }

    public void CheatEnemyAttack()
    {
        GameLogics.code.CommenceSiege();
    }

    public void CheatFreeResearch()
    {
        // Flips a global flag and closes the menu, so a second call turns it off again.
        Global.code.UnLockAllResearch = !Global.code.UnLockAllResearch;
        Close();
    }

    public void CheatFreeBuilding()
    {
        Global.code.FreeBuild = !Global.code.FreeBuild;
        Close();
    }

    public void CheatUnlimitedAir()
    {
        // Turning it on sets air and its cap to 1,000,000; turning it off resets both to 100,
        // dropping any air above that.
        unlimitedAir = !unlimitedAir;

        if (unlimitedAir)
        {
            Global.code.Player.Air = 1000000f;
            Global.code.Player.MaxAir = 1000000f;
        }
        else
        {
            Global.code.Player.Air = 100f;
            Global.code.Player.MaxAir = 100f;
        }

        Close();
    }

    public void CheatInvincible()
    {
        invincible = !invincible;

        // Stats are set once here, not held: health and its cap go to 1,000,000, energy, stamina,
        // hunger and thirst to 100, and bleeding to 0; turning it off only resets health and its
        // cap to 100.
        if (invincible)
        {
            Global.code.Player.Health = 1000000f;
            Global.code.Player.MaxHealth = 1000000f;
            Global.code.Player.Energy = 100f;
            Global.code.Player.Stamina = 100f;
            Global.code.Player.Hunger = 100f;
            Global.code.Player.Thirst = 100f;
            Global.code.Player.Bleeding = 0f;
        }
        else
        {
            Global.code.Player.Health = 100f;
            Global.code.Player.MaxHealth = 100f;
        }

        Close();
    }

    public void CheatDamagePlayer()
    {
        // Deals 20 damage through the normal damage path instead of editing Health directly.
        Global.code.Player.AddHealth(-20f, 1, Vector3.one, true, false, false);

        Close();
    }

    public void CheatSetTime(Slider slider)
    {
        // The slider's own range decides which times of day can be chosen.
        EnviroSkyMgr.instance.SetTimeOfDay(slider.value);
    }

    public void HideUI()
    {
        // hideUI starts false, so the first call hides the combat UI and sets the flag, and the
        // next call shows it again.
        Global.code.uiCombat.gameObject.SetActive(hideUI);
        hideUI = !hideUI;

    }

    public void CinematicMode()
    {
        // The RPG camera's enabled state picks the direction: if it is on, switch to the free
        // camera, otherwise restore the game camera.
        if (RPGCamera.code.GetComponent<RPGCamera>().enabled == true)
        {
            Global.code.uiCombat.gameObject.SetActive(false);
            // Only the flags are set here; player stats are not changed as they are in
            // CheatInvincible.
            invincible = true;
            unlimitedAir = true;
            RPGCamera.code.GetComponent<UnityTemplateProjects.SimpleCameraController>().enabled = true;
            RPGCamera.code.GetComponent<CameraControl>().enabled = false;
            RPGCamera.code.GetComponent<RPGCamera>().enabled = false;
            Close();
            return;
        }
        else
        {
            Global.code.uiCombat.gameObject.SetActive(true);
            invincible = false;
            unlimitedAir = false;
            RPGCamera.code.GetComponent<UnityTemplateProjects.SimpleCameraController>().enabled = false;
            RPGCamera.code.GetComponent<CameraControl>().enabled = true;
            RPGCamera.code.GetComponent<RPGCamera>().enabled = true;
            Close();
            return;
        }


    }

    public void FasterTime()
    {
        // Only the flag flips; nothing in this class reads it.
        fastertime = !fastertime;

        Close();
    }

    public void AddCustomItem(int i)
    {
        // An index past the end or an empty slot is skipped with a warning, e.g. with three items,
        // index 3 logs and returns.
        if (customItems.Length <= i || customItems[i] == null)
        {
            BrideBexLogger.LogWarning(this, $"UICheat: CustomItem with index of {i} not set");
            return;
        }

        Item item = customItems[i];

        // The storage receives the result of Utility.Instantiate, not the array entry itself.
        Global.code.Player.playerStorage.AddItem(Utility.Instantiate(item), true, false);
        BrideBexLogger.LogSuccess(this, $"UICheat: {item.ItemID} added");
    }

    public void MillionDamage()
    {
        BrideBexLogger.Log(this, "UIGameMenu Million Damage");
        // Without a weapon in hand the click only logs.
        if (Global.code.Player.weaponInHand != null)
        {
            Global.code.Player.weaponInHand.damage = 1000000f;
        }
    }

    private void ButtonTestSaveGame()
    {
        BrideBexLogger.Log(this, "UIGameMenu SaveGame");
        Mainframe.code.SaveManager.SaveGame();
    }

    private void LoadGame()
    {
        BrideBexLogger.Log(this, "UIGameMenu LoadGame");
        // False here, where LoadAutoSave passes true to the same call.
        Mainframe.code.SaveManager.LoadGame(false);
    }

    private void SavePlayer()
    {
        BrideBexLogger.Log(this, "UIGameMenu SavePlayer");
        Global.code.uiCombat.AddHint("SavePlayer", Color.red, -99f, null);
        Mainframe.code.SaveManager.SavePlayer(false);
    }

    private void LoadAllPlayers()
    {
        BrideBexLogger.Log(this, "UIGameMenu LoadPlayer");
        // Logs and shows a hint only; no SaveManager call is made.
        Global.code.uiCombat.AddHint("LoadPlayer", Color.red, -99f, null);
    }

    private void SaveWorld()
    {
        BrideBexLogger.Log(this, "UIGameMenu SaveWorld");
        Global.code.uiCombat.AddHint("SaveWorld", Color.red, -99f, null);
        Mainframe.code.SaveManager.SaveWorld();
    }

    private async void LoadWorld()
    {
        BrideBexLogger.Log(this, "UIGameMenu LoadWorld");
        Global.code.uiCombat.AddHint("LoadWorld", Color.red, -99f, null);
        await Mainframe.code.SaveManager.LoadWorldAsync(false);
    }

    private async void TriggerAutoSave()
    {
        BrideBexLogger.Log(this, "UIGameMenu TriggerAutoSave");
        // The same save as ButtonSaveGame but with true, and without the loading check or the
        // completion hint.
        await Mainframe.code.SaveManager.SaveGameAsync(true);
    }

    private void LoadAutoSave()
    {
        BrideBexLogger.Log(this, "UIGameMenu LoadAutoSave");
        Mainframe.code.SaveManager.LoadGame(true);
    }

    private void TestSave()
    {
        BrideBexLogger.Log(this, "UIGameMenu TestSave");
        Mainframe.code.SaveManager.TestSave();
    }

    private void TestLoad()
    {
        BrideBexLogger.Log(this, "UIGameMenu TestLoad");
        Mainframe.code.SaveManager.TestLoad();
    }
}
