// Stand-in for UnityEngine.Localization.Settings (Unity Localization): the locales are read from Localization/Locales.txt beside the program; no string tables. Not the real library.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public class LocalizedStringDatabase
    {
        /// <summary>
        /// Both overloads return an empty string for every table, entry and locale, where Unity
        /// looks up the entry in the string table of the locale.
        /// </summary>
        public string GetLocalizedString(TableEntryReference tableEntryReference, Locale locale = null) => "";
        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale = null) => "";
    }

    public class LocalizationSettings
    {
        public const string LocalesFile = "Localization/Locales.txt";

        private static LocalesProvider s_Locales;
        private static Locale s_Selected;
        private static readonly LocalizationSettings s_Instance = new LocalizationSettings();

        static LocalizationSettings() => EngineHost.Resetting += HostReset;

        public static event Action<Locale> SelectedLocaleChanged;

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        /// <summary>
        /// The handle is already finished when returned, since the locales are loaded synchronously
        /// here, unlike Unity's asynchronous initialization.
        /// </summary>
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation
        {
            get { EnsureInitialized(); return new AsyncOperationHandle<LocalizationSettings>(s_Instance); }
        }

        public static LocalesProvider AvailableLocales { get { EnsureInitialized(); return s_Locales; } }

        // Until something selects one, the first locale of the file is the project default.
        public static Locale SelectedLocale
        {
            get
            {
                EnsureInitialized();
                if (s_Selected == null && s_Locales.Locales.Count > 0) s_Selected = s_Locales.Locales[0];
                return s_Selected;
            }
            set
            {
                EnsureInitialized();
                if (ReferenceEquals(s_Selected, value)) return;
                s_Selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        public static AsyncOperationHandle<Locale> SelectedLocaleAsync => new AsyncOperationHandle<Locale>(SelectedLocale);

        /// <summary>
        /// Reads one locale code per non-blank line, skipping lines that start with '#', instead of
        /// Unity's locales from the project's localization settings; a missing file leaves the list
        /// empty but still counts as loaded until HostReset.
        /// </summary>
        private static void EnsureInitialized()
        {
            if (s_Locales != null) return;
            s_Locales = new LocalesProvider();
            string path = Path.Combine(AppContext.BaseDirectory, LocalesFile);
            if (!File.Exists(path))
            {
                Debug.LogWarning($"Localization: no locales file at {path}; no locales are available.");
                return;
            }
            foreach (var line in File.ReadAllLines(path))
            {
                string code = line.Trim();
                if (code.Length == 0 || code.StartsWith("#")) continue;
                s_Locales.Locales.Add(new Locale(code));
            }
        }

        // On EngineHost.Reset: forget the loaded locales, the selection and the subscribers.
        private static void HostReset()
        {
            s_Locales = null;
            s_Selected = null;
            SelectedLocaleChanged = null;
        }
    }
}
