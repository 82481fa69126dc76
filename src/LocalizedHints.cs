using UnityEngine.Localization.Settings;

/// <summary>
/// Hint texts from the Hints string table, looked up in the selected locale on every read.
/// </summary>
public static class LocalizedHints
{
    public static string SaveErrorHint => Get(nameof(SaveErrorHint));
    public static string LoadErrorHint => Get(nameof(LoadErrorHint));
    public static string FileExistsErrorHint => Get(nameof(FileExistsErrorHint));
    public static string DirectoryExistsErrorHint => Get(nameof(DirectoryExistsErrorHint));
    public static string GetDirectoriesErrorHint => Get(nameof(GetDirectoriesErrorHint));
    public static string DeleteDirectoryErrorHint => Get(nameof(DeleteDirectoryErrorHint));
    public static string InventoryFullHint => Get(nameof(InventoryFullHint));

    private static string Get(string key)
    {
        return LocalizationSettings.StringDatabase.GetLocalizedString(LocalizationStringTableNames.HintsTableName, key);
    }
}
