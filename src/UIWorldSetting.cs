/*
 * Base for world-setting screens: Awake hooks the name and description fields, the confirm and
 * cancel buttons, and every difficulty selector, toggle and slider to handlers that write into
 * WorldSettingProfileCopy. Each frame Update enables Confirm only while the name and description
 * pass validation. RefreshGamePlaySettingPanelToCurrentWorldSetting loads the controls from the
 * world manager's current profile. Subclasses supply Open, Close and the back and confirm actions,
 * and must assign WorldSettingProfileCopy before any handler runs, since every handler except the
 * name one dereferences it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public abstract class UIWorldSetting : MonoBehaviour, ISunkenlandUI
{
    /// <summary>
    /// Unity does not serialize this field, so only code assigns it.
    /// </summary>
    [System.NonSerialized] protected WorldSettingProfile WorldSettingProfileCopy;

    #region InGame Objects/Components assigned in the inspector
    #region Buttons
    [SerializeField, Header("Buttons")] protected Button btnConfirm;
    [SerializeField] protected Button btnCancel;
    #endregion

    #region World Name
    /// <summary>
    /// Copied to the input field's characterLimit in InitInputField; for TMP_InputField a limit of
    /// 0 means no limit.
    /// </summary>
    [SerializeField, Header("WorldName")] protected int worldNameCharacterLimit;
    [SerializeField] protected TMP_InputField inputFieldWorldName;
    [SerializeField] protected GameObject warningInvalidWorldName;
    #endregion

    #region World Description
    [SerializeField, Header("WorldDescription")] protected int worldDescriptionCharacterLimit;
    [SerializeField] protected TMP_InputField inputFieldWorldDescription;
    [SerializeField] protected GameObject warningInvalidWorldDescription;
    #endregion

    #region Difficulty Selectors
    [SerializeField, Header("Difficulty Selectors")] protected LocalizeSelector selectorEnemyDifficulty;
    [SerializeField] protected LocalizeSelector selectorEnemyGarrisonDifficulty;
    [SerializeField] protected LocalizeSelector selectorEnemyRaidDifficulty;
    [SerializeField] protected LocalizeSelector selectorSurvivalDifficulty;
    #endregion

    #region GamePlay
    [SerializeField, Header("GamePlay")] protected Toggle toggleFriendlyFire;
    [SerializeField] protected Toggle toggleShareResearch;
    [SerializeField] protected Toggle toggleShareMap;
    [SerializeField] protected Toggle toggleShareFlag;
    [SerializeField] protected Toggle toggleShareSpawnPoint;

    [SerializeField, Header("Spawn")] protected Toggle toggleUseRandomSpawnPoint;

    [SerializeField] protected Slider sliderRespawnTime;
    [SerializeField] protected Slider sliderLootRespawnIntervalInDays;
    #endregion
    #endregion

    public abstract void Open();
    public abstract void Close();

    protected abstract void ButtonBack();
    protected abstract void ButtonConfirm();

    protected virtual void Awake()
    {
        InitInputField();
        InitButtons();
        InitGamePlaySettingPanel();
    }

    /// <summary>
    /// Validity is polled every frame rather than only on edits, so Confirm also follows text set
    /// from code.
    /// </summary>
    protected void Update()
    {
        UpdateButtonCreateWorld();
    }

    #region Update Methods
    protected void UpdateButtonCreateWorld()
    {
        bool isInteractable = IsWorldNameValid && IsWorldDescriptionValid;
        // Skips the assignment when the state is unchanged, so the button is not set again every
        // frame.
        if (btnConfirm.interactable == isInteractable)
            return;

        btnConfirm.interactable = isInteractable;
    }
    #endregion

    #region Initialization
    protected void InitButtons()
    {
        btnConfirm.onClick.AddListener(ButtonConfirm);
        btnCancel.onClick.AddListener(ButtonBack);
    }

    protected virtual void InitInputField()
    {
        //World Name
        inputFieldWorldName.characterLimit = worldNameCharacterLimit;
        inputFieldWorldName.onValueChanged.AddListener(OnWorldNameChanged);
        // Registered for both typing and end of edit, so the check also runs when editing ends.
        inputFieldWorldName.onEndEdit.AddListener(OnWorldNameChanged);

        //World Description
        inputFieldWorldDescription.characterLimit = worldDescriptionCharacterLimit;
        inputFieldWorldDescription.onValueChanged.AddListener(OnWorldDescriptionChanged);
        inputFieldWorldDescription.onEndEdit.AddListener(OnWorldDescriptionChanged);
    }
    #endregion
    #region Input Field Events
    protected virtual void OnWorldNameChanged(string worldName)
    {
        // Only shows or hides the warning; the name is not written to the profile copy here.
        bool isWorldNameValid = Mainframe.code.SaveManager.IsFileNameValid(worldName);
        warningInvalidWorldName.SetActive(!isWorldNameValid);
    }

    /// <summary>
    /// Re-reads the field text on each access, and UpdateButtonCreateWorld reads it every frame.
    /// </summary>
    protected virtual bool IsWorldNameValid => Mainframe.code.SaveManager.IsFileNameValid(inputFieldWorldName.text);

    //World Description
    protected virtual void OnWorldDescriptionChanged(string worldDescription)
    {
        // Descriptions are always valid here, so this hides the warning if it is shown and then
        // stores the text; subclasses can override both this and IsWorldDescriptionValid.
        bool isWorldDescriptionValid = true;
        if (warningInvalidWorldDescription.activeSelf != !isWorldDescriptionValid) warningInvalidWorldDescription.SetActive(!isWorldDescriptionValid);
        WorldSettingProfileCopy.worldDescription = worldDescription;
    }

    public virtual bool IsWorldDescriptionValid => true;
    #endregion

    #region GamePlaySettingPanel
    protected virtual void EnemyDifficultyChange(int value)
    {
        // Here and in the three methods below, the selector index is cast straight to the enum, so
        // option order must match the enum's value order; e.g. index 2 becomes the member whose
        // value is 2.
        WorldSettingProfileCopy.enemyDifficulty = (EnemyDifficulty)value;
    }

    protected virtual void EnemyGarrisonDifficultyChange(int value)
    {
        WorldSettingProfileCopy.enemyGarrisonDifficulty = (EnemyGarrisonDifficulty)value;
    }

    protected virtual void EnemyRaidDifficultyChange(int value)
    {
        WorldSettingProfileCopy.enemyRaidDifficulty = (EnemyRaidDifficulty)value;
    }

    protected virtual void SurvivalDifficultyChange(int value)
    {
        WorldSettingProfileCopy.survivalDifficulty = (SurvivalDifficulty)value;
    }

    // Friendly
    protected virtual void ToggleFriendlyFire(bool isEnabled)
    {
        WorldSettingProfileCopy.isFriendlyFireEnabled = isEnabled;
    }

    protected virtual void ToggleShareResearch(bool isEnabled)
    {
        WorldSettingProfileCopy.isResearchShared = isEnabled;
    }

    protected virtual void ToggleShareMap(bool isEnabled)
    {
        WorldSettingProfileCopy.isMapShared = isEnabled;
    }

    protected virtual void ToggleShareFlag(bool isEnabled)
    {
        WorldSettingProfileCopy.isFlagShared = isEnabled;
    }

    protected virtual void ToggleShareSpawnPoint(bool isEnabled)
    {
        WorldSettingProfileCopy.isSpawnPointShared = isEnabled;
    }

    //Spawn

    //Use RandomSpawnPoint
    protected virtual void ToggleUsingRandomSpawnPoint(bool isEnabled)
    {
        WorldSettingProfileCopy.isUsingRandomSpawnPoints = isEnabled;
    }

    // Respawn Time(Slider)
    protected virtual void OnSliderRespawnTimeChanged(float value)
    {
        // The slider value is truncated to int; e.g. 12.7 becomes 12.
        WorldSettingProfileCopy.respawnTime = (int)value;
    }

    // Loot Respawn Interval(Slider)
    protected virtual void OnSliderLootRespawnIntervalInDaysChanged(float value)
    {
        WorldSettingProfileCopy.lootRespawnIntervalInDays = (int)value;
    }

    /// <summary>
    /// Each call adds the listeners again, so calling it twice runs each handler twice per change.
    /// </summary>
    protected virtual void InitGamePlaySettingPanel()
    {
        //Difficulties
        selectorEnemyDifficulty.SelectorChangedEvent.AddListener(EnemyDifficultyChange);   
        selectorEnemyGarrisonDifficulty.SelectorChangedEvent.AddListener(EnemyGarrisonDifficultyChange);
        selectorEnemyRaidDifficulty.SelectorChangedEvent.AddListener(EnemyRaidDifficultyChange);
        selectorSurvivalDifficulty.SelectorChangedEvent.AddListener(SurvivalDifficultyChange);

        //FriendlyFire
        toggleFriendlyFire.onValueChanged.AddListener(ToggleFriendlyFire);
        toggleShareResearch.onValueChanged.AddListener(ToggleShareResearch);
        toggleShareMap.onValueChanged.AddListener(ToggleShareMap);
        toggleShareFlag.onValueChanged.AddListener(ToggleShareFlag);
        toggleShareSpawnPoint.onValueChanged.AddListener(ToggleShareSpawnPoint);

        //Spawn
        //Use random spawn point
        toggleUseRandomSpawnPoint.onValueChanged.AddListener(ToggleUsingRandomSpawnPoint);

        sliderRespawnTime.onValueChanged.AddListener(OnSliderRespawnTimeChanged);
        sliderLootRespawnIntervalInDays.onValueChanged.AddListener(OnSliderLootRespawnIntervalInDaysChanged);
    }

    /// <summary>
    /// Setting a toggle's isOn or a slider's value raises onValueChanged when the value differs, so
    /// this also writes those values into WorldSettingProfileCopy through the listeners hooked in
    /// InitGamePlaySettingPanel.
    /// </summary>
    protected virtual void RefreshGamePlaySettingPanelToCurrentWorldSetting()
    {
        var curWorldSettingProfile = Mainframe.code.WorldManager.CurrentWorldSettingProfile;
        selectorEnemyDifficulty.ChangeDisplayedOption((int)curWorldSettingProfile.enemyDifficulty);
        selectorEnemyGarrisonDifficulty.ChangeDisplayedOption((int)curWorldSettingProfile.enemyGarrisonDifficulty);
        selectorEnemyRaidDifficulty.ChangeDisplayedOption((int)curWorldSettingProfile.enemyRaidDifficulty);
        selectorSurvivalDifficulty.ChangeDisplayedOption((int)curWorldSettingProfile.survivalDifficulty);
        toggleFriendlyFire.isOn = curWorldSettingProfile.isFriendlyFireEnabled;
        toggleShareResearch.isOn = curWorldSettingProfile.isResearchShared;
        toggleShareMap.isOn = curWorldSettingProfile.isMapShared;
        toggleShareFlag.isOn = curWorldSettingProfile.isFlagShared;
        toggleShareSpawnPoint.isOn= curWorldSettingProfile.isSpawnPointShared;
        toggleUseRandomSpawnPoint.isOn = curWorldSettingProfile.isUsingRandomSpawnPoints;
        // The slider clamps the assigned value to its own min and max, so an out-of-range stored
        // value shows clamped, and the clamped value is what reaches the profile copy if it
        // differs from the slider's current value.
        sliderRespawnTime.value = curWorldSettingProfile.respawnTime;
        sliderLootRespawnIntervalInDays.value = curWorldSettingProfile.lootRespawnIntervalInDays;
    }
    #endregion
}
