/*
 * Drives the new-world form. On Open it resets the world manager to defaults and clones the live
 * world setting profile, so edits stay on a copy. It also fills the name field with a localized
 * default built from the current character name and clears the description. Confirm writes the
 * copy back to the live profile, saves a new world under a fresh GUID and returns to world
 * selection, which uses LastCreatedWorldIdentifier to select the new entry.
 */
using Cysharp.Threading.Tasks;
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public sealed class UIWorldCreation : UIWorldSetting
{
    [Header("Localization")][SerializeField]
    private LocalizedString localizedDefaultWorldName;

    /// <summary>
    /// Fires when Open activates the object, after Open has already set the field. Waiting for
    /// localization first means the refreshed name and the OnWorldNameChanged call run against
    /// loaded tables.
    /// </summary>
    private async void OnEnable()
    {
        await LocalizationSettings.InitializationOperation.Task;
        RefreshDefaultWorldName();
        OnWorldNameChanged(inputFieldWorldName.text);
    }

    private void RefreshDefaultWorldName()
    {
        if (localizedDefaultWorldName.IsEmpty)
        {
            return;
        }
        // Makes sure slot 0 exists: a null or empty argument list is replaced with a one-element
        // array, so the next line can assign by index.
        if (localizedDefaultWorldName.Arguments == null || localizedDefaultWorldName.Arguments.Count == 0)
        {
            localizedDefaultWorldName.Arguments = new object[] { null };
        }

        // The default name's first format argument is the current character name.
        localizedDefaultWorldName.Arguments[0] = Mainframe.code.SaveManager.CurrentCharacterName;
        localizedDefaultWorldName.RefreshString();
    }

    private void ResetToDefaultWorldNameField()
    {
        RefreshDefaultWorldName();
        inputFieldWorldName.text = localizedDefaultWorldName.GetLocalizedString();
    }

    private void Refresh()
    {
        RefreshGamePlaySettingPanelToCurrentWorldSetting();
    }

    public override void Open()
    {
        Mainframe.code.WorldManager.ApplyDefaultSettings();
        // Edits go to this clone. The live profile changes only in ButtonConfirm, and Close drops
        // the clone.
        WorldSettingProfileCopy = Mainframe.code.WorldManager.CurrentWorldSettingProfile.Clone();
        Refresh();
        ResetToDefaultWorldNameField();
        ClearWorldDescriptionInputField();
        gameObject.SetActive(true);
        return;

        void ClearWorldDescriptionInputField()
        {
            inputFieldWorldDescription.text = string.Empty;
            OnWorldDescriptionChanged(inputFieldWorldDescription.text);
        }
    }

    public override void Close()
    {
        WorldSettingProfileCopy = null;
        gameObject.SetActive(false);
    }

    protected override void ButtonBack()
    {
        // Returns without rebuilding the list, so the earlier selection stays.
        Mainframe.code.uiWorldSelection.OpenWithoutRefresh();
        Close();
    }

    public string LastCreatedWorldIdentifier { get; set; }

    protected override void ButtonConfirm()
    {
        // A new GUID string identifies the world. Storing it lets the selection list pick this
        // world when Open rebuilds the list.
        string worldIdentifier = Guid.NewGuid().ToString();
        LastCreatedWorldIdentifier = worldIdentifier;
        Mainframe.code.WorldManager.CurrentWorldSettingProfile.ApplyProfile(WorldSettingProfileCopy);
        Mainframe.code.SaveManager.SaveNewWorld(inputFieldWorldName.text, worldIdentifier, WorldSettingProfileCopy);
        Close();
        Mainframe.code.uiWorldSelection.Open();
    }
}
