/*
 * String table names kept as constants so every lookup uses one spelling.
 */
using UnityEngine.Localization;

public static class LocalizationStringTableNames
{
	public const string QuestTableName = "Quest";

	public const string LocaleTableName = "Locale";

	public const string HintsTableName = "Hints";
}
