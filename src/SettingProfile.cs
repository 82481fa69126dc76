/*
 * Defines the serializable data behind a player settings asset: a ScriptableObject holding
 * gameplay toggles, a graphics profile reference, a locale code and nested audio, mouse,
 * controller, voice chat and display groups. ResolutionRecord stores a Unity Resolution as three
 * serialized ints, so it can be saved and turned back into a Resolution through its Resolution
 * property. UnityFullscreenModeHelper maps FullScreenMode values to and from a three-entry index.
 * The Range attributes bound the inspector sliders only and do not clamp values assigned in code.
 */
using System;
using UnityEngine;

[Serializable]
public sealed record ResolutionRecord
{
    [SerializeField]
    int width;

    [SerializeField]
    int height;

    [SerializeField]
    int refreshRate;

    public int Width
    {
        get => width;
        init => width = value;
    }

    public int Height
    {
        get => height;
        init => height = value;
    }

    public int RefreshRate
    {
        get => refreshRate;
        init => refreshRate = value;
    }

    /// <summary>
    /// Copies the three values out of a Resolution. The init setters let a record also be built
    /// with an object initializer instead.
    /// </summary>
    public ResolutionRecord(Resolution resolution)
    {
        width = resolution.width;
        height = resolution.height;
        refreshRate = resolution.refreshRate;
    }

    /// <summary>
    /// Builds a fresh Resolution from the stored fields on every read, so it round-trips with the
    /// constructor above.
    /// </summary>
    public Resolution Resolution => new()
    {
        width = width,
        height = height,
        refreshRate = refreshRate
    };
}

public static class UnityFullscreenModeHelper
{
    /// <summary>
    /// MaximizedWindow and any unlisted value share index 0 with ExclusiveFullScreen. For example,
    /// GetFullscreenMode(GetFullscreenModeIndex(MaximizedWindow)) returns ExclusiveFullScreen, not
    /// MaximizedWindow.
    /// </summary>
    public static int GetFullscreenModeIndex(FullScreenMode fullScreenMode) => fullScreenMode switch
    {
        FullScreenMode.ExclusiveFullScreen => 0,
        FullScreenMode.FullScreenWindow => 1,
        FullScreenMode.MaximizedWindow => 0,
        FullScreenMode.Windowed => 2,
        _ => 0,
    };

    /// <summary>
    /// Any index outside 0–2, such as 3 or -1, falls back to ExclusiveFullScreen.
    /// </summary>
    public static FullScreenMode GetFullscreenMode(int index) => index switch
    {
        0 => FullScreenMode.ExclusiveFullScreen,
        1 => FullScreenMode.FullScreenWindow,
        2 => FullScreenMode.Windowed,
        _ => FullScreenMode.ExclusiveFullScreen,
    };
}

[CreateAssetMenu(fileName = "SettingProfile", menuName = "ScriptableObject/Setting/SettingProfile")]
public sealed class SettingProfile : ScriptableObject
{
    [Header("Auto Save")]
    public bool isAutoSaveEnabled = true;

    public AimDownSightMode aimDownSightMode;

    [SerializeField]
    GraphicSettingProfile graphicSettingProfile;

    public GraphicSettingProfile GraphicSettingProfile => graphicSettingProfile;

    public bool enableCameraShake = true;

    public bool enableNetworkStatusDisplay = true;

    public bool enableTutorial = true;

    public AudioSetting audioSetting = new();

    public MouseInputSetting mouseInputSetting = new();

    public ControllerSetting controllerSetting = new();

    public VoiceChatSetting voiceChatSetting = new();

    public DisplaySetting displaySetting = new();

    public string localeCode = "en";
}

[Serializable]
public sealed class GamePlaySetting
{
    public bool enableCameraShake;

    public AimDownSightMode aimDownSightMode;
}

[Serializable]
public sealed class AudioSetting
{
    [Range(0.001f, 1.5f)]
    public float masterVolume = 1.0f;

    [Range(0.001f, 1.5f)]
    public float musicVolume = 1.0f;

    [Range(0.001f, 1.5f)]
    public float sfxVolume = 1.0f;
}

[Serializable]
public sealed class MouseInputSetting
{
    public bool invertMouseAxisX;

    public bool invertMouseAxisY;

    [Range(0.1f, 20f)]
    public float mouseSensitivity = 1.0f;

    [Range(0.1f, 20f)]
    public float mouseSensitivityADS = 1.0f;
}

[Serializable]
public sealed class ControllerSetting
{
    [Range(0.0f, 0.5f)]
    public float deadZoneLeftStick;

    [Range(0.0f, 0.5f)]
    public float deadZoneRightStick;

    /// <summary>
    /// These controller fields have no initializer, so they start at 0. That is below the slider
    /// minimum of 1 for stick sensitivity and 0.1 for aim sensitivity until a value is set.
    /// </summary>
    [Range(1f, 10f)]
    public float rightStickSensitivity;

    [Range(0.1f, 1f)]
    public float controllerAimSensitivity;
}

[Serializable]
public sealed class DisplaySetting
{
    public int displayIndex;

    public ResolutionRecord resolution;

    public FullScreenMode fullscreenMode;
}

[Serializable]
public sealed class VoiceChatSetting
{
    public MicRef micRef;

    public bool enableVoiceChat = true;

    public bool enablePushToTalk = true;

    [Range(0.001f, 1.5f)]
    public float voiceChatVolume = 1.0f;

    [Range(0.001f, 1.5f)]
    public float microphoneVolume = 1.0f;
}
