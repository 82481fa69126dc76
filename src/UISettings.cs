/*
 * Drives the in-game settings window. It wires every toggle, slider, selector and dropdown to a
 * matching property on Mainframe.code.SettingManager, fills those controls from the stored values,
 * and switches between the general, keybinding, graphics, audio and controller panels. Awake
 * registers the listeners once. Open then loads settings, refreshes every panel and shows the
 * general panel, while Close returns to the menu it came from and saves. Controls write their
 * values into SettingManager as soon as they change, so the save on Close persists whatever was
 * edited. Keybinding capture is polled from Update while a button waits for a key, and display
 * moves run as a coroutine on Mainframe.code.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.XInput;
using UnityEngine.UI;
/// <summary>
/// Awake dereferences most serialized references with no null checks, so they must be assigned in
/// the inspector.
/// </summary>
public sealed class UISettings : MonoBehaviour
{
    /// <summary>
    /// Filled by InitPanelKeybinding. These buttons are refreshed together and scanned for
    /// conflicting keys when a new key is bound.
    /// </summary>
    private readonly List<LocalizedKeybindingButton> _keybindingButtons = new List<LocalizedKeybindingButton>();
    /// <summary>
    /// Set by Open and read by Close to choose between returning to the title menu or the in-game
    /// menu.
    /// </summary>
    private bool _inTitleMenu;

    [Header("Panel Root GameObjects")] [SerializeField]
    private GameObject panelGeneral;

    [SerializeField] private GameObject panelKeybinding;
    [SerializeField] private GameObject panelGraphics;
    [SerializeField] private GameObject panelAudio;
    [SerializeField] private GameObject panelControllers;

    [Header("Panel Toggles")] [SerializeField]
    private ToggleGroup panelToggleGroup;

    [SerializeField] private Toggle togglePanelGeneral;
    [SerializeField] private Toggle togglePanelKeybinding;
    [SerializeField] private Toggle togglePanelGraphics;
    [SerializeField] private Toggle togglePanelAudio;
    [SerializeField] private Toggle togglePanelControllers;

    [Header("Buttons")] [SerializeField] private Button btnResetToDefaultSettings;
    [SerializeField] private Button btnClose;

    /// <summary>
    /// At most one of these two panels is shown. RefreshControllersPanel chooses between them from
    /// the current gamepad type.
    /// </summary>
    [SerializeField] private GameObject xInputPanel;

    [SerializeField] private GameObject dualShock4Panel;

    /// <summary>
    /// Non-null while a keybinding button waits for a key. RespondToKeyBindingInput checks input
    /// each frame until a key is held, then clears it.
    /// </summary>
    private LocalizedKeybindingButton CurrentBindingKeyButton { get; set; }

    [SerializeField] private Toggle toggleCameraShake;

    [SerializeField] private LocalizeSelector selectorAimDownSight;

    [SerializeField] private Toggle toggleEnableNetworkStatusDisplay = default;
    [SerializeField] private Toggle toggleEnableTutorial = default;


    [Header("Language")]     [SerializeField] private TMP_Dropdown dropdownLanguage;

    [Header("Input")] [SerializeField] private Slider sliderMouseSensitivity = default;
    [SerializeField] private Slider sliderMouseSensitivityADS = default;

    [SerializeField] private LocalizeSelector selectorInvertMouseAxisX = default;
    [SerializeField] private LocalizeSelector selectorInvertMouseAxisY = default;

    [Header("Controller")] [SerializeField]
    private Slider sliderDeadZoneLeftStick;

    [SerializeField] private Slider sliderDeadZoneRightStick;

    [SerializeField] private Slider sliderRightStickSensitivity;

    [SerializeField] private Slider sliderControllerAimSensitivity;

    [Header("Audio")] [SerializeField] private Slider sliderMasterVolume;
    [SerializeField] private Slider sliderMusicVolume;
    [SerializeField] private Slider sliderSFXVolume;
    [SerializeField] private UIMicrophoneSelection uiMicrophoneSelection;
    /// <summary>
    /// Read-only access to the serialized microphone picker.
    /// </summary>
    public UIMicrophoneSelection UIMicrophoneSelection => uiMicrophoneSelection;

    [SerializeField] [Header("Voice Chat")] private Toggle toggleEnableVoiceChat;
    [SerializeField] private Toggle toggleEnableVoiceChatPushToTalk;
    [SerializeField] private Slider sliderVoiceChatVolume;
    [SerializeField] private Slider sliderVoiceChatMicrophoneVolume;


    [SerializeField] [Header("Display")] private TMP_Dropdown displayDropdown;
    /// <summary>
    /// Holds the running display move. While it is non-null, further display selections are refused
    /// until SwitchDisplayCoroutine clears it.
    /// </summary>
    private Coroutine _switchDisplayCoroutine;

    [SerializeField] private TMP_Dropdown resolutionDropdown;
    /// <summary>
    /// Raw copy of Screen.resolutions, taken again on each resolution refresh.
    /// </summary>
    private Resolution[] _resolutions;
    /// <summary>
    /// Dropdown option i shows entry i of this list, so OnSelectedResolutionChanged indexes it with
    /// the dropdown value. The list and the options are always rebuilt together.
    /// </summary>
    private List<Resolution> _filteredResolutions = new List<Resolution>();


    [SerializeField] private LocalizeSelector selectorFullscreen;

    [SerializeField] [Header("Graphics")] private LocalizeSelector selectorVsync;
    [SerializeField] private LocalizeSelector selectorGraphicPreset;
    [SerializeField] private LocalizeSelector selectorShadowResolution;

    [SerializeField] private LocalizeSelector selectorShadowQuality;

    [SerializeField] private Slider sliderShadowDistance;

    [SerializeField] private LocalizeSelector selectorTextureQuality;

    [SerializeField] private Slider sliderFieldOfView;

    [SerializeField] private Toggle toggleIsAutoSaveEnabled;


    /// <summary>
    /// Runs once. The control listeners in Init are attached before the dropdown listeners in
    /// InitDropdowns. Values are pushed into the controls only later, by Open.
    /// </summary>
    private void Awake()
    {
        Init();
        InitPanelToggles();
        InitButtons();
        InitDropdowns();
    }

    private void InitPanelToggles()
    {
        togglePanelGeneral.onValueChanged.AddListener(ToggleGeneral);
        togglePanelKeybinding.onValueChanged.AddListener(ToggleKeybinding);
        togglePanelGraphics.onValueChanged.AddListener(ToggleGraphics);
        togglePanelAudio.onValueChanged.AddListener(ToggleAudio);
        togglePanelControllers.onValueChanged.AddListener(ToggleControllers);
    }

    private void InitButtons()
    {
        btnResetToDefaultSettings.onClick.AddListener(ResetToDefaultSettings);
        btnClose.onClick.AddListener(Close);
    }

    private void Init()
    {
        InitPanelGeneralPanel();
        InitPanelKeybinding();
        InitPanelGraphics();
        InitAudioPanel();
    }

    private void InitDropdowns()
    {
        displayDropdown.onValueChanged.AddListener(OnSelectedDisplayChanged);
        resolutionDropdown.onValueChanged.AddListener(OnSelectedResolutionChanged);
    }

    /// <summary>
    /// Copies values from SettingManager and QualitySettings into every panel's controls. Open
    /// calls it after loading, and the reset button calls it after restoring defaults.
    /// </summary>
    private void RefreshPanels()
    {
        RefreshGeneralPanel();
        RefreshKeybindingPanel();
        RefreshGraphicsPanel();
        RefreshAudioPanel();
        RefreshControllersPanel();
    }

    /// <summary>
    /// The XInput layout is shown when there is no gamepad or when the gamepad is anything other
    /// than a DualShock 4 HID device. Only a DualShock 4 switches to the other panel.
    /// </summary>
    private void RefreshControllersPanel()
    {
        BrideBexLogger.Log(this, $"RefreshControllersPanel: Gamepad.current = {Gamepad.current}");
        if (Gamepad.current == null)
        {
            xInputPanel.SetActive(true);
            dualShock4Panel.SetActive(false);
            return;
        }

        var gamepad = Gamepad.current;
        switch (gamepad)
        {
            case DualShock4GamepadHID _:
                xInputPanel.SetActive(false);
                dualShock4Panel.SetActive(true);
                break;
            case XInputController:
                xInputPanel.SetActive(true);
                dualShock4Panel.SetActive(false);
                break;
            default:
                xInputPanel.SetActive(true);
                dualShock4Panel.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Runs every frame while the window is active. The keybinding work inside is skipped unless a
    /// button is waiting for a key.
    /// </summary>
    private void Update()
    {
        RespondToKeyBindingInput();
    }

    /// <summary>
    /// inTitleMenu decides where Close returns to.
    /// </summary>
    public void Open(bool inTitleMenu)
    {
        BrideBexLogger.Log(this, "Open");
        _inTitleMenu = inTitleMenu;

        // Settings are loaded before RefreshPanels so that the controls show the stored values.
        LoadSettings();

        RefreshPanels();

        gameObject.SetActive(true);

        // The combat HUD is hidden only when Global.code exists.
        if (Global.code)
        {
            Global.code.uiCombat.Close();
        }


        // Every open resets the selection to the general panel. All toggles go off, all panels are
        // hidden, then the general toggle is turned on and its panel is activated directly instead
        // of relying on the toggle's change event.
        panelToggleGroup.SetAllTogglesOff();
        CloseAllPanel();
        togglePanelGeneral.isOn = true;
        panelGeneral.SetActive(true);
    }

    private void CloseAllPanel()
    {
        panelGeneral.SetActive(false);
        panelKeybinding.SetActive(false);
        panelGraphics.SetActive(false);
        panelAudio.SetActive(false);
        panelControllers.SetActive(false);
    }

    /// <summary>
    /// Returns either to the title menu or to the in-game menu plus combat HUD, depending on how
    /// Open was called. It then hides the window and saves the settings held by SettingManager.
    /// </summary>
    public void Close()
    {
        BrideBexLogger.Log(this, "Close");

        if (_inTitleMenu)
        {
            Mainframe.code.UIMenu.Open();
        }
        else
        {
            Global.code.uiGameMenu.Open();
            Global.code.uiCombat.Open();
            // While the player has a driving object, the combat HUD's boat keybinding display is
            // also refreshed.
            if (Global.code.Player.drivingObject)
            {
                Global.code.uiCombat.FreshBoatKeyBinding();
            }
        }

        gameObject.SetActive(false);

        // This is the only save in this class. Edits are already held in SettingManager through
        // the control listeners.
        Mainframe.code.SettingManager.SaveSettings();
    }

    /// <summary>
    /// Each panel toggle shows its panel while on and hides it when off. The toggle group keeps
    /// only one toggle on at a time.
    /// </summary>
    private void ToggleGeneral(bool isOn)
    {
        panelGeneral.SetActive(isOn);
    }

    private void ToggleKeybinding(bool isOn)
    {
        panelKeybinding.SetActive(isOn);
    }

    private void ToggleGraphics(bool isOn)
    {
        panelGraphics.SetActive(isOn);
    }

    private void ToggleAudio(bool value)
    {
        panelAudio.SetActive(value);
    }

    private void ToggleControllers(bool isOn)
    {
        panelControllers.SetActive(isOn);
    }

    /// <summary>
    /// Registers listeners for the general panel, which also holds the mouse and controller input
    /// settings. The language dropdown is filled before its listener is attached, so setting its
    /// first value here does not write LocaleCode.
    /// </summary>
    private void InitPanelGeneralPanel()
    {
        toggleCameraShake.onValueChanged.AddListener(OnToggleCameraShakeValueChanged);
        selectorAimDownSight.SelectorChangedEvent.AddListener(OnSelectorAimDownSightChanged);
        toggleEnableNetworkStatusDisplay.onValueChanged.AddListener(OnToggleEnableNetworkStatusDisplayValueChanged);
        toggleEnableTutorial.onValueChanged.AddListener(OnToggleEnableTutorialValueChanged);
        toggleIsAutoSaveEnabled.onValueChanged.AddListener(OnToggleIsAutoSaveEnabledValueChanged);
        RefreshLanguageDropdown();
        dropdownLanguage.onValueChanged.AddListener(OnDropdownLanguageValueChanged);
        sliderMouseSensitivity.onValueChanged.AddListener(OnSliderSensitivityValueChanged);
        sliderMouseSensitivityADS.onValueChanged.AddListener(OnSliderMouseSensitivityADSValueChanged);
        selectorInvertMouseAxisX.SelectorChangedEvent.AddListener(OnSelectorInvertMouseAxisXChanged);
        selectorInvertMouseAxisY.SelectorChangedEvent.AddListener(OnSelectorInvertMouseAxisYChanged);
        sliderDeadZoneLeftStick.onValueChanged.AddListener(OnSliderDeadZoneLeftStickValueChanged);
        sliderDeadZoneRightStick.onValueChanged.AddListener(OnSliderDeadZoneRightStickValueChanged);
        sliderRightStickSensitivity.onValueChanged.AddListener(OnSliderRightStickSensitivityValueChanged);
        sliderControllerAimSensitivity.onValueChanged.AddListener(OnSliderControllerAimSensitivityValueChanged);
    }

    private void OnToggleCameraShakeValueChanged(bool value)
    {
        Mainframe.code.SettingManager.EnableCameraShake = value;
    }

    /// <summary>
    /// The selector index is cast directly to AimDownSightMode, so the selector's option order must
    /// match the enum's values.
    /// </summary>
    private void OnSelectorAimDownSightChanged(int value)
    {
        Mainframe.code.SettingManager.AimDownSightMode = (AimDownSightMode)value;
    }

    private void OnToggleEnableNetworkStatusDisplayValueChanged(bool value)
    {
        Mainframe.code.SettingManager.EnableNetworkStatusDisplay = value;
    }

    private void OnToggleEnableTutorialValueChanged(bool value)
    {
        Mainframe.code.SettingManager.EnableTutorial = value;
    }

    /// <summary>
    /// Setting isOn or value on these controls raises their change events when the value differs.
    /// Each listener then writes back the value just read, so the stored setting stays the same.
    /// </summary>
    private void RefreshGeneralPanel()
    {
        toggleCameraShake.isOn = Mainframe.code.SettingManager.EnableCameraShake;
        selectorAimDownSight.ChangeDisplayedOption((int)Mainframe.code.SettingManager.AimDownSightMode);
        toggleEnableNetworkStatusDisplay.isOn = Mainframe.code.SettingManager.EnableNetworkStatusDisplay;
        toggleEnableTutorial.isOn = Mainframe.code.SettingManager.EnableTutorial;
        toggleIsAutoSaveEnabled.isOn = Mainframe.code.SettingManager.IsAutoSaveEnabled;

        // The options and selection are rebuilt each time so they follow the current locale list.
        // By now the listener is attached, so it receives the selected locale's index.
        RefreshLanguageDropdown();
        sliderMouseSensitivity.value = Mainframe.code.SettingManager.MouseSensitivity;
        sliderMouseSensitivityADS.value = Mainframe.code.SettingManager.MouseSensitivityADS;
        // Option 0 means not inverted and option 1 means inverted.
        selectorInvertMouseAxisX.ChangeDisplayedOption(Mainframe.code.SettingManager.InvertMouseAxisX ? 1 : 0);
        selectorInvertMouseAxisY.ChangeDisplayedOption(Mainframe.code.SettingManager.InvertMouseAxisY ? 1 : 0);
        sliderDeadZoneLeftStick.value = Mainframe.code.SettingManager.DeadZoneLeftStick;
        sliderDeadZoneRightStick.value = Mainframe.code.SettingManager.DeadZoneRightStick;
        sliderRightStickSensitivity.value = Mainframe.code.SettingManager.RightStickSensitivity;
        sliderControllerAimSensitivity.value = Mainframe.code.SettingManager.ControllerAimSensitivity;
    }

    /// <summary>
    /// A dropdown index refers to the same position in AvailableLocales, which is the order
    /// RefreshLanguageDropdown uses to build the options.
    /// </summary>
    private void OnDropdownLanguageValueChanged(int value)
    {
        Mainframe.code.SettingManager.LocaleCode =
            UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales.Locales[value].Identifier.Code;
    }


    private void RefreshLanguageDropdown()
    {
        dropdownLanguage.ClearOptions();

        var currentLocale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale;

        // Each option starts as a key built from the locale's code, for example locale_en, before
        // Localize is applied to the dropdown.
        var optionDatas = UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales.Locales
            .Select(locale => new TMP_Dropdown.OptionData($"locale_{locale.Identifier.Code}")).ToList();
        dropdownLanguage.AddOptions(optionDatas);
        dropdownLanguage.Localize("Locale");
        // IndexOf gives -1 when the selected locale is not in the available list.
        dropdownLanguage.value = UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales.Locales
            .IndexOf(currentLocale);
    }

    private void OnSliderSensitivityValueChanged(float value)
    {
        Mainframe.code.SettingManager.MouseSensitivity = value;
    }

    private void OnSliderMouseSensitivityADSValueChanged(float value)
    {
        Mainframe.code.SettingManager.MouseSensitivityADS = value;
    }

    private void OnSelectorInvertMouseAxisXChanged(int value)
    {
        // Any index above zero counts as inverted. The same rule applies to the Y axis below.
        Mainframe.code.SettingManager.InvertMouseAxisX = value > 0;
    }

    private void OnSelectorInvertMouseAxisYChanged(int value)
    {
        Mainframe.code.SettingManager.InvertMouseAxisY = value > 0;
    }

    private void OnSliderDeadZoneLeftStickValueChanged(float value)
    {
        Mainframe.code.SettingManager.DeadZoneLeftStick = value;
    }

    private void OnSliderDeadZoneRightStickValueChanged(float value)
    {
        Mainframe.code.SettingManager.DeadZoneRightStick = value;
    }

    private void OnSliderRightStickSensitivityValueChanged(float value)
    {
        Mainframe.code.SettingManager.RightStickSensitivity = value;
    }

    private void OnSliderControllerAimSensitivityValueChanged(float value)
    {
        Mainframe.code.SettingManager.ControllerAimSensitivity = value;
    }

    #region Audio

    /// <summary>
    /// The music and SFX sliders, and the two voice chat sliders in InitVoiceChat, get a lowest
    /// value of 0.0001 instead of zero. The master slider keeps its inspector minimum.
    /// </summary>
    private void InitAudioPanel()
    {
        sliderMasterVolume.onValueChanged.AddListener(OnSliderMasterVolumeValueChanged);
        sliderMusicVolume.onValueChanged.AddListener(OnSliderMusicVolumeValueChanged);
        sliderSFXVolume.onValueChanged.AddListener(OnSliderSfxVolumeValueChanged);
        sliderMusicVolume.minValue = 0.0001f;
        sliderSFXVolume.minValue = 0.0001f;

        InitVoiceChat();
    }

    /// <summary>
    /// The voice chat controls sit on the audio panel and are refreshed with it.
    /// </summary>
    private void RefreshAudioPanel()
    {
        sliderMasterVolume.value = Mainframe.code.SettingManager.MasterVolume;
        sliderMusicVolume.value = Mainframe.code.SettingManager.MusicVolume;
        sliderSFXVolume.value = Mainframe.code.SettingManager.SfxVolume;

        toggleEnableVoiceChat.isOn = Mainframe.code.SettingManager.EnableVoiceChat;
        toggleEnableVoiceChatPushToTalk.isOn = Mainframe.code.SettingManager.EnableVoiceChatPushToTalk;
        sliderVoiceChatVolume.value = Mainframe.code.SettingManager.VoiceChatVolume;
        sliderVoiceChatMicrophoneVolume.value = Mainframe.code.SettingManager.VoiceChatMicrophoneVolume;
    }

    private void OnSliderMasterVolumeValueChanged(float value)
    {
        Mainframe.code.SettingManager.MasterVolume = value;
    }

    private void OnSliderMusicVolumeValueChanged(float value)
    {
        Mainframe.code.SettingManager.MusicVolume = value;
    }

    private void OnSliderSfxVolumeValueChanged(float value)
    {
        Mainframe.code.SettingManager.SfxVolume = value;
    }

    private void OnToggleEnableVoiceChatValueChanged(bool value)
    {
        Mainframe.code.SettingManager.EnableVoiceChat = value;
    }

    private void OnToggleEnableVoiceChatPushToTalkValueChanged(bool value)
    {
        Mainframe.code.SettingManager.EnableVoiceChatPushToTalk = value;
    }

    private void OnSliderVoiceChatVolumeValueChanged(float value)
    {
        Mainframe.code.SettingManager.VoiceChatVolume = value;
    }

    private void OnSliderVoiceChatMicrophoneVolumeValueChanged(float value)
    {
        Mainframe.code.SettingManager.VoiceChatMicrophoneVolume = value;
    }

    /// <summary>
    /// Called from InitAudioPanel. It links the voice chat toggles and sliders to their
    /// SettingManager properties.
    /// </summary>
    private void InitVoiceChat()
    {
        toggleEnableVoiceChat.onValueChanged.AddListener(OnToggleEnableVoiceChatValueChanged);
        toggleEnableVoiceChatPushToTalk.onValueChanged.AddListener(OnToggleEnableVoiceChatPushToTalkValueChanged);
        sliderVoiceChatVolume.onValueChanged.AddListener(OnSliderVoiceChatVolumeValueChanged);
        sliderVoiceChatVolume.minValue = 0.0001f;
        sliderVoiceChatMicrophoneVolume.onValueChanged.AddListener(OnSliderVoiceChatMicrophoneVolumeValueChanged);
        sliderVoiceChatMicrophoneVolume.minValue = 0.0001f;
    }

#endregion


#region Keybindings

    /// <summary>
    /// GetComponentsInChildren without arguments skips inactive objects, so only buttons on objects
    /// that are active during Awake are collected. The list is cleared first, so a repeated call
    /// does not add duplicates.
    /// </summary>
    private void InitPanelKeybinding()
    {
        _keybindingButtons.Clear();
        foreach (var control in GetComponentsInChildren<LocalizedKeybindingButton>())
        {
            _keybindingButtons.Add(control);
        }
    }

    /// <summary>
    /// The Unity object check skips buttons whose objects have been destroyed.
    /// </summary>
    private void RefreshKeybindingPanel()
    {
        foreach (var keybindingButton in _keybindingButtons)
        {
            if (keybindingButton)
            {
                keybindingButton.Refresh();
            }
        }
    }

    /// <summary>
    /// Marks button as the one waiting for a key. Every button's flash object is turned off, then
    /// only this one is shown. button must not be null, because its flash object is used directly.
    /// </summary>
    public void SetCurrentKeybindingButton(LocalizedKeybindingButton button)
    {
        CurrentBindingKeyButton = button;

        _keybindingButtons.ForEach(b => { b.flashGameObject.SetActive(false); });

        CurrentBindingKeyButton.flashGameObject.SetActive(true);
    }

    /// <summary>
    /// Finds the key action whose keyName matches the waiting button, then tests every KeyCode for
    /// a held key. The first held key in enum order is bound. Mouse buttons are KeyCode members
    /// too, so a held mouse button can also be taken.
    /// </summary>
    private void RespondToKeyBindingInput()
    {
        if (!CurrentBindingKeyButton)
        {
            return;
        }

        var keyAction =
            InputManager.Instance.keyActions.FirstOrDefault(keyAction =>
                keyAction.keyName == CurrentBindingKeyButton.keyName);
        if (keyAction == null)
        {
            BrideBexLogger.LogError(this, $"KeybindingButton.Refresh: KeyAction not found for keyName {CurrentBindingKeyButton.keyName}");
            return;
        }

        // Conflicts are only checked among buttons that share this button's direct parent. For
        // example, binding F to a button whose sibling already uses F sets the sibling's key to
        // None, while a button under a different parent keeps F.
        var directParent = CurrentBindingKeyButton.transform.parent;
        foreach (KeyCode key in System.Enum.GetValues(typeof(KeyCode)))
        {
            if (!Input.GetKey(key))
            {
                continue;
            }

            Debug.Log($"Keybinding {keyAction.keyName} to {key}");
            // The new key is written into the shared key action before any conflicting siblings
            // are cleared.
            keyAction.keyCode = key;

            foreach (var keybindingButton in _keybindingButtons)
            {
                // 找到与当前绑定键相同的绑定键，清除其绑定
                if (keybindingButton == CurrentBindingKeyButton)
                {
                    continue;
                }

                if (keybindingButton.transform.parent != directParent)
                {
                    continue;
                }

                var otherKeyAction =
                    InputManager.Instance.keyActions.FirstOrDefault(k => k.keyName == keybindingButton.keyName);
                // Skips the sibling when it has no key action or when its action uses a different
                // key.
                if (otherKeyAction is not {keyCode: var otherKeyCode} || otherKeyCode != key)
                {
                    continue;
                }

                otherKeyAction.keyCode = KeyCode.None;
            }


            // Binding is finished. The button shows its new key, its flash is hidden and waiting
            // ends. The break stops the scan after the first held key.
            CurrentBindingKeyButton.Refresh();
            CurrentBindingKeyButton.flashGameObject.SetActive(false);
            CurrentBindingKeyButton = null;
            break;
        }

        // This refresh and RefreshKeyActions run on every call that passes the checks above,
        // whether or not a key was bound this frame, so cleared siblings also show None.
        foreach (var keybindingButton in _keybindingButtons)
        {
            keybindingButton.Refresh();
        }

        InputManager.Instance.RefreshKeyActions();
    }

#endregion


#region Graphics

    /// <summary>
    /// Registers the graphics listeners. The display and resolution dropdown listeners are added
    /// separately in InitDropdowns.
    /// </summary>
    private void InitPanelGraphics()
    {
        selectorFullscreen.SelectorChangedEvent.AddListener(OnSelectorFullscreenChanged);
        selectorVsync.SelectorChangedEvent.AddListener(OnSelectorVsyncValueChanged);
        selectorGraphicPreset.SelectorChangedEvent.AddListener(OnSelectorGraphicPresetValueChanged);
        selectorShadowResolution.SelectorChangedEvent.AddListener(OnSelectorShadowResolutionValueChanged);
        selectorShadowQuality.SelectorChangedEvent.AddListener(OnSelectorShadowQualityValueChanged);
        sliderShadowDistance.onValueChanged
            .AddListener(OnSliderShadowDistanceValueChanged);
        selectorTextureQuality.SelectorChangedEvent.AddListener(OnSelectorTextureQualityValueChanged);
        sliderFieldOfView.onValueChanged.AddListener(OnSliderFieldOfViewValueChanged);
    }

    /// <summary>
    /// Vsync, shadow resolution, shadow quality and shadow distance are read from QualitySettings,
    /// while texture quality and field of view come from SettingManager. The vsync selector index
    /// equals vSyncCount, and the shadow selector indices equal the enum values.
    /// </summary>
    private void RefreshGraphicsPanel()
    {
        RefreshDisplayDropdown();
        RefreshResolutionDropdown();
        // The helper turns the mode into a selector index here and turns the index back into a
        // mode in OnSelectorFullscreenChanged, so the two mappings must stay inverses.
        selectorFullscreen.ChangeDisplayedOption(UnityFullscreenModeHelper.GetFullscreenModeIndex(Screen.fullScreenMode));
        selectorVsync.ChangeDisplayedOption(QualitySettings.vSyncCount);
        selectorShadowResolution.ChangeDisplayedOption((int) QualitySettings.shadowResolution);
        selectorShadowQuality.ChangeDisplayedOption((int) QualitySettings.shadows);
        sliderShadowDistance.value = QualitySettings.shadowDistance;
        selectorTextureQuality.ChangeDisplayedOption(Mainframe.code.SettingManager.TextureQuality);
        sliderFieldOfView.value = Mainframe.code.SettingManager.FieldOfView;
    }

    /// <summary>
    /// Lists every display from Screen.GetDisplayLayout as its name plus size, for example Monitor
    /// (2560 * 1440), and selects the display that holds the main window.
    /// </summary>
    private void RefreshDisplayDropdown()
    {
        BrideBexLogger.Log(this, "RefreshDisplayDropdown");
        var displayInfos = new List<DisplayInfo>();
        Screen.GetDisplayLayout(displayInfos);
        displayDropdown.ClearOptions();
        var options =
            displayInfos.Select(displayInfo =>
                $"{displayInfo.name} ({displayInfo.width} * {displayInfo.height})").ToList();
        displayDropdown.AddOptions(options);
        displayDropdown.value = displayInfos.IndexOf(Screen.mainWindowDisplayInfo);
        BrideBexLogger.Log(this,
            $"DisplayDropdown.value {displayDropdown.value} Current Display: {Screen.mainWindowDisplayInfo.name} ({Screen.mainWindowDisplayInfo.width} * {Screen.mainWindowDisplayInfo.height})");
    }

    /// <summary>
    /// Ignores a selection equal to the stored DisplayIndex, any request made while a move is
    /// running, and any index beyond the current display layout. Otherwise the index is stored
    /// first and the move starts on Mainframe.code, so its lifetime follows that object and not
    /// this window.
    /// </summary>
    private void OnSelectedDisplayChanged(int index)
    {
        if (Mainframe.code.SettingManager.DisplayIndex == index)
        {
            return;
        }

        if (_switchDisplayCoroutine != null)
        {
            BrideBexLogger.LogWarning(this, "Switch Display Coroutine is not null");
            return;
        }

        var displayInfos = new List<DisplayInfo>();
        Screen.GetDisplayLayout(displayInfos);
        if (displayInfos.Count <= index)
        {
            return;
        }

        Mainframe.code.SettingManager.DisplayIndex = index;
        var displayInfo = displayInfos[index];
        BrideBexLogger.Log(this,
            $"Selected Display: {displayInfo.name} ({displayInfo.width} * {displayInfo.height})");
        _switchDisplayCoroutine =
            Mainframe.code.StartCoroutine(SwitchDisplayCoroutine(displayInfo));
    }

    /// <summary>
    /// Example: moving to a 2560x1440 display while the current resolution is 1920x1080 gives the
    /// position (320, 180). A display no wider than the current resolution gets (0, 0). After the
    /// move, the resolution list is rebuilt for the new display and the guard field is cleared so
    /// another switch can start.
    /// </summary>
    private IEnumerator SwitchDisplayCoroutine(DisplayInfo displayInfo)
    {
        // Center the window on the target display when that display is wider than the current resolution
        var currentResolution = Screen.currentResolution;
        var position = displayInfo.width > currentResolution.width
            ? new Vector2Int((displayInfo.width - currentResolution.width) / 2,
                (displayInfo.height - currentResolution.height) / 2)
            : Vector2Int.zero;
        BrideBexLogger.Log(this,
            $"MoveMainWindowTo: {displayInfo.name} ({displayInfo.width} * {displayInfo.height}, {displayInfo.refreshRate}Hz), Position {position}");
        yield return Screen.MoveMainWindowTo(ref displayInfo, position);
        RefreshResolutionDropdown();
        _switchDisplayCoroutine = null;
    }

    /// <summary>
    /// Rebuilds the resolution options for the main window's display and selects the saved
    /// resolution. Only sizes whose width/height ratio is within 0.1 of 16:9, 16:10 or 21:9 are
    /// kept: 1920x1080 gives 1.78 and passes, while 1280x1024 gives 1.25 and is dropped. Each kept
    /// entry takes the display's refresh rate rounded to a whole number, so 59.94 becomes 60.
    /// </summary>
    private void RefreshResolutionDropdown()
    {
        BrideBexLogger.Log(this,
            $"Refreshing Resolution Dropdown");

        BrideBexLogger.Log(this,
            $"Current Resolution: {Screen.currentResolution.width} x {Screen.currentResolution.height} @ {Screen.currentResolution.refreshRate}Hz".ColorRed());

        var displayInfo = Screen.mainWindowDisplayInfo;
        var savedResolution = Mainframe.code.SettingManager.Resolution;
        _filteredResolutions.Clear();
        resolutionDropdown.ClearOptions();

        // Get resolutions for the current display
        _resolutions = Screen.resolutions;

        for (var i = 0; i < _resolutions.Length; i++)
        {
            var resolution = _resolutions[i];

            // Calculate aspect ratio
            var aspectRatio = (float) resolution.width / resolution.height;

            // Filter by 16:9, 16:10, or 21:9
            if (Mathf.Abs(aspectRatio - 16f / 9f) > 0.1f &&
                Mathf.Abs(aspectRatio - 16f / 10f) > 0.1f &&
                Mathf.Abs(aspectRatio - 21f / 9f) > 0.1f)
            {
                continue;
            }

            // Create a resolution with the display's refresh rate
            Resolution newResolution = new()
            {
                width = resolution.width,
                height = resolution.height,
                refreshRate = Mathf.RoundToInt((float) displayInfo.refreshRate.value)
            };

            _filteredResolutions.Add(newResolution);
        }

        // The saved resolution is appended even if the display does not list it, so it always has
        // an entry. Distinct keeps the first of any equal entries, and since every kept entry now
        // has the same refresh rate, sizes the display listed at several rates can merge into one.
        // Reverse then flips the order.
        _filteredResolutions.Add(savedResolution);
        _filteredResolutions = _filteredResolutions.Distinct().ToList();
        _filteredResolutions.Reverse();

        var index = 0;
        // Populate resolutionDropdown
        List<string> options = new();
        // The selected index is the last entry whose width and height match the saved resolution,
        // ignoring refresh rate. Because the saved resolution is in the list, some entry always
        // matches.
        for (var i = 0; i < _filteredResolutions.Count; i++)
        {
            // Add resolution to options
            var option = $"{_filteredResolutions[i].width}x{_filteredResolutions[i].height}@{_filteredResolutions[i].refreshRate}Hz";
            options.Add(option);

            if (_filteredResolutions[i].width == savedResolution.width &&
                _filteredResolutions[i].height == savedResolution.height)
            {
                index = i;
            }
        }

        resolutionDropdown.AddOptions(options);
        // Setting value raises the dropdown's change event when the index differs, which writes
        // the chosen entry back to SettingManager.Resolution.
        resolutionDropdown.value = index;
        resolutionDropdown.RefreshShownValue();

        BrideBexLogger.Log(this,
            $"Resolution Dropdown Refreshed. Current Resolution Index: {index}");
        BrideBexLogger.Log(this, "option:" + resolutionDropdown.options[index].text);
    }

    /// <summary>
    /// resolutionIndex is a position in _filteredResolutions and is valid only while that list
    /// matches the dropdown's options.
    /// </summary>
    private void OnSelectedResolutionChanged(int resolutionIndex)
    {
        BrideBexLogger.Log(this,
            $"Setting Resolution to {_filteredResolutions[resolutionIndex].width} x {_filteredResolutions[resolutionIndex].height} @ {_filteredResolutions[resolutionIndex].refreshRate}Hz");
        var resolution = _filteredResolutions[resolutionIndex];
        Mainframe.code.SettingManager.Resolution = resolution;
    }

    private void OnSelectorFullscreenChanged(int value)
    {
        var fullscreenMode = UnityFullscreenModeHelper.GetFullscreenMode(value);
        Mainframe.code.SettingManager.FullscreenMode = fullscreenMode;
    }


    /// <summary>
    /// The graphics panel is refreshed after the preset is applied, so the individual selectors
    /// show the values that the preset set.
    /// </summary>
    private void OnSelectorGraphicPresetValueChanged(int value)
    {
        BrideBexLogger.Log(this, $"Setting Graphic Preset to {value}");

        Mainframe.code.SettingManager.ChangeGraphicPreset(value);
        RefreshGraphicsPanel();
    }

    private void OnSelectorVsyncValueChanged(int value)
    {
        BrideBexLogger.Log(this, $"Setting VSync to {value}");
        Mainframe.code.SettingManager.VSyncCount = value;
    }

    private void OnSelectorShadowQualityValueChanged(int value)
    {
        BrideBexLogger.Log(this, $"Setting Shadow Quality to {value}");
        // The index is cast directly to ShadowQuality, so the selector's option order must match
        // that enum.
        Mainframe.code.SettingManager.ShadowQuality = (ShadowQuality) value;
    }

    private void OnSelectorShadowResolutionValueChanged(int value)
    {
        BrideBexLogger.Log(this, $"Setting Shadow Resolution to {value}");
        // The index is cast directly to ShadowResolution, so the selector's option order must
        // match that enum.
        Mainframe.code.SettingManager.ShadowResolution = (ShadowResolution) value;
    }

    private void OnSliderShadowDistanceValueChanged(float value)
    {
        BrideBexLogger.Log(this, $"Setting Shadow Distance to {value}");
        Mainframe.code.SettingManager.ShadowDistance = value;
    }

    private void OnSelectorTextureQualityValueChanged(int value)
    {
        BrideBexLogger.Log(this, $"Setting Texture Quality to {value}");
        Mainframe.code.SettingManager.TextureQuality = value;
    }

    private void OnSliderFieldOfViewValueChanged(float value)
    {
        BrideBexLogger.Log(this, $"Setting Field Of View to {value}");
        Mainframe.code.SettingManager.FieldOfView = value;
    }

#endregion


#region Reset Settings

    /// <summary>
    /// Restores defaults only for the settings groups whose panels are showing, normally the single
    /// panel selected in the toggle group. When the controllers panel is showing, none of the four
    /// branches runs. All panels are then refreshed from the resulting values.
    /// </summary>
    private void ResetToDefaultSettings()
    {
        if (panelGeneral.activeSelf)
        {
            ResetGeneralSettingsToDefault();
        }

        if (panelKeybinding.activeSelf)
        {
            ResetKeybindingSettingsToDefault();
        }

        if (panelGraphics.activeSelf)
        {
            ResetGraphicsSettingsToDefault();
        }

        if (panelAudio.activeSelf)
        {
            ResetAudioSettingsToDefault();
        }

        RefreshPanels();
    }

    private void ResetAudioSettingsToDefault()
    {
        Mainframe.code.SettingManager.ResetAudioSettingsToDefault();
    }

    private void ResetGeneralSettingsToDefault()
    {
        Mainframe.code.SettingManager.ResetGeneralSettingsToDefault();
    }

    private void ResetKeybindingSettingsToDefault()
    {
        Mainframe.code.SettingManager.ResetKeybindingSettingsToDefault();
    }

    private void ResetGraphicsSettingsToDefault()
    {
        Mainframe.code.SettingManager.ResetGraphicsPanelSettingsToDefault();
    }

#endregion

    /// <summary>
    /// Asks SettingManager to load its settings. Open calls this before refreshing the controls.
    /// </summary>
    private void LoadSettings()
    {
        Mainframe.code.SettingManager.LoadSettings();
    }

    private void OnToggleIsAutoSaveEnabledValueChanged(bool value)
    {
        Mainframe.code.SettingManager.IsAutoSaveEnabled = value;
    }
}
