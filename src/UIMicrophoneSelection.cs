/*
 * Drives a microphone picker: it lists a default entry plus every device from a Photon audio-input
 * enumerator in a dropdown, applies the choice to an assigned Recorder and shows a live level
 * meter. The choice is stored in the settings manager through CurrentMicRef, so a Recorder
 * assigned later still receives it. Refresh re-reads devices and rebuilds two parallel lists, the
 * MicRef options and the dropdown labels, whose indices must line up.
 */
#define ENABLE_LOGS
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Photon.Voice;
using Photon.Voice.Unity;

public sealed class UIMicrophoneSelection : VoiceComponent
{

    /// <summary>
    /// Raised only from a dropdown choice, after the Recorder has been updated, with the new type
    /// and device.
    /// </summary>
    public UnityEvent<Recorder.MicType, DeviceInfo> OnMicrophoneSelectorChanged;

    [SerializeField] private TMP_Dropdown dropdownMicrophoneDeviceSelection;
    [SerializeField] private Slider sliderMicrophoneLevel;
    private Recorder _recorder;

    public Recorder Recorder 
    {
        get => _recorder;
        // Assigning a recorder pushes the stored choice onto it at once; assigning null only
        // clears the reference.
        set
        {
            _recorder = value;
            if (!Recorder) return;
            Recorder.MicrophoneType = CurrentMicRef.MicType;
            Recorder.MicrophoneDevice = CurrentMicRef.Device;
        }
    }

    [SerializeField] private UnityEngine.UI.Button btnRefreshButton;
    private Image _imgFillArea;

    private readonly List<MicRef> _micOptions = new List<MicRef>();

    private IDeviceEnumerator _photonMicEnum;

    public MicRef CurrentMicRef
    {
        get => Mainframe.code.SettingManager.MicRef;
        set => Mainframe.code.SettingManager.MicRef = value;
    }

    public IDeviceEnumerator PhotonMicEnum
    {
        get => _photonMicEnum ?? (_photonMicEnum = Platform.CreateAudioInEnumerator(Logger));
        set => _photonMicEnum = value;
    }

    protected override void Awake()
    {
        base.Awake();
        PhotonMicEnum = Platform.CreateAudioInEnumerator(Logger);
        Refresh();
        btnRefreshButton.onClick.AddListener(Refresh);
        // The fill image and its starting color are cached so the meter can switch colors each
        // frame.
        _imgFillArea = sliderMicrophoneLevel.fillRect.GetComponent<Image>();
        _defaultFillColor = _imgFillArea.color;
    }

    private void OnEnable()
    {
        Photon.Voice.Unity.UtilityScripts.MicrophonePermission.MicrophonePermissionCallback += OnMicrophonePermissionCallback;
    }

    private void OnDisable()
    {
        Photon.Voice.Unity.UtilityScripts.MicrophonePermission.MicrophonePermissionCallback -= OnMicrophonePermissionCallback;
    }

    private void Update()
    {
        CalculateMicrophone();
    }

    private void OnMicrophonePermissionCallback(bool granted)
    {
        Refresh();
    }

   

    private Color _defaultFillColor = Color.white;
    private Color _speakingFillColor = Color.green;

    /// <summary>
    /// Runs every frame: hides the meter while no recorder is set, otherwise shows peak amplitude
    /// and tints the fill green while transmitting.
    /// </summary>
    private void CalculateMicrophone()
    {
        // Avoids console spam when there is no microphone connected, since the level meter becomes null
        if (!Recorder)
        {
            if (sliderMicrophoneLevel.gameObject.activeSelf)
                sliderMicrophoneLevel.gameObject.SetActive(false);
            return;
        }

        if (!sliderMicrophoneLevel.gameObject.activeSelf)
            sliderMicrophoneLevel.gameObject.SetActive(true);
        // Visualize basic microphone levels
        sliderMicrophoneLevel.value = Recorder.LevelMeter.CurrentPeakAmp;
        _imgFillArea.color = Recorder.IsCurrentlyTransmitting ? _speakingFillColor : _defaultFillColor;
    }

    private void RefreshMicrophoneOptions()
    {
        _micOptions.Clear();
        // Index 0 is always the default entry, and the rest follow enumerator order like the
        // labels, so with devices A and B the options are Default, A, B and dropdown index 2
        // selects B.
        _micOptions.Add(new MicRef(Recorder.MicType.Photon, DeviceInfo.Default));
        foreach (DeviceInfo info in PhotonMicEnum)
            _micOptions.Add(new MicRef(Recorder.MicType.Photon, info));
    }

    private void RefreshDropdownMicrophoneSelection()
    {
        dropdownMicrophoneDeviceSelection.ClearOptions();
        var descriptions = new List<string> { "[Photon] [Default]" };
        foreach (DeviceInfo info in PhotonMicEnum)
            descriptions.Add($"{info}");
        dropdownMicrophoneDeviceSelection.AddOptions(descriptions);

        // Listeners are removed while the value is set so restoring the stored choice does not run
        // OnMicDropdownValueChanged; a stored choice not in the list leaves the value alone.
        dropdownMicrophoneDeviceSelection.onValueChanged.RemoveAllListeners();
        if (_micOptions.Count > 0 && _micOptions.IndexOf(CurrentMicRef) >= 0)
            dropdownMicrophoneDeviceSelection.value = _micOptions.IndexOf(CurrentMicRef);
        dropdownMicrophoneDeviceSelection.onValueChanged.AddListener(OnMicDropdownValueChanged);
    }

    private void OnMicDropdownValueChanged(int index)
    {
        CurrentMicRef = _micOptions[index];
        if (Recorder)
        {
            Recorder.MicrophoneType = CurrentMicRef.MicType;
            Recorder.MicrophoneDevice = CurrentMicRef.Device;
        }
        OnMicrophoneSelectorChanged?.Invoke(CurrentMicRef.MicType, CurrentMicRef.Device);
    }

    public void Refresh()
    {
        // The enumerator must refresh first, since both list builders read from it.
        PhotonMicEnum.Refresh();
        RefreshMicrophoneOptions();
        RefreshDropdownMicrophoneSelection();
    }
    
    public bool CheckMicRefValid(MicRef micRef)
    {
        // Valid only for the Photon type with a device the enumerator currently lists.
        return micRef.MicType == Recorder.MicType.Photon && PhotonMicEnum.Contains(micRef.Device);
    }
    
    public MicRef GetDefaultOrFirstValidMicRef()
    {
        // Rebuilds options without refreshing the enumerator; the fallback is the first option,
        // the default entry.
        RefreshMicrophoneOptions();
        if (CheckMicRefValid(CurrentMicRef))
            return CurrentMicRef;
        return _micOptions.Count > 0 ? _micOptions[0] : new MicRef(Recorder.MicType.Photon, DeviceInfo.Default);
    }
    
    private void ValidateMicRef()
    {
        // The recorder's live settings are checked first, then the stored choice; either being
        // invalid replaces only the stored choice.
        if (Recorder)
        {
            var micRef = new MicRef(Recorder.MicrophoneType, Recorder.MicrophoneDevice);
            if (!CheckMicRefValid(micRef))
            {
                CurrentMicRef = GetDefaultOrFirstValidMicRef();
            }
        }
        if (!CheckMicRefValid(CurrentMicRef))
        {
            CurrentMicRef = GetDefaultOrFirstValidMicRef();
        }
    }
}
