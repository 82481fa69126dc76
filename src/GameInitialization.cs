/*
 * Picks the game's language before the splash screen. It blocks until localization has loaded,
 * then selects Simplified Chinese for any Chinese system language and English otherwise. Unity
 * calls the static entry point on its own through the load attribute, so no scene object is
 * needed.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;

public sealed class GameInitialization
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
    private static void OnBeforeSplashScreen()
    {
        Debug.Log("OnBeforeSplashScreen()");
        BeforeSplashScreen();
        Debug.Log("OnBeforeSplashScreen() Done");
    }
    
    private static void BeforeSplashScreen()
    {
        //等待Localization Settings初始化完成
        var handle = LocalizationSettings.InitializationOperation;
        // Blocking synchronously ensures AvailableLocales is filled before it is read below.
        handle.WaitForCompletion();
        //默认英文，中文系统语言使用简体中文
        var locales = LocalizationSettings.AvailableLocales.Locales;
        // Find matches the exact code only and returns null when no locale has it.
        Locale enLocale = locales.Find(locale => locale.Identifier.Code == "en");
        Locale cnLocale = locales.Find(locale => locale.Identifier.Code == "zh-Hans");
        Locale targetLocale;
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
            // Traditional Chinese systems also get the Simplified locale.
            case SystemLanguage.ChineseTraditional:
                targetLocale = cnLocale;
                break;
            default:
                targetLocale = enLocale;
                break;
        }

        LocalizationSettings.SelectedLocale = targetLocale;

        Debug.Log("Set locale to " + LocalizationSettings.SelectedLocale.Identifier.Code);
    }
}
