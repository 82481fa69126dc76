using UnityEngine;

/// <summary>
/// Saves the game to the autosave files every autoSaveInterval seconds while autosave is enabled
/// in the settings and the world's global data exists.
/// </summary>
public sealed class AutoSaveManager : MonoBehaviour
{
    [SerializeField] private float autoSaveInterval = 300f;

    public void OnGlobalDataSpawned()
    {
        TryEnableAutoSave();
    }

    /// <summary>
    /// Restarts the timer, so the first autosave comes one full interval after this call.
    /// </summary>
    public void TryEnableAutoSave()
    {
        DisableAutoSave();
        if (!Mainframe.code.SettingManager.IsAutoSaveEnabled || !GlobalDataHelper.IsGlobalDataValid())
        {
            return;
        }

        InvokeRepeating(nameof(AutoSave), autoSaveInterval, autoSaveInterval);
    }

    public void DisableAutoSave()
    {
        CancelInvoke(nameof(AutoSave));
    }

    private async void AutoSave()
    {
        SaveManager saveManager = Mainframe.code.SaveManager;
        if (!GlobalDataHelper.IsGlobalDataValid() || saveManager.IsSaving || saveManager.IsLoadingWorld)
        {
            return;
        }

        await saveManager.SaveGameAsync(true);
    }
}
