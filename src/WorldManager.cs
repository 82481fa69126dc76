/*
 * Asset that owns the live world settings and the identity of the loaded world. The read-only
 * properties forward to the current profile on every access, so they always show whatever was last
 * copied into it. When a world scene loads, clients ask the server for its settings, and the world
 * identifier comes from the save manager in single player or from the session name in multiplayer.
 * Logging out restores the defaults and clears the identifier. The Get...LocalizedString methods
 * turn setting values into display text.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Localization;

public sealed class WorldManager : SingletonScriptableObject
{
    /// <summary>
    /// Source of default values; its fields are only read and copied into the current profile.
    /// </summary>
    [SerializeField]
    private WorldSettingProfile defaultWorldSettingProfile;
    /// <summary>
    /// Live profile; ApplyDefaultSettings overwrites its fields in place instead of replacing the
    /// reference, so anything holding the same object sees the new values.
    /// </summary>
    [SerializeField]
    private WorldSettingProfile currentWorldSettingProfile;
    
    // MARK: Difficulty Level Localization
    [Header("Difficulty Level Localization")]
    [SerializeField]
    private LocalizedString localizedStringEasy;
    [SerializeField]
    private LocalizedString localizedStringNormal;
    [SerializeField]
    private LocalizedString localizedStringHard;
    [SerializeField]
    private LocalizedString localizedStringInsane;
    [SerializeField]
    private LocalizedString localizedStringNone;
    [SerializeField]
    private LocalizedString localizedStringLow;
    [SerializeField]
    private LocalizedString localizedStringMid;
    [SerializeField]
    private LocalizedString localizedStringHigh;
    [SerializeField]
    private LocalizedString localizedStringVeryHigh;
    [SerializeField]
    private LocalizedString localizedStringTrue;
    [SerializeField]
    private LocalizedString localizedStringFalse;

    /// <summary>
    /// Nothing below is cached: each forwarding property reads this profile again, so a null
    /// current profile makes every one of them throw.
    /// </summary>
    public WorldSettingProfile CurrentWorldSettingProfile => currentWorldSettingProfile;
    /// <summary>
    /// Null until first assigned, empty after Reset, and set only by OnWorldSceneLoaded, which
    /// leaves it unchanged when it returns early or cannot parse a session name.
    /// </summary>
    public string WorldIdentifier { get; private set; }

    public void ApplyDefaultSettings()
    {
        // Copies every field of the default profile, the description included, into the current
        // one; a null reference in either field throws.
        CurrentWorldSettingProfile.ApplyProfile(defaultWorldSettingProfile);
    }

    #region IWorldDescription

    public string WorldDescription => CurrentWorldSettingProfile.worldDescription;

    #endregion
    
    #region IEnemyDifficultyLevel

    public EnemyDifficulty EnemyDifficulty => CurrentWorldSettingProfile.enemyDifficulty;

    #endregion
    
    #region IEnemyGarrisonDifficultyLevel

    public EnemyGarrisonDifficulty EnemyGarrisonDifficulty => CurrentWorldSettingProfile.enemyGarrisonDifficulty;

    #endregion

    #region IEnemyRaidDifficultyLevel

    public EnemyRaidDifficulty EnemyRaidDifficulty => CurrentWorldSettingProfile.enemyRaidDifficulty;

    #endregion

    #region ISurvivalDifficultyLevel

    public SurvivalDifficulty SurvivalDifficulty => CurrentWorldSettingProfile.survivalDifficulty;

    #endregion
    
    #region IGameplaySetting

    public bool IsFriendlyFireEnabled => CurrentWorldSettingProfile.isFriendlyFireEnabled;
    public bool IsResearchShared => CurrentWorldSettingProfile.isResearchShared;
    public bool IsMapShared => CurrentWorldSettingProfile.isMapShared;
    public bool IsFlagShared => CurrentWorldSettingProfile.isFlagShared;
    public bool IsSpawnPointShared => CurrentWorldSettingProfile.isSpawnPointShared;
    public bool IsUsingRandomSpawnPoints => CurrentWorldSettingProfile.isUsingRandomSpawnPoints;
    public int RespawnTime => CurrentWorldSettingProfile.respawnTime;
    public int LootRespawnIntervalInDays => CurrentWorldSettingProfile.lootRespawnIntervalInDays;
    #endregion

    public void OnWorldSceneLoaded()
    {
        var globalData = Mainframe.code.M_GlobalData;

        // ensure global data is valid
        if (!GlobalDataHelper.IsGlobalDataValid())
        {
            return;
        }

        // The request goes out before the runner check below, so a client sends it even when no
        // runner exists; a client without a local player reference skips it.
        if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession == false)
        {
            // for client, request world setting from server
            if (Mainframe.code.GlobalNetworkingHelper.LocalPlayerRef != null)
            {
                globalData.RPC_RequestWorldSettingFromClient(Mainframe.code.GlobalNetworkingHelper.LocalPlayerRef.Value);
            }
        }

        if (!Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner)
        {
            return;
        }

        var runner = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner;
        
        if (Mainframe.code.GlobalNetworkingHelper.IsInSinglePlayerGameSession)
        {
            // Single player needs no session name, because the identifier comes from the current
            // save.
            WorldIdentifier = Mainframe.code.SaveManager.CurrentWorldIdentifier;
            return;
        }
        
        // here is in multiplayer game session, the world identifier is taken from the session name
        string fullSessionName = runner.SessionInfo.Name;
        // Example: the session name "abc~xyz" yields "abc"; any name without exactly one tilde
        // leaves WorldIdentifier as it was and logs an error.
        if (TryGetWorldIdentifierFromSessionName(fullSessionName, out var worldIdentifier))
        {
            WorldIdentifier = worldIdentifier;
            return;
        }

        BrideBexLogger.LogError(this, "Failed to get world identifier from session name: " + fullSessionName);
    }

    /// <summary>
    /// Accepts only names with exactly one '~' and returns the part before it. "~xyz" splits into
    /// an empty string and "xyz", so it succeeds with an empty identifier, while "a~b~c" gives
    /// three parts and fails. On failure the out value is empty, not null.
    /// </summary>
    private bool TryGetWorldIdentifierFromSessionName(string sessionName, out string worldIdentifier)
    {
        worldIdentifier = string.Empty;

        if (string.IsNullOrEmpty(sessionName))
        {
            return false;
        }

        // doesn't contain separator
        if (!sessionName.Contains("~"))
        {
            return false;
        }

        var splitResult = sessionName.Split('~');
        if (splitResult.Length != 2)
        {
            return false;
        }

        worldIdentifier = splitResult[0];
        return true;
    }

    public void OnLogoutFromSceneWorld()
    {
        Reset();
    }

    /// <summary>
    /// Applies the defaults before clearing the identifier. Unity also calls a method with this
    /// name in the editor when the asset is reset from the Inspector, which runs the same steps.
    /// </summary>
    private void Reset()
    {
        ApplyDefaultSettings();
        WorldIdentifier = string.Empty;
    }

    public string GetEnemyDifficultyLevelLocalizedString(EnemyDifficulty enemyDifficulty)
    {
        // Easy through Insane each map to their own string; any other value, including an
        // undefined cast, falls back to the None string. Each call fetches the text for the active
        // locale.
        var difficultyLevelString = enemyDifficulty switch
        {
            EnemyDifficulty.Easy => localizedStringEasy.GetLocalizedString(),
            EnemyDifficulty.Normal => localizedStringNormal.GetLocalizedString(),
            EnemyDifficulty.Hard => localizedStringHard.GetLocalizedString(),
            EnemyDifficulty.Insane => localizedStringInsane.GetLocalizedString(),
            _ => localizedStringNone.GetLocalizedString()
        };
        
        return difficultyLevelString;
    }
    
    public string GetEnemyGarrisonDifficultyLevelLocalizedString(EnemyGarrisonDifficulty enemyGarrisonDifficulty)
    {
        // Both None and any unlisted value give the None string.
        var difficultyLevelString = enemyGarrisonDifficulty switch
        {
            EnemyGarrisonDifficulty.None => localizedStringNone.GetLocalizedString(),
            EnemyGarrisonDifficulty.Low => localizedStringLow.GetLocalizedString(),
            EnemyGarrisonDifficulty.Mid => localizedStringMid.GetLocalizedString(),
            EnemyGarrisonDifficulty.High => localizedStringHigh.GetLocalizedString(),
            _ => localizedStringNone.GetLocalizedString()
        };
        
        return difficultyLevelString;
    }

    public string GetEnemyRaidDifficultyLevelLocalizedString(EnemyRaidDifficulty enemyRaidDifficulty)
    {
        // Only raid difficulty reaches VeryHigh; unlisted values give None.
        var difficultyLevelString = enemyRaidDifficulty switch
        {
            EnemyRaidDifficulty.None => localizedStringNone.GetLocalizedString(),
            EnemyRaidDifficulty.Low => localizedStringLow.GetLocalizedString(),
            EnemyRaidDifficulty.Mid => localizedStringMid.GetLocalizedString(),
            EnemyRaidDifficulty.High => localizedStringHigh.GetLocalizedString(),
            EnemyRaidDifficulty.VeryHigh => localizedStringVeryHigh.GetLocalizedString(),
            _ => localizedStringNone.GetLocalizedString()
        };
        
        return difficultyLevelString;
    }

    public string GetSurvivalDifficultyLevelLocalizedString(SurvivalDifficulty survivalDifficulty)
    {
        // Reuses the Easy, Normal and Hard strings of enemy difficulty but has no Insane case;
        // unlisted values give None.
        var difficultyLevelString = survivalDifficulty switch
        {
            SurvivalDifficulty.Easy => localizedStringEasy.GetLocalizedString(),
            SurvivalDifficulty.Normal => localizedStringNormal.GetLocalizedString(),
            SurvivalDifficulty.Hard => localizedStringHard.GetLocalizedString(),
            _ => localizedStringNone.GetLocalizedString()
        };
        
        return difficultyLevelString;
    }
    
    public string GetToggleLocalizedString(bool toggle)
    {
        if (!toggle)
        {
            return localizedStringFalse.GetLocalizedString();
        }

        return localizedStringTrue.GetLocalizedString();
    }
    
    /// <summary>
    /// Unlike Reset, this leaves WorldIdentifier untouched.
    /// </summary>
    public void SetupForSinglePlayerTesting()
    {
        ApplyDefaultSettings();
    }
}
