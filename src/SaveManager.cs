/*
 * Persists game state through ES3: character customization and per-world player files in a
 * character folder, a world save file (manual or auto-save) with setting and start-config files in
 * a world folder, and a root settings file. Folder names join a name and an identifier with
 * saveFolderSeparator. The current world and character identities stored here pick the default
 * paths, so a world or character must be selected before any current-world or current-player call.
 * World saves gather scene state into reused buffers, write each section under its own key to a
 * cached copy, then store it to disk. Most failures go to HandleException rather than being
 * thrown.
 */
#define ENABLE_LOGS

using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Runs as a scene component: OnEnable and OnDisable manage the cancellation source, Start prepares
/// ES3 and the root folders, and everything else runs when callers invoke it. Several sections keep
/// their buffers as fields, not locals, and that section's save and load methods share them.
/// </summary>
public sealed class SaveManager : MonoBehaviour
{
    /// <summary>
    /// Set by TryLoadPlayerData to the version string stored in the player file it is about to
    /// read. It is empty when the file has no version key or when reading that key throws.
    /// </summary>
    private string ThisPlayerLoadApplicationVersion { get; set; } = string.Empty;
    /// <summary>
    /// Set by LoadWorldAsync from the cached world file and cleared at its end. Load-error titles
    /// put it in parentheses ahead of the hint and the running version, so a failure during a world
    /// load shows which version wrote the file. Outside a world load it is normally empty, and such
    /// a title starts with "() ".
    /// </summary>
    private string ThisWorldLoadApplicationVersion { get; set; } = string.Empty;

    #region Fields

    #region Config

    #region General Save File Config

    /// <summary>
    /// saveFolderSeparator joins a world or character name to its identifier in folder names: name
    /// "Alpha" and identifier "1234" give "Alpha~1234". The folder-name parsers split on it and
    /// expect exactly two parts. IsFileNameValid rejects names that contain it, which keeps that
    /// split at two parts.
    /// </summary>
    [Header("General Save File Config")]
    [SerializeField] private char saveFolderSeparator = '~';
    /// <summary>
    /// autoSaveFileAppendix sits between the base name and the extension. "World" + "_AutoSave" +
    /// ".json" gives "World_AutoSave.json", and a player file for world "1234" becomes
    /// "1234_AutoSave.json". An auto-save therefore never lands on the manual file's name.
    /// </summary>
    [SerializeField] private string autoSaveFileAppendix = "_AutoSave";

    #endregion

    #region World
    
    /// <summary>
    /// worldSaveFolderName is public and relative to the ES3 default location. Start creates it
    /// under Application.persistentDataPath when it is missing, and every world folder path begins
    /// with it.
    /// </summary>
    [Header("World")]
    public string worldSaveFolderName = "Worlds";
    /// <summary>
    /// Base name of the world save file inside each world folder; GetWorldSaveFileFullName adds the
    /// auto-save appendix and the extension.
    /// </summary>
    [SerializeField] private string worldSaveFileName = "World";
    [SerializeField] private string worldSaveFileExtension = ".json";

    #endregion

    #region Character

    /// <summary>
    /// characterSaveFolderName is the root for character folders and is also created by Start. Each
    /// character folder holds the customization file and one player file per world.
    /// </summary>
    [Header("Character")]
    public string characterSaveFolderName = "Characters";
    /// <summary>
    /// Together with the extension this gives CharacterSaveFileFullName, the customization file
    /// inside each character folder.
    /// </summary>
    [SerializeField] private string characterSaveFileName = "Character";
    [SerializeField] private string characterSaveFileExtension = ".json";

    /// <summary>
    /// SetupForSinglePlayerTesting assigns this one string as both the character identifier and the
    /// world identifier, so CurrentWorldGuid and CurrentCharacterGuid parse the same value.
    /// </summary>
    [SerializeField] private string testingGuidString = "11223344-5566-7788-99AA-BBCCDDEEFF00";

    #endregion
    
    #region Player

    /// <summary>
    /// Player files take their base name from a world identifier, so only the extension is
    /// configured here. The files live in the selected character's folder.
    /// </summary>
    [Header("Player")]
    [SerializeField] private string playerSaveFileExtension = ".json";

    #endregion
    
    /// <summary>
    /// The settings file name has no folder, so SettingSaveFilePath resolves to the root of the ES3
    /// default location rather than to a world or character folder.
    /// </summary>
    [Header("Setting")]
    [SerializeField] private string settingSaveFileName = "Setting";
    [SerializeField] private string settingSaveFileExtension = ".json";
    #endregion

    #endregion
    #region Player
    /// <summary>
    /// These two flags are exposed only through the read-only properties
    /// EnableAutoLoadWorldWhenTesting and EnableAutoLoadPlayerWhenTesting; nothing in this class
    /// acts on them.
    /// </summary>
    [Header("Config")]
    [SerializeField] private bool enableAutoLoadWorldWhenTesting;
    [SerializeField] private bool enableAutoLoadPlayerWhenTesting;
    /// <summary>
    /// PrevWorldName and PrevWorldIdentifier are read here only by SelectPrevWorld, which copies
    /// them into the current world; this class never assigns them.
    /// </summary>
    public string PrevWorldName { get; set; }
    public string PrevWorldIdentifier { get; set; }


    /// <summary>
    /// Serialized customization whose CharacterName doubles as CurrentCharacterName. Selecting,
    /// resetting and saving a character all read or write this one object.
    /// </summary>
    [SerializeField] private CharacterCustomization characterCustomization = new CharacterCustomization();
    #endregion

    #region Player World Save Data
    
    public bool EnableAutoLoadWorldWhenTesting => enableAutoLoadWorldWhenTesting;
    public bool EnableAutoLoadPlayerWhenTesting => enableAutoLoadPlayerWhenTesting;

    /// <summary>
    /// A single PlayerSaveData reused by every player save. UpdatePlayerSaveData overwrites its
    /// parts from the live player just before each write. The load methods return new objects
    /// instead of filling this one.
    /// </summary>
    [Header("Player World Save Data")]
    private readonly PlayerSaveData _playerSaveData = new PlayerSaveData();

    private string _playerSaveFilePath;

    /// <summary>
    /// Created in OnEnable and cancelled in OnDisable. LoadWorldAsync hands its token to
    /// LoadBuildingsAsync, so disabling the component mid-load stops building restoration at its
    /// next cancellation check.
    /// </summary>
    private System.Threading.CancellationTokenSource _cancellationTokenSource;

    #endregion

    #region Methods

    #region World

    #region General

    /// <summary>
    /// Backing field for CurrentWorldIdentifier. Together with _currentWorldName it selects the
    /// world folder used by every current-world path method.
    /// </summary>
    private string _currentWorldIdentifier;

    /// <summary>
    /// Assigned by SelectWorld, SelectPrevWorld, SaveNewWorld, SetupForSinglePlayerTesting and
    /// ResetCurrentWorld; RenameCurrentWorld reads the backing field directly.
    /// </summary>
    public string CurrentWorldIdentifier
    {
        get => _currentWorldIdentifier;
        private set => _currentWorldIdentifier = value;
    }

    private string _currentWorldName;

    public string CurrentWorldName
    {
        get => _currentWorldName;
        private set => _currentWorldName = value;
    }

    /// <summary>
    /// Parses the current identifier as a Guid and falls back to Guid.Empty when it is null, empty
    /// or not in a Guid format. Callers therefore get a value rather than an exception.
    /// </summary>
    public System.Guid CurrentWorldGuid
    {
        get
        {
            if (!System.Guid.TryParse(CurrentWorldIdentifier, out var worldGuid))
            {
                return System.Guid.Empty;
            }
            return worldGuid;
        }
    }

    /// <summary>
    /// With the default field values this returns "World.json" for manual saves and
    /// "World_AutoSave.json" when useAutoSave is set. GetWorldSaveFilePath prepends the world
    /// folder path.
    /// </summary>
    public string GetWorldSaveFileFullName(bool useAutoSave = false) => useAutoSave ? worldSaveFileName + autoSaveFileAppendix + worldSaveFileExtension : worldSaveFileName + worldSaveFileExtension;

    /// <summary>
    /// Splits a world folder name back into its parts: "Alpha~1234" yields name "Alpha" and
    /// identifier "1234" and returns true. A name without the separator, or with more than one such
    /// as "A~B~C", gives other than two segments. In that case both outputs stay empty, an error is
    /// logged and the method returns false.
    /// </summary>
    public bool TryGetWorldNameAndWorldIdentifierFromFolderName(string folderName, out string worldIdentifier, out string worldName)
    {
        worldIdentifier = string.Empty;
        worldName = string.Empty;
        var segments = folderName.Split(saveFolderSeparator);
        if (segments.Length == 2)
        {
            worldIdentifier = segments[1];
            worldName = segments[0];
            return true;
        }

        BrideBexLogger.LogError(this, "Invalid folder name: " + folderName);

        return false;
    }

    /// <summary>
    /// Makes the remembered previous world current and loads its WorldSetting.json into the
    /// WorldManager's current profile. When that load fails, through a missing key or a caught
    /// exception, the WorldManager's default settings are applied instead. Unlike SelectWorld, it
    /// does not start caching the world save file.
    /// </summary>
    public void SelectPrevWorld()
    {
        BrideBexLogger.Log(this, "Selecting world: " + PrevWorldName + " " + PrevWorldIdentifier);
        CurrentWorldIdentifier = PrevWorldIdentifier;
        CurrentWorldName = PrevWorldName;
        if (!TryLoadWorldSettingToCurrentProfile(new ES3Settings(GetWorldSettingSaveFilePath(PrevWorldName, PrevWorldIdentifier)))) Mainframe.code.WorldManager.ApplyDefaultSettings();
    }

    /// <summary>
    /// Sets the current world and starts caching its save file on a worker thread through
    /// CacheWorldSave. It returns without waiting for the caching to finish.
    /// </summary>
    public void SelectWorld(string worldName, string worldIdentifier)
    {
        BrideBexLogger.Log(this, "Selecting world: " + worldIdentifier + " " + worldName);
        CurrentWorldIdentifier = worldIdentifier;
        CurrentWorldName = worldName;
        CacheWorldSave(worldName, worldIdentifier);
    }

    /// <summary>
    /// Returns the last-write times of a world's manual and auto-save files. The manual time stays
    /// default(DateTime) when that file is absent, and the auto-save time stays null when its file
    /// is absent. ES3.FileExists takes the path relative to its default location, but
    /// File.GetLastWriteTime needs the absolute path, hence the persistentDataPath prefix.
    /// </summary>
    public (System.DateTime, System.DateTime?) GetWorldSaveFileDate(string worldName, string worldIdentifier)
    {
        string saveFilePath = GetWorldSaveFilePath(worldName, worldIdentifier);
        string autoSaveSaveFilePath = GetWorldSaveFilePath(worldName, worldIdentifier, true);
        System.DateTime lastWriteTime = default;
        // The default of a nullable DateTime is null, which lets callers tell that no auto-save
        // exists.
        System.DateTime? lastWriteTimeOfAutoSave = default;
        try
        {
            if (ES3.FileExists(saveFilePath))
                lastWriteTime =
                    File.GetLastWriteTime(Application.persistentDataPath + "/" +
                                          saveFilePath);
            if (ES3.FileExists(autoSaveSaveFilePath))
                lastWriteTimeOfAutoSave = File.GetLastWriteTime(Application.persistentDataPath + "/" +
                                          autoSaveSaveFilePath);
        }
        catch (System.Exception e)
        {
            // A failure part-way shows a notification and then returns whatever was read before
            // it.
            HandleException(LocalizedHints.FileExistsErrorHint, e.Message, e);
        }

        return (lastWriteTime, lastWriteTimeOfAutoSave);
    }
    
    #endregion

    #endregion

    #region Character

    #region General

    /// <summary>
    /// "Character.json" with the default fields; TryGetCharacterSaveFilePath appends it to the
    /// character folder.
    /// </summary>
    public string CharacterSaveFileFullName => characterSaveFileName + characterSaveFileExtension;

    /// <summary>
    /// Same split as the world variant: segment 0 is the name and segment 1 the identifier, so
    /// "Hero~abcd" gives identifier "abcd" and name "Hero". Any segment count other than two logs
    /// an error and returns false with both outputs empty.
    /// </summary>
    public bool TryGetCharacterIdentifierAndCharacterNameFromFolderName(string folderName, out string characterIdentifier, out string characterName)
    {
        characterIdentifier = string.Empty;
        characterName = string.Empty;
        var segments = folderName.Split(saveFolderSeparator);
        if (segments.Length == 2)
        {
            characterIdentifier = segments[1];
            characterName = segments[0];
            return true;
        }

        BrideBexLogger.LogError(this, "Invalid folder name: " + folderName);

        return false;
    }

    private string _currentCharacterIdentifier;

    public string CurrentCharacterIdentifier
    {
        get => _currentCharacterIdentifier;
        private set => _currentCharacterIdentifier = value;
    }
    
    /// <summary>
    /// Same parsing rule as CurrentWorldGuid, applied to the character identifier.
    /// </summary>
    public System.Guid CurrentCharacterGuid
    {
        get
        {
            if (!System.Guid.TryParse(CurrentCharacterIdentifier, out var worldGuid))
            {
                return System.Guid.Empty;
            }
            return worldGuid;
        }
    }

    /// <summary>
    /// Has no field of its own: reads and writes go straight to
    /// CharacterCustomization.CharacterName. Loading a customization file therefore also changes
    /// the current name until TrySelectCharacter writes it back.
    /// </summary>
    public string CurrentCharacterName
    {
        get => CharacterCustomization.CharacterName;
        private set => CharacterCustomization.CharacterName = value;
    }

    public CharacterCustomization CharacterCustomization
    {
        get => characterCustomization;
        private set => characterCustomization = value;
    }

    /// <summary>
    /// Supplies the values that ResetCharacterCustomization copies back onto the live
    /// customization; the name is not taken from it.
    /// </summary>
    [Header("Default Settings")]
    [SerializeField] private CharacterDefaultCustomization characterDefaultCustomization;

    /// <summary>
    /// Fills in a fixed identity for play without the selection menus: character "Player" and world
    /// "TEST_WORLD", both using testingGuidString as identifier. Paths then become
    /// Characters/Player~&lt;guid&gt; and Worlds/TEST_WORLD~&lt;guid&gt;/. It writes the
    /// customization's name and sets IsServerLastTimeInGameSession, but loads nothing.
    /// </summary>
    public void SetupForSinglePlayerTesting()
    {
        CurrentCharacterIdentifier = testingGuidString;
        CurrentCharacterName = "Player";
        CurrentWorldIdentifier = testingGuidString;
        CurrentWorldName = "TEST_WORLD";
        IsServerLastTimeInGameSession = true;
    }

    #region Select

    /// <summary>
    /// Loads the character's customization first and only then records the character as current, so
    /// on failure the previous selection stays. TryLoadCharacterAsCurrent returns false when the
    /// path cannot be built or the file or key is missing. An exception thrown while reading is
    /// reported but still counts as a successful load.
    /// </summary>
    public bool TrySelectCharacter(string characterIdentifier, string characterName)
    {
        BrideBexLogger.Log(this, "TrySelectCharacter: " + characterName + " (" + characterIdentifier + ")");
        if (!TryLoadCharacterAsCurrent(characterIdentifier, characterName))
        {
            return false;
        }
        CurrentCharacterIdentifier = characterIdentifier;
        // The name is written after the load, so the value passed in replaces whatever
        // CharacterName the file held.
        CurrentCharacterName = characterName;
        BrideBexLogger.LogSuccess(this, "Selected character: " + characterName + " (" + characterIdentifier + ")");
        return true;
    }
    #endregion

    /// <summary>
    /// Only the identifier is checked; a character with an identifier but no name still counts as
    /// selected.
    /// </summary>
    public bool IsAnyCharacterSelected => !string.IsNullOrEmpty(CurrentCharacterIdentifier);

    #region Player

    /// <summary>
    /// Player files are named after the world: world "1234" gives "1234.json" or
    /// "1234_AutoSave.json". Because they sit in the character folder, each character keeps one
    /// manual and one auto-save player file per world.
    /// </summary>
    private string GetPlayerSaveFileFullNameForWorld(string worldIdentifier, bool useAutoSave = false)
    {
        return useAutoSave ? worldIdentifier + autoSaveFileAppendix + playerSaveFileExtension : worldIdentifier + playerSaveFileExtension;
    }

    #endregion

    #endregion

    #endregion

    #region Settings

    #region Setting
    /// <summary>
    /// "Setting.json" with the default fields.
    /// </summary>
    private string SettingSaveFileFullName => settingSaveFileName + settingSaveFileExtension;

    /// <summary>
    /// No folder is prepended, so the settings file sits at the root of the ES3 default location
    /// and is shared by all worlds and characters.
    /// </summary>
    private string SettingSaveFilePath => SettingSaveFileFullName;
    #endregion

    #endregion

    #region Unity Functions
    /// <summary>
    /// A fresh source is created on every enable, because OnDisable cancels and disposes the
    /// previous one and a cancelled source stays cancelled.
    /// </summary>
    private void OnEnable()
    {
        _cancellationTokenSource = new System.Threading.CancellationTokenSource();
    }

    /// <summary>
    /// Cancels any world load still waiting on building restoration, then disposes the source. The
    /// field keeps the disposed instance until the next OnEnable replaces it.
    /// </summary>
    private void OnDisable()
    {
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
    }

    /// <summary>
    /// Initialises ES3, makes sure the world and character root folders exist, and subscribes to
    /// the menu-scene event that clears the spawner and army tables.
    /// </summary>
    private void Start()
    {
        // DirectoryExists checks the relative folder through ES3, while Directory.CreateDirectory
        // needs the absolute path under persistentDataPath. A failed creation shows a
        // notification, and the path is logged either way.
        void CheckSaveDirectories()
        {
            if (!DirectoryExists(worldSaveFolderName))
            {
                BrideBexLogger.LogWarning(this, "World Folder Not Exists, Create New One");
                try
                {
                    Directory.CreateDirectory(Application.persistentDataPath + "/" + worldSaveFolderName);
                }
                catch (System.Exception e)
                {
                    HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
                }
                BrideBexLogger.Log(this, "World Folder Path: " + Application.persistentDataPath + "/" + worldSaveFolderName);
            }

            if (!DirectoryExists(characterSaveFolderName))
            {
                BrideBexLogger.LogWarning(this, "Character Folder Not Exists, Create New One");
                try
                {
                    Directory.CreateDirectory(Application.persistentDataPath + "/" + characterSaveFolderName);
                }
                catch (System.Exception e)
                {
                    HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
                }
                BrideBexLogger.Log(this, "Character Folder Path: " + Application.persistentDataPath + "/" + characterSaveFolderName);
            }
        }

        // ES3.Init comes first, so the existence checks below and all later ES3 calls run against
        // an initialised library.
        ES3.Init();
        CheckSaveDirectories();
        // Removing the handler before adding it keeps a single subscription even if this handler
        // was already registered.
        Mainframe.code.MenuSceneLoaded -= OnMenuSceneLoaded;
        Mainframe.code.MenuSceneLoaded += OnMenuSceneLoaded;
    }
    #endregion

    /// <summary>
    /// Empties the item-spawner and army tables when the menu scene loads. LoadItemSpawnersAsync
    /// and LoadArmyAsync keep only saved entries whose keys are already in these tables. Without
    /// this clear, keys from a previously played world would still let matching saved data through.
    /// </summary>
    private void OnMenuSceneLoaded()
    {
        ItemSpawnerSaveDataDictionary.Clear();
        ArmySaveDataDictionary.Clear();
    }

    /// <summary>
    /// Public flag set to true by SetupForSinglePlayerTesting; no other method in this class reads
    /// or writes it.
    /// </summary>
    public bool IsServerLastTimeInGameSession { get; set; }

    #region Setters

    #region Version

    /// <summary>
    /// Writes Application.version under the ApplicationVersion key of the given file. An empty path
    /// is logged but the save is still attempted, and any exception becomes a notification rather
    /// than propagating.
    /// </summary>
    private void SaveApplicationVersion(ES3Settings es3Settings)
    {
        if (string.IsNullOrEmpty(es3Settings.path))
        {
            BrideBexLogger.LogError(this, "SaveApplicationVersion: es3Settings.path is null or empty");
        }

        try
        {
            ES3.Save(SaveKeyApplicationVersion, Application.version, es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
    }
    
    /// <summary>
    /// Asynchronous form of SaveApplicationVersion. The version string is read on the calling
    /// thread and the ES3 write runs on the thread pool; the success log is skipped when the write
    /// throws.
    /// </summary>
    private async UniTask SaveApplicationVersionAsync(ES3Settings es3Settings)
    {
        if (string.IsNullOrEmpty(es3Settings.path))
        {
            BrideBexLogger.LogError(this, "SaveApplicationVersion: es3Settings.path is null or empty");
        }

        try
        {
            var version = Application.version;
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(SaveKeyApplicationVersion, version, es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveApplicationVersionAsync".ColorYellow(), "Version: " + Application.version);
    }
    
    /// <summary>
    /// Returns the version string stored in a file, or string.Empty when the key is missing or when
    /// either the existence check or the read throws. Both failure cases also show a notification.
    /// </summary>
    private string GetSavedFileApplicationVersion(ES3Settings es3Settings)
    {

        try
        {
            if (!ES3.KeyExists(SaveKeyApplicationVersion, es3Settings))
            {
                return string.Empty;
            }
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return string.Empty;
        }
        try
        {
            return ES3.Load<string>(SaveKeyApplicationVersion, es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
        }

        return string.Empty;
    }
    
    /// <summary>
    /// Common error sink: logs the full exception to the Unity console and shows a notification
    /// titled with the given hint. The notification body is the full exception text from ToString,
    /// including type, message and stack trace.
    /// </summary>
    private void HandleException(string title, string content, System.Exception exception)
    {
        Debug.LogError($"{nameof(SaveManager)}: {nameof(HandleException)}: {exception}");
        Mainframe.code.ShowNotification(title, exception.ToString(), false);
    }
    #endregion

    #endregion

    #region Start Game Config

    /// <summary>
    /// Character, player, world save, world setting and settings files all carry the version under
    /// this key, so GetSavedFileApplicationVersion can read it back from any of them.
    /// </summary>
    private const string SaveKeyApplicationVersion = "ApplicationVersion";
    
    /// <summary>
    /// The start-game config is kept in its own StartGameConfig.json inside the world folder,
    /// separate from the world save file.
    /// </summary>
    private const string SaveKeyStartGameConfig = "StartGameConfig";
    private const string SaveFileFullNameStartGameConfig = "StartGameConfig.json";

    /// <summary>
    /// Overwrites the StartGameConfig key in the current world's config file. The path depends on
    /// CurrentWorldName and CurrentWorldIdentifier, so the world must be selected first. A failure
    /// is reported, not thrown.
    /// </summary>
    public void SaveStartGameConfigForCurrentWorld(StartGameConfig startGameConfig)
    {
        string worldStartGameConfigSaveFilePath = GetWorldStartGameConfigSaveFilePathForCurrentWorld();
        try
        {
            ES3.Save(SaveKeyStartGameConfig, startGameConfig, worldStartGameConfigSaveFilePath);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
    }
    
    /// <summary>
    /// The out value starts as a new StartGameConfig, so a false result still hands back a default
    /// object. It returns false when the file or key is missing or any ES3 call throws, and true
    /// only after the load succeeds.
    /// </summary>
    public bool TryLoadStartGameConfigForCurrentWorld(out StartGameConfig startGameConfig)
    {
        BrideBexLogger.Log(this, "TryLoadStartGameConfigForCurrentWorld: " + CurrentWorldName + " " + CurrentWorldIdentifier);
        startGameConfig = new StartGameConfig();
        string worldStartGameConfigSaveFilePath = GetWorldStartGameConfigSaveFilePathForCurrentWorld();
        try
        {
            if (!ES3.FileExists(worldStartGameConfigSaveFilePath))
            {
                BrideBexLogger.LogWarning(this, "No start game config file found in Path " + worldStartGameConfigSaveFilePath);
                return false;
            }
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return false;
        }

        try
        {
            if (!ES3.KeyExists(SaveKeyStartGameConfig, worldStartGameConfigSaveFilePath))
            {
                BrideBexLogger.LogWarning(this, "No start game config data found in Path " + worldStartGameConfigSaveFilePath);
                return false;
            }
            startGameConfig = ES3.Load<StartGameConfig>(SaveKeyStartGameConfig, worldStartGameConfigSaveFilePath);
            return true;
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return false;
        }
    }

    private string GetWorldStartGameConfigSaveFilePathForCurrentWorld()
    {
        return GetWorldStartGameConfigSaveFilePath(CurrentWorldName, CurrentWorldIdentifier);
    }
    
    /// <summary>
    /// Appends the config file name to the world folder built from the given name and identifier,
    /// next to World.json.
    /// </summary>
    private string GetWorldStartGameConfigSaveFilePath(string worldName, string worldIdentifier)
    {
        return GetWorldFolderPath(worldName, worldIdentifier) + "/" + SaveFileFullNameStartGameConfig;
    }

    #endregion

    #region Character

    /// <summary>
    /// Clears the identity: the identifier becomes null and, through CurrentCharacterName, so does
    /// CharacterCustomization.CharacterName. The other customization fields keep their values.
    /// </summary>
    public void ResetCurrentCharacterIdentifierAndName()
    {
        CurrentCharacterIdentifier = null;
        CurrentCharacterName = null;
    }

    /// <summary>
    /// Builds "Characters/&lt;name&gt;~&lt;id&gt;" from the current selection, for example
    /// "Characters/Hero~abcd", with no trailing slash. Both parts must be non-empty; otherwise an
    /// error is logged and it returns false with a null path.
    /// </summary>
    private bool TryGetCharacterFolderPath(out string folderPath)
    {
        folderPath = null;
        if (!string.IsNullOrEmpty(CurrentCharacterIdentifier) && !string.IsNullOrEmpty(CurrentCharacterName))
        {
            folderPath = string.Format("{0}/{1}{2}{3}", characterSaveFolderName, CurrentCharacterName, saveFolderSeparator, CurrentCharacterIdentifier);
            return true;
        }
        BrideBexLogger.LogError(this, "Character Identifier or Character Name is Empty");
        return false;
    }

    /// <summary>
    /// Same format as the parameterless overload but for any character, used when the target is
    /// not, or no longer, the current one.
    /// </summary>
    private bool TryGetCharacterFolderPath(string currentCharacterIdentifier, string currentCharacterName, out string folderPath)
    {
        folderPath = null;
        if (!string.IsNullOrEmpty(currentCharacterIdentifier) && !string.IsNullOrEmpty(currentCharacterName))
        {
            folderPath = string.Format("{0}/{1}{2}{3}", characterSaveFolderName, currentCharacterName, saveFolderSeparator, currentCharacterIdentifier);
            return true;
        }
        BrideBexLogger.LogError(this, "Character Identifier or Character Name is Empty");
        return false;
    }

    /// <summary>
    /// Appends the customization file name, giving "Characters/Hero~abcd/Character.json". The
    /// emptiness check repeats the one in TryGetCharacterFolderPath, so either failure logs and
    /// returns false with a null path.
    /// </summary>
    private bool TryGetCharacterSaveFilePath(string characterIdentifier, string characterName, out string saveFilePath)
    {
        saveFilePath = null;
        if (!string.IsNullOrEmpty(characterIdentifier) && !string.IsNullOrEmpty(characterName))
        {
            if (!TryGetCharacterFolderPath(characterIdentifier, characterName, out string folderPath))
            {
                return false;
            }

            saveFilePath = folderPath + "/" + CharacterSaveFileFullName;
            return true;
        }
        BrideBexLogger.LogError(this, "Character Identifier or Character Name is Empty");
        return false;
    }

    /// <summary>
    /// Deletes the selected character's folder; it fails only when no complete identity is set.
    /// </summary>
    public bool TryDeleteCurrentCharacter()
    {
        return TryDeleteCharacter(CurrentCharacterIdentifier, CurrentCharacterName);
    }

    /// <summary>
    /// Removes the whole character folder, which holds the customization file and all of the
    /// character's per-world player files. It returns true once the path could be built, even if
    /// deletion threw. Afterwards it clears the current identity regardless of which character was
    /// named.
    /// </summary>
    private bool TryDeleteCharacter(string characterIdentifier, string characterName)
    {
        BrideBexLogger.Log(this, "Delete Selected Character with Name " + characterIdentifier + " and Identifier " + characterName);
        if (!TryGetCharacterFolderPath(characterIdentifier, characterName, out string folderPath))
        {
            return false;
        }

        try
        {
            ES3.DeleteDirectory(folderPath);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.DeleteDirectoryErrorHint, e.Message, e);
        }

        ResetCurrentCharacterIdentifierAndName();
        return true;
    }

    /// <summary>
    /// Writes a new character's customization file from the in-memory CharacterCustomization as
    /// currently edited, with its name set to characterName. It then adds the version key to the
    /// same file. It does not make the character current; TrySelectCharacter does that.
    /// </summary>
    public void SaveNewCharacter(string characterIdentifier, string characterName)
    {
        if (string.IsNullOrEmpty(characterIdentifier) || string.IsNullOrEmpty(characterName))
        {
            BrideBexLogger.LogError(this, "Character Identifier or Character Name is Empty");
            return;
        }
        BrideBexLogger.Log(this, "Save New Character with Name " + characterName + " and Identifier " + characterIdentifier);

        if (!TryGetCharacterSaveFilePath(characterIdentifier, characterName, out string saveFilePath))
        {
            return;
        }
        // The name is copied in before saving so the stored customization carries it.
        CharacterCustomization.CharacterName = characterName;
        BrideBexLogger.Log(this, "SaveNewCharacterCustomization: " + saveFilePath + ", CharacterName " + CharacterCustomization.CharacterName + ", IsFemale " + CharacterCustomization.IsFemale + ", HairIndex " + CharacterCustomization.HairIndex + ", HairColor " + CharacterCustomization.HairColor + ", SkinIndex " + CharacterCustomization.SkinIndex);
        SaveCharacterCustomization(saveFilePath);

        SaveApplicationVersion(new ES3Settings(saveFilePath));
    }

    /// <summary>
    /// The key is the type's name as Type.ToString returns it, namespace included. Renaming or
    /// moving the class changes the key, and earlier files then no longer match in
    /// TryLoadCharacterAsCurrent.
    /// </summary>
    private void SaveCharacterCustomization(string saveFilePath)
    {
        try
        {
            ES3.Save(typeof(CharacterCustomization).ToString(), CharacterCustomization, saveFilePath);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
        }
    }

    /// <summary>
    /// Fills the existing CharacterCustomization in place with LoadInto rather than replacing the
    /// object, so references held elsewhere see the loaded values. After the read, whether it
    /// succeeded or threw and was reported, the pair is stored as Mainframe.code.PrevCharacterInfo.
    /// </summary>
    private bool TryLoadCharacterAsCurrent(string characterIdentifier, string characterName)
    {
        if (!TryGetCharacterSaveFilePath(characterIdentifier, characterName, out string saveFilePath))
        {
            return false;
        }

        try
        {
            if (!ES3.FileExists(saveFilePath))
            {
                return false;
            }
            if (!ES3.KeyExists(typeof(CharacterCustomization).ToString(), saveFilePath))
            {
                return false;
            }
            ES3.LoadInto(typeof(CharacterCustomization).ToString(), saveFilePath, CharacterCustomization);
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
        }

        Mainframe.code.PrevCharacterInfo = (characterIdentifier, characterName);
        return true;
    }

    /// <summary>
    /// Returns to a blank selection: clears identifier and name, then copies the default look back
    /// onto the customization.
    /// </summary>
    public void ResetCharacter()
    {
        ResetCurrentCharacterIdentifierAndName();
        ResetCharacterCustomization();
    }

    /// <summary>
    /// The name is emptied, while sex, hair, hair colour and skin are copied from
    /// characterDefaultCustomization, which must be assigned or these reads throw
    /// NullReferenceException.
    /// </summary>
    private void ResetCharacterCustomization()
    {
        CharacterCustomization.CharacterName = string.Empty;
        CharacterCustomization.IsFemale = characterDefaultCustomization.IsFemale;
        CharacterCustomization.HairIndex = characterDefaultCustomization.HairIndex;
        CharacterCustomization.HairColor = characterDefaultCustomization.HairColor;
        CharacterCustomization.SkinIndex = characterDefaultCustomization.SkinIndex;
    }

    #endregion

    #region Save

    /// <summary>
    /// Player files hold one PlayerSaveData object under this key, next to the version key.
    /// </summary>
    private const string SaveKeyPlayerSaveData = "PlayerSaveData";

    /// <summary>
    /// Save player and world data
    /// </summary>
    public void SaveGame()
    {
        // Every peer saves its player data. World data follows only when IsServerAndInGameSession
        // holds, so clients never write a world file here.
        SavePlayer();
        if (!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession) return;
        SaveWorld();
    }
    
    /// <summary>
    /// 标记是否正在保存中
    /// </summary>
    public bool IsSaving { get; private set; }

    /// <summary>
    /// Save player and world data one after another using UniTask
    /// </summary>
    public async UniTask SaveGameAsync(bool useAutoSave = false)
    {
        // A call made while a save is running returns at once without saving. An auto-save
        // arriving during a manual save is therefore dropped, not queued.
        if (IsSaving)
            return;
       
        BrideBexLogger.Log(this, "SaveGameAsync".ColorRed(), "Start Saving", $"IsAutoSave {useAutoSave}");
        // The indicator is shown before IsSaving is set and hidden again at the end;
        // OnSaveGameAsyncCancelOrFail hides it without touching IsSaving.
        Mainframe.code.UISaveManager.ToggleAutoSaveIndicator(true);
        IsSaving = true;
        // The player and world phases each catch their own exceptions, so a failed player save
        // still lets the world save run.
        try
        {
            await SavePlayerAsync(useAutoSave);
        }
        catch (System.Exception exception)
        {
            HandleException("Save Players Error", exception.Message, exception);
        }
        
        // Checked after the player phase, so the network state at that moment decides whether the
        // world is written.
        if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            try
            {
                await SaveWorldAsync(useAutoSave);
            }
            catch (System.Exception exception)
            {
                HandleException("Save World Error", exception.Message, exception);
            }
        }
        
        // Both phases catch their exceptions, so this reset is reached after failures too and the
        // next SaveGameAsync can start.
        Mainframe.code.UISaveManager.ToggleAutoSaveIndicator(false);
        IsSaving = false;
        BrideBexLogger.LogSuccess(this, "SaveGameAsync".ColorRed(), "Finished Saving");
    }

    /// <summary>
    /// Only hides the save indicator; IsSaving keeps its value.
    /// </summary>
    public void OnSaveGameAsyncCancelOrFail()
    {
        Mainframe.code.UISaveManager.ToggleAutoSaveIndicator(false);
    }

    /// <summary>
    /// Exposes the shared instance that SavePlayer and SavePlayerAsync fill and serialise.
    /// </summary>
    public PlayerSaveData PlayerSaveData => _playerSaveData;
    /// <summary>
    /// Builds "Characters/&lt;name&gt;~&lt;id&gt;/&lt;worldId&gt;.json", or the auto-save name,
    /// from the current character. It returns null and logs when no character is selected, and
    /// callers check for that.
    /// </summary>
    private string GetPlayerSaveFilePath(string worldIdentifier, bool useAutoSave = false)
    {
        if (TryGetCharacterFolderPath(out string folderPath))
        {
            return folderPath + "/" + GetPlayerSaveFileFullNameForWorld(worldIdentifier, useAutoSave);
        }

        BrideBexLogger.LogError(this, "Failed to get player save file path for world " + worldIdentifier);
        return null;
    }

    /// <summary>
    /// Reads the current character's player file for CurrentWorldIdentifier. Unlike
    /// TryLoadPlayerData, it takes the world from this class rather than from WorldManager and does
    /// not record the file's version. If the key check throws, the error is reported and the load
    /// is still attempted.
    /// </summary>
    public bool TryLoadPlayerDataTest(out PlayerSaveData playerSaveData, bool useAutoSave = false)
    {
        playerSaveData = null;
        bool isSaveAutoSaveToPlayer = useAutoSave;
        string worldIdToSaveTo = CurrentWorldIdentifier;
        string saveFilePath = GetPlayerSaveFilePath(worldIdToSaveTo, isSaveAutoSaveToPlayer);
        if (string.IsNullOrEmpty(saveFilePath)) return false;
        BrideBexLogger.Log(this, "TryLoadPlayerDataTest: " + saveFilePath);
        try
        {
            if (!ES3.FileExists(saveFilePath))
            {
                BrideBexLogger.LogWarning(this, "No player save file found in Path " + saveFilePath);
                return false;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return false;
        }

        try
        {
            if (!ES3.KeyExists(
                    SaveKeyPlayerSaveData,
                    saveFilePath))
            {
                BrideBexLogger.LogWarning(this, "No player data found in Path " + saveFilePath);
                return false;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
        }

        try
        {
            playerSaveData = ES3.Load<PlayerSaveData>(
                SaveKeyPlayerSaveData,
                saveFilePath);
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return false;
        }
        BrideBexLogger.LogSuccess(this, "Loaded player from path " + saveFilePath);
        return true;
    }

    /// <summary>
    /// Reads the current character's player file for the world that WorldManager reports. It
    /// returns false on a missing path, file or key, or on a failed read. As in the test variant, a
    /// throw from the key check is reported and the read still runs.
    /// </summary>
    public bool TryLoadPlayerData(out PlayerSaveData playerSaveData, bool useAutoSave = false)
    {
        playerSaveData = null;
        bool isSaveAutoSaveToPlayer = useAutoSave;
        string worldIdToSaveTo = Mainframe.code.WorldManager.WorldIdentifier;
        string saveFilePath = GetPlayerSaveFilePath(worldIdToSaveTo, isSaveAutoSaveToPlayer);
        if (string.IsNullOrEmpty(saveFilePath)) return false;

        // The version is read first, so even a load that fails afterwards leaves this attempt's
        // version; a missing file gives string.Empty.
        ThisPlayerLoadApplicationVersion = GetSavedFileApplicationVersion(new ES3Settings(saveFilePath)) ?? string.Empty;
        try
        {
            if (!ES3.FileExists(saveFilePath))
            {
                Debug.LogWarning("No player save file found in Path " + saveFilePath);
                return false;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return false;
        }
        
        
        try
        {
            if (!ES3.KeyExists(
                    SaveKeyPlayerSaveData,
                    saveFilePath))
            {
                Debug.LogWarning("No player data found in File " + saveFilePath);
                return false;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
        }

        try
        {
            playerSaveData = ES3.Load<PlayerSaveData>(
                SaveKeyPlayerSaveData,
                saveFilePath);
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return false;
        }

        BrideBexLogger.LogSuccess(this, "Loaded player from path " + saveFilePath);
        return true;
    }
    
    /// <summary>
    /// Copies the live player into PlayerSaveData on the calling thread, writes the version, then
    /// serialises PlayerSaveData on the thread pool. Like SavePlayer, it needs the game scene
    /// (checked through Global.code) and takes the world from WorldManager.
    /// </summary>
    private async UniTask SavePlayerAsync(bool useAutoSave = false)
    {
        if (!Global.code)
        {
            BrideBexLogger.LogWarning(this, "Not in Game Scene, returning");
            return;
        }

        // 获取保存路径
        string worldIdToSaveTo = Mainframe.code.WorldManager.WorldIdentifier;
        string saveFilePath = GetPlayerSaveFilePath(worldIdToSaveTo, useAutoSave);
    
        // 只在内存中更新数据
        UpdatePlayerSaveData();

        // The version write completes before the data write, and both target the same player file.
        await SaveApplicationVersionAsync(new ES3Settings(saveFilePath));
        // 将实际保存操作放在后台线程执行
        try
        {
            // Only serialisation runs on the worker; UpdatePlayerSaveData above already read the
            // scene objects.
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save<PlayerSaveData>(
                    SaveKeyPlayerSaveData,
                    PlayerSaveData,
                    saveFilePath);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }
        
        BrideBexLogger.LogSuccess(this, $"SavePlayersAsync: IsAutoSave {useAutoSave} for Character {CurrentCharacterName} {CurrentCharacterIdentifier}");
    }
    
    /// <summary>
    /// Synchronous save of the current player's data for the WorldManager's world. It stops with a
    /// logged error when that world identifier is empty or no character is selected. Otherwise it
    /// writes the version and then the refreshed PlayerSaveData to the same file.
    /// </summary>
    public void SavePlayer(bool useAutoSave = false)
    {
        if (!Global.code)
        {
            BrideBexLogger.LogWarning(this, "Not in Game Scene, returning");
            return;
        }

        string worldIdToSaveTo = Mainframe.code.WorldManager.WorldIdentifier;
        if (string.IsNullOrEmpty(worldIdToSaveTo))
        {
            BrideBexLogger.LogError(this, "WorldIdentifier is null or empty");
            return;
        }

        string saveFilePath = GetPlayerSaveFilePath(worldIdToSaveTo, useAutoSave);
        if (string.IsNullOrEmpty(saveFilePath))
        {
            BrideBexLogger.LogError(this, "SaveFilePath is null or empty");
            return;
        }
        
        // 保存游戏版本
        SaveApplicationVersion(new ES3Settings(saveFilePath));
        
        // 更新数据
        UpdatePlayerSaveData();
        
        // 保存到文件
        try
        {
            // A failed write returns before the success log; the version written just before it
            // stays in the file.
            ES3.Save<PlayerSaveData>(
                SaveKeyPlayerSaveData,
                PlayerSaveData,
                saveFilePath);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }
        
        BrideBexLogger.LogSuccess(this, $"SavePlayer: IsAutoSave {useAutoSave} for Character {CurrentCharacterName} {CurrentCharacterIdentifier}");
    }
    
    // 专门更新PlayerSaveData的方法
    private void UpdatePlayerSaveData()
    {
        // Does nothing outside the game scene. Otherwise it copies equipment, both storages and
        // the three progress lists from the live player.
        if (!Global.code)
        {
            BrideBexLogger.LogWarning(this, "Not in Game Scene, returning");
            return;
        }

        PlayerCharacter player = Global.code.Player;

        #region Update Equipment

        // Calls SetValues on the existing slot entries for all thirteen slots. The slot objects in
        // PlayerSaveData are reused and only their contents change.
        void UpdatePlayerEquipmentData()
        {
            var equipmentData = PlayerSaveData.playerEquipmentData;
            equipmentData.helmet.SetValues(player.helmet);
            equipmentData.mask.SetValues(player.mask);
            equipmentData.clothes.SetValues(player.clothes);
            equipmentData.pants.SetValues(player.pants);
            equipmentData.shoes.SetValues(player.shoes);
            equipmentData.armor.SetValues(player.armor);
            equipmentData.backpack.SetValues(player.backpack);
            equipmentData.misc1.SetValues(player.misc1);
            equipmentData.misc2.SetValues(player.misc2);
            equipmentData.misc3.SetValues(player.misc3);
            equipmentData.misc4.SetValues(player.misc4);
            equipmentData.gloves.SetValues(player.gloves);
            equipmentData.rebreather.SetValues(player.rebreather);
        }
        // GetStorageSaveData is called on the quick-slot storage or the main storage, and its
        // result replaces the matching field outright, unlike the equipment slots, which are
        // updated in place.
        void UpdatePlayerStorageData (bool isQuickSlot)
        {
            var storageSaveData = (isQuickSlot? player.quickSlotStorage: player.playerStorage).GetStorageSaveData();
            if (isQuickSlot)
            {
                PlayerSaveData.quickSlotStorageSaveData = storageSaveData;
            }
            else
            {
                PlayerSaveData.inventoryStorageSaveData = storageSaveData;
            }
        }
        UpdatePlayerEquipmentData();
        
        UpdatePlayerStorageData(false);
        
        UpdatePlayerStorageData(true);


        // Clear followed by AddRange keeps the same list instances in PlayerSaveData and copies
        // the player's current entries into them; five learned blueprints in play give five
        // entries here after the call.
        PlayerSaveData.learnedBlueprints.Clear();
        PlayerSaveData.learnedBlueprints.AddRange(player.LearnedBlueprints);
        PlayerSaveData.unlockedItems.Clear();
        PlayerSaveData.unlockedItems.AddRange(player.UnlockedItems);
        PlayerSaveData.discoveredLocations.Clear();
        PlayerSaveData.discoveredLocations.AddRange(player.DiscoveredLocations);

        #endregion
    }

    #endregion
    
    #region Environment

    /// <summary>
    /// World-file key for the in-game clock.
    /// </summary>
    private const string SaveKeyEnviroTime = "EnviroTime";

    /// <summary>
    /// Reused holder for the clock values. Both save variants fill it, and the async one serialises
    /// it on the thread pool after filling it on the calling thread.
    /// </summary>
    private readonly EnviroTimeData _tempEnviroTimeData = new EnviroTimeData();
    /// <summary>
    /// Copies hours, minutes, seconds, year, days in year and day count from
    /// EnviroSkyMgr.instance.Time and writes them under EnviroTime; a failed write is reported.
    /// </summary>
    private void SaveEnviroTime( ES3Settings es3Settings)
    {
        EnviroTime enviroTime = EnviroSkyMgr.instance.Time;
        _tempEnviroTimeData.hour = enviroTime.Hours;
        _tempEnviroTimeData.minute = enviroTime.Minutes;
        _tempEnviroTimeData.seconds = enviroTime.Seconds;
        _tempEnviroTimeData.year = enviroTime.Years;
        _tempEnviroTimeData.dayOfYear = enviroTime.DaysInYear;
        _tempEnviroTimeData.days = enviroTime.Days;
        try
        {
            ES3.Save(SaveKeyEnviroTime, _tempEnviroTimeData, es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
        }
    }
    
    /// <summary>
    /// Same fields as SaveEnviroTime, but read from EnviroSky.instance.GameTime; only the ES3 write
    /// runs on the thread pool.
    /// </summary>
    private async UniTask SaveEnviroTimeAsync(ES3Settings es3Settings)
    {
        EnviroTime enviroTime = EnviroSky.instance.GameTime;
        _tempEnviroTimeData.hour = enviroTime.Hours;
        _tempEnviroTimeData.minute = enviroTime.Minutes;
        _tempEnviroTimeData.seconds = enviroTime.Seconds;
        _tempEnviroTimeData.year = enviroTime.Years;
        _tempEnviroTimeData.dayOfYear = enviroTime.DaysInYear;
        _tempEnviroTimeData.days = enviroTime.Days;
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(SaveKeyEnviroTime, _tempEnviroTimeData, es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveEnviroTimeAsync".ColorYellow(), _tempEnviroTimeData.ToString());
    }

    /// <summary>
    /// Restores the clock from the world file. It returns false when the key is missing or reading
    /// throws. Otherwise it sets year, day of year, hour, minute and second through SetTime, then
    /// the day counter through SetDays.
    /// </summary>
    private async UniTask<bool> TryLoadEnviroTimeAsync(ES3Settings es3Settings)
    {
        try
        {
            if (!ES3.KeyExists(SaveKeyEnviroTime, es3Settings))
            {
                return false;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return false;
        }


        // A fresh object is filled here instead of the shared save buffer.
        var enviroTimeData = new EnviroTimeData();
        try
        {
            ES3.LoadInto(SaveKeyEnviroTime, enviroTimeData, es3Settings);
            // Yielding after the read hands control back to the player loop, which spreads the
            // world load over several frames.
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return false;
        }

        // SetTime receives dayOfYear, while SetDays receives the separate running day count.
        EnviroSkyMgr.instance.SetTime(
            enviroTimeData.year,
            enviroTimeData.dayOfYear,
            enviroTimeData.hour,
            enviroTimeData.minute,
            enviroTimeData.seconds);
        EnviroSkyMgr.instance.SetDays(enviroTimeData.days);

        BrideBexLogger.Log(this,$"Loaded Enviro Time: {enviroTimeData}");
        return true;
    }

    #endregion


    /// <summary>
    /// Shared by SaveEnemy, SaveEnemyAsync and TryLoadEnemyDataAsync; a load overwrites whatever
    /// the last save left in it.
    /// </summary>
    private readonly EnemySaveData _tempEnemySaveData = new EnemySaveData();
    
    #region Enemy

    private const string SaveKeyEnemy = "Enemy";

    /// <summary>
    /// Copies the next siege day and the revenge and roaming-attack cooldowns from GameLogics.code.
    /// Without that instance, nothing is written for this key.
    /// </summary>
    private void SaveEnemy( ES3Settings es3Settings)
    {
        if (!GameLogics.code)
            return;
        _tempEnemySaveData.nextSiegeDay = GameLogics.code.nextSiegeDay;
        _tempEnemySaveData.revengeCD = GameLogics.code.revengeCD;
        _tempEnemySaveData.roamingAttackCD = GameLogics.code.roamingAttackCD;


        try
        {
            ES3.Save(SaveKeyEnemy, _tempEnemySaveData, es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
        }
    }
    
    /// <summary>
    /// Same gathering as SaveEnemy, with the write on the thread pool. It also returns silently
    /// when GameLogics.code is absent.
    /// </summary>
    private async UniTask SaveEnemyAsync(ES3Settings es3Settings)
    {
        if (!GameLogics.code)
            return;
        _tempEnemySaveData.nextSiegeDay = GameLogics.code.nextSiegeDay;
        _tempEnemySaveData.revengeCD = GameLogics.code.revengeCD;
        _tempEnemySaveData.roamingAttackCD = GameLogics.code.roamingAttackCD;
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(SaveKeyEnemy, _tempEnemySaveData, es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveEnemyAsync".ColorYellow(), _tempEnemySaveData.ToString());
    }

    /// <summary>
    /// Reads the three enemy values into the shared buffer, then pushes them into GameLogics.code.
    /// The key check here is not wrapped in a try, so an exception from it leaves this method and
    /// LoadWorldAsync. If GameLogics.code is gone after the read, it returns false without applying
    /// the values.
    /// </summary>
    private async UniTask<bool> TryLoadEnemyDataAsync(ES3Settings es3Settings)
    {
        if (!ES3.KeyExists(SaveKeyEnemy, es3Settings))
        {
            BrideBexLogger.LogWarning(this, "No enemy data found in world " + CurrentWorldName + " with identifier " + CurrentWorldIdentifier);
            return false;
        }

        try
        {
            ES3.LoadInto(SaveKeyEnemy, _tempEnemySaveData, es3Settings);
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return false;
        }

        if (!GameLogics.code) return false;

        GameLogics.code.nextSiegeDay = _tempEnemySaveData.nextSiegeDay;
        GameLogics.code.revengeCD = _tempEnemySaveData.revengeCD;
        GameLogics.code.roamingAttackCD = _tempEnemySaveData.roamingAttackCD;
        BrideBexLogger.LogSuccess(this, "TryLoadEnemyData success");
        return true;
    }
    #endregion

    #region Weather

    private const string SaveKeyWeather = "Weather";

    /// <summary>
    /// Only the active preset's name is stored; loading looks the preset up again by that name.
    /// </summary>
    private void SaveWeather( ES3Settings es3Settings)
    {
        var weatherPreset = EnviroSkyMgr.instance.Weather.currentActiveWeatherPreset;
        var weatherPresetName = weatherPreset.name;

        try
        {
            ES3.Save(SaveKeyWeather, weatherPresetName, es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
        }
    }
    
    /// <summary>
    /// The preset name is read on the calling thread, and only the string is written on the worker.
    /// </summary>
    private async UniTask SaveWeatherAsync(ES3Settings es3Settings)
    {
        var weatherPreset = EnviroSkyMgr.instance.Weather.currentActiveWeatherPreset;
        var weatherPresetName = weatherPreset.name;
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(SaveKeyWeather, weatherPresetName, es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveWeatherAsync".ColorYellow(), "Weather Preset Name: " + weatherPresetName);
    }

    /// <summary>
    /// Returns false for a missing key, a failed read, an empty name, or a name with no preset in
    /// RM.code.EnviroWeatherPresets. It returns true after calling ChangeWeather with the match.
    /// </summary>
    private async UniTask<bool> TryLoadWeatherAsync(ES3Settings es3Settings)
    {
        try
        {
            if (!ES3.KeyExists(SaveKeyWeather, es3Settings))
            {
                return false;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return false;
        }
        
        string weatherPresetName;
        try
        {
            weatherPresetName =  ES3.Load<string>(SaveKeyWeather, es3Settings);
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return false;
        }

        if (string.IsNullOrEmpty(weatherPresetName))
        {
            BrideBexLogger.LogError(this, "Weather preset name is null or empty");
            return false;
        }
        // FirstOrDefault takes the first preset with that exact name, so if two presets share a
        // name, the earlier one in the list wins.
        EnviroWeatherPreset weatherPreset = RM.code.EnviroWeatherPresets.FirstOrDefault(x => x.name == weatherPresetName);
        if (weatherPreset)
        {
            EnviroSkyMgr.instance.ChangeWeather(weatherPreset);
            BrideBexLogger.LogSuccess(this, "Loaded weather preset " + weatherPresetName);
            return true;
        }
        BrideBexLogger.LogError(this, "No weather preset found with name " + weatherPresetName);
        return false;
    }
    #endregion

    #region Sleep

    /// <summary>
    /// The sleep state is stored under three separate keys in the world file, and the loader needs
    /// all three.
    /// </summary>
    private const string SaveCanSleepKey = "CanSleep";
    private const string SaveSleepHourKey = "SleepHour";
    private const string SaveSleepMinuteKey = "SleepMinute";



    /// <summary>
    /// CanSleep is read from M_GlobalData, while the hour and minute come from M_SaveGlobalData.
    /// All three are written to the same file inside one try, so a throw skips the keys after it.
    /// </summary>
    private void SaveSleepState( ES3Settings es3Settings)
    {
        try
        {
            ES3.Save(
                SaveCanSleepKey,
                Mainframe.code.M_GlobalData.CanSleep,
                es3Settings);
            ES3.Save(
                SaveSleepHourKey,
                Mainframe.code.M_SaveGlobalData.SleepHour,
                es3Settings);
            ES3.Save(
                SaveSleepMinuteKey,
                Mainframe.code.M_SaveGlobalData.SleepMinute,
                es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
        }
    }
    
    /// <summary>
    /// Here the three values are read inside the worker lambda, on the thread pool, rather than on
    /// the calling thread.
    /// </summary>
    private async UniTask SaveSleepStateAsync( ES3Settings es3Settings)
    {
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(
                    SaveCanSleepKey,
                    Mainframe.code.M_GlobalData.CanSleep,
                    es3Settings);
                ES3.Save(
                    SaveSleepHourKey,
                    Mainframe.code.M_SaveGlobalData.SleepHour,
                    es3Settings);
                ES3.Save(
                    SaveSleepMinuteKey,
                    Mainframe.code.M_SaveGlobalData.SleepMinute,
                    es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveSleepStateAsync".ColorYellow(), _tempEnviroTimeData.ToString());
    }

    /// <summary>
    /// Returns false unless all three keys exist and read cleanly; the defaults passed to Load
    /// (false, 18, 0) would apply only to a key absent at read time. On success it writes all three
    /// into M_GlobalData, including the hour and minute that were saved from M_SaveGlobalData.
    /// </summary>
    private async UniTask<bool> TryLoadSleepStateAsync(ES3Settings es3Settings)
    {
        try
        {
            if (!ES3.KeyExists(SaveCanSleepKey, es3Settings))
            {
                return false;
            }
            if (!ES3.KeyExists(SaveSleepHourKey, es3Settings))
            {
                return false;
            }
            if (!ES3.KeyExists(SaveSleepMinuteKey, es3Settings))
            {
                return false;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return false;
        }

        bool canSleep;
        int sleepHour;
        int sleepMinute;
        try
        {
            canSleep = ES3.Load(SaveCanSleepKey, false, es3Settings);
            sleepHour = ES3.Load(SaveSleepHourKey, 18, es3Settings);
            sleepMinute = ES3.Load(SaveSleepMinuteKey, 0, es3Settings);
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return false;
        }

        Mainframe.code.M_GlobalData.CanSleep = canSleep;
        Mainframe.code.M_GlobalData.SleepHour = sleepHour;
        Mainframe.code.M_GlobalData.SleepMinute = sleepMinute;
        return true;

    }

    #endregion

    /// <summary>
    /// Stored as a List&lt;long&gt;, the same type LoadDestroyedObjectsAsync reads back.
    /// </summary>
    private const string SaveKeyDestroyedObjects = "DestroyedObjects";

    #region Destroyed Item

    /// <summary>
    /// Save Destroyed Objects (Like Base Building, Mining Node, etc.) 
    /// Key = ES3RefID
    /// </summary>
    /// <param name="es3Settings"></param>
    private void SaveDestroyedObjects( ES3Settings es3Settings)
    {
        // ToList takes a snapshot, so the serialiser walks a private copy.
        var copiedList = Mainframe.code.M_SaveGlobalData.DestroyObjects.ToList();
        try
        {
            ES3.Save(SaveKeyDestroyedObjects, copiedList, es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
    }
    
    /// <summary>
    /// The snapshot is taken on the calling thread, so the worker never enumerates the live
    /// collection.
    /// </summary>
    private async UniTask SaveDestroyedObjectsAsync(ES3Settings es3Settings)
    {
        var destroyedObjects = Mainframe.code.M_SaveGlobalData.DestroyObjects.ToList();
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(SaveKeyDestroyedObjects,destroyedObjects, es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveDestroyedObjectsAsync".ColorRed(), $"Destroyed Objects: {destroyedObjects.Count}");
    }

    /// <summary>
    /// Returns quietly when the key is missing or reading throws. Otherwise it hands the loaded ids
    /// to M_GlobalData.SetDestroyItemOnLoad.
    /// </summary>
    private async UniTask LoadDestroyedObjectsAsync(ES3Settings es3Settings)
    {
        BrideBexLogger.Log(this,"LoadDestroyedObjects".ColorRed());
        try
        {
            if (!ES3.KeyExists(SaveKeyDestroyedObjects, es3Settings))
            {
                return;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        List<long> destroyObjects;

        try
        {
            destroyObjects =
                ES3.Load(SaveKeyDestroyedObjects, new List<long>(), es3Settings);
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        Mainframe.code.M_GlobalData.SetDestroyItemOnLoad(destroyObjects);
        BrideBexLogger.LogSuccess(this, "LoadDestroyedObjects", $"Destroyed Objects: { destroyObjects.Count}");
    }
    #endregion

    #region World Setting

    /// <summary>
    /// World settings live in their own WorldSetting.json inside the world folder, not in the world
    /// save file.
    /// </summary>
    private const string SaveKeyWorldSetting = "WorldSettingProfile";
    const string SaveFileFullNameWorldSetting = "WorldSetting.json";

    /// <summary>
    /// Creates a world: makes it current, writes the version into its save file (which creates
    /// World.json on disk), then writes the setting profile to WorldSetting.json. Until the first
    /// world save, the save file holds only the version key.
    /// </summary>
    public void SaveNewWorld(string worldName, string worldIdentifier,
        WorldSettingProfile worldSettingProfile)
    {
        BrideBexLogger.Log(this, "Start saving new world " + worldName + " with identifier " + worldIdentifier);
        CurrentWorldName = worldName;
        CurrentWorldIdentifier = worldIdentifier;

        var es3Settings = new ES3Settings(GetWorldSaveFilePath(worldName, worldIdentifier));

        SaveApplicationVersion(es3Settings);
        SaveWorldSettingProfileForCurrentWorld(worldSettingProfile);
        BrideBexLogger.Log(this, "End saving new world " + worldName + " with identifier " + worldIdentifier);
    }

    /// <summary>
    /// Writes the profile with ES3.ReferenceMode.ByValue, so its contents are stored inline rather
    /// than as references to other objects. The version then goes into the same settings file; a
    /// throw from the profile write skips it.
    /// </summary>
    public void SaveWorldSettingProfileForCurrentWorld(WorldSettingProfile worldSettingProfile)
    {
        var worldSettingSaveFilePath = GetWorldSettingSaveFilePathForCurrentWorld();
        var es3Settings = new ES3Settings(worldSettingSaveFilePath, ES3.ReferenceMode.ByValue);
        try
        {
            ES3.Save(SaveKeyWorldSetting, worldSettingProfile, es3Settings);
            SaveApplicationVersion(es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
    }

    private string GetWorldSettingSaveFilePathForCurrentWorld()
    {
        return GetWorldSettingSaveFilePath(CurrentWorldName, CurrentWorldIdentifier);
    }

    private string GetWorldSettingSaveFilePath(string worldName, string worldIdentifier)
    {
        return GetWorldFolderPath(worldName, worldIdentifier) + "/" + SaveFileFullNameWorldSetting;
    }

    /// <summary>
    /// Loads the current world's WorldSetting.json into WorldManager's current profile; the result
    /// follows TryLoadWorldSettingToCurrentProfile.
    /// </summary>
    public bool TryLoadWorldSettingForCurrentWorld()
    {
        var es3Settings = new ES3Settings(GetWorldSettingSaveFilePathForCurrentWorld());
        return TryLoadWorldSettingToCurrentProfile(es3Settings);
    }

    /// <summary>
    /// LoadInto fills the existing Mainframe.code.WorldManager.CurrentWorldSettingProfile in place.
    /// It returns false with a logged error when the key is missing, and false after a notification
    /// when an ES3 call throws.
    /// </summary>
    private bool TryLoadWorldSettingToCurrentProfile(ES3Settings es3Settings)
    {
        try
        {
            if (!ES3.KeyExists(SaveKeyWorldSetting, es3Settings))
            {
                BrideBexLogger.LogError(this, "No world setting found in world " + CurrentWorldName + " with identifier " + CurrentWorldIdentifier);
                return false;
            }

            ES3.LoadInto(SaveKeyWorldSetting, Mainframe.code.WorldManager.CurrentWorldSettingProfile, es3Settings);
            BrideBexLogger.LogSuccess(this, "Loaded world setting for world " + CurrentWorldName + " with identifier " + CurrentWorldIdentifier);
            return true;
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
        }
        return false;
    }

    #endregion

    #region Radio

    /// <summary>
    /// World-file key for the list of radio messages, stored as RadioMessageInfo records.
    /// </summary>
    private const string SaveKeyRadioMessages = "RadioMessages";
    /// <summary>
    /// Buffer shared by the radio save and load, cleared before each use.
    /// </summary>
    private readonly List<RadioMessageInfo> _radioMessageInfos = new List<RadioMessageInfo>();

    /// <summary>
    /// Turns each live radio message into a RadioMessageInfo and writes the list. An empty list is
    /// still written, so the key then holds no messages.
    /// </summary>
    private void SaveRadioSystem(ES3Settings es3Settings)
    {
        _radioMessageInfos.Clear();
        foreach (var radioMessage in Mainframe.code.RadioSystem.RadioMessages)
        {
            _radioMessageInfos.Add(new RadioMessageInfo(radioMessage));
        }

        // The (string)null cast selects the path-taking constructor. Path and location are then
        // copied from the world settings, so a cached world file stays the target, while the
        // reference mode is forced to ByValue.
        var radioSystemES3Settings = new ES3Settings((string)null)
        {
            path = es3Settings.path,
            location = es3Settings.location,
            referenceMode = ES3.ReferenceMode.ByValue,
        };
        try
        {
            ES3.Save(
                SaveKeyRadioMessages,
                _radioMessageInfos,
                radioSystemES3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
    }

    /// <summary>
    /// Unlike SaveRadioSystem, this returns early when there are no messages, so this call writes
    /// no RadioMessages key in that case.
    /// </summary>
    private async UniTask SaveRadioSystemAsync(ES3Settings es3Settings)
    {
        if (Mainframe.code.RadioSystem.RadioMessages.Count <= 0)
        {
            return;
        }
        _radioMessageInfos.Clear();
        foreach (var radioMessage in Mainframe.code.RadioSystem.RadioMessages)
        {
            _radioMessageInfos.Add(new RadioMessageInfo(radioMessage));
        }

        ES3Settings radioSystemES3Settings = new ES3Settings((string)null)
        {
            path = es3Settings.path,
            location = es3Settings.location,
            referenceMode = ES3.ReferenceMode.ByValue,
        };
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(
                    SaveKeyRadioMessages,
                    _radioMessageInfos,
                    radioSystemES3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveRadioSystemAsync".ColorRed(), $"Radio Messages: {Mainframe.code.RadioSystem.RadioMessages.Count }");
    }

    /// <summary>
    /// Reads the saved records, then replaces the live message list with rebuilt messages. A
    /// missing key or a failed read returns before the live list is cleared, so the current
    /// messages stay.
    /// </summary>
    private void LoadRadioSystem(ES3Settings es3Settings)
    {
        try
        {
            if (!ES3.KeyExists(SaveKeyRadioMessages, es3Settings))
            {
                return;
            }
            _radioMessageInfos.Clear();
            _radioMessageInfos.AddRange(ES3.Load<List<RadioMessageInfo>>(SaveKeyRadioMessages, es3Settings));
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        // Each saved message is rebuilt from its asset by name, with its day and read state.
        Mainframe.code.RadioSystem.RadioMessages.Clear();
        // Records whose name is not in RM.code.RadioMessagesDict are skipped. For the rest, the
        // saved day and read flag are set on the object that Clone returns.
        foreach (var radioMessageInfo in _radioMessageInfos)
        {
            if (!RM.code.RadioMessagesDict.TryGetValue(radioMessageInfo.RadioMessageName, out var radioMessage)) continue;
            var loadedRadioMessage = radioMessage.Clone();
            loadedRadioMessage.ReceivedDay = radioMessageInfo.ReceivedDay;
            loadedRadioMessage.IsRead = radioMessageInfo.IsRead;
            Mainframe.code.RadioSystem.RadioMessages.Add(loadedRadioMessage);
        }
    }

    #endregion

    #region Learned Items

    /// <summary>
    /// World-level learned blueprints, stored as int ids; the player's own list is saved in
    /// PlayerSaveData instead.
    /// </summary>
    private const string SaveKeyLearnedItems = "LearnedItems";

    /// <summary>
    /// Snapshots M_SaveGlobalData.M_LearnedBlueprints and writes it; the loader hands the result to
    /// M_GlobalData.SetLearnedBlueprints.
    /// </summary>
    private void SaveLearnedItems(ES3Settings es3Settings)
    {
        var copiedLearnedBlueprints = Mainframe.code.M_SaveGlobalData.M_LearnedBlueprints.ToList();
        try
        {
            ES3.Save(
                SaveKeyLearnedItems,
                copiedLearnedBlueprints,
                es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
        }
    }

    private async UniTask SaveLearnedItemsAsync(ES3Settings es3Settings)
    {
        var copiedLearnedBlueprints = Mainframe.code.M_SaveGlobalData.M_LearnedBlueprints.ToList();
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(
                    SaveKeyLearnedItems,
                    copiedLearnedBlueprints,
                    es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveWorldLearnedItemsAsync".ColorYellow());
    }

    /// <summary>
    /// Returns without changes when the key is missing or a read throws; otherwise it applies the
    /// loaded ids.
    /// </summary>
    private async UniTask LoadLearnedItemsAsync(ES3Settings es3Settings)
    {
        try
        {
            if (!ES3.KeyExists(SaveKeyLearnedItems, es3Settings))
            {
                return;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        List<int> worldLearnedItems;
        try
        {
            worldLearnedItems = ES3.Load<List<int>>(
                SaveKeyLearnedItems,
                new List<int>(),
                es3Settings);
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        Mainframe.code.M_GlobalData.SetLearnedBlueprints(worldLearnedItems);
        BrideBexLogger.LogSuccess(this, "LoadWorldLearnedItems", $"Learned Items: {worldLearnedItems.Count}");
    }

    #endregion

    #region Unlocked Items

    /// <summary>
    /// Two keys: the unlocked research item ids and the research level.
    /// </summary>
    private const string SaveKeyUnlockItems = "UnlockItems";
    private const string SaveKeyResearchLevel = "ResearchLevel";

    /// <summary>
    /// Both values go to the same file inside one try, so if the list write throws, the level is
    /// not written.
    /// </summary>
    private void SaveUnlockItems( ES3Settings es3Settings)
    {
        var copiedUnlockedResearchItems = Mainframe.code.M_SaveGlobalData.M_UnlockedResearchItems.ToList();
        try
        {
            ES3.Save(
                SaveKeyUnlockItems,
                copiedUnlockedResearchItems,
                es3Settings);
            ES3.Save(
                SaveKeyResearchLevel,
                Mainframe.code.M_SaveGlobalData.ResearchLevel,
                es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
    }
    
    /// <summary>
    /// The list is snapshotted on the calling thread, but ResearchLevel is read inside the worker.
    /// </summary>
    private async UniTask SaveUnlockItemsAsync( ES3Settings es3Settings)
    {
        var copiedUnlockedResearchItems = Mainframe.code.M_SaveGlobalData.M_UnlockedResearchItems.ToList();
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(SaveKeyUnlockItems,copiedUnlockedResearchItems,es3Settings);
                ES3.Save(SaveKeyResearchLevel, Mainframe.code.M_SaveGlobalData.ResearchLevel,es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveUnlockItemsAsync".ColorYellow());
    }
    /// <summary>
    /// Needs both keys; with either missing, nothing is applied. The unlock list is applied before
    /// the level is read, so a failed level read leaves the new list with the old level. The level
    /// defaults to 1 only if its key is absent at read time.
    /// </summary>
    private async UniTask LoadUnlockedItemsAsync( ES3Settings es3Settings)
    {
        try
        {
            if (!ES3.KeyExists(SaveKeyUnlockItems, es3Settings))
            {
                return;
            }
            if (!ES3.KeyExists(SaveKeyResearchLevel, es3Settings))
            {
                return; }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        List<int> unlockedResearchItems;
        try
        {
            unlockedResearchItems =
                ES3.Load<List<int>>(SaveKeyUnlockItems, new List<int>(), es3Settings);
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        Mainframe.code.M_GlobalData.SetUnlockItems(unlockedResearchItems);
        
        int researchLevel;
        try
        {
            researchLevel =
                ES3.Load(SaveKeyResearchLevel, 1, es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        Mainframe.code.M_GlobalData.ResearchLevel = researchLevel;
        
        BrideBexLogger.LogSuccess(this, "LoadUnlockedItems", $"Unlocked Items: {unlockedResearchItems.Count}");
    }

    #endregion

    #region Discard Items

    /// <summary>
    /// Discarded items are converted to DiscardedItemData records before saving and are handed back
    /// as those records on load.
    /// </summary>
    private const string SaveKeyDiscardItems = "DiscardItems";

    /// <summary>
    /// Builds one DiscardedItemData per entry from a snapshot of
    /// M_SaveGlobalData.AllDiscardedItems; in both variants the conversion runs on the calling
    /// thread.
    /// </summary>
    private void SaveDiscardItems( ES3Settings es3Settings)
    {
        var copiedDiscardedItems = Mainframe.code.M_SaveGlobalData.AllDiscardedItems.ToList();
        var discardedItemDataList = new List<DiscardedItemData>();

        for (var i = 0; i < copiedDiscardedItems.Count; i++)
        {
            discardedItemDataList.Add(new DiscardedItemData(copiedDiscardedItems[i]));
        }
        try
        {
            ES3.Save(
                SaveKeyDiscardItems,
                discardedItemDataList,
                es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
    }
    
    private async UniTask SaveDiscardItemsAsync( ES3Settings es3Settings)
    {
        var copiedDiscardedItems = Mainframe.code.M_SaveGlobalData.AllDiscardedItems.ToList();
        var discardedItemDataList = new List<DiscardedItemData>();
        
        for (var i = 0; i < copiedDiscardedItems.Count; i++)
        {
            discardedItemDataList.Add(new DiscardedItemData(copiedDiscardedItems[i]));
        }
        
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(
                    SaveKeyDiscardItems,
                    discardedItemDataList,
                    es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveDiscardItemsAsync".ColorRed());
    }

    /// <summary>
    /// Returns quietly on a missing key or a failed read. Otherwise it passes the records to
    /// M_GlobalData.LoadAllDiscardItemsAsync and logs their count right after that call.
    /// </summary>
    private async UniTask LoadDiscardedItemsAsync( ES3Settings es3Settings)
    {
        try
        {
            if (!ES3.KeyExists(SaveKeyDiscardItems, es3Settings))
            {
                return;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        List<DiscardedItemData> discardedItems;
        try
        {
            discardedItems = ES3.Load<List<DiscardedItemData>>(
                SaveKeyDiscardItems,
                new List<DiscardedItemData>(),
                es3Settings);
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        Mainframe.code.M_GlobalData.LoadAllDiscardItemsAsync(discardedItems);
        BrideBexLogger.LogSuccess(this, "LoadDiscardedItems", $"Discarded Items: {discardedItems.Count}");
    }

    #endregion

    #region Drop Bags

    /// <summary>
    /// Dropped bags are saved from M_SaveGlobalData.AllDroppedBags and read back as DroppedBagData.
    /// </summary>
    private const string SaveKeyDropBags = "DropBags";
    

    /// <summary>
    /// Writes a snapshot list of the dropped bags; the list itself is copied, but its elements are
    /// the same objects.
    /// </summary>
    private void SaveDropBags(ES3Settings es3Settings)
    {
        var copiedDroppedBags = Mainframe.code.M_SaveGlobalData.AllDroppedBags.ToList();
        try
        {
            ES3.Save(
                SaveKeyDropBags,
                copiedDroppedBags,
                es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
    }
    
    private async UniTask SaveDropBagsAsync(ES3Settings es3Settings)
    {
        var copiedDroppedBags = Mainframe.code.M_SaveGlobalData.AllDroppedBags.ToList();
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(
                    SaveKeyDropBags,
                    copiedDroppedBags,
                    es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveDropBagsAsync".ColorRed(), $"Dropped Bags: {copiedDroppedBags.Count}");
    }

    /// <summary>
    /// Same pattern as the other list sections: a missing key or a failed read changes nothing;
    /// otherwise GenerateLoadedDroppedBagsAsync receives the list.
    /// </summary>
    private async UniTask LoadDropBagsAsync(ES3Settings es3Settings)
    {
        try
        {
            if (!ES3.KeyExists(SaveKeyDropBags, es3Settings))
            {
                return;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        List<DroppedBagData> loadedList;
        try
        {
            loadedList = ES3.Load<List<DroppedBagData>>(
                SaveKeyDropBags,
                new List<DroppedBagData>(),
                es3Settings);
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        Mainframe.code.M_GlobalData.GenerateLoadedDroppedBagsAsync(loadedList);
        BrideBexLogger.LogSuccess(this, "LoadDropBags", $"Dropped Bags: {loadedList.Count}");
    }
    #endregion

    #region Collectable Items

    /// <summary>
    /// Collectables are saved from M_SaveGlobalData.AllCollectables and read back as
    /// CollectableData.
    /// </summary>
    private const string SaveKeyCollectables = "Collectables";

    /// <summary>
    /// Takes a snapshot, then writes it; the async form makes the same snapshot on the calling
    /// thread.
    /// </summary>
    private void SaveCollectable( ES3Settings es3Settings)
    {
        var copiedCollectables = Mainframe.code.M_SaveGlobalData.AllCollectables.ToList();
        try
        {
            ES3.Save(
                SaveKeyCollectables,
                copiedCollectables,
                es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
    }
    
    private async UniTask SaveCollectableAsync(ES3Settings es3Settings)
    {
        var copiedCollectables = Mainframe.code.M_SaveGlobalData.AllCollectables.ToList();
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(
                    SaveKeyCollectables,
                    copiedCollectables,
                    es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveCollectableAsync".ColorRed());
    }

    /// <summary>
    /// Hands the loaded CollectableData to M_GlobalData.LoadAllCollectablesAsync, or does nothing
    /// on a missing key or a failed read.
    /// </summary>
    private async UniTask LoadCollectablesAsync(ES3Settings es3Settings)
    {
        try
        {
            if (!ES3.KeyExists(SaveKeyCollectables, es3Settings))
            {
                return;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }
        
        List<CollectableData> collectables;
        try
        {
            collectables = ES3.Load<List<CollectableData>>(
                SaveKeyCollectables,
                new List<CollectableData>(),
                es3Settings);
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        Mainframe.code.M_GlobalData.LoadAllCollectablesAsync(collectables);
        BrideBexLogger.LogSuccess(this, "LoadCollectables", $"Collectables: {collectables.Count}");
    }

    #endregion
    #region Tutorial Version
    /// <summary>
    /// Key name for the tutorial progress index in the world file.
    /// </summary>
    private const string TutorialIndex = "TutorialIndex";
    /// <summary>
    /// Holds the last index read by LoadTutorialIndex. If a read throws, the value from the
    /// previous successful read (or 0 before any) is applied instead.
    /// </summary>
    private int tutorialIndex;
    /// <summary>
    /// Saves M_SaveGlobalData.TutorialIndex; an empty path is logged but the save is still tried.
    /// Its error titles end in the tutorial index rather than the application version.
    /// </summary>
    private void SaveTutorialIndex(ES3Settings es3Settings)
    {
        if (string.IsNullOrEmpty(es3Settings.path))
        {
            BrideBexLogger.LogError(this, "TutorialIndex: es3Settings.path is null or empty");
        }
        try
        {
            ES3.Save(TutorialIndex, Mainframe.code.M_SaveGlobalData.TutorialIndex, es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException($"{LocalizedHints.SaveErrorHint}_{Mainframe.code.M_SaveGlobalData.TutorialIndex}", e.Message, e);
        }
    }
    private async UniTask SaveTutorialIndexAsync(ES3Settings es3Settings)
    {
        if (string.IsNullOrEmpty(es3Settings.path))
        {
            BrideBexLogger.LogError(this, "TutorialIndex: es3Settings.path is null or empty");
        }

        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(TutorialIndex, Mainframe.code.M_SaveGlobalData.TutorialIndex,es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException($"{LocalizedHints.SaveErrorHint}_{Mainframe.code.M_SaveGlobalData.TutorialIndex}", e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveTutorialIndex".ColorYellow(), $"Version: {Mainframe.code.M_SaveGlobalData.TutorialIndex}");
    }
    /// <summary>
    /// Returns when the key is missing or the check throws. After a read, even a failed one,
    /// tutorialIndex is copied to M_GlobalData.TutorialIndex.
    /// </summary>
    private void LoadTutorialIndex(ES3Settings es3Settings)
    {
        try
        {
            if (!ES3.KeyExists(TutorialIndex, es3Settings))
            {
                return;
            }
        }
        catch (System.Exception e)
        {
            HandleException($@"{LocalizedHints.LoadErrorHint}_{Mainframe.code.M_SaveGlobalData.TutorialIndex}", e.Message, e);
            return;
        }
        try
        {
            tutorialIndex = ES3.Load<int>(TutorialIndex,es3Settings);
        }
        catch(System.Exception e)
        {
            HandleException($@"{LocalizedHints.LoadErrorHint}_{Mainframe.code.M_SaveGlobalData.TutorialIndex}", e.Message, e);
        }

        Mainframe.code.M_GlobalData.TutorialIndex = tutorialIndex;
    }
    #endregion
    #region World Save File

    #region Load World

    /// <summary>
    /// 标记是否正在加载世界
    /// </summary>
    public bool IsLoadingWorld { get; private set; }

    /// <summary>
    /// Restores the current world from its save file, or from the auto-save file when useAutoSave
    /// is set. It caches the file in memory off the main thread and reads every section from that
    /// cache, buildings first and then the remaining sections in a fixed order. At the end it
    /// raises the world-loaded event on Global.code.
    /// </summary>
    public async UniTask LoadWorldAsync(bool useAutoSave = false)
    {
        var worldSaveFilePath = GetWorldSaveFilePath(useAutoSave);
        BrideBexLogger.Log(this, "LoadWorld".ColorRed(), "World Identifier: " + CurrentWorldIdentifier);
        // With no file, the method returns before IsLoadingWorld is set, so no world-loaded event
        // fires; LoadGame still goes on to load the player.
        if (!ES3.FileExists(worldSaveFilePath))
        {
            BrideBexLogger.LogWarning(this, "No Save File Found At " + worldSaveFilePath);
            return;
        }

        IsLoadingWorld = true;

        // CacheFile reads the whole file into ES3's memory cache on a worker thread. All the
        // KeyExists and Load calls below use ES3.Location.Cache and read from that copy.
        await UniTask.RunOnThreadPool(() =>
        {
            ES3.CacheFile(worldSaveFilePath);
        });

        // 创建全局设置
        var es3Settings = new ES3Settings(worldSaveFilePath, ES3.Location.Cache);
        // Recorded before any section loads, so error titles during this load show the file's
        // version.
        ThisWorldLoadApplicationVersion = GetSavedFileApplicationVersion(es3Settings) ?? string.Empty;

        // Reading the token here ties building restoration to this component's current enable
        // cycle.
        var cancellationToken = _cancellationTokenSource.Token;

        // Only exceptions that escape LoadBuildingsAsync arrive here; those raised inside its own
        // try are handled there, and the world load then continues.
        try
        {
            // 先加载建筑系统（最重的操作）
            await LoadBuildingsAsync(es3Settings, cancellationToken);
        }
        catch (System.OperationCanceledException)
        {
            BrideBexLogger.LogWarning(this, "LoadBuildingsAsync cancelled");
            return;
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion + ") " + LocalizedHints.LoadErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        
        // One frame passes between building restoration and the other sections.
        await UniTask.Yield();

        // Each section's result is ignored; a section whose key is missing leaves its part of the
        // game as it is.
        await TryLoadEnviroTimeAsync(es3Settings);

        await TryLoadWeatherAsync(es3Settings);
        await TryLoadEnemyDataAsync(es3Settings);


        // Spawner and army loading need the live tables already filled with the scene's keys,
        // because they drop saved entries whose keys are not present.
        await LoadItemSpawnersAsync(es3Settings);
        await LoadArmyAsync(es3Settings);
        await LoadFishSpawnersAsync(es3Settings);
        await LoadLocationsAsync(es3Settings);
        LoadTutorialIndex(es3Settings);
        LoadRadioSystem(es3Settings);
        await TryLoadSleepStateAsync(es3Settings);
        await LoadDestroyedObjectsAsync(es3Settings);
        await LoadLearnedItemsAsync(es3Settings);
        await LoadUnlockedItemsAsync(es3Settings);
        await LoadDiscardedItemsAsync(es3Settings);
        await LoadDropBagsAsync(es3Settings);
        await LoadCollectablesAsync(es3Settings);
        // LoadQuests has no key check: with no Quests key, ES3 returns the empty default list, and
        // the loader then clears all quests.
        LoadQuests(es3Settings);

        // Raised only when the game-scene instance exists; otherwise an error is logged and no
        // event fires.
        if (Global.code)
            Global.code.InvokeOnWorldLoaded();
        else BrideBexLogger.LogError(this, "No Global Instance found");
        
        // Reset at the end, so load errors outside a world load do not show this file's version.
        ThisWorldLoadApplicationVersion = string.Empty;
        IsLoadingWorld = false;
    }
    #endregion

    #region Save World

    /// <summary>
    /// Synchronous world save to the manual save file only, for the selected world and only inside
    /// the game scene. Each section writes into the cached copy of the file, and StoreCachedFile
    /// then writes the whole cache to disk at once.
    /// </summary>
    public void SaveWorld()
    {
        BrideBexLogger.Log(this, "SaveWorld".ColorRed(), "World Identifier: " + CurrentWorldIdentifier);
        if (!Global.code)
        {
            BrideBexLogger.LogWarning(this, "Not in Game Scene, returning");
            return;
        }

        BrideBexLogger.Log(this, $"Start Saving World {Time.realtimeSinceStartup}", "World Identifier: " + CurrentWorldIdentifier);

        var worldSaveFilePath = GetWorldSaveFilePath(false);
        // Location.Cache makes every section below write to memory; nothing reaches disk until
        // StoreCachedFile runs.
        var es3Settings = new ES3Settings(worldSaveFilePath, ES3.Location.Cache);

        // Sections are written in a fixed order, with buildings last. Each section catches its own
        // errors, so one failing section does not stop the rest.
        SaveApplicationVersion(es3Settings);
        SaveEnemy(es3Settings);
        SaveEnviroTime(es3Settings);
        SaveWeather(es3Settings);
        SaveArmy(es3Settings);
        SaveItemSpawners(es3Settings);
        SaveFishSpawners(es3Settings);
        SaveSleepState(es3Settings);
        SaveDestroyedObjects(es3Settings);
        SaveLearnedItems(es3Settings);
        SaveUnlockItems(es3Settings);
        SaveDiscardItems(es3Settings);
        SaveDropBags(es3Settings);
        SaveCollectable(es3Settings);
        SaveRadioSystem(es3Settings);
        SaveQuests(es3Settings);
        SaveLocations(es3Settings);
        SaveTutorialIndex(es3Settings);

        BrideBexLogger.Log(this, $"Before SaveBuildings {Time.realtimeSinceStartup}", "World Identifier: " + CurrentWorldIdentifier);
        SaveBuildings(es3Settings);
        try
        {
            // The single disk write of this save; if it fails, the cached changes stay in memory
            // only.
            ES3.StoreCachedFile(worldSaveFilePath);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
        }

        BrideBexLogger.Log(this, $"End Saving World {Time.realtimeSinceStartup}", "World Identifier: " + CurrentWorldIdentifier);
    }
    
    /// <summary>
    /// Async world save that targets the auto-save file when useAutoSave is set. Sections run one
    /// after another, each gathering its data on the calling thread and writing on the thread pool,
    /// and a worker stores the cached file to disk at the end. Its caller, SaveGameAsync, runs it
    /// only when this peer is the server in a game session.
    /// </summary>
    private async UniTask SaveWorldAsync(bool useAutoSave = false)
    {
        BrideBexLogger.Log(this, "SaveWorldAsync".ColorRed(), $"Start Saving", $"IsAutoSave {useAutoSave}", "World Identifier: " + CurrentWorldIdentifier);
        if (!Global.code)
        {
            BrideBexLogger.LogWarning(this, "Not in Game Scene, returning");
            return;
        }

        var worldSaveFilePath = GetWorldSaveFilePath(useAutoSave);
        var es3Settings = new ES3Settings(worldSaveFilePath, ES3.Location.Cache);
        
        await SaveApplicationVersionAsync(es3Settings);
        await SaveEnemyAsync(es3Settings);
        await SaveEnviroTimeAsync(es3Settings);
        await SaveWeatherAsync(es3Settings);
        await SaveItemSpawnersAsync(es3Settings);
        await SaveFishSpawnersAsync(es3Settings);
        await SaveArmyAsync(es3Settings);
        await SaveSleepStateAsync(es3Settings);
        await SaveDestroyedObjectsAsync(es3Settings);
        await SaveLearnedItemsAsync(es3Settings);
        await SaveUnlockItemsAsync(es3Settings);
        await SaveDiscardItemsAsync(es3Settings);
        await SaveDropBagsAsync(es3Settings);
        await SaveCollectableAsync(es3Settings);
        await SaveRadioSystemAsync(es3Settings);
        // Quests have no async variant and are written on the calling thread, between the other
        // sections.
        SaveQuests(es3Settings);
        await SaveLocationsAsync(es3Settings);
        await SaveTutorialIndexAsync(es3Settings);
        await SaveBuildingAsync(es3Settings);
        
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.StoreCachedFile(worldSaveFilePath);
            });
        }
        catch (System.Exception exception)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, exception.Message, exception);
        }
        
        BrideBexLogger.LogSuccess(this, $"SaveWorldAsync".ColorRed(), "Finished Saving", "World Identifier: " + CurrentWorldIdentifier);
    }

    #endregion

    #region World General

    #region Current World

    /// <summary>
    /// Clears the selection; afterwards IsCurrentWorldValid is false and the current-world path
    /// methods return null.
    /// </summary>
    public void ResetCurrentWorld()
    {
        CurrentWorldName = null;
        CurrentWorldIdentifier = null;
    }

    /// <summary>
    /// Requires both name and identifier; the current-world path builders check it before
    /// formatting.
    /// </summary>
    public bool IsCurrentWorldValid => !string.IsNullOrEmpty(CurrentWorldName) && !string.IsNullOrEmpty(CurrentWorldIdentifier);

    #endregion

    #region Path

    /// <summary>
    /// Returns "Worlds/&lt;name&gt;~&lt;id&gt;/" for the selected world, ending in a slash so a
    /// file name can be appended directly, as in "Worlds/Alpha~1234/World.json". It returns null
    /// with a logged error when no world is selected.
    /// </summary>
    private string GetWorldFolderPath()
    {
        if (!IsCurrentWorldValid)
        {
            BrideBexLogger.LogError(this, "CurrentWorldName or CurrentWorldIdentifier is null or empty");
            return null;
        }
        return string.Format("{0}/{1}{2}{3}/", worldSaveFolderName, CurrentWorldName, saveFolderSeparator, CurrentWorldIdentifier);
    }

    /// <summary>
    /// Same format for any world; returns null when either part is empty.
    /// </summary>
    private string GetWorldFolderPath(string worldName, string worldIdentifier)
    {
        if (string.IsNullOrEmpty(worldName) || string.IsNullOrEmpty(worldIdentifier))
        {
            BrideBexLogger.LogError(this, "worldName or worldIdentifier is null or empty");
            return null;
        }
        return string.Format("{0}/{1}{2}{3}/", worldSaveFolderName, worldName, saveFolderSeparator, worldIdentifier);
    }

    /// <summary>
    /// Full relative path of the current world's manual or auto-save file; null when no world is
    /// selected.
    /// </summary>
    private string GetWorldSaveFilePath(bool useAutoSave = false)
    {
        if (!IsCurrentWorldValid)
        {
            BrideBexLogger.LogError(this, "CurrentWorldName or CurrentWorldIdentifier is null or empty");
            return null;
        }
        return GetWorldFolderPath() + GetWorldSaveFileFullName(useAutoSave);
    }

    private string GetWorldSaveFilePath(string worldName, string worldIdentifier, bool useAutoSave = false)
    {
        if (string.IsNullOrEmpty(worldName) || string.IsNullOrEmpty(worldIdentifier))
        {
            BrideBexLogger.LogError(this, "worldName or worldIdentifier is null or empty");
            return null;
        }
        return GetWorldFolderPath(worldName, worldIdentifier) + GetWorldSaveFileFullName(useAutoSave);
    }

    #endregion

    /// <summary>
    /// Deletes the selected world's folder, including its save, auto-save, settings and
    /// start-config files, then clears the selection even if the deletion threw.
    /// </summary>
    public void DeleteCurrentWorld()
    {
        try
        {
            ES3.DeleteDirectory(GetWorldFolderPath());
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.DeleteDirectoryErrorHint, e.Message, e);
        }
        ResetCurrentWorld();
    }
    
    /// <summary>
    /// Returns the live table, not a copy. The entries added to it decide which saved spawner data
    /// LoadItemSpawnersAsync keeps.
    /// </summary>
    public Dictionary<long, ItemSpawnerSaveData> ItemSpawnerSaveDataDictionary => _itemSpawnerSaveDataDictionary;

    #endregion

    #region Item Spawner

    private const string SaveKeyItemSpawners = "ItemSpawners";

    /// <summary>
    /// Keyed by each spawner's ES3RefID; cleared when the menu scene loads.
    /// </summary>
    private readonly Dictionary<long, ItemSpawnerSaveData> _itemSpawnerSaveDataDictionary = new ();

    #region Save
    /// <summary>
    /// Copies the table into a new dictionary before writing; the copy shares its
    /// ItemSpawnerSaveData values with the live table.
    /// </summary>
    private void SaveItemSpawners( ES3Settings es3Settings)
    {
        var copiedItemSpawnersDictionary = new Dictionary<long, ItemSpawnerSaveData>(ItemSpawnerSaveDataDictionary);
        try
        {
            ES3.Save(
                SaveKeyItemSpawners,
                copiedItemSpawnersDictionary,
                es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
    }
    
    /// <summary>
    /// The copy is made on the calling thread, so the worker serialises a table whose set of keys
    /// the game cannot change during the write.
    /// </summary>
    private async UniTask SaveItemSpawnersAsync(ES3Settings es3Settings)
    {
        var copiedItemSpawnersDictionary = new Dictionary<long, ItemSpawnerSaveData>(ItemSpawnerSaveDataDictionary);
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(
                    SaveKeyItemSpawners,
                    copiedItemSpawnersDictionary,
                    es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveItemSpawnersAsync".ColorYellow(), $"Saved {copiedItemSpawnersDictionary.Count} ItemSpawners");
    }

    #endregion

    #region Load

    /// <summary>
    /// Reads the saved spawner table and drops entries whose keys are not in the live table. Then,
    /// for each scene spawner with saved data, it stores that data in the live table and calls
    /// LoadSaveData. Example: live keys {10, 20}, saved {10, 30}, scene spawners 10 and 20. Key 30
    /// is dropped, spawner 10 loads its data, and spawner 20 logs a warning that the save file has
    /// no entry for it.
    /// </summary>
    private async UniTask LoadItemSpawnersAsync( ES3Settings es3Settings)
    {
        BrideBexLogger.Log(this, "LoadItemSpawners".ColorRed());
        var itemSpawners= WorldScene.code.worldItemSpawners;
        try
        {
            if (!ES3.KeyExists(SaveKeyItemSpawners, es3Settings))
            {
                return;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        Dictionary<long, ItemSpawnerSaveData> loadedDict;

        try
        {
            loadedDict = ES3.Load<Dictionary<long, ItemSpawnerSaveData>>(
                SaveKeyItemSpawners,
                new Dictionary<long, ItemSpawnerSaveData>(),
                es3Settings);
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        BrideBexLogger.Log(this, $"loadedItemSpawners.Count {ItemSpawnerSaveDataDictionary.Count}");
        BrideBexLogger.Log(this, $"itemSpawners.Count {itemSpawners.Count}");

        // The keys are copied with ToList so entries can be removed from loadedDict inside the
        // loop.
        foreach (var key in loadedDict.Keys.ToList())
        {
            if (!ItemSpawnerSaveDataDictionary.ContainsKey(key))
            {
                BrideBexLogger.LogWarning(this, $"ItemSpawner {key} not found, removing");
                loadedDict.Remove(key);
                continue;
            }
        }
        
        // Scene spawners are matched by ES3RefID, and a loaded value replaces the live entry for
        // that key.
        foreach (var itemSpawner in itemSpawners)
        {
            var key = itemSpawner.ES3RefID;
            if (loadedDict.TryGetValue(key, out var itemSpawnerData))
            {
                ItemSpawnerSaveDataDictionary[key] = itemSpawnerData;
                itemSpawner.LoadSaveData(itemSpawnerData);
            }
            else
            {
                BrideBexLogger.LogWarning(this, $"ItemSpawner {key} not found in save file");
            }
        }
        BrideBexLogger.LogSuccess(this, "LoadItemSpawners".ColorRed(),"Finished Loading");
    }

    #endregion
    #endregion

    #region Flock Controller

    /// <summary>
    /// Flock controller data is written and read with a plain file path rather than ES3Settings.
    /// </summary>
    private const string SaveKeyFlockControllers = "FlockControllers";

    /// <summary>
    /// Public table, rebuilt from the scene on each save and replaced by the loaded table on load;
    /// keyed by controller ID.
    /// </summary>
    public Dictionary<long, FlockControllerData> FlockControllerDataictionary = new Dictionary<long, FlockControllerData>();
    
    #region Save

    /// <summary>
    /// Clears the table, adds one entry per controller in WorldScene.code.FlockControllers, and
    /// writes it only when there is at least one. A repeated ID makes Add throw before the try, so
    /// that exception leaves this method.
    /// </summary>
    private void SaveFlockControllers(string saveFilePath)
    {
        FlockControllerDataictionary.Clear();
        var flockControllers = WorldScene.code.FlockControllers.ToList();
        for (var i = 0; i < flockControllers.Count; i++)
        {
            FlockControllerDataictionary.Add(flockControllers[i].ID, flockControllers[i].GetFlockControllerData());
        }
        if (FlockControllerDataictionary.Count > 0)
        {
            try
            {
                ES3.Save(
                    SaveKeyFlockControllers,
                    FlockControllerDataictionary,
                    saveFilePath);
            }
            catch (System.Exception e)
            {
                HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            }
        }
    }
    
    /// <summary>
    /// The worker serialises the public table itself, so it must stay unchanged until the write
    /// finishes.
    /// </summary>
    private async UniTask SaveFlockControllersAsync(string saveFilePath)
    {
        FlockControllerDataictionary.Clear();
        var flockControllers = WorldScene.code.FlockControllers.ToList();
        for (var i = 0; i < flockControllers.Count; i++)
        {
            FlockControllerDataictionary.Add(flockControllers[i].ID, flockControllers[i].GetFlockControllerData());
        }

        if (FlockControllerDataictionary.Count > 0)
        {
            try
            {
                await UniTask.RunOnThreadPool(() =>
                {
                    ES3.Save(
                        SaveKeyFlockControllers,
                        FlockControllerDataictionary,
                        saveFilePath);
                });
            }
            catch (System.Exception e)
            {
                HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            }
        }
        
        BrideBexLogger.LogSuccess(this, "SaveFlockControllersAsync".ColorYellow(), $"Saved {FlockControllerDataictionary.Count} FlockControllers");
    }

    #endregion

    #region Load

    /// <summary>
    /// Reads the table from the current world's manual save file with the default file location,
    /// not from the cache. Each entry is applied to the scene object whose ES3 reference id matches
    /// its key; entries whose object is missing or has no FlockController are skipped.
    /// </summary>
    private void LoadFlockControllers()
    {
        var saveFilePath = GetWorldSaveFilePath(false);

        try
        {
            if (!ES3.KeyExists(SaveKeyFlockControllers, saveFilePath))
            {
                return;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }


        FlockControllerDataictionary.Clear();

        try
        {
            // This ES3.Load overload takes the file path followed by the default value.
            FlockControllerDataictionary = ES3.Load(
                SaveKeyFlockControllers,
                saveFilePath,
                new Dictionary<long, FlockControllerData>());
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version,e.Message, e);
            return;
        }

        BrideBexLogger.Log(this, $"FlockControllerDataictionary.Count {FlockControllerDataictionary.Count}");
        
        foreach (var item in FlockControllerDataictionary)
        {
            // The object returned by the reference manager is cast to Transform, so an id that
            // refers to some other kind of object makes the cast throw.
            var uniqueObj = (Transform)ES3Internal.ES3ReferenceMgrBase.Current.Get(item.Key, false);
            if (uniqueObj && uniqueObj.TryGetComponent(out FlockController flockController))
            {
                flockController.LoadFlockController(item.Value);
            }
        }
    }

    #endregion
    #endregion

    #region Fish Spawner

    /// <summary>
    /// Fish spawner data is keyed by each spawner's ID and applied through the ES3 reference
    /// manager on load.
    /// </summary>
    private const string SaveKeyFishSpawners = "FishSpawners";
    
    public Dictionary<long,FishSpawnerData> FishSpawnerDataictionary = new Dictionary<long, FishSpawnerData>();
    
    #region Save

    /// <summary>
    /// Rebuilds the table from a snapshot of WorldScene.code.FishSpawners and writes it only when
    /// it is non-empty. Dictionary.Add throws on a repeated ID, before the try.
    /// </summary>
    private void SaveFishSpawners( ES3Settings es3Settings)
    {
        FishSpawnerDataictionary.Clear();
        var fishSpawners = WorldScene.code.FishSpawners.ToList();
        for (var i = 0; i < WorldScene.code.FishSpawners.Count; i++)
        {
            FishSpawnerDataictionary.Add(fishSpawners[i].ID, fishSpawners[i].GetFishSpawnerData());
        }
        if (FishSpawnerDataictionary.Count > 0)
        {
            try
            {
                ES3.Save(
                    SaveKeyFishSpawners,
                    FishSpawnerDataictionary,
                    es3Settings);
            }
            catch (System.Exception e)
            {
                HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            }
        }
    }
    
    /// <summary>
    /// Same rebuild as SaveFishSpawners on the calling thread; the worker then serialises the
    /// public table.
    /// </summary>
    private async UniTask SaveFishSpawnersAsync( ES3Settings es3Settings)
    {
        FishSpawnerDataictionary.Clear();
        var fishSpawners = WorldScene.code.FishSpawners.ToList();
        for (var i = 0; i < WorldScene.code.FishSpawners.Count; i++)
        {
            FishSpawnerDataictionary.Add(fishSpawners[i].ID, fishSpawners[i].GetFishSpawnerData());
        }
        if (FishSpawnerDataictionary.Count > 0)
        {
            try
            {
                await UniTask.RunOnThreadPool(() =>
                {
                    ES3.Save(
                        SaveKeyFishSpawners,
                        FishSpawnerDataictionary,
                        es3Settings);
                });
            }
            catch (System.Exception e)
            {
                HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            }
        }
        BrideBexLogger.LogSuccess(this, "SaveFishSpawnersAsync".ColorYellow(), $"Saved {FishSpawnerDataictionary.Count} FishSpawners");
    }
    #endregion

    #region Load

    /// <summary>
    /// Replaces the public table with the saved one and hands each entry to the FishSpawner found
    /// through its reference id. Unknown or mismatched ids are skipped.
    /// </summary>
    private async UniTask LoadFishSpawnersAsync( ES3Settings es3Settings)
    {
        try
        {
            if (!ES3.KeyExists(SaveKeyFishSpawners, es3Settings))
            {
                return;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        FishSpawnerDataictionary.Clear();
        try
        {
            FishSpawnerDataictionary = ES3.Load(
                SaveKeyFishSpawners,
                new Dictionary<long, FishSpawnerData>(),
                es3Settings);
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        BrideBexLogger.Log(this, $"FishSpawnerDataDictionary.Count {FishSpawnerDataictionary.Count}");

        foreach (var item in FishSpawnerDataictionary)
        {
            var uniqueObj = (Transform)ES3Internal.ES3ReferenceMgrBase.Current.Get(item.Key, false);
            if (uniqueObj && uniqueObj.TryGetComponent(out FishSpawner fishSpawner))
            {
                fishSpawner.LoadFishSpawner(item.Value);
            }
        }
        
        BrideBexLogger.LogSuccess(this, "LoadFishSpawners".ColorRed(), "Finished Loading");
    }
    #endregion
    #endregion

    #region Army

    /// <summary>
    /// Live army table keyed by ES3RefID and cleared on menu load; like the spawner table, it
    /// filters which saved entries load.
    /// </summary>
    public Dictionary<long, ArmySaveData> ArmySaveDataDictionary => _armySaveDataDictionary;

    private const string SaveKeyArmy = "Army";
    private readonly Dictionary<long, ArmySaveData> _armySaveDataDictionary = new ();

    #region Save

    /// <summary>
    /// Writes a shallow copy of the army table.
    /// </summary>
    private void SaveArmy(ES3Settings es3Settings)
    {
        var copiedArmySaveDataDictionary = new Dictionary<long, ArmySaveData> (ArmySaveDataDictionary);
        try
        {
            ES3.Save(
                SaveKeyArmy,
                copiedArmySaveDataDictionary, 
                es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
    }
    
    private async UniTask SaveArmyAsync(ES3Settings es3Settings)
    {
        var copiedArmySaveDataDictionary = new Dictionary<long, ArmySaveData> (ArmySaveDataDictionary);
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(
                    SaveKeyArmy,
                    copiedArmySaveDataDictionary, 
                    es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveArmyAsync".ColorYellow(), $"Saved {copiedArmySaveDataDictionary.Count} ArmySpawners");
    }

    #endregion

    #region Load

    /// <summary>
    /// Same filter-then-apply flow as LoadItemSpawnersAsync. Saved entries whose keys are not in
    /// the live table are dropped. Each scene army spawner that has saved data gets it stored in
    /// the live table and applied through LoadSaveData.
    /// </summary>
    private async UniTask LoadArmyAsync( ES3Settings es3Settings)
    {
        BrideBexLogger.Log(this, "LoadArmy".ColorRed());
        var armySpawners = WorldScene.code.ArmySpawners;

        try
        {
            if (!ES3.KeyExists(SaveKeyArmy, es3Settings))
            {
                return;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        Dictionary<long, ArmySaveData> loadedDict;

        try
        {
            loadedDict = ES3.Load<Dictionary<long, ArmySaveData>>(
                SaveKeyArmy,
                new Dictionary<long, ArmySaveData>(),
                es3Settings);
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        
        
        BrideBexLogger.Log(this, $"loadedArmySpawners.Count {ArmySaveDataDictionary.Count}");
        BrideBexLogger.Log(this, $"armySpawners.Count {armySpawners.Count}");

        // ToList lets the loop remove keys from loadedDict while walking them.
        foreach (var key in loadedDict.Keys.ToList())
        {
            if (!ArmySaveDataDictionary.ContainsKey(key))
            {
                BrideBexLogger.LogWarning(this, $"ArmySpawner {key} not found, removing");
                loadedDict.Remove(key);
            }
        }
        
        foreach (var itemSpawner in armySpawners)
        {
            var key = itemSpawner.ES3RefID;
            if (loadedDict.TryGetValue(key, out var itemSpawnerData))
            {
                ArmySaveDataDictionary[key] = itemSpawnerData;
                itemSpawner.LoadSaveData(itemSpawnerData);
            }
            else
            {
                BrideBexLogger.LogWarning(this, $"ArmySpawner {key} not found in save file");
            }
        }

        BrideBexLogger.LogSuccess(this, "LoadArmy".ColorRed(),  "Finished Loading");
    }

    #endregion
    #endregion
    #region Location
    /// <summary>
    /// Key for the list of LocationData records.
    /// </summary>
    private const string SaveKeyLocations = "WorldLocations";
    /// <summary>
    /// Buffer rebuilt on save and replaced by the loaded list on load.
    /// </summary>
    private List<LocationData> locationDatas = new List<LocationData>();
    /// <summary>
    /// Collects LocationData from each scene location that still exists; destroyed entries fail the
    /// Unity null check and are skipped.
    /// </summary>
    private void SaveLocations(ES3Settings es3Settings)
    {
        locationDatas.Clear();
        var locations = WorldScene.code.locationsList.ToList();
        for (var i = 0; i < locations.Count; i++)
        {
            if(locations[i])
                locationDatas.Add(locations[i].GetLocationData());
        }
        
        try
        {
            ES3.Save(
                SaveKeyLocations,
                locationDatas,
                es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
    }
    private async UniTask SaveLocationsAsync(ES3Settings es3Settings)
    {
        locationDatas.Clear();
        var locations = WorldScene.code.locationsList.ToList();
        for (var i = 0; i < locations.Count; i++)
        {
            if(locations[i])
                locationDatas.Add(locations[i].GetLocationData());
        }
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save(
                    SaveKeyLocations,
                    locationDatas,
                    es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "SaveCollectableAsync".ColorRed());
    }
    /// <summary>
    /// Replaces the buffer with the saved list and passes it to M_GlobalData.LoadAllLocations. A
    /// missing key returns before the buffer is touched, and a failed read leaves it empty.
    /// </summary>
    private async UniTask LoadLocationsAsync(ES3Settings es3Settings)
    {
        try
        {
            if (!ES3.KeyExists(SaveKeyLocations, es3Settings))
            {
                return;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }
        locationDatas.Clear();
        try
        {
            locationDatas = ES3.Load<List<LocationData>>(
                SaveKeyLocations,
                new List<LocationData>(),
                es3Settings);
            await UniTask.Yield();
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        Mainframe.code.M_GlobalData.LoadAllLocations(locationDatas);
        BrideBexLogger.LogSuccess(this, "LoadCollectables", $"Collectables: {locationDatas.Count}");
    }
    #endregion
    #region Building Piece
    /// <summary>
    /// Spawning yields one frame after every 200 restored pieces. With 450 pieces, the loop yields
    /// after the 200th and the 400th and ends with the counter at 50.
    /// </summary>
    const int MaxBuildingsPerFrame = 200;
    /// <summary>
    /// Number of pieces spawned since the last yield; reset when a load starts and after each
    /// yield.
    /// </summary>
    int bildingsCount = 0;
    private Socket _tempSocket;
    private BuildingPiece _tempPiece;
    private BuildingHolder _tempBuildingHolder;
    /// <summary>
    /// Spawned pieces in spawn order; index i matches spawnedDatas[i] in the second pass of
    /// LoadBuildingsAsync.
    /// </summary>
    readonly List<BuildingPiece> _tempBuildPiece = new List<BuildingPiece>();
    /// <summary>
    /// Holders created during a load, keyed by their saved HolderID, so each piece can be attached
    /// to the right one.
    /// </summary>
    readonly Dictionary<int, BuildingHolder> _tempBuildingHolders = new Dictionary<int, BuildingHolder>();
    /// <summary>
    /// Per-type buffers: saves clear and refill them from scene components, loads replace them with
    /// the saved lists, and each entry carries the BuildingID of its piece.
    /// </summary>
    private List<BuoyData> _buoyData = new List<BuoyData>();
    private List<BoatData> _boatData = new List<BoatData>();
    private List<PlanterData> _planterData = new List<PlanterData>();
    private List<FurnaceData> _furnaceData = new List<FurnaceData>();
    private List<CampfireData> _campfireData = new List<CampfireData>();
    private List<GridironData> _gridironData = new List<GridironData>();
    private List<FishTrapData> _fishTrapData = new List<FishTrapData>();
    private List<ChestStorageData> _chestStorageData = new List<ChestStorageData>();
    private List<BioFuelLabData> _bioFuelLabData = new List<BioFuelLabData>();
    private List<SimpleCampfireData> _simpleCampfireData = new List<SimpleCampfireData>();
    private List<WaterDistrillerData> _waterDistrillerData = new List<WaterDistrillerData>();
    private List<MaterialStorageData> _materialStorageData = new List<MaterialStorageData>();
    private List<ElectricGeneratorData> _electricGeneratorData = new List<ElectricGeneratorData>();
    private List<WorkstationData> _workstationData = new List<WorkstationData>();
    private List<SteelFurnaceData> _steelFurnaceData = new List<SteelFurnaceData>();
    private List<SawmillData> _sawmillData= new List<SawmillData>();
    private List<AirFillingStationData> _airFillingStationDatas= new List<AirFillingStationData>();
    private List<BatteryChargerData> _batteryChargerDatas= new List<BatteryChargerData>();
    private List<DoorData> _doorDatas= new List<DoorData>();
    private List<ElectricLampData> _electricLamps= new List<ElectricLampData>();
    private List<HelicopterControllerData> _helicopterControllerDatas= new List<HelicopterControllerData>();
    private List<HeavyWeaponControllerData> _heavyWeaponControllerDatas= new List<HeavyWeaponControllerData>();
    private List<SirenData> _sirenDatas= new List<SirenData>();
    private List<DecomposeTableData> _decomposeTableDatas = new List<DecomposeTableData>();
    private List<BedData> _bedData = new List<BedData>();
    
    /// <summary>
    /// BuildingData for every saved piece, rebuilt on each save.
    /// </summary>
    List<BuildingData> buildingDatas = new List<BuildingData>();
    /// <summary>
    /// HolderIDs of the interactable holders written by the last save.
    /// </summary>
    List<int> holderIDs = new List<int>();
    /// <summary>
    /// Set to the highest saved PieceID during a load. It is raised by one for each repeated
    /// PieceID, and that piece takes the new value.
    /// </summary>
    int buildingIndex = 0;
    /// <summary>
    /// Maps PieceID to the spawned piece after a load; LoadBuildingsAsync clears and fills it.
    /// </summary>
    public Dictionary<int, BuildingPiece> BuildingsDic = new Dictionary<int, BuildingPiece>();
    #region Save
    /// <summary>
    /// Synchronous building save. It clears the per-type buffers, gives each interactable holder an
    /// ID and writes the Holders list. It then gives every building a PieceID before collecting
    /// BuildingData and per-component data from active, built pieces. A failed Holders write stops
    /// the method before any building data is written.
    /// </summary>
    public void SaveBuildings(ES3Settings es3Settings)
    {
        BrideBexLogger.Log(this, "SaveBuildings" + Global.code.PlayerBuildings.Count);
        #region Reset
        _campfireData.Clear();
        _buoyData.Clear();
        _chestStorageData.Clear();
        _boatData.Clear();
        _planterData.Clear();
        _furnaceData.Clear();
        _gridironData.Clear();
        _fishTrapData.Clear();
        _bioFuelLabData.Clear();
        _simpleCampfireData.Clear();
        _waterDistrillerData.Clear();
        _materialStorageData.Clear();
        _electricGeneratorData.Clear();
        _workstationData.Clear();
        _steelFurnaceData.Clear();
        _sawmillData.Clear();
        _airFillingStationDatas.Clear();
        _batteryChargerDatas.Clear();
        _doorDatas.Clear();
        _electricLamps.Clear();
        _helicopterControllerDatas.Clear();
        _heavyWeaponControllerDatas.Clear();
        _sirenDatas.Clear();
        _decomposeTableDatas.Clear();
        _bedData.Clear();
        #endregion
        holderIDs.Clear();
        // ToList copies the holder list, so the loop works on a fixed set.
        var holders = Global.code.BuildingHolders.ToList();
        for (var i = 0; i < holders.Count; i++)
        {
            // Holders for which CantInteract is true get no ID and are not saved.
            if (!holders[i].CantInteract())
            {
                holders[i].SetID();
                holderIDs.Add(holders[i].HolderID);
            }
        }

        try
        {
            ES3.Save("Holders", holderIDs, es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }

        buildingDatas.Clear();
        var buildings = Global.code.PlayerBuildings.ToList();
        // Every piece receives its PieceID in this first pass, so the collecting pass below sees
        // all IDs already assigned.
        for (var i = 0; i < buildings.Count; i++)
        {
            if (buildings[i]) 
                buildings[i].GetPieceID();
        }
        foreach (var item in buildings)
        {
            // Null, inactive and not-yet-built pieces are left out of the save.
            if (!item || !item.gameObject.activeSelf || !item.Building) continue;
            buildingDatas.Add(item.GetBuildingData());
            // These checks are independent ifs, so a piece carrying several of these components
            // adds an entry to each matching list, all tagged with the same PieceID.
            if (item.TryGetComponent(out Campfire _campfire))
            {
                _campfireData.Add(_campfire.GetCampfireData(item.PieceID));
            }
            if (item.TryGetComponent(out WaterDistriller _waterDistriller))
            {
                _waterDistrillerData.Add(_waterDistriller.GetWaterDistrillerData(item.PieceID));
            }
            if (item.TryGetComponent(out Gridiron _gridiron))
            {
                _gridironData.Add(_gridiron.GetGridironData(item.PieceID));
            }
            if (item.TryGetComponent(out SimpleCampfire _simpleCampfire))
            {
                _simpleCampfireData.Add(_simpleCampfire.GetSimpleCampfireData(item.PieceID));
            }
            if (item.TryGetComponent(out Furnace _furnace))
            {
                _furnaceData.Add(_furnace.GetFurnaceData(item.PieceID));
            }
            if (item.TryGetComponent(out BioFuelLab _lab))
            {
                _bioFuelLabData.Add(_lab.GetBioFuelLabData(item.PieceID));
            }
            if (item.TryGetComponent(out Buoy _buoy))
            {
                _buoyData.Add(_buoy.GetBuoyData(item.PieceID));
            }
            if (item.TryGetComponent(out Boat _boat))
            {
                _boatData.Add(_boat.GetBoatData(item.PieceID));
            }
            if (item.TryGetComponent(out MaterialStorage _materialStorage))
            {
                _materialStorageData.Add(_materialStorage.GetMaterialStorageData(item.PieceID));
            }
            if (item.TryGetComponent(out FishTrap _fishTrap))
            {
                _fishTrapData.Add(_fishTrap.GetFishTrapData(item.PieceID));
            }
            if (item.TryGetComponent(out Planter _planter))
            {
                _planterData.Add(_planter.GetPlanterData(item.PieceID));
            }
            if (item.TryGetComponent(out ElectricGenerator _electricGenerator))
            {
                _electricGeneratorData.Add(_electricGenerator.GetElectricGeneratorData(item.PieceID));
            }
            if (item.TryGetComponent(out ChestStorage _storage))
            {
                _chestStorageData.Add(_storage.GetChestStorageData(item.PieceID));
            }
            if (item.TryGetComponent(out Workstation _workstation))
            {
                _workstationData.Add(_workstation.GetWorkstationData(item.PieceID));
            }
            if (item.TryGetComponent(out SteelFurnace _steelFurnace))
            {
                _steelFurnaceData.Add(_steelFurnace.GetSteelFurnaceData(item.PieceID));
            }
            if (item.TryGetComponent(out Sawmill _sawmill))
            {
                _sawmillData.Add(_sawmill.GetSawmillData(item.PieceID));
            }
            if (item.TryGetComponent(out AirFillingStation _airFillingStation))
            {
                _airFillingStationDatas.Add(_airFillingStation.GetAirFillingStationData(item.PieceID));
            }
            if (item.TryGetComponent(out BatteryCharger _batteryCharger))
            {
                _batteryChargerDatas.Add(_batteryCharger.GetBatteryChargerData(item.PieceID));
            }
            if (item.TryGetComponent(out Door _door))
            {
                _doorDatas.Add(_door.GetDoorData(item.PieceID));
            }
            if (item.TryGetComponent(out ElectricLamp _electricLamp))
            {
                _electricLamps.Add(_electricLamp.GetElectricLampData(item.PieceID));
            }
            if (item.TryGetComponent(out HelicopterController _helicopterController))
            {
                _helicopterControllerDatas.Add(_helicopterController.GetHelicopterControllerData(item.PieceID));
            }
            if (item.TryGetComponent(out HeavyWeaponController _heavyWeaponController))
            {
                _heavyWeaponControllerDatas.Add(_heavyWeaponController.GetHeavyWeaponControllerData(item.PieceID));
            }
            if (item.TryGetComponent(out Siren _siren))
            {
                _sirenDatas.Add(_siren.GetSirenData(item.PieceID));
            }
            if (item.TryGetComponent(out DecomposeTable _decomposeTable))
            {
                _decomposeTableDatas.Add(_decomposeTable.GetDecomposeTableData(item.PieceID));
            }
            if (item.TryGetComponent(out Bed _bed))
            {
                _bedData.Add(_bed.GetBedData(item.PieceID));
            }
        }
        
        // Every non-empty list is written inside one try, so a throw on one key skips those after
        // it. Empty lists are not written.
        try
        {
            if (buildingDatas.Count > 0)
            {
                ES3.Save("Buildings", buildingDatas, es3Settings);
            }

            if (_campfireData.Count > 0)
            {
                ES3.Save("Campfires", _campfireData, es3Settings);
            }

            if (_waterDistrillerData.Count > 0)
            {
                ES3.Save("WaterDistrillers", _waterDistrillerData, es3Settings);
            }

            if (_gridironData.Count > 0)
            {
                ES3.Save("Gridirons", _gridironData, es3Settings);
            }

            if (_simpleCampfireData.Count > 0)
            {
                ES3.Save("SimpleCampfires", _simpleCampfireData, es3Settings);
            }

            if (_furnaceData.Count > 0)
            {
                ES3.Save("Furnaces", _furnaceData, es3Settings);
            }

            if (_bioFuelLabData.Count > 0)
            {
                ES3.Save("BioFuelLabs", _bioFuelLabData, es3Settings);
            }

            if (_buoyData.Count > 0)
            {
                ES3.Save("Buoys", _buoyData, es3Settings);
            }

            if (_boatData.Count > 0)
            {
                ES3.Save("Boats", _boatData, es3Settings);
            }

            if (_materialStorageData.Count > 0)
            {
                ES3.Save("MaterialStorages", _materialStorageData, es3Settings);
            }

            if (_fishTrapData.Count > 0)
            {
                ES3.Save("FishTraps", _fishTrapData, es3Settings);
            }

            if (_planterData.Count > 0)
            {
                ES3.Save("Planters", _planterData, es3Settings);
            }

            if (_electricGeneratorData.Count > 0)
            {
                ES3.Save("ElectricGenerators", _electricGeneratorData, es3Settings);
            }

            if (_chestStorageData.Count > 0)
            {
                ES3.Save("Storages", _chestStorageData, es3Settings);
            }

            if (_workstationData.Count > 0)
            {
                ES3.Save("Workstations", _workstationData, es3Settings);
            }

            if (_steelFurnaceData.Count > 0)
            {
                ES3.Save("SteelFurnaces", _steelFurnaceData, es3Settings);
            }

            if (_sawmillData.Count > 0)
            {
                ES3.Save("Sawmills", _sawmillData, es3Settings);
            }

            if (_airFillingStationDatas.Count > 0)
            {
                ES3.Save("AirFillingStations", _airFillingStationDatas, es3Settings);
            }

            if (_batteryChargerDatas.Count > 0)
            {
                ES3.Save("BatteryChargers", _batteryChargerDatas, es3Settings);
            }

            if (_doorDatas.Count > 0)
            {
                ES3.Save("Doors", _doorDatas, es3Settings);
            }

            if (_electricLamps.Count > 0)
            {
                ES3.Save("ElectricLamps", _electricLamps, es3Settings);
            }

            if (_helicopterControllerDatas.Count > 0)
            {
                ES3.Save("HelicopterControllerDatas", _helicopterControllerDatas, es3Settings);
            }

            if (_heavyWeaponControllerDatas.Count > 0)
            {
                ES3.Save("HeavyWeaponControllers", _heavyWeaponControllerDatas, es3Settings);
            }

            if (_sirenDatas.Count > 0)
            {
                ES3.Save("Sirens", _sirenDatas, es3Settings);
            }

            if (_decomposeTableDatas.Count > 0)
            {
                ES3.Save("DecomposeTables", _decomposeTableDatas, es3Settings);
            }

            if (_bedData.Count > 0)
            {
                ES3.Save("Beds", _bedData, es3Settings);
            }
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
    }
    
    /// <summary>
    /// Async building save. It gathers the data the same way as SaveBuildings on the calling
    /// thread, and workers write both the Holders list and the per-type lists. Here a failed
    /// Holders write is reported and the building data is still saved.
    /// </summary>
    private async UniTask SaveBuildingAsync(ES3Settings es3Settings)
    {
        BrideBexLogger.Log(this, "Start SaveBuildingAsync".ColorYellow(), $"Count: {Global.code.PlayerBuildings.Count}");
        #region Reset

        _campfireData.Clear();
        _buoyData.Clear();
        _chestStorageData.Clear();
        _boatData.Clear();
        _planterData.Clear();
        _furnaceData.Clear();
        _gridironData.Clear();
        _fishTrapData.Clear();
        _bioFuelLabData.Clear();
        _simpleCampfireData.Clear();
        _waterDistrillerData.Clear();
        _materialStorageData.Clear();
        _electricGeneratorData.Clear();
        _workstationData.Clear();
        _steelFurnaceData.Clear();
        _sawmillData.Clear();
        _airFillingStationDatas.Clear();
        _batteryChargerDatas.Clear();
        _doorDatas.Clear();
        _electricLamps.Clear();
        _helicopterControllerDatas.Clear();
        _heavyWeaponControllerDatas.Clear();
        _sirenDatas.Clear();
        _decomposeTableDatas.Clear();
        _bedData.Clear();
        #endregion
        holderIDs.Clear();
        var holders = Global.code.BuildingHolders.ToList();
        for (var i = 0; i < holders.Count; i++)
        {
            if (!holders[i].CantInteract())
            {
                holders[i].SetID();
                holderIDs.Add(holders[i].HolderID);
            }
        }
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                ES3.Save("Holders", holderIDs, es3Settings);
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }

        buildingDatas.Clear();
        var buildings = Global.code.PlayerBuildings.ToList();
        for (var i = 0; i < buildings.Count; i++)
        {
            if (buildings[i])
                buildings[i].GetPieceID();
        }

        foreach (var item in buildings)
        {
            if (!item || !item.gameObject.activeSelf || !item.Building) continue;
            buildingDatas.Add(item.GetBuildingData());
            if (item.TryGetComponent(out Campfire _campfire))
            {
                _campfireData.Add(_campfire.GetCampfireData(item.PieceID));
            }
            if (item.TryGetComponent(out WaterDistriller _waterDistriller))
            {
                _waterDistrillerData.Add(_waterDistriller.GetWaterDistrillerData(item.PieceID));
            }
            if (item.TryGetComponent(out Gridiron _gridiron))
            {
                _gridironData.Add(_gridiron.GetGridironData(item.PieceID));
            }
            if (item.TryGetComponent(out SimpleCampfire _simpleCampfire))
            {
                _simpleCampfireData.Add(_simpleCampfire.GetSimpleCampfireData(item.PieceID));
            }
            if (item.TryGetComponent(out Furnace _furnace))
            {
                _furnaceData.Add(_furnace.GetFurnaceData(item.PieceID));
            }
            if (item.TryGetComponent(out BioFuelLab _lab))
            {
                _bioFuelLabData.Add(_lab.GetBioFuelLabData(item.PieceID));
            }
            if (item.TryGetComponent(out Buoy _buoy))
            {
                _buoyData.Add(_buoy.GetBuoyData(item.PieceID));
            }
            if (item.TryGetComponent(out Boat _boat))
            {
                _boatData.Add(_boat.GetBoatData(item.PieceID));
            }
            if (item.TryGetComponent(out MaterialStorage _materialStorage))
            {
                _materialStorageData.Add(_materialStorage.GetMaterialStorageData(item.PieceID));
            }
            if (item.TryGetComponent(out FishTrap _fishTrap))
            {
                _fishTrapData.Add(_fishTrap.GetFishTrapData(item.PieceID));
            }
            if (item.TryGetComponent(out Planter _planter))
            {
                _planterData.Add(_planter.GetPlanterData(item.PieceID));
            }
            if (item.TryGetComponent(out ElectricGenerator _electricGenerator))
            {
                _electricGeneratorData.Add(_electricGenerator.GetElectricGeneratorData(item.PieceID));
            }
            if (item.TryGetComponent(out ChestStorage _storage))
            {
                _chestStorageData.Add(_storage.GetChestStorageData(item.PieceID));
            }
            if (item.TryGetComponent(out Workstation _workstation))
            {
                _workstationData.Add(_workstation.GetWorkstationData(item.PieceID));
            }
            if (item.TryGetComponent(out SteelFurnace _steelFurnace))
            {
                _steelFurnaceData.Add(_steelFurnace.GetSteelFurnaceData(item.PieceID));
            }
            if (item.TryGetComponent(out Sawmill _sawmill))
            {
                _sawmillData.Add(_sawmill.GetSawmillData(item.PieceID));
            }
            if (item.TryGetComponent(out AirFillingStation _airFillingStation))
            {
                _airFillingStationDatas.Add(_airFillingStation.GetAirFillingStationData(item.PieceID));
            }
            if (item.TryGetComponent(out BatteryCharger _batteryCharger))
            {
                _batteryChargerDatas.Add(_batteryCharger.GetBatteryChargerData(item.PieceID));
            }
            if (item.TryGetComponent(out Door _door))
            {
                _doorDatas.Add(_door.GetDoorData(item.PieceID));
            }
            if (item.TryGetComponent(out ElectricLamp _electricLamp))
            {
                _electricLamps.Add(_electricLamp.GetElectricLampData(item.PieceID));
            }
            if (item.TryGetComponent(out HelicopterController _helicopterController))
            {
                _helicopterControllerDatas.Add(_helicopterController.GetHelicopterControllerData(item.PieceID));
            }
            if (item.TryGetComponent(out HeavyWeaponController _heavyWeaponController))
            {
                _heavyWeaponControllerDatas.Add(_heavyWeaponController.GetHeavyWeaponControllerData(item.PieceID));
            }
            if (item.TryGetComponent(out Siren _siren))
            {
                _sirenDatas.Add(_siren.GetSirenData(item.PieceID));
            }
            if (item.TryGetComponent(out DecomposeTable _decomposeTable))
            {
                _decomposeTableDatas.Add(_decomposeTable.GetDecomposeTableData(item.PieceID));
            }
            if (item.TryGetComponent(out Bed _bed))
            {
                _bedData.Add(_bed.GetBedData(item.PieceID));
            }
        }

        // One worker writes all non-empty lists in sequence. The gathering above has already
        // finished, so the lists do not change during the write.
        try
        {
            await UniTask.RunOnThreadPool(() =>
            {
                if (buildingDatas.Count > 0)
                {
                    ES3.Save("Buildings", buildingDatas, es3Settings);
                }

                if (_campfireData.Count > 0)
                {
                    ES3.Save("Campfires", _campfireData, es3Settings);
                }

                if (_waterDistrillerData.Count > 0)
                {
                    ES3.Save("WaterDistrillers", _waterDistrillerData, es3Settings);
                }

                if (_gridironData.Count > 0)
                {
                    ES3.Save("Gridirons", _gridironData, es3Settings);
                }

                if (_simpleCampfireData.Count > 0)
                {
                    ES3.Save("SimpleCampfires", _simpleCampfireData, es3Settings);
                }

                if (_furnaceData.Count > 0)
                {
                    ES3.Save("Furnaces", _furnaceData, es3Settings);
                }

                if (_bioFuelLabData.Count > 0)
                {
                    ES3.Save("BioFuelLabs", _bioFuelLabData, es3Settings);
                }

                if (_buoyData.Count > 0)
                {
                    ES3.Save("Buoys", _buoyData, es3Settings);
                }

                if (_boatData.Count > 0)
                {
                    ES3.Save("Boats", _boatData, es3Settings);
                }

                if (_materialStorageData.Count > 0)
                {
                    ES3.Save("MaterialStorages", _materialStorageData, es3Settings);
                }

                if (_fishTrapData.Count > 0)
                {
                    ES3.Save("FishTraps", _fishTrapData, es3Settings);
                }

                if (_planterData.Count > 0)
                {
                    ES3.Save("Planters", _planterData, es3Settings);
                }

                if (_electricGeneratorData.Count > 0)
                {
                    ES3.Save("ElectricGenerators", _electricGeneratorData, es3Settings);
                }

                if (_chestStorageData.Count > 0)
                {
                    ES3.Save("Storages", _chestStorageData, es3Settings);
                }

                if (_workstationData.Count > 0)
                {
                    ES3.Save("Workstations", _workstationData, es3Settings);
                }

                if (_steelFurnaceData.Count > 0)
                {
                    ES3.Save("SteelFurnaces", _steelFurnaceData, es3Settings);
                }

                if (_sawmillData.Count > 0)
                {
                    ES3.Save("Sawmills", _sawmillData, es3Settings);
                }

                if (_airFillingStationDatas.Count > 0)
                {
                    ES3.Save("AirFillingStations", _airFillingStationDatas, es3Settings);
                }

                if (_batteryChargerDatas.Count > 0)
                {
                    ES3.Save("BatteryChargers", _batteryChargerDatas, es3Settings);
                }

                if (_doorDatas.Count > 0)
                {
                    ES3.Save("Doors", _doorDatas, es3Settings);
                }

                if (_electricLamps.Count > 0)
                {
                    ES3.Save("ElectricLamps", _electricLamps, es3Settings);
                }

                if (_helicopterControllerDatas.Count > 0)
                {
                    ES3.Save("HelicopterControllerDatas", _helicopterControllerDatas, es3Settings);
                }

                if (_heavyWeaponControllerDatas.Count > 0)
                {
                    ES3.Save("HeavyWeaponControllers", _heavyWeaponControllerDatas, es3Settings);
                }

                if (_sirenDatas.Count > 0)
                {
                    ES3.Save("Sirens", _sirenDatas, es3Settings);
                }

                if (_decomposeTableDatas.Count > 0)
                {
                    ES3.Save("DecomposeTables", _decomposeTableDatas, es3Settings);
                }

                if (_bedData.Count > 0)
                {
                    ES3.Save("Beds", _bedData, es3Settings);
                }
            });
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "End SaveBuildingAsync".ColorYellow(), $"Count: {Global.code.PlayerBuildings.Count}");
    }

    #endregion
    #region Load

    /// <summary>
    /// Restores buildings in stages: destroys existing buildings, holders and fire sources, waits a
    /// frame, and reads every per-type list. It then recreates holders, spawns each saved piece and
    /// applies its type data. Finally it links sockets, wallpapers and wires and initialises the
    /// holders. Inside the try, cancellation is logged and other exceptions are reported; either
    /// way the method returns normally.
    /// </summary>
    private async UniTask LoadBuildingsAsync( ES3Settings es3Settings, System.Threading.CancellationToken cancellationToken)
    {
        // 清理已有建筑
        bildingsCount = 0;
        // Iterating backwards visits each object once. Destroy takes effect at the end of the
        // frame, which the Yield below lets pass.
        for (var i = Global.code.PlayerBuildings.Count - 1; i >= 0; i--)
        {
            Destroy(Global.code.PlayerBuildings[i].gameObject);
        }

        for (var i = Global.code.BuildingHolders.Count - 1; i >= 0; i--)
        {
            Destroy(Global.code.BuildingHolders[i].gameObject);
        }

        for (var i = WorldScene.code.FireSources.Count - 1; i >= 0; i--)
        {
            // Fire sources may already be destroyed, so null entries are skipped.
            if (WorldScene.code.FireSources[i] != null)
            {
                Destroy(WorldScene.code.FireSources[i].gameObject);
            }
        }

        // The tracking lists are cleared right away, while the objects themselves disappear at the
        // end of the frame.
        Global.code.PlayerBuildings.Clear();
        Global.code.BuildingHolders.Clear();
        _tempBuildingHolders.Clear();
        WorldScene.code.FireSources.Clear();
        await UniTask.Yield();
        // This check is outside the try, so cancellation here propagates to LoadWorldAsync, which
        // catches it and stops the world load.
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // 读取基础数据
            if (ES3.KeyExists("Campfires", es3Settings))
            {
                // Each key that is present replaces its buffer; a key that is absent leaves that
                // buffer as it was.
                _campfireData = ES3.Load<List<CampfireData>>("Campfires", es3Settings);
            }

            if (ES3.KeyExists("WaterDistrillers", es3Settings))
            {
                _waterDistrillerData = ES3.Load<List<WaterDistrillerData>>("WaterDistrillers", es3Settings);
            }

            if (ES3.KeyExists("Gridirons", es3Settings))
            {
                _gridironData = ES3.Load<List<GridironData>>("Gridirons", es3Settings);
            }

            if (ES3.KeyExists("Buoys", es3Settings))
            {
                _buoyData = ES3.Load<List<BuoyData>>("Buoys", es3Settings);
            }

            if (ES3.KeyExists("Boats", es3Settings))
            {
                _boatData = ES3.Load<List<BoatData>>("Boats", es3Settings);
            }

            if (ES3.KeyExists("FishTraps", es3Settings))
            {
                _fishTrapData = ES3.Load<List<FishTrapData>>("FishTraps", es3Settings);
            }

            if (ES3.KeyExists("Planters", es3Settings))
            {
                _planterData = ES3.Load<List<PlanterData>>("Planters", es3Settings);
            }

            if (ES3.KeyExists("MaterialStorages", es3Settings))
            {
                _materialStorageData = ES3.Load<List<MaterialStorageData>>("MaterialStorages", es3Settings);
            }

            if (ES3.KeyExists("ElectricGenerators", es3Settings))
            {
                _electricGeneratorData = ES3.Load<List<ElectricGeneratorData>>("ElectricGenerators", es3Settings);
            }

            if (ES3.KeyExists("BioFuelLabs", es3Settings))
            {
                _bioFuelLabData = ES3.Load<List<BioFuelLabData>>("BioFuelLabs", es3Settings);
            }

            if (ES3.KeyExists("Furnaces", es3Settings))
            {
                _furnaceData = ES3.Load<List<FurnaceData>>("Furnaces", es3Settings);
            }

            if (ES3.KeyExists("SimpleCampfires", es3Settings))
            {
                _simpleCampfireData = ES3.Load<List<SimpleCampfireData>>("SimpleCampfires", es3Settings);
            }

            if (ES3.KeyExists("Storages", es3Settings))
            {
                _chestStorageData = ES3.Load<List<ChestStorageData>>("Storages", es3Settings);
            }

            if (ES3.KeyExists("Workstations", es3Settings))
            {
                _workstationData = ES3.Load<List<WorkstationData>>("Workstations", es3Settings);
            }

            if (ES3.KeyExists("Sawmills", es3Settings))
            {
                _sawmillData = ES3.Load<List<SawmillData>>("Sawmills", es3Settings);
            }

            if (ES3.KeyExists("SteelFurnaces", es3Settings))
            {
                _steelFurnaceData = ES3.Load<List<SteelFurnaceData>>("SteelFurnaces", es3Settings);
            }

            if (ES3.KeyExists("AirFillingStations", es3Settings))
            {
                _airFillingStationDatas = ES3.Load<List<AirFillingStationData>>("AirFillingStations", es3Settings);
            }

            if (ES3.KeyExists("BatteryChargers", es3Settings))
            {
                _batteryChargerDatas = ES3.Load<List<BatteryChargerData>>("BatteryChargers", es3Settings);
            }

            if (ES3.KeyExists("Doors", es3Settings))
            {
                _doorDatas = ES3.Load<List<DoorData>>("Doors", es3Settings);
            }

            if (ES3.KeyExists("ElectricLamps", es3Settings))
            {
                _electricLamps = ES3.Load<List<ElectricLampData>>("ElectricLamps", es3Settings);
            }

            if (ES3.KeyExists("HelicopterControllerDatas", es3Settings))
            {
                _helicopterControllerDatas =
                    ES3.Load<List<HelicopterControllerData>>("HelicopterControllerDatas", es3Settings);
            }

            if (ES3.KeyExists("HeavyWeaponControllers", es3Settings))
            {
                _heavyWeaponControllerDatas =
                    ES3.Load<List<HeavyWeaponControllerData>>("HeavyWeaponControllers", es3Settings);
            }

            if (ES3.KeyExists("Sirens", es3Settings))
            {
                _sirenDatas = ES3.Load<List<SirenData>>("Sirens", es3Settings);
            }

            if (ES3.KeyExists("DecomposeTables", es3Settings))
            {
                _decomposeTableDatas = ES3.Load<List<DecomposeTableData>>("DecomposeTables", es3Settings);
            }

            if (ES3.KeyExists("Beds", es3Settings))
            {
                _bedData = ES3.Load<List<BedData>>("Beds", es3Settings);
            }

            // A frame passes after the type data is read and before anything is spawned.
            await UniTask.Yield();
            cancellationToken.ThrowIfCancellationRequested();
            // 加载建筑
            if (ES3.KeyExists("Holders", es3Settings))
            {
                // One holder is instantiated per saved ID from the build controller's holder
                // template. A repeated ID makes Dictionary.Add throw; the outer catch reports it,
                // and building restoration ends there.
                var loadedHolders = ES3.Load<List<int>>("Holders", es3Settings);
                for (var i = 0; i < loadedHolders.Count; i++)
                {
                    _tempBuildingHolder = Utility
                        .Instantiate(Global.code.Player.MyBuildController.BuildingHolder.transform, null)
                        .GetComponent<BuildingHolder>();
                    _tempBuildingHolder.HolderID = loadedHolders[i];
                    _tempBuildingHolders.Add(loadedHolders[i], _tempBuildingHolder);
                }
            }
            // Without a Buildings key, nothing is spawned, and socket, wire and holder
            // initialisation are skipped.
            if (ES3.KeyExists("Buildings", es3Settings))
            {
                _tempBuildPiece.Clear();
                BuildingsDic.Clear();
                var loadedDatas = ES3.Load<List<BuildingData>>("Buildings", es3Settings);
                var spawnedDatas = new List<BuildingData>();
                // GetMaxID sorts loadedDatas in place, so pieces spawn in ascending PieceID order:
                // saved ids 7, 3, 9 spawn as 3, 7, 9, with buildingIndex 9. SaveBuildings and
                // SaveBuildingAsync never write an empty Buildings list.
                buildingIndex = GetMaxID(loadedDatas);
                Debug.LogError("buildingIndex " + buildingIndex);
                for (var i = 0; i < loadedDatas.Count; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    BuildingPiece temp = null;
                    // The prefab id is looked up first in RM.code.AllBuildingDic and then in
                    // RM.code.ItemDictionary. A match is spawned through the network runner at the
                    // saved position and rotation, with the local player passed as the last
                    // argument.
                    if (RM.code.AllBuildingDic.TryGetValue(loadedDatas[i].PiecePrefabId, out var buildingPiece))
                    {
                        BrideBexLogger.Log(this, $"Got buildingPiece in RM.code.AllBuildingDic with key {loadedDatas[i].PiecePrefabId} Object: {buildingPiece.Object}");
                        if (buildingPiece.TryGetComponent(out BuildingPiece piece))
                        {
                            temp = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.Spawn(
                                buildingPiece.gameObject,
                                loadedDatas[i].WorldPos,
                                loadedDatas[i].WorldRotation,
                                Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.LocalPlayer
                            ).GetComponent<BuildingPiece>();
                        }
                    }
                    else if(RM.code.ItemDictionary.TryGetValue(loadedDatas[i].PiecePrefabId, out var item))
                    {
                        BrideBexLogger.Log(this, $"Got buildingPiece in RM.code.AllBuildingDic with key {loadedDatas[i].PiecePrefabId} Object: {item.ItemID}");
                        if (item.TryGetComponent(out BuildingPiece piece))
                        {
                            temp = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.Spawn(
                                item.gameObject,
                                loadedDatas[i].WorldPos,
                                loadedDatas[i].WorldRotation,
                                Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.LocalPlayer
                            ).GetComponent<BuildingPiece>();
                        }
                    }
                    else
                    {
                        BrideBexLogger.LogError(this, $"Got buildingPiece in RM.code.AllBuildingDic with key {loadedDatas[i].PiecePrefabId} Not Exist");
                    }
                    // Entries with no prefab or no BuildingPiece are skipped and kept out of
                    // spawnedDatas, which keeps spawnedDatas aligned with _tempBuildPiece.
                    if (!temp) continue;
                    temp.InitByBuilding = true;
                    temp.PieceID = loadedDatas[i].PieceID;
                    // The saved durability is cast to int, which truncates toward zero if it is
                    // fractional: 12.9 becomes 12.
                    temp.Durability = (int)loadedDatas[i].Durability;

                    var tempTra = temp.transform;
                    // Position and rotation are set on the transform and also stored on the piece
                    // as its save position and save rotation.
                    tempTra.position = temp.SavePosition = loadedDatas[i].WorldPos;
                    tempTra.rotation = temp.SaveRotation = loadedDatas[i].WorldRotation;

                    // A piece whose holder id was not in the Holders list gets a new holder with
                    // that id. The holder is added to the table, so later pieces with the same id
                    // join it.
                    if (_tempBuildingHolders.TryGetValue(loadedDatas[i].HolderID, out var holder))
                    {
                        temp.SetBuilding(holder);
                    }
                    else
                    {
                        BrideBexLogger.LogError(this, $"Got holder in _tempBuildingHolders with key {loadedDatas[i].HolderID} Not Exist");
                        _tempBuildingHolder = Utility
                            .Instantiate(Global.code.Player.MyBuildController.BuildingHolder.transform, null)
                            .GetComponent<BuildingHolder>();
                        _tempBuildingHolder.HolderID = loadedDatas[i].HolderID;
                        _tempBuildingHolders.Add(_tempBuildingHolder.HolderID, _tempBuildingHolder);
                        temp.SetBuilding(_tempBuildingHolder);
                        
                    }
                    _tempBuildPiece.Add(temp);
                    spawnedDatas.Add(loadedDatas[i]);
                    // A PieceID already used by an earlier piece is replaced by the next number
                    // above the saved maximum: with a maximum of 9, a second piece with id 3
                    // becomes 10, and the next repeated id becomes 11.
                    if (BuildingsDic.ContainsKey(temp.PieceID))
                    {
                        buildingIndex++;
                        temp.PieceID = buildingIndex;
                    }
                    BuildingsDic.Add(temp.PieceID, temp);
                    // This is an else-if chain, so only the first component type found, in this
                    // order, receives data. Each lookup is a linear Find for the first entry whose
                    // BuildingID equals the piece's current PieceID.
                    if (tempTra.TryGetComponent(out Campfire _campfire))
                    {
                        if (_campfireData.Count > 0 &&
                            _campfireData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _campfire.LoadCampfire(_campfireData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (tempTra.TryGetComponent(out WaterDistriller _waterDistriller))
                    {
                        if (_waterDistrillerData.Count > 0 &&
                            _waterDistrillerData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _waterDistriller.LoadWaterDistriller(_waterDistrillerData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (tempTra.TryGetComponent(out Gridiron _gridiron))
                    {
                        if (_gridironData.Count > 0 &&
                            _gridironData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _gridiron.LoadGridiron(_gridironData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (tempTra.TryGetComponent(out SimpleCampfire _simpleCampfire))
                    {
                        if (_simpleCampfireData.Count > 0 &&
                            _simpleCampfireData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _simpleCampfire.LoadSimpleCampfire(_simpleCampfireData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (tempTra.TryGetComponent(out Furnace _furnace))
                    {
                        if (_furnaceData.Count > 0 &&
                            _furnaceData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _furnace.LoadFurnace(_furnaceData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out BioFuelLab _lab))
                    {
                        if (_bioFuelLabData.Count > 0 &&
                            _bioFuelLabData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _lab.LoadBioFuelLab(_bioFuelLabData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out Buoy _buoy))
                    {
                        if (_buoyData.Count > 0 &&
                            _buoyData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _buoy.LoadBuoy(
                                _buoyData.Find(t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out Boat _boat))
                    {
                        if (_boatData.Count > 0 &&
                            _boatData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _boat.LoadBoat(
                                _boatData.Find(t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out MaterialStorage _materialStorage))
                    {
                        if (_materialStorageData.Count > 0 &&
                            _materialStorageData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _materialStorage.LoadMaterialStorage(_materialStorageData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out FishTrap _fishTrap))
                    {
                        if (_fishTrapData.Count > 0 &&
                            _fishTrapData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _fishTrap.LoadFishTrap(_fishTrapData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out Planter _planter))
                    {
                        if (_planterData.Count > 0 &&
                            _planterData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _planter.LoadPlanter(_planterData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out ChestStorage _storage))
                    {
                        if (_chestStorageData.Count > 0 &&
                            _chestStorageData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _storage.LoadChestStorage(_chestStorageData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out Workstation _workstation))
                    {
                        if (_workstationData.Count > 0 &&
                            _workstationData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _workstation.LoadWorkstation(_workstationData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out Sawmill _sawmill))
                    {
                        if (_sawmillData.Count > 0 &&
                            _sawmillData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _sawmill.LoadSawill(_sawmillData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out SteelFurnace _steelFurnace))
                    {
                        if (_steelFurnaceData.Count > 0 &&
                            _steelFurnaceData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _steelFurnace.LoadFurnace(_steelFurnaceData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out ElectricGenerator _electricGenerator))
                    {
                        if (_electricGeneratorData.Count > 0 &&
                            _electricGeneratorData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _electricGenerator.LoadElectricGenerator(_electricGeneratorData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out AirFillingStation _airFillingStation))
                    {
                        if (_airFillingStationDatas.Count > 0 &&
                            _airFillingStationDatas.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _airFillingStation.LoadAirFillingStationData(_airFillingStationDatas.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out BatteryCharger _batteryCharger))
                    {
                        if (_batteryChargerDatas.Count > 0 &&
                            _batteryChargerDatas.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _batteryCharger.LoadBatteryChargerData(_batteryChargerDatas.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out Door _door))
                    {
                        if (_doorDatas.Count > 0 &&
                            _doorDatas.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _door.LoadDoorData(_doorDatas.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out ElectricLamp _electricLamp))
                    {
                        if (_electricLamps.Count > 0 &&
                            _electricLamps.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _electricLamp.LoadElectricLampData(_electricLamps.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out HelicopterController _helicopterController))
                    {
                        if (_helicopterControllerDatas.Count > 0 &&
                            _helicopterControllerDatas.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _helicopterController.LoadHelicopterControllerData(_helicopterControllerDatas.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out HeavyWeaponController _heavyWeaponController))
                    {
                        if (_heavyWeaponControllerDatas.Count > 0 &&
                            _heavyWeaponControllerDatas.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _heavyWeaponController.LoadHeavyWeaponController(_heavyWeaponControllerDatas.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out Siren _siren))
                    {
                        if (_sirenDatas.Count > 0 &&
                            _sirenDatas.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _siren.LoadSiren(_sirenDatas.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out DecomposeTable _decomposeTable))
                    {
                        if (_decomposeTableDatas.Count > 0 &&
                            _decomposeTableDatas.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _decomposeTable.LoadDecomposeTable(_decomposeTableDatas.Find(
                                t => t.BuildingID == temp.PieceID));
                    }
                    else if (temp.TryGetComponent(out Bed _bed))
                    {
                        if (_bedData.Count > 0 &&
                            _bedData.Find(t => t.BuildingID == temp.PieceID) !=
                            null)
                            _bed.LoadBed(_bedData.Find(
                                t => t.BuildingID == temp.PieceID));
                    }

                    bildingsCount++;
                    // Below the limit, the loop continues in the same frame; at the limit, it
                    // yields and resets the counter.
                    if (bildingsCount < MaxBuildingsPerFrame) continue;
                    await UniTask.Yield();
                    bildingsCount = 0;
                }
                
                // This second pass runs after every piece exists, because sockets and wallpapers
                // refer to other pieces by PieceID.
                for (var tempBuildPieceCount = 0; tempBuildPieceCount < _tempBuildPiece.Count; tempBuildPieceCount++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The data for each spawned piece is taken by position in spawnedDatas, which
                    // holds only the saved entries that produced a piece in the first loop.
                    var tempData = spawnedDatas[tempBuildPieceCount];
                    foreach (var item in tempData.SocketOccupyInfos)
                    {
                        // A socket is found by the child name stored as the key; empty occupant
                        // lists and names with no matching child are skipped.
                        if (item.Value.Count > 0 && _tempBuildPiece[tempBuildPieceCount].transform.Find(item.Key))
                        {
                            _tempSocket = _tempBuildPiece[tempBuildPieceCount].transform.Find(item.Key)
                                .GetComponent<Socket>();
                            for (var j = 0; j < item.Value.Count; j++)
                            {
                                // GetPieceByID scans all spawned pieces, so this pass costs
                                // roughly the number of pieces times the number of stored
                                // references.
                                _tempPiece = GetPieceByID(_tempBuildPiece, item.Value[j]);
                                if (_tempPiece)
                                {
                                    _tempSocket.OccupySpaces(_tempPiece);
                                }
                            }
                        }
                    }
                    for (var j = 0; j < tempData.WallPapers.Count; j++)
                    {
                        _tempPiece = GetPieceByID(_tempBuildPiece, tempData.WallPapers[j]);
                        if (_tempPiece)
                        {
                            _tempBuildPiece[tempBuildPieceCount].WallPapers.Add(_tempPiece);
                        }
                    }

                    // Wires are loaded after this piece's socket links are in place.
                    if (_tempBuildPiece[tempBuildPieceCount].TryGetComponent(out ElectricGenerator electricGenerator))
                    {
                        electricGenerator.LoadWires();
                    }
                }

                // Holders are initialised last, once all their pieces are attached; holders
                // destroyed in the meantime are logged and skipped.
                foreach (var item in _tempBuildingHolders)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (!item.Value)
                    {
                        BrideBexLogger.LogError(this, $"_tempBuildingHolders {item.Key} is null");
                        continue;
                    }
                    item.Value.InItByLoad();
                }
            }
        }
        catch (System.OperationCanceledException)
        {
            BrideBexLogger.LogWarning(this, "LoadBuildingsAsync cancelled");
            return;
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }
        BrideBexLogger.LogSuccess(this, "End LoadBuildings".ColorYellow(), $"Count: {Global.code.PlayerBuildings.Count}");
    }
    /// <summary>
    /// Sorts the given list in place by PieceID and returns the last, largest id; the caller relies
    /// on that sorted order afterwards. An empty list makes the index -1 and throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private int GetMaxID(List<BuildingData> buildingDatas)
    {
        buildingDatas.Sort((BuildingData a, BuildingData b) => a.PieceID.CompareTo(b.PieceID));
        return buildingDatas[buildingDatas.Count - 1].PieceID;
    }
    /// <summary>
    /// Returns the first piece with the given id, or null when no piece has it.
    /// </summary>
    BuildingPiece GetPieceByID(List<BuildingPiece> group, int pieceId)
    {
        foreach (var item in group)
        {
            if (item.PieceID == pieceId)
            {
                return item;
            }
        }
        return null;
    }
    #endregion
    #endregion
    #endregion
    #region Save Load Utils

    #region Common

    /// <summary>
    /// Returns false both when the file is absent and when the check throws; in the second case a
    /// notification is shown first.
    /// </summary>
    public bool FileExists(string filePath, ES3Settings settings = null)
    {
        var result = false;
        try
        {
            result = ES3.FileExists(filePath, settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.FileExistsErrorHint, e.Message, e);
        }
        return result;
    }

    /// <summary>
    /// Same contract as FileExists, for folders; Start uses it for the root save folders.
    /// </summary>
    public bool DirectoryExists(string directoryPath, ES3Settings settings = null)
    {
        var result = false;
        try
        {
            result = ES3.DirectoryExists(directoryPath, settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.DirectoryExistsErrorHint, e.Message, e);
        }
        return result;
    }

    /// <summary>
    /// Returns the folder names that ES3 reports, or null after a notification when the call
    /// throws, so callers must handle null.
    /// </summary>
    public string[] GetDirectories(string directoryPath, ES3Settings settings = null)
    {
        try
        {
            return ES3.GetDirectories(directoryPath, settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.GetDirectoriesErrorHint, e.Message, e);
        }
        return null;
    }
    /// <summary>
    /// Errors are shown as a notification and are not rethrown.
    /// </summary>
    public void DeleteDirectory(string directoryPath, ES3Settings settings = null)
    {
        try
        {
            ES3.DeleteDirectory(directoryPath, settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.DeleteDirectoryErrorHint, e.Message, e);
        }
    }
        
    /// <summary>
    /// Checks a name for a world or character folder. It rejects null, empty and whitespace-only
    /// names, names containing characters the platform forbids in file names, and names containing
    /// saveFolderSeparator: "Alpha" passes, "Al~pha" fails.
    /// </summary>
    public bool IsFileNameValid(string filename)
    {
        if (string.IsNullOrEmpty(filename))
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(filename))
        {
            return false;
        }

        // Path.GetInvalidFileNameChars is called once for each character of the name.
        if (filename.Any(c => Path.GetInvalidFileNameChars().Contains(c)))
        {
            return false;
        }

        if (filename.Any(c => c == saveFolderSeparator))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Moves the current world's folder on disk to the new name while keeping the identifier:
    /// "Worlds/Alpha~1234/" becomes "Worlds/Beta~1234/" under persistentDataPath. Directory.Move
    /// needs absolute paths, hence the prefix. CurrentWorldName is updated in finally, so it
    /// changes even when the move throws.
    /// </summary>
    public void RenameCurrentWorld(string newWorldName)
    {
        var directorySeparatorChar = Path.DirectorySeparatorChar;
        var oldName = string.Format("{0}{1}{2}", Application.persistentDataPath, directorySeparatorChar,GetWorldFolderPath(CurrentWorldName, _currentWorldIdentifier));
        var directoryPath = string.Format("{0}{1}{2}", Application.persistentDataPath, directorySeparatorChar,GetWorldFolderPath(newWorldName, _currentWorldIdentifier));
        
        try
        {
            Directory.Move(oldName, directoryPath);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint + "_" + Application.version, e.Message, e);
        }
        finally
        {
            CurrentWorldName = newWorldName;
        }
    }
    #endregion
    #region World
    /// <summary>
    /// Starts caching the selected world's save file on the thread pool and returns at once. The
    /// catch only covers starting the task; an exception inside the worker goes to UniTask's
    /// unobserved-exception handling through Forget.
    /// </summary>
    public void CacheCurrentWorld()
    {
        var saveFilePath = GetWorldSaveFilePath();
        if (string.IsNullOrEmpty(saveFilePath))
        {
            BrideBexLogger.LogError(this, "saveFilePath is null");
            return;
        }
        if (!ES3.FileExists(saveFilePath))
        {
            BrideBexLogger.LogError(this, "No save file found at " + saveFilePath);
            return;
        }
        try
        {
            UniTask.RunOnThreadPool(() =>
            {
                ES3.CacheFile(saveFilePath);
            }).Forget();
        }
        catch (System.Exception e)
        {
            HandleException("Cache World Save File Error", e.Message, e);
        }
    }

    /// <summary>
    /// Same as CacheCurrentWorld, but for a named world; SelectWorld calls it.
    /// </summary>
    public void CacheWorldSave(string worldName, string worldIdentifier)
    {
        var saveFilePath = GetWorldSaveFilePath(worldName, worldIdentifier);
        if (string.IsNullOrEmpty(saveFilePath))
        {
            BrideBexLogger.LogError(this, "saveFilePath is null");
            return;
        }
        if (!ES3.FileExists(saveFilePath))
        {
            BrideBexLogger.LogError(this, "No save file found at " + saveFilePath);
            return;
        }
        try
        {
            UniTask.RunOnThreadPool(() =>
            {
                ES3.CacheFile(saveFilePath);
            }).Forget();
        }
        catch (System.Exception e)
        {
            HandleException("Cache World Save File Error", e.Message, e);
        }
    }
    #endregion
    #region Setting
    /// <summary>
    /// Keys in Setting.json for the settings profile and the key bindings.
    /// </summary>
    private const string SaveKeySettingProfile = "SettingProfile";
    private const string SaveKeyKeyActions = "KeyActions";

    /// <summary>
    /// Writes the version, the current settings profile and InputManager's key actions to
    /// Setting.json, in that order. One try covers all three, so a failure stops the remaining
    /// writes.
    /// </summary>
    public void SaveSettings()
    {
        BrideBexLogger.Log(this, "SaveSetting");
        try
        {
            SaveApplicationVersion(new ES3Settings(SettingSaveFilePath));
            ES3.Save(SaveKeySettingProfile, Mainframe.code.SettingManager.CurrentSettingProfile, SettingSaveFilePath);
            ES3.Save(SaveKeyKeyActions, InputManager.Instance.keyActions, SettingSaveFilePath);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
        }
    }

    /// <summary>
    /// Applies the settings file to the current profile and key bindings. The local success is set
    /// by a missing key or a caught exception, and the method returns !success. The result is
    /// therefore true only when both keys exist and load without error. A missing file returns
    /// false before anything is applied.
    /// </summary>
    public bool TryLoadSetting()
    {
        BrideBexLogger.Log(this, "TryLoadSetting");
        var success = false;
        try
        {
            if (!ES3.FileExists(SettingSaveFilePath))
            {
                BrideBexLogger.LogWarning(this, "No setting file found at " + SettingSaveFilePath);
                return false;
            }
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.FileExistsErrorHint, e.Message, e);
            return false;
        }

        try
        {
            if (!ES3.KeyExists(SaveKeySettingProfile, SettingSaveFilePath))
            {
                BrideBexLogger.LogWarning(this, "No setting key found at " + SettingSaveFilePath);
                success = true;
            }
            else
                ES3.LoadInto(SaveKeySettingProfile, SettingSaveFilePath, Mainframe.code.SettingManager.CurrentSettingProfile);
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " +LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            success = true;
        }

        try
        {
            if (ES3.KeyExists(SaveKeyKeyActions, SettingSaveFilePath))
            {
                var keyActions = ES3.Load<KeyAction[]>(SaveKeyKeyActions, SettingSaveFilePath);
                foreach (var keyAction in keyActions)
                {
                    // Saved bindings are matched to live ones by keyName, and only keyCode is
                    // copied. Saved names with no live match are logged and skipped, and live
                    // actions absent from the file keep their current key.
                    var targetKeyAction = InputManager.Instance.keyActions.FirstOrDefault(x => x.keyName == keyAction.keyName);
                    if (targetKeyAction == null)
                    {
                        BrideBexLogger.LogError(this, "No key action found with name " + keyAction.keyName);
                        continue;
                    }
                    targetKeyAction.keyCode = keyAction.keyCode;
                }
            }
            else
            {
                BrideBexLogger.LogWarning(this, "No key KeyActions in " + SettingSaveFilePath);
                success = true;
            }
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " +LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            success = true;
        }

        return !success;
    }
    #endregion
    #endregion
    #region Quest
    private const string SaveKeyQuests = "Quests";
    List<QuestInfo> _questInfos = new List<QuestInfo>();
    /// <summary>
    /// Records each quest's ID, status and objective statuses in order. It is synchronous and runs
    /// on the calling thread in both world-save paths.
    /// </summary>
    void SaveQuests( ES3Settings es3Settings)
    {
        _questInfos = Mainframe.code.QuestManager.AllQuests.Select(quest => new QuestInfo
        {
            ID = quest.ID, Status = quest.status, ObjectiveStatuses = quest.questObjectives.Select(x => x.Status).ToList()
        }).ToList();
        try
        {
            ES3.Save(SaveKeyQuests, _questInfos, es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException(LocalizedHints.SaveErrorHint+ "_" + Application.version, e.Message, e);
        }
    }

    /// <summary>
    /// Reads the quest records with an empty default list, clears all live quests and re-adds one
    /// per record through AddLoadedQuest. A failed read returns before the clear.
    /// </summary>
    void LoadQuests(ES3Settings es3Settings)
    {
        try
        {
            _questInfos = ES3.Load(SaveKeyQuests, new List<QuestInfo>(), es3Settings);
        }
        catch (System.Exception e)
        {
            HandleException("(" + ThisWorldLoadApplicationVersion+ ") " + LocalizedHints.LoadErrorHint+ "_" + Application.version, e.Message, e);
            return;
        }

        // The saved quests replace any still held from a world played before.
        Mainframe.code.QuestManager.AllQuests.Clear();
        foreach (var questInfo in _questInfos)
        {
            Mainframe.code.QuestManager.AddLoadedQuest(questInfo);
        }
    }
    #endregion
    #region Test Method
    /// <summary>
    /// Both test methods only write a log line.
    /// </summary>
    public void TestSave()
    {
        BrideBexLogger.Log(this, "TestSave");
    }

    public void TestLoad()
    {
        BrideBexLogger.Log(this, "TestLoad");
    }
    #endregion
    #region  New System
    /// <summary>
    /// This is async void, so callers cannot await it, and exceptions escape to the synchronisation
    /// context.
    /// </summary>
    public async void LoadGame(bool useAutoSave = false)
    {
        // The world loads completely first; the player then loads for the world identifier that
        // WorldManager reports.
        await LoadWorldAsync(useAutoSave);
        LoadLocalPlayer(useAutoSave);
    }

    /// <summary>
    /// Applies the player data only when TryLoadPlayerData succeeds; otherwise the player stays as
    /// it is.
    /// </summary>
    private void LoadLocalPlayer(bool useAutoSave = false)
    {
        if (TryLoadPlayerData(out var playerSaveData, useAutoSave))
            Global.code.PlayerSaveDataManager.ApplyPlayerSaveData(playerSaveData);
    }

    /// <summary>
    /// Loads the world only when this peer is the server in a game session; on other peers it
    /// completes without doing anything. The two log lines bracket the load with real-time
    /// timestamps.
    /// </summary>
    public async UniTask GlobalDataSpawned()
    {
        if(Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            BrideBexLogger.Log(this, $"{Time.realtimeSinceStartup:0.000} Load World");
            await LoadWorldAsync();
            BrideBexLogger.Log(this, $"{Time.realtimeSinceStartup:0.000} Load World");
        }
    }
    #endregion
    #endregion
}
