/*
 * Dialog shown after the network runner shuts down; it explains why and offers a return to the
 * menu or, after a cloud timeout, a reconnect. Init takes its text from the one-shot ExtraReason
 * if set, otherwise from the Fusion ShutdownReason. Back-to-menu saves the game, loads the menu
 * scene and opens the menu UI once it has loaded. Reconnect tears down Global, shows the reconnect
 * panel and has Mainframe reconnect when the menu scene loads.
 */
using System;
using Cysharp.Threading.Tasks;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class UIRunnerShutDown : MonoBehaviour, ISunkenlandUI
{
    [SerializeField] private TextMeshProUGUI tmpTitle;

    [Header("ShutDown Reasons")]
    [SerializeField]
    private TextMeshProUGUI tmpShutDownReason;

    [Header("Buttons")]
    [SerializeField] private Button btnBackToMenu;
    [SerializeField] private Button btnReconnect;

    private void OnEnable()
    {
        // If Init runs while the object is inactive, a later Open re-enables it and this hides the
        // reconnect button Init may have shown.
        btnReconnect.gameObject.SetActive(false);
    }

    public void Open()
    {
        // Keeps Mainframe's flag in step with the dialog's visibility; Close clears it.
        Mainframe.code.UIRunnerShutDownIsOpen = true;
        gameObject.SetActive(true);
    }

    public void Close()
    {
        Mainframe.code.UIRunnerShutDownIsOpen = false;
        gameObject.SetActive(false);
    }

    public RunnerShutdownExtraReason? ExtraReason { get; set; }

    public void Init(ShutdownReason shutdownReason)
    {
        this.Log($"Init: {shutdownReason}");
        btnReconnect.gameObject.SetActive(false);
        if (ExtraReason != null)
        {
            // The extra reason is read once and cleared, so the next shutdown falls back to the
            // Fusion reason unless it is set again.
            var extraReason = ExtraReason.Value;
            ExtraReason = null;
            tmpTitle.text = RunnerShutdownReasonLocalization.GetLocalizedShutdownReasonExtra(extraReason);
            tmpShutDownReason.text = RunnerShutdownReasonLocalization.GetLocalizedShutdownReasonExtraExplanation(extraReason);
        }
        else
        {
            // Prefixes the title with the application version and a space.
            tmpTitle.text = Application.version + " " + RunnerShutdownReasonLocalization.GetLocalizedShutdownReason(shutdownReason);
            tmpShutDownReason.text = RunnerShutdownReasonLocalization.GetLocalizedShutdownReasonExplanation(shutdownReason);
            // Only a cloud timeout offers reconnecting; every other reason leaves the button
            // hidden.
            if (shutdownReason == ShutdownReason.PhotonCloudTimeout)
            {
                btnReconnect.gameObject.SetActive(true);
            }
        }
    }

    private void Awake()
    {
        btnReconnect.onClick.AddListener(OnBtnReconnectClick);
        btnBackToMenu.onClick.AddListener(OnBtnBackToMenuClick);
    }

    private async void OnBtnBackToMenuClick()
    {
        this.Log("OnBtnBackToMenuClick");
        Close();
        Mainframe.code.uiLoadingScreen.Open();
        // Saving completes before the scene change, while the loading screen stays open.
        await Mainframe.code.SaveManager.SaveGameAsync();
        if (Global.code)
        {
            Global.code.InvokeOnLogoutFromSceneWorld();
        }
        Mainframe.code.MenuSceneLoaded -= OnMenuLoadedFromRunnerShutDown;
        // The handler removes itself on its first run, so the menu opens once for this return.
        Mainframe.code.MenuSceneLoaded += OnMenuLoadedFromRunnerShutDown;
        Mainframe.code.LoadScene(GameScene.Menu.ToString());
    }

    private void OnMenuLoadedFromRunnerShutDown()
    {
        this.Log(nameof(OnMenuLoadedFromRunnerShutDown));
        Mainframe.code.UIMenu.Open();
        Mainframe.code.MenuSceneLoaded -= OnMenuLoadedFromRunnerShutDown;
    }

    private void OnBtnReconnectClick()
    {
        BackToMainMenuSceneAndReconnect();
        Close();
    }

    public void BackToMainMenuSceneAndReconnect()
    {
        // Destroys Global before the menu scene loads; the reconnect runs from Mainframe's handler
        // when the load finishes.
        if (Global.code)
        {
            Destroy(Global.code.gameObject);
        }

        Mainframe.code.UIReconnect.Open();
        Mainframe.code.MenuSceneLoaded -= Mainframe.code.Reconnect;
        Mainframe.code.MenuSceneLoaded += Mainframe.code.Reconnect;
        Mainframe.code.LoadScene(GameScene.Menu.ToString());
    }
}
