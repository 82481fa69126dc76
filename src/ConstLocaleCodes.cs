/// <summary>
/// Locale identifier strings for English and Simplified Chinese, kept as compile-time constants.
/// </summary>
public static class ConstLocaleCodes
{
	public const string English = "en";

	public const string ChineseSimplified = "zh-Hans";
}
