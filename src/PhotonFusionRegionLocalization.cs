/*
 * Maps Photon Fusion region codes to keys in the PhotonFusionRegion string table and resolves them
 * to text in the selected locale. GetRegionLocalizedName looks the code up in the static
 * dictionary, then asks the string database for that key.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public sealed class PhotonFusionRegionLocalization : MonoBehaviour
{
    public static readonly Dictionary<string, string> RegionCodeAndStringTableKey = new Dictionary<string, string>
    {
        {"", "PhotonFusion_Region_BestRegion"},
        {"asia", "PhotonFusion_Region_Asia"},
        {"cn", "PhotonFusion_Region_ChineseMainland"},
        {"jp", "PhotonFusion_Region_Japan"},
        {"eu", "PhotonFusion_Region_Europe"},
        {"sa", "PhotonFusion_Region_SouthAmerica"},
        {"kr", "PhotonFusion_Region_SouthKorea"},
        {"us", "PhotonFusion_Region_USAEast"},
        {"usw", "PhotonFusion_Region_USAWest"},
    };


    public const string PhotonFusionRegionLocalizationStringTableName = "PhotonFusionRegion";
    
    
    public static string GetRegionLocalizedName(string regionCode)
    {
        // An unknown code logs an error and returns an empty string instead of throwing; the
        // dictionary compares case-sensitively, so "EU" would not match "eu".
        if(!RegionCodeAndStringTableKey.TryGetValue(regionCode, out var key))
        {
            Debug.LogError($"Region code {regionCode} not found in RegionCodeAndStringTableKey");
            return string.Empty;
        }

        // Get the localized tags from the string table
        Locale currentLocale = LocalizationSettings.SelectedLocale;
        
        return LocalizationSettings.StringDatabase.GetLocalizedString(PhotonFusionRegionLocalizationStringTableName, key, currentLocale);
    }
    
}
