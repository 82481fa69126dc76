/*
 * Treats each TMP_Dropdown option's text as a string table key and replaces it with the localized
 * string. Since the key is overwritten, the keys must be restored before localizing again.
 */
using TMPro;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.Utilities;

public static class TMPDropdownLocalizeExtensionMethods
{
    /// <summary>
    /// Localize the `TMP_Dropdown` options based on the LocalizedStringDatabase.. 
    /// </summary>
    /// <param name="dropdown"></param>
    public static void Localize(this TMP_Dropdown dropdown)
    {
        for (int i = 0; i < dropdown.options.Count; i++)
        {
            // With no table name, this overload looks the key up in the string database's default
            // table.
            string localizedText = LocalizationSettings.StringDatabase.GetLocalizedString(dropdown.options[i].text);
            dropdown.options[i].text = localizedText;
        }
        // Without this, the caption keeps showing the old text for the selected option.
        dropdown.RefreshShownValue();
    }
    
    public static void Localize(this TMP_Dropdown dropdown, string tableName)
    {
        for (int i = 0; i < dropdown.options.Count; i++)
        {
            string localizedText = LocalizationSettings.StringDatabase.GetLocalizedString(tableName, dropdown.options[i].text);

            dropdown.options[i].text = localizedText;
        }
        dropdown.RefreshShownValue();
    }
    
    public static void LogOptions(this TMP_Dropdown dropdown)
    {
        for (int i = 0; i < dropdown.options.Count; i++)
        {
        }
    }
}
