/*
 * Keeps the active SettingProfile and exposes each setting as a property whose setter logs, writes
 * the profile field and, for many settings, pushes the value to the AudioMixer, Screen,
 * QualitySettings, localization or voice chat. LoadSettings either applies a loaded profile
 * through ApplySettings, which reassigns every property from the profile so those pushes happen,
 * or runs InitializeSettings, which picks a locale from the system language and resets to
 * defaultSettingProfile. Graphics and display setters skip only when a value matches both the
 * profile and the live engine state. Locale changes run as coroutines on Mainframe.code, guarded
 * by _isSettingLocale.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Photon.Voice.Unity.UtilityScripts;
using Photon.Voice.Fusion;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization.Settings;


public sealed class SettingManager : SingletonScriptableObject
{
    #region Std Profiles

    /// <summary>
    /// Reset methods copy its values field by field through the setters rather than replacing
    /// currentSettingProfile, so the default asset's fields are only read.
    /// </summary>
    [SerializeField] private SettingProfile defaultSettingProfile;
    
    /// <summary>
    /// Every property reads and writes this profile directly, so it has to be assigned before any
    /// property is used.
    /// </summary>
    [SerializeField] private SettingProfile currentSettingProfile;
    public SettingProfile CurrentSettingProfile => currentSettingProfile;
    
    /// <summary>
    /// Indexed by ChangeGraphicPreset with a selector's option index, so the array order lines up
    /// with those options.
    /// </summary>
    [SerializeField] private GraphicSettingProfile[] graphicSettingPresets;

    #endregion

    #region Gameplay

    /// <summary>
    /// Setters that compare with their own getter first skip the log and the write when nothing
    /// changes; this one only stores the flag and has no engine side effect.
    /// </summary>
    public bool EnableCameraShake
    {
        get => currentSettingProfile.enableCameraShake;
        set
        {
            if (EnableCameraShake == value) return;
            BrideBexLogger.Log(this, "EnableCameraShake: " + value);
            currentSettingProfile.enableCameraShake = value;
        }
    }
    
    public AimDownSightMode AimDownSightMode
    {
        get => currentSettingProfile.aimDownSightMode;
        set
        {
            if (AimDownSightMode == value) return;
            BrideBexLogger.Log(this, "AimDownSightMode: " + value);
            currentSettingProfile.aimDownSightMode = value;
        }
    }

    /// <summary>
    /// Has no equality guard: every assignment logs, stores, and forwards the value to the combat
    /// UI whenever Global.code is present.
    /// </summary>
    public bool EnableNetworkStatusDisplay
    {
        get => currentSettingProfile.enableNetworkStatusDisplay;
        set
        {
            BrideBexLogger.Log(this, "EnableNetworkStatusDisplay: " + value);
            currentSettingProfile.enableNetworkStatusDisplay = value;
            if (Global.code)
            {
                Global.code.uiCombat.ToggleNetworkStatusDisplay(value);
            }
        }
    }

    public bool EnableTutorial
    {
        get => currentSettingProfile.enableTutorial;
        set
        {
            BrideBexLogger.Log(this, "EnableTutorial: " + value);
            currentSettingProfile.enableTutorial = value;
        }
    }
    
    
    #endregion


    #region Audio/Voice

    [SerializeField] [Header("Audio")]
    private AudioMixer masterMixer;

    /// <summary>
    /// Scales Log10 of a linear volume into mixer decibels. With 30, a volume of 1 gives 0 dB, 0.5
    /// gives about -9 dB, 0.1 gives -30 dB and 0.01 gives -60 dB.
    /// </summary>
    [SerializeField] private float volumeAdjustmentMultiplier = 30f;

    public float VolumeAdjustmentMultiplier => volumeAdjustmentMultiplier;
    
    public AudioSetting AudioSetting => currentSettingProfile.audioSetting;


    public float MasterVolume
    {
        get => currentSettingProfile.audioSetting.masterVolume;
        set
        {
            BrideBexLogger.Log(this, "MasterVolume: " + value);
            currentSettingProfile.audioSetting.masterVolume = value;
            // The string names an exposed parameter on masterMixer. A value of 0 makes Log10
            // return negative infinity.
            masterMixer.SetFloat("MasterVolume", Mathf.Log10(value) * VolumeAdjustmentMultiplier);
        }
    }

    public float MusicVolume
    {
        get => currentSettingProfile.audioSetting.musicVolume;
        set
        {
            BrideBexLogger.Log(this, "MusicVolume: " + value);
            currentSettingProfile.audioSetting.musicVolume = value;
            masterMixer.SetFloat("MusicVolume", Mathf.Log10(value) * VolumeAdjustmentMultiplier);
        }
    }

    public float SfxVolume
    {
        get => currentSettingProfile.audioSetting.sfxVolume;
        set
        {
            BrideBexLogger.Log(this, "SfxVolume: " + value);
            currentSettingProfile.audioSetting.sfxVolume = value;
            // The exposed mixer parameter here is spelled "SFXVolume".
            masterMixer.SetFloat("SFXVolume", Mathf.Log10(value) * VolumeAdjustmentMultiplier);
        }
    }
    
    /// <summary>
    /// The mouse setters only store into the profile; nothing is pushed to the engine from this
    /// class.
    /// </summary>
    public float MouseSensitivity
    {
        get => currentSettingProfile.mouseInputSetting.mouseSensitivity;
        set
        {
            BrideBexLogger.Log(this, "MouseSensitivity: " + value);
            currentSettingProfile.mouseInputSetting.mouseSensitivity = value;
        }
    }
    
    public float MouseSensitivityADS
    {
        get => currentSettingProfile.mouseInputSetting.mouseSensitivityADS;
        set
        {
            BrideBexLogger.Log(this, "MouseSensitivityADS: " + value);
            currentSettingProfile.mouseInputSetting.mouseSensitivityADS = value;
        }
    }
    
    public bool InvertMouseAxisX
    {
        get => currentSettingProfile.mouseInputSetting.invertMouseAxisX;
        set
        {
            if (InvertMouseAxisX == value) return;
            BrideBexLogger.Log(this, "InvertMouseAxisX: " + value);
            currentSettingProfile.mouseInputSetting.invertMouseAxisX = value;
        }
    }
    
    public bool InvertMouseAxisY
    {
        get => currentSettingProfile.mouseInputSetting.invertMouseAxisY;
        set
        {
            if (InvertMouseAxisY == value) return;
            BrideBexLogger.Log(this, "InvertMouseAxisY: " + value);
            currentSettingProfile.mouseInputSetting.invertMouseAxisY = value;
        }
    }
    
    #endregion

    #region Audio/Voice Chat
    
    public VoiceChatSetting VoiceChatSetting => currentSettingProfile.voiceChatSetting;
    
    /// <summary>
    /// Connects or disconnects only when the value actually changes and Global.code exists;
    /// otherwise only the flag is stored. When ApplySettings assigns the profile's own value, the
    /// guard returns early, so no connect call is made from there.
    /// </summary>
    public bool EnableVoiceChat
    {
        get => currentSettingProfile.voiceChatSetting.enableVoiceChat;
        set
        {
            if (EnableVoiceChat == value) return;
            BrideBexLogger.Log(this, "EnableVoiceChat: " + value);
            currentSettingProfile.voiceChatSetting.enableVoiceChat = value;
            if(Global.code == null) return;
            if (value)
            {
                Global.code.VoiceChatManager.ConnectNow();
            }
            else
            {
                Global.code.VoiceChatManager.DisconnectNow();
            }
        }
    }
    
    public bool EnableVoiceChatPushToTalk
    {
        get=> currentSettingProfile.voiceChatSetting.enablePushToTalk;
        set
        {
            if (EnableVoiceChatPushToTalk == value) return;
            BrideBexLogger.Log(this, "EnableVoiceChatPushToTalk: " + value);
            currentSettingProfile.voiceChatSetting.enablePushToTalk = value;
        }
    }

    public float VoiceChatVolume
    {
        get => currentSettingProfile.voiceChatSetting.voiceChatVolume;
        set
        {
            BrideBexLogger.Log(this, "VoiceChatVolume: " + value);
            currentSettingProfile.voiceChatSetting.voiceChatVolume = value;
            // Same decibel mapping as the other volumes, on the "VoiceChatVolume" mixer parameter.
            masterMixer.SetFloat("VoiceChatVolume", Mathf.Log10(value) * VolumeAdjustmentMultiplier);
        }
    }
    /// <summary>
    /// Stored and applied as a raw amplification factor, not through the decibel mapping. It
    /// reaches the MicAmplifier only when Global.code, its FusionVoiceClient and a MicAmplifier on
    /// that client's GameObject all exist; otherwise only the profile changes.
    /// </summary>
    public float VoiceChatMicrophoneVolume
    {
        get => currentSettingProfile.voiceChatSetting.microphoneVolume;
        set
        {
            BrideBexLogger.Log(this, "VoiceChatMicrophoneVolume: " + value);
            currentSettingProfile.voiceChatSetting.microphoneVolume = value;
            if (!Global.code) return;
            var fusionVoiceClient = Global.code.VoiceChatManager.FusionVoiceClient;
            if (!fusionVoiceClient) return;
            if (fusionVoiceClient.gameObject.TryGetComponent(out MicAmplifier comp))
            {
                comp.AmplificationFactor = value;
            }
        }
    }

    /// <summary>
    /// Mainframe.code.uiSettings is dereferenced first, so it has to exist. An invalid MicRef only
    /// produces a warning and is still stored and passed to the Recorder when one is present. The
    /// selection UI is refreshed afterwards in every case.
    /// </summary>
    public MicRef MicRef
    {
        get => currentSettingProfile.voiceChatSetting.micRef;
        set
        {
            BrideBexLogger.Log(this, $"Try Setting MicRef: {value}");
            
            
            var micSelection = Mainframe.code.uiSettings.UIMicrophoneSelection;
            if (!micSelection.CheckMicRefValid(value))
            {
                BrideBexLogger.LogWarning(this, $"Invalid MicRef: {value}");
            }
            currentSettingProfile.voiceChatSetting.micRef = value;
            
            if (micSelection.Recorder)
            {
                micSelection.Recorder.MicrophoneType = value.MicType;
                micSelection.Recorder.MicrophoneDevice = value.Device;
            }
            micSelection.Refresh();
        }
    }
    #endregion
    
    #region Display

    /// <summary>
    /// Checks the index against the current display layout and falls back to 0 when out of range;
    /// for example, 2 with two displays becomes 0. Only the profile is updated, and the window is
    /// not moved here.
    /// </summary>
    public int DisplayIndex
    {
        get => currentSettingProfile.displaySetting.displayIndex;
        set
        {
            var displays = new System.Collections.Generic.List<DisplayInfo>();
            Screen.GetDisplayLayout(displays);
            if (value < 0 || value >= displays.Count)
            {
                BrideBexLogger.LogError(this, $"Invalid DisplayIndex: {value}, Reset to 0");
                value = 0;
            }
            
            BrideBexLogger.Log(this, "DisplayIndex: " + value);
            currentSettingProfile.displaySetting.displayIndex = value;
        }
    }
    
    // Set Target Resolution
    public Resolution Resolution
    {
        get
        {
            return new Resolution
            {
                width = currentSettingProfile.displaySetting.resolution.Width,
                height = currentSettingProfile.displaySetting.resolution.Height,
                refreshRate = currentSettingProfile.displaySetting.resolution.RefreshRate
            };
        }
        set
        {
            // Returns early only when the request equals both the screen's current resolution and
            // the stored one. Any mismatch stores and reapplies, so a stored value that differs
            // from the live screen is pushed again.
            if (
                    value.width == Screen.currentResolution.width && 
                    value.height == Screen.currentResolution.height &&
                    value.refreshRate == Screen.currentResolution.refreshRate &&
                    
                    value.width == currentSettingProfile.displaySetting.resolution.Width &&
                    value.height == currentSettingProfile.displaySetting.resolution.Height &&
                    value.refreshRate == currentSettingProfile.displaySetting.resolution.RefreshRate)
            {
                return;
            }
            
            BrideBexLogger.Log(this, "Resolution: " + value);
            
            currentSettingProfile.displaySetting.resolution = new ResolutionRecord(value);
        
            // Passes the stored FullscreenMode, so in ApplySettings the loaded mode is used even
            // though FullscreenMode is assigned after Resolution. The frame rate target follows
            // the refresh rate: 1920x1080 at 144 Hz gives targetFrameRate 144. Unity ignores
            // targetFrameRate while vSyncCount is above 0.
            Screen.SetResolution(value.width, value.height, FullscreenMode, value.refreshRate);
            Application.targetFrameRate = value.refreshRate;
        }
    }

    public FullScreenMode FullscreenMode
    {
        get => currentSettingProfile.displaySetting.fullscreenMode;
        set
        {
            // Skips only when both the stored mode and the live Screen mode already equal the
            // value.
            if(value == this.FullscreenMode && Screen.fullScreenMode == value) return;

            BrideBexLogger.Log(this, "Fullscreen: " + value);
            currentSettingProfile.displaySetting.fullscreenMode = value;
            Screen.fullScreenMode = currentSettingProfile.displaySetting.fullscreenMode;
            
        }
    }
    #endregion
    
    #region Controller
    /// <summary>
    /// The controller setters only store into the profile and push nothing to the engine.
    /// </summary>
    public float DeadZoneLeftStick
    {
        get => currentSettingProfile.controllerSetting.deadZoneLeftStick;
        set
        {
            BrideBexLogger.Log(this, "DeadZoneLeftStick: " + value);
            currentSettingProfile.controllerSetting.deadZoneLeftStick = value;
        }
    }
    
    public float DeadZoneRightStick
    {
        get => currentSettingProfile.controllerSetting.deadZoneRightStick;
        set
        {
            BrideBexLogger.Log(this, "DeadZoneRightStick: " + value);
            currentSettingProfile.controllerSetting.deadZoneRightStick = value;
        }
    }
    
    public float RightStickSensitivity 
    {
        get => currentSettingProfile.controllerSetting.rightStickSensitivity;
        set 
        { 
            BrideBexLogger.Log(this, "RightStickSensitivity: " + value);
            currentSettingProfile.controllerSetting.rightStickSensitivity = value;
        }
    }
    
    public float ControllerAimSensitivity
    {
        get => currentSettingProfile.controllerSetting.controllerAimSensitivity;
        set 
        { 
            BrideBexLogger.Log(this, "ControllerAimSensitivity: " + value);
            currentSettingProfile.controllerSetting.controllerAimSensitivity = value;
        }
    }
    #endregion
    
    #region Graphics

    public int VSyncCount
    {
        get => currentSettingProfile.GraphicSettingProfile.vSyncCount;
        set
        {
            // The guard checks QualitySettings as well as the profile, so ApplyGraphicPreset with
            // the profile's own values still pushes them when the engine differs. 0 turns vsync
            // off, and 1..4 wait that many vertical blanks per frame.
            if(value == this.VSyncCount && value == QualitySettings.vSyncCount) return;
            BrideBexLogger.Log(this, "VSyncCount: " + value);
            currentSettingProfile.GraphicSettingProfile.vSyncCount = value;
            QualitySettings.vSyncCount = value;
        }
    }

    public ShadowResolution ShadowResolution
    {
        get => currentSettingProfile.GraphicSettingProfile.shadowResolution;
        set
        {
            if(value == this.ShadowResolution && QualitySettings.shadowResolution == value) return;
            BrideBexLogger.Log(this, "ShadowResolution: " + value);
            currentSettingProfile.GraphicSettingProfile.shadowResolution = value;
            QualitySettings.shadowResolution = value;
            
        }
    }

    public ShadowQuality ShadowQuality
    {
        get => currentSettingProfile.GraphicSettingProfile.shadowQuality;
        set
        {
            if(value == this.ShadowQuality && QualitySettings.shadows == value) return;
            BrideBexLogger.Log(this, "ShadowQuality: " + value);
            currentSettingProfile.GraphicSettingProfile.shadowQuality = value;
            QualitySettings.shadows = value;
        }
    }
    
    /// <summary>
    /// Has no guard: every assignment writes QualitySettings.shadowDistance.
    /// </summary>
    public float ShadowDistance
    {
        get => currentSettingProfile.GraphicSettingProfile.shadowDistance;
        set
        {
            BrideBexLogger.Log(this, "ShadowDistance: " + value);
            currentSettingProfile.GraphicSettingProfile.shadowDistance = value;
            QualitySettings.shadowDistance = value;
        }
    }

    public int TextureQuality
    {
        get => currentSettingProfile.GraphicSettingProfile.textureQuality;
        set
        {
            int targetTextureLimit;
            // Maps quality 0..3 (low to high) onto masterTextureLimit, the number of top mip
            // levels Unity drops. For example, 0 gives 3 (one-eighth size), 1 gives 2 (quarter
            // size) and 3 gives 0 (full size). Any other value gets 3 but is still stored as
            // given.
            switch (value)
            {
                case 0:
                    targetTextureLimit = 3;
                    break;
                case 1:
                    targetTextureLimit = 2;
                    break;
                case 2:
                    targetTextureLimit = 1;
                    break;
                case 3:
                    targetTextureLimit = 0;
                    break;
                default:
                    targetTextureLimit = 3;
                    break;
            }
            // Compares against the derived limit, not the raw quality, when checking the live
            // QualitySettings value.
            if(value == this.TextureQuality && QualitySettings.masterTextureLimit == targetTextureLimit) return;
            BrideBexLogger.Log(this, "TextureQuality: " + value);
            currentSettingProfile.GraphicSettingProfile.textureQuality = value;
            QualitySettings.masterTextureLimit = targetTextureLimit;
        }
    }
    

    public float FieldOfView
    {
        get => currentSettingProfile.GraphicSettingProfile.fieldOfView;
        set
        {
            // Values outside 60..80 are replaced with 65; for example, 90 becomes 65 and 70 stays
            // 70. Nothing is pushed to the engine and nothing is logged here.
            if (value is < 60 or > 80)
            {
                value = 65;
            }
            currentSettingProfile.GraphicSettingProfile.fieldOfView = value;
        }
    }
    #endregion

    #region Language
    
    public string LocaleCode
    {
        get => currentSettingProfile.localeCode;
        // The getter returns the stored code, which changes only when the SetLocale coroutine
        // finishes. A request made while _isSettingLocale is true is dropped, not queued.
        set
        {
            BrideBexLogger.Log(this, "Try Setting Language localeIndex: " + value);
            if (!_isSettingLocale)
            {
                Mainframe.code.StartCoroutine(SetLocale(value));
            }
        }
    }

    #endregion

    #region AutoSave
    public bool IsAutoSaveEnabled
    {
        get => currentSettingProfile.isAutoSaveEnabled;
        set
        {
            // Has no guard: each assignment calls TryEnableAutoSave or DisableAutoSave when
            // Global.code is present, including from ApplySettings.
            BrideBexLogger.Log(this, "IsAutoSaveEnabled: " + value);
            currentSettingProfile.isAutoSaveEnabled = value;
            if (Global.code)
            {
                if(value)
                {
                    Global.code.AutoSaveManager.TryEnableAutoSave();
                }
                else
                {
                    Global.code.AutoSaveManager.DisableAutoSave();
                }
            }
        }
    }
    

    #endregion

    /// <summary>
    /// Shared by SetLocale and DetectAndSetLocale. It stays true across their wait for localization
    /// to initialize, which is what makes LocaleCode ignore new requests meanwhile.
    /// </summary>
    private bool _isSettingLocale;

    /// <summary>
    /// Reads AvailableLocales only after initialization completes, then searches for an exact code
    /// match such as "en". A match is selected and stored; otherwise the first available locale is
    /// selected and its code stored, so the profile ends up with a code from the list.
    /// </summary>
    private IEnumerator SetLocale(string newLocaleCode)
    {
        _isSettingLocale = true;
        yield return LocalizationSettings.InitializationOperation;
        int targetLocaleIndex = -1;
        var locales = LocalizationSettings.AvailableLocales.Locales;
        for (var index = 0; index < locales.Count; index++)
        {
            var locale = locales[index];
            if (locale.Identifier.Code != newLocaleCode) continue;
            
            targetLocaleIndex = index;
            break;
        }
        
        if(targetLocaleIndex != -1)
        {
            BrideBexLogger.Log(this, "New Locale: " + newLocaleCode);
            currentSettingProfile.localeCode = newLocaleCode;
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[targetLocaleIndex];
            _isSettingLocale = false;
            yield break;
        }
        
        BrideBexLogger.LogWarning(this, "Invalid Locale: " + newLocaleCode + " , set to default locale");
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[0];
        currentSettingProfile.localeCode = LocalizationSettings.SelectedLocale.Identifier.Code;
        _isSettingLocale = false;
    }


    public void SaveSettings()
    {
        Mainframe.code.SaveManager.SaveSettings();
    }

    /// <summary>
    /// As async void, the caller cannot await it; control returns at the first pending await inside
    /// InitializeSettings, and the rest runs later. When TryLoadSetting succeeds, ApplySettings
    /// pushes whatever currentSettingProfile holds.
    /// </summary>
    public async void LoadSettings()
    {
        if (Mainframe.code.SaveManager.TryLoadSetting())
        {
            BrideBexLogger.Log(this, "TryLoadSetting success, apply settings");
            ApplySettings();
            return;
        }
        
        BrideBexLogger.LogWarning(this, "TryLoadSetting failed, Apply default settings And Detect Best Settings");
        await InitializeSettings();
    }

    private void ApplySettings()
    {
            /// <summary>
            /// Apply Gameplay Settings
            /// </summary>
            void ApplyGameplaySettings()
            {
                EnableCameraShake = currentSettingProfile.enableCameraShake;
                AimDownSightMode = currentSettingProfile.aimDownSightMode;
            }
            
            /// <summary>
            /// Apply Audio Settings
            /// </summary>
            void ApplyAudioSettings()
            {
                MasterVolume = currentSettingProfile.audioSetting.masterVolume;
                MusicVolume = currentSettingProfile.audioSetting.musicVolume;
                SfxVolume = currentSettingProfile.audioSetting.sfxVolume;
            }

            /// <summary>
            /// Apply Mouse Input Settings
            /// </summary>
            void ApplyMouseInputSettings()
            {
                MouseSensitivity = currentSettingProfile.mouseInputSetting.mouseSensitivity;
                InvertMouseAxisX = currentSettingProfile.mouseInputSetting.invertMouseAxisX;
                InvertMouseAxisY = currentSettingProfile.mouseInputSetting.invertMouseAxisY;
            }
            
            /// <summary>
            /// Apply Controller Settings
            /// </summary>
            void ApplyControllerSettings()
            {
                DeadZoneLeftStick = currentSettingProfile.controllerSetting.deadZoneLeftStick;
                DeadZoneRightStick = currentSettingProfile.controllerSetting.deadZoneRightStick;
                RightStickSensitivity = currentSettingProfile.controllerSetting.rightStickSensitivity;
                ControllerAimSensitivity = currentSettingProfile.controllerSetting.controllerAimSensitivity;
            }
            
            
            /// <summary>
            /// Apply Voice Chat Settings
            /// </summary>
            void ApplyVoiceChatSettings()
            {
                EnableVoiceChat = currentSettingProfile.voiceChatSetting.enableVoiceChat;
                EnableVoiceChatPushToTalk = currentSettingProfile.voiceChatSetting.enablePushToTalk;
                
                VoiceChatVolume = currentSettingProfile.voiceChatSetting.voiceChatVolume;
                VoiceChatMicrophoneVolume = currentSettingProfile.voiceChatSetting.microphoneVolume;
                MicRef = currentSettingProfile.voiceChatSetting.micRef;
            }
            /// <summary>
            /// Apply Display Settings
            /// </summary>
            void ApplyDisplaySettings()
            {
                DisplayIndex = currentSettingProfile.displaySetting.displayIndex;
                // Resolution comes before FullscreenMode; the Resolution setter already passes the
                // stored mode to SetResolution, and the FullscreenMode setter then pushes only if
                // the live mode still differs.
                Resolution = currentSettingProfile.displaySetting.resolution.Resolution;
                FullscreenMode = currentSettingProfile.displaySetting.fullscreenMode;
            }
            
            // Groups run in the order gameplay, audio, mouse, controller, display, then voice
            // chat. After them come the graphics preset, the locale coroutine and auto-save last.
            ApplyGameplaySettings();
            ApplyAudioSettings();
            ApplyMouseInputSettings();
            ApplyControllerSettings();
            ApplyDisplaySettings();
            ApplyVoiceChatSettings();
       
        // Passes the current profile's own graphic object, so each assignment reads and writes the
        // same field. Only the checks against QualitySettings let these values reach the engine.
        ApplyGraphicPreset(currentSettingProfile.GraphicSettingProfile);
        // Started directly, so the _isSettingLocale check in LocaleCode is not applied here.
        Mainframe.code.StartCoroutine(SetLocale(CurrentSettingProfile.localeCode));
        IsAutoSaveEnabled = currentSettingProfile.isAutoSaveEnabled;
    }

    #region Resetting

    /// <summary>
    /// Any Chinese system language, including Traditional, selects the "zh-Hans" locale, and every
    /// other language selects "en". It returns a Task so InitializeSettings can wait for the locale
    /// before resetting.
    /// </summary>
    private async Task DetectAndSetLocale()
    {
        _isSettingLocale = true;
        await LocalizationSettings.InitializationOperation.Task;
        var availableLocales = LocalizationSettings.AvailableLocales.Locales;
        var locale_en = availableLocales.Find((locale)=> locale.Identifier.Code == "en");
        var locale_zh = availableLocales.Find((locale)=> locale.Identifier.Code == "zh-Hans");
        
        LocalizationSettings.SelectedLocale = Application.systemLanguage switch
        {
            SystemLanguage.Chinese or SystemLanguage.ChineseSimplified or SystemLanguage.ChineseTraditional => locale_zh,
            _ => locale_en
        };

        currentSettingProfile.localeCode = LocalizationSettings.SelectedLocale.Identifier.Code;
        _isSettingLocale = false;
    }
    
    private async Task InitializeSettings()
    {
        // Sets the locale first, then resets all settings, then applies the default graphics
        // preset.
        await DetectAndSetLocale();
        ResetAllSettingsToDefault();
        ApplyGraphicPreset(defaultSettingProfile.GraphicSettingProfile);
    }

    // reset and save
    public void ResetAllSettingsToDefault()
    {
        // Runs the general, keybinding and graphics-panel resets. SaveDisplaySettings then sets
        // Resolution to the best match and FullscreenMode to the live Screen.fullScreenMode.
        ResetGeneralSettingsToDefault();
        ResetKeybindingSettingsToDefault();
        ResetGraphicsPanelSettingsToDefault();
        SaveDisplaySettings();
    }

    // reset only
    public void ResetAudioSettingsToDefault()
    {
        // Covers only the three mixer volumes; the voice chat volumes are reset with the rest of
        // the voice chat group.
        MasterVolume = defaultSettingProfile.audioSetting.masterVolume;
        MusicVolume = defaultSettingProfile.audioSetting.musicVolume;
        SfxVolume = defaultSettingProfile.audioSetting.sfxVolume;
    }

    public void ResetGeneralSettingsToDefault()
    {
        void ResetGameplaySettingsToDefault()
        {
            EnableCameraShake = defaultSettingProfile.enableCameraShake;
            AimDownSightMode = defaultSettingProfile.aimDownSightMode;
            EnableNetworkStatusDisplay = defaultSettingProfile.enableNetworkStatusDisplay;
        }
        
        void ResetMouseInputSettingsToDefault()
        {
            MouseSensitivity = defaultSettingProfile.mouseInputSetting.mouseSensitivity;
            MouseSensitivityADS = defaultSettingProfile.mouseInputSetting.mouseSensitivityADS;
            InvertMouseAxisX = defaultSettingProfile.mouseInputSetting.invertMouseAxisX;
            InvertMouseAxisY = defaultSettingProfile.mouseInputSetting.invertMouseAxisY;
        }
        
        void ResetControllerSettingsToDefault()
        {
            DeadZoneLeftStick = defaultSettingProfile.controllerSetting.deadZoneLeftStick;
            DeadZoneRightStick = defaultSettingProfile.controllerSetting.deadZoneRightStick;
            RightStickSensitivity = defaultSettingProfile.controllerSetting.rightStickSensitivity;
            ControllerAimSensitivity = defaultSettingProfile.controllerSetting.controllerAimSensitivity;
        }
        
        void ResetVoiceChatSettingsToDefault()
        {
            // EnableVoiceChat goes first, so a change connects or disconnects before the volumes
            // and microphone are set.
            EnableVoiceChat = defaultSettingProfile.voiceChatSetting.enableVoiceChat;
            EnableVoiceChatPushToTalk = defaultSettingProfile.voiceChatSetting.enablePushToTalk;
            
            VoiceChatVolume = defaultSettingProfile.voiceChatSetting.voiceChatVolume;
            VoiceChatMicrophoneVolume = defaultSettingProfile.voiceChatSetting.microphoneVolume;
            MicRef = defaultSettingProfile.voiceChatSetting.micRef;
        }
        
        ResetGameplaySettingsToDefault();
        ResetAudioSettingsToDefault();
        ResetMouseInputSettingsToDefault();
        ResetControllerSettingsToDefault();
        ResetVoiceChatSettingsToDefault();
    }

    public void ResetKeybindingSettingsToDefault()
    {
        foreach (var keyAction in InputManager.Instance.keyActions)
        {
            // Restores each action's keyCode from defaultKeyCode. LocalizedKeybindingButton
            // sprites update only when their Refresh runs.
            keyAction.keyCode = keyAction.defaultKeyCode;
        }
    }

    public void ResetGraphicsPanelSettingsToDefault()
    {
        ResetDisplaySettings();
        ApplyGraphicPreset((defaultSettingProfile.GraphicSettingProfile));
    }
    
    private void ResetDisplaySettings()
    {
        // The resolution comes from the current screen rather than from defaultSettingProfile.
        Resolution = GetBestResolutionForCurrentScreen();
        FullscreenMode = defaultSettingProfile.displaySetting.fullscreenMode;
    }
    
    private void SaveDisplaySettings()
    {
        // Writes the live window state into the profile; the Resolution setter may also call
        // Screen.SetResolution and change targetFrameRate.
        Resolution = GetBestResolutionForCurrentScreen();
        FullscreenMode = Screen.fullScreenMode;
    }


    private void ApplyGraphicPreset(GraphicSettingProfile graphicSettingProfile)
    {
        // Copies each value through the setters into currentSettingProfile.GraphicSettingProfile
        // rather than swapping that reference, so the source preset's fields are only read.
        VSyncCount = graphicSettingProfile.vSyncCount;

        ShadowQuality = graphicSettingProfile.shadowQuality;
        ShadowResolution = graphicSettingProfile.shadowResolution;
        ShadowDistance = graphicSettingProfile.shadowDistance;

        TextureQuality = graphicSettingProfile.textureQuality;
        FieldOfView = graphicSettingProfile.fieldOfView;
    }

    public void ChangeGraphicPreset(int selectorCurOptionIndex)
    {
        // An out-of-range index, including any index into an empty array, is logged and changes
        // nothing.
        if (selectorCurOptionIndex < 0 || selectorCurOptionIndex >= graphicSettingPresets.Length)
        {
            BrideBexLogger.LogError(this, "Invalid graphic preset index: " + selectorCurOptionIndex);
            return;
        }
        GraphicSettingProfile graphicSettingProfile = graphicSettingPresets[selectorCurOptionIndex];
        ApplyGraphicPreset(graphicSettingProfile);
    }
    
    private Resolution GetBestResolutionForCurrentScreen()
    {
        // Returns the first listed mode matching the window size and the monitor's refresh rate,
        // otherwise the monitor's current mode. For example, a 1280x720 window on a 1920x1080 60
        // Hz monitor returns 1280x720 at 60 Hz if listed, else 1920x1080 at 60 Hz.
        var res = Screen.resolutions;
        foreach (var resolution in res)
        {
            if(resolution.width != Screen.width) continue;
            if(resolution.height != Screen.height) continue;
            if(resolution.refreshRate != Screen.currentResolution.refreshRate) continue;
            
            return resolution;
        }
        return Screen.currentResolution;
    }
    #endregion
}
