/// <summary>
/// Edits the currently selected world. Open records the world's identifier, clones the live world
/// setting profile and fills the name and description from the save manager and the clone. The
/// typed name is tracked through the OnWorldNameChanged override. Confirm saves the cloned profile
/// and renames the world only when that name differs from the stored one. It then reopens world
/// selection, which reselects the world by LastModifiedWorldIdentifier.
/// </summary>
public sealed class UIWorldModification : UIWorldSetting
{
    public string LastModifiedWorldIdentifier { get; set; }

    public override void Open()
    {
        LastModifiedWorldIdentifier = Mainframe.code.SaveManager.CurrentWorldIdentifier;
        WorldSettingProfileCopy = Mainframe.code.WorldManager.CurrentWorldSettingProfile.Clone();
        RefreshGamePlaySettingPanelToCurrentWorldSetting();
        RefreshWorldNameAndDescriptionToCurrentWorldSetting();
        gameObject.SetActive(true);
    }

    private void RefreshWorldNameAndDescriptionToCurrentWorldSetting()
    {
        inputFieldWorldName.text = Mainframe.code.SaveManager.CurrentWorldName;
        OnWorldNameChanged(inputFieldWorldName.text);
        inputFieldWorldDescription.text = WorldSettingProfileCopy.worldDescription;
        OnWorldDescriptionChanged(inputFieldWorldDescription.text);
    }

    public override void Close()
    {
        WorldSettingProfileCopy = null;
        gameObject.SetActive(false);
    }

    protected override void ButtonBack()
    {
        Close();
        Mainframe.code.uiWorldSelection.OpenWithoutRefresh();
    }

    protected override void ButtonConfirm()
    {
        Mainframe.code.SaveManager.SaveWorldSettingProfileForCurrentWorld(WorldSettingProfileCopy);
        if (_newWorldName != Mainframe.code.SaveManager.CurrentWorldName)
        {
            Mainframe.code.SaveManager.RenameCurrentWorld(_newWorldName);
        }
        Mainframe.code.uiWorldSelection.Open();
        Close();
    }

    private string _newWorldName;

    protected override void OnWorldNameChanged(string worldName)
    {
        // Cached so ButtonConfirm compares against the last typed name. Open's refresh calls this
        // too, so the cache starts as the stored name.
        _newWorldName = worldName;
        base.OnWorldNameChanged(worldName);
    }
}
