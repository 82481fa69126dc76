/*
 * Holds one microphone choice as a mic type paired with a capture device, kept in private fields
 * that Unity serializes so the pair can live in settings.
 */
using System;
using UnityEngine;
using Photon.Voice;
using Photon.Voice.Unity;

[Serializable]
public struct MicRef
{
    [SerializeField]
    private Recorder.MicType micType;
    public Recorder.MicType MicType
    {
        get => micType;
        set => micType = value;
    }
    
    [SerializeField]
    private DeviceInfo device;
    public DeviceInfo Device
    {
        get => device;
        set => device = value;
    }
    
    public MicRef(Recorder.MicType micType, DeviceInfo device)
    {
        this.micType = micType;
        this.device = device;
    }
    
    /// <summary>
    /// Text for logs; the device part uses its own ToString.
    /// </summary>
    public override string ToString()
    {
        return $"MicType: {MicType}, Device: {Device}";
    }
}
