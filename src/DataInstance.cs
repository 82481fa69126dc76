/*
 * Holds entries whose name and description come from localized strings. Each read of DisplayName
 * or DisplayDescription first fetches the currently selected locale and re-reads the string, so
 * the text follows a language switch without any event handling. DataLayer does the same for a
 * category name only. A localized string left empty in the inspector is skipped, so the backing
 * field keeps whatever value it already had.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class DataInstance : MonoBehaviour
{
    public DataType DataType;

    [Header("Localization")]
    [SerializeField] LocalizedString localizedItemName;
    [SerializeField] LocalizedString localizedItemDescription;
    public Sprite Icon;


    /// <summary>
    /// localized DisplayName
    /// </summary>
    string _displayName;
    public string DisplayName
    {

        get
        {
            // Every read repeats the lookup, and nothing is cached between reads.
            GetCurrentLocaleAndRefresh();
            return _displayName;
        }
        private set
        {
            _displayName = value;
        }
    }

    /// <summary>
    /// localized DisplayDescription
    /// </summary>
    string _displayDescription;
    public string DisplayDescription
    {

        get
        {
            GetCurrentLocaleAndRefresh();
            return _displayDescription;
        }
        private set
        {
            _displayDescription = value;
        }
    }

    void GetCurrentLocaleAndRefresh()
    {
        var locale = LocalizationSettings.SelectedLocale;
        RefreshLocale(locale);
    }

    void RefreshLocale(Locale locale)
    {
        // An empty reference leaves the field unchanged, which means it stays null if it was never
        // set.
        if (!localizedItemName.IsEmpty)
        {
            DisplayName = localizedItemName.GetLocalizedString(locale);
        }
        if (!localizedItemDescription.IsEmpty)
        {
            DisplayDescription = localizedItemDescription.GetLocalizedString(locale);
        }
    }
}

/// <summary>
/// A category for DataInstance entries, matched to them by DataType. It is serializable so it can
/// be edited inside another object's list.
/// </summary>
[System.Serializable]
public class DataLayer
{
    public DataType DataType;

    [SerializeField] LocalizedString localizedItemName;

    /// <summary>
    /// localized DisplayName
    /// </summary>
    string _displayName;
    public string DisplayName
    {

        get
        {
            GetCurrentLocaleAndRefresh();
            return _displayName;
        }
        private set
        {
            _displayName = value;
        }
    }

    void GetCurrentLocaleAndRefresh()
    {
        var locale = LocalizationSettings.SelectedLocale;
        RefreshLocale(locale);
    }

    void RefreshLocale(Locale locale)
    {
        if (!localizedItemName.IsEmpty)
        {
            DisplayName = localizedItemName.GetLocalizedString(locale);
        }
    }
}
