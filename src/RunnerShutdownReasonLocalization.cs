/*
 * Turns Fusion shutdown reasons into localized text from the PhotonFusionRunnerShutdownReasons
 * string table. Private helpers build each key from the enum member's name with a prefix, and
 * explanation keys add a suffix to that key. The public getters pass the key and the selected
 * locale to the string database. Each reason therefore needs two table entries, one for the reason
 * and one for its explanation.
 */
using Fusion;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public static class RunnerShutdownReasonLocalization
{
    private const string ShutdownReasonPrefix = "ShutdownReason_";
    private const string ShutdownReasonExtraPrefix = "ShutdownReasonExtra_";
    private const string PhotonFusionShutdownReasonLocalizationStringTableName = "PhotonFusionRunnerShutdownReasons";


    private static string GetShutdownReasonStringTableKey(ShutdownReason shutdownReason)
    {
        // ToString gives the enum member's name, so a member named Timeout would yield
        // ShutdownReason_Timeout, and renaming a member changes its key.
        return ShutdownReasonPrefix + shutdownReason.ToString();
    }
    
    private static string GetShutdownReasonExtraStringTableKey(RunnerShutdownExtraReason runnerShutdownExtraReason)
    {
        return ShutdownReasonExtraPrefix + runnerShutdownExtraReason.ToString();
    }
    
    private static string GetShutDownReasonExplanationStringTableKey(ShutdownReason shutdownReason)
    {
        // Builds on the plain reason key, so ShutdownReason_Timeout becomes
        // ShutdownReason_Timeout_Explanation.
        return GetShutdownReasonStringTableKey(shutdownReason) + "_Explanation";
    }
    
    private static string GetShutDownReasonExtraExplanationStringTableKey(RunnerShutdownExtraReason runnerShutdownExtraReason)
    {
        return GetShutdownReasonExtraStringTableKey(runnerShutdownExtraReason) + "_Explanation";
    }
    


    public static string GetLocalizedShutdownReason(ShutdownReason shutdownReason)
    {
        return LocalizationSettings.StringDatabase.GetLocalizedString(PhotonFusionShutdownReasonLocalizationStringTableName, GetShutdownReasonStringTableKey(shutdownReason),
            LocalizationSettings.SelectedLocale);
    }
    public static string GetLocalizedShutdownReasonExtra(RunnerShutdownExtraReason runnerShutdownExtraReason)
    {
        // Extra reasons share the same table and are told apart from plain reasons by the
        // ShutdownReasonExtra_ prefix.
        return LocalizationSettings.StringDatabase.GetLocalizedString(PhotonFusionShutdownReasonLocalizationStringTableName, GetShutdownReasonExtraStringTableKey(runnerShutdownExtraReason), LocalizationSettings.SelectedLocale);
    }
    
    public static string GetLocalizedShutdownReasonExplanation(ShutdownReason shutdownReason)
    {
        return LocalizationSettings.StringDatabase.GetLocalizedString(PhotonFusionShutdownReasonLocalizationStringTableName, GetShutDownReasonExplanationStringTableKey(shutdownReason),
            LocalizationSettings.SelectedLocale);
    }
    public static string GetLocalizedShutdownReasonExtraExplanation(RunnerShutdownExtraReason runnerShutdownExtraReason)
    {
        return LocalizationSettings.StringDatabase.GetLocalizedString(PhotonFusionShutdownReasonLocalizationStringTableName, GetShutDownReasonExtraExplanationStringTableKey(runnerShutdownExtraReason), LocalizationSettings.SelectedLocale);
    }
}
