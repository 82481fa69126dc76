/*
 * Drives a previous/next selector over a fixed array of localized strings. The buttons, wired in
 * Awake, call ChangeOption with the index one step away. Refresh then sets which buttons can be
 * pressed, writes the option's localized text and resizes the text rect to fit it. Refresh also
 * runs in Start and on every locale change while the component is enabled. ChangeOption raises
 * SelectorChangedEvent with the index, while ChangeDisplayedOption updates only the display.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;


public sealed class LocalizeSelector : MonoBehaviour
{
    [SerializeField]
    private LocalizedString[] options;

    private int _currentOptionIndex = 0;
    public int CurrentOptionIndex => _currentOptionIndex;
    
    [SerializeField]
    private Button btnNext;
    [SerializeField]
    private Button btnPrevious;

    [SerializeField]
    private TextMeshProUGUI tmpOption;

    public UnityEvent<int> SelectorChangedEvent;
    
    private Locale _currentLocale;
    
    private void OnEnable()
    {
        // Register Refresh to the event that triggers when the locale is changed
        LocalizationSettings.SelectedLocaleChanged += Refresh;
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= Refresh;
    }

    private void Awake()
    {
        GetLocale();
        
        btnNext.onClick.AddListener(() =>
        {
            ChangeOption(CurrentOptionIndex + 1);
        });
        
        btnPrevious.onClick.AddListener(() =>
        {
            ChangeOption(CurrentOptionIndex - 1);
        });
    }

    private void Start()
    {
        Refresh(_currentLocale);
    }

    private void Refresh(Locale locale)
    { 
        // An index outside options returns here without touching the buttons or the text.
        if(!options.IsIndexValid(_currentOptionIndex))
            return;
            
        // The index is already in range here, so these branches only pick button states: with 3
        // options, index 0 disables Previous, index 2 disables Next and index 1 enables both,
        // which keeps the buttons from stepping past either end.
        if (CurrentOptionIndex <= 0)
        {
            _currentOptionIndex = 0;
            btnPrevious.interactable = false;
            btnNext.interactable = true;
        }
        else if (CurrentOptionIndex >= options.Length - 1)
        {
            _currentOptionIndex = options.Length - 1;
            btnNext.interactable = false;
            btnPrevious.interactable = true;
        }
        else
        {
            btnNext.interactable = true;
            btnPrevious.interactable = true;
        }
        
        var stringToDisplay = options[CurrentOptionIndex];
        tmpOption.text = stringToDisplay.GetLocalizedString(locale);
        
        // Ensure the text is not clipped
        var sizeX = tmpOption.preferredWidth;
        var sizeY = tmpOption.preferredHeight;
        // Sizing the rect to the text's preferred width and height lets it grow or shrink with
        // each localized string.
        tmpOption.rectTransform.sizeDelta = new Vector2(sizeX, sizeY);
        
        
    }
    
    /// <summary>
    /// Update the selector to the option at the index and trigger the event.
    /// </summary>
    /// <param name="index"></param>
    public void ChangeOption(int index)
    {
        _currentOptionIndex = index;
        Refresh(_currentLocale);
        
        SelectorChangedEvent.Invoke(CurrentOptionIndex);
    }

    /// <summary>
    /// Change the display of the selector without triggering the event
    /// </summary>
    /// <param name="index"></param>
    public void ChangeDisplayedOption(int index)
    {
        _currentOptionIndex = index;
        Refresh(_currentLocale);
    }
    
    
    private void GetLocale()
    {
        Locale locale = LocalizationSettings.SelectedLocale;

        // _currentLocale is only replaced when it already holds a locale different from the
        // selected one.
        if (_currentLocale != null && locale != _currentLocale)
        {
            _currentLocale = locale;
        }
    }
}
