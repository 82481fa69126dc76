/*
 * Writes the running build's version and the current region code into Photon app settings, either
 * into a given AppSettings object or into the shared PhotonAppSettings instance.
 */
using Fusion.Photon.Realtime;
using UnityEngine;

public static class PhotonAppSettingsHelper
{
    // ReSharper disable Unity.PerformanceAnalysis
    public static void UpdatePhotonAppSettings(AppSettings appSettings)
    {
        appSettings.AppVersion = Application.version;
        appSettings.FixedRegion = Mainframe.code.GlobalNetworkingHelper.CurrentRegionCode;
    }
    
    public static void UpdatePhotonAppSettings()
    {
        var appSettings = PhotonAppSettings.Instance.AppSettings;
        appSettings.AppVersion = Application.version;
        appSettings.FixedRegion = Mainframe.code.GlobalNetworkingHelper.CurrentRegionCode;
    }
}
