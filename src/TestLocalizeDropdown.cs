using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public sealed class TestLocalizeDropdown : MonoBehaviour
{
    private TMP_Dropdown _tmpDropdown;
    private Locale _currentLocale;
    
    /// <summary>
    /// The option texts start as these keys and are looked up in the default string table.
    /// </summary>
    private List<string> keys = new List<string> { "TestApple", "TestOrange" };
    
    private void Awake()
    {
        _tmpDropdown = GetComponent<TMP_Dropdown>();
    }
    
    private void OnEnable()
    {
        
        Locale locale = LocalizationSettings.SelectedLocale;
        if (_currentLocale != null && locale != _currentLocale)
        {
            UpdateDropdownOptions(locale);
            _currentLocale = locale;
        }
        
        // Removes before adding, so enabling the object again never registers a second handler.
        LocalizationSettings.SelectedLocaleChanged -= UpdateDropdownOptions;
        LocalizationSettings.SelectedLocaleChanged += UpdateDropdownOptions;
    }

    private void Start()
    {
        InitDropdown();

    }

    private void InitDropdown()
    {
        
        // Clears first so the keys are not appended again on top of existing options.
        _tmpDropdown.ClearOptions();    // Clear the old options, avoid the "Options" list in inspector increasing
        _tmpDropdown.AddOptions(keys);

        // Register a listener. So if the dropdown option is changed (by a locale change or user change), the listener will trigger.
        _tmpDropdown.onValueChanged.AddListener(OnDropdownValueChanged);
        
        // Replaces each key with its translation. After this the option texts are no longer keys.
        _tmpDropdown.Localize();
        _currentLocale = LocalizationSettings.SelectedLocale;
    }

    private void OnDropdownValueChanged(int arg0)
    {
        Debug.Log($"OnDropdownValueChanged: {arg0}");
    }

    private void UpdateDropdownOptions(Locale locale)
    {
        // Note: The locale here is the new locale
        _currentLocale = locale;
        SubstituteOptionsTextWithLocalizeKeys();
        
        _tmpDropdown.Localize();
    }

    /// <summary>
    /// Restore the options' texts to their localize keys.
    /// </summary>
    private void SubstituteOptionsTextWithLocalizeKeys()
    {
        // Assumes the dropdown has no more options than there are keys, or keys[i] is out of
        // range.
        for (int i = 0; i < _tmpDropdown.options.Count; i++)
        {
            _tmpDropdown.options[i].text = keys[i];
            
        }
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= UpdateDropdownOptions;
    }

    private void OnDestroy()
    {
        LocalizationSettings.SelectedLocaleChanged -= UpdateDropdownOptions;
    }
       
}
