/*
 * Holds one set of world settings as a ScriptableObject asset and moves it between forms: another
 * profile, a Fusion network struct and a comma-separated string. ApplyProfile copies values into
 * this instance from either of the first two, and the network struct's constructor copies them
 * out. GetStringRepresentation and GetCopyFromStringRepresentation are inverses over twelve values
 * in a fixed order, so both must change together. Neither the network struct nor the string
 * carries worldDescription, though HaveSameValue compares it.
 */
using UnityEngine;
using Fusion;
using System.Text;

/// <summary>
/// Adds a Create menu entry under ScriptableObject/World, and new assets get this default file
/// name.
/// </summary>
[CreateAssetMenu(fileName = "WorldSettingProfile", menuName = "ScriptableObject/World/WorldSettingProfile")]
public sealed class WorldSettingProfile : ScriptableObject
{
    [Header("Misc")]
    public string worldDescription;
    
    [Header("Difficulty")]
    public EnemyDifficulty enemyDifficulty;
    public EnemyGarrisonDifficulty enemyGarrisonDifficulty;
    public EnemyRaidDifficulty enemyRaidDifficulty;
    public SurvivalDifficulty survivalDifficulty;
    
    [Header("Gameplay")]
    public bool isFriendlyFireEnabled;
    public bool isResearchShared;
    public bool isMapShared;
    public bool isFlagShared;
    public bool isSpawnPointShared;
    public bool isUsingRandomSpawnPoints;

    /// <summary>
    /// Range limits only the Inspector slider; ApplyProfile and the string parser copy values
    /// without clamping, so 5 or 90 can still arrive.
    /// </summary>
    [Range(10, 60)]
    public int respawnTime = 10;

    [Range(1, 30)]
    public int lootRespawnIntervalInDays = 10;
    
    /// <summary>
    /// Copies all thirteen fields, the description included. A null argument throws on the first
    /// read, before anything is changed.
    /// </summary>
    public void ApplyProfile(WorldSettingProfile worldSettingProfile)
    {
        worldDescription = worldSettingProfile.worldDescription;

        enemyDifficulty = worldSettingProfile.enemyDifficulty;
        enemyGarrisonDifficulty = worldSettingProfile.enemyGarrisonDifficulty;
        enemyRaidDifficulty = worldSettingProfile.enemyRaidDifficulty;
        survivalDifficulty = worldSettingProfile.survivalDifficulty;
        
        isFriendlyFireEnabled = worldSettingProfile.isFriendlyFireEnabled;
        isResearchShared = worldSettingProfile.isResearchShared;
        isMapShared = worldSettingProfile.isMapShared;
        isFlagShared = worldSettingProfile.isFlagShared;
        isSpawnPointShared = worldSettingProfile.isSpawnPointShared;
        isUsingRandomSpawnPoints = worldSettingProfile.isUsingRandomSpawnPoints;
        respawnTime = worldSettingProfile.respawnTime;
        lootRespawnIntervalInDays = worldSettingProfile.lootRespawnIntervalInDays;
    }

    /// <summary>
    /// Copies twelve values; worldDescription is not in the struct and keeps its previous text.
    /// </summary>
    public void ApplyProfile(WorldSettingProfileNetworkStruct worldSettingProfileNetworkStruct)
    {
        enemyDifficulty = worldSettingProfileNetworkStruct.EnemyDifficulty;
        enemyGarrisonDifficulty = worldSettingProfileNetworkStruct.EnemyGarrisonDifficulty;
        enemyRaidDifficulty = worldSettingProfileNetworkStruct.EnemyRaidDifficulty;
        survivalDifficulty = worldSettingProfileNetworkStruct.SurvivalDifficulty;
        
        isFriendlyFireEnabled = worldSettingProfileNetworkStruct.IsFriendlyFireEnabled;
        isResearchShared = worldSettingProfileNetworkStruct.IsResearchShared;
        isMapShared = worldSettingProfileNetworkStruct.IsMapShared;
        isFlagShared = worldSettingProfileNetworkStruct.IsFlagShared;
        isSpawnPointShared = worldSettingProfileNetworkStruct.IsSpawnPointShared;
        isUsingRandomSpawnPoints = worldSettingProfileNetworkStruct.IsUsingRandomSpawnPoints;
        respawnTime = worldSettingProfileNetworkStruct.RespawnTime;
        lootRespawnIntervalInDays = worldSettingProfileNetworkStruct.LootRespawnIntervalInDays;
    }

    /// <summary>
    /// Field-by-field equality that includes the description, compared ordinally, unlike the string
    /// and network forms; a null other throws.
    /// </summary>
    public bool HaveSameValue(WorldSettingProfile other)
    {
        return worldDescription == other.worldDescription
            && enemyGarrisonDifficulty == other.enemyGarrisonDifficulty
            && enemyDifficulty == other.enemyDifficulty
            && enemyRaidDifficulty == other.enemyRaidDifficulty
            && survivalDifficulty == other.survivalDifficulty
            && isFriendlyFireEnabled == other.isFriendlyFireEnabled
            && isResearchShared == other.isResearchShared
            && isMapShared == other.isMapShared
            && isFlagShared == other.isFlagShared
            && isSpawnPointShared == other.isSpawnPointShared
            && isUsingRandomSpawnPoints == other.isUsingRandomSpawnPoints
            && respawnTime == other.respawnTime
            && lootRespawnIntervalInDays == other.lootRespawnIntervalInDays;
    }

    /// <summary>
    /// Writes enums as their integer values and flags as 1 or 0, in this order: enemy, garrison,
    /// raid, survival, the six flags, respawnTime, then the loot interval. Example: enums 1, 0, 2,
    /// 1, friendly fire on, every other flag off, respawn 10 and loot 10 give
    /// "1,0,2,1,1,0,0,0,0,0,10,10".
    /// </summary>
    public string GetStringRepresentation()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append((int) enemyDifficulty);
        sb.Append(",");
        sb.Append((int) enemyGarrisonDifficulty);
        sb.Append(",");
        sb.Append((int) enemyRaidDifficulty);
        sb.Append(",");
        sb.Append((int) survivalDifficulty);
        sb.Append(",");
        sb.Append(isFriendlyFireEnabled ? 1 : 0);
        sb.Append(",");
        sb.Append(isResearchShared ? 1 : 0);
        sb.Append(",");
        sb.Append(isMapShared ? 1 : 0);
        sb.Append(",");
        sb.Append(isFlagShared ? 1 : 0);
        sb.Append(",");
        sb.Append(isSpawnPointShared ? 1 : 0);
        sb.Append(",");
        sb.Append(isUsingRandomSpawnPoints ? 1 : 0);
        sb.Append(",");
        sb.Append(respawnTime);
        sb.Append(",");
        sb.Append(lootRespawnIntervalInDays);
        
        return sb.ToString();
    }

    /// <summary>
    /// Builds a new in-memory instance rather than filling an existing one; worldDescription stays
    /// at its default.
    /// </summary>
    public static WorldSettingProfile GetCopyFromStringRepresentation(string stringRepresentation)
    {
        var result = CreateInstance<WorldSettingProfile>();
        // A null string throws here. Fewer than twelve parts throws IndexOutOfRangeException, a
        // non-number throws FormatException, and extra parts are ignored.
        var packedValues = stringRepresentation.Split(',');
        // The casts do not check enum ranges, so an undefined number is stored as is.
        result.enemyDifficulty           = (EnemyDifficulty) int.Parse(packedValues[0]);
        result.enemyGarrisonDifficulty   = (EnemyGarrisonDifficulty) int.Parse(packedValues[1]);
        result.enemyRaidDifficulty       = (EnemyRaidDifficulty) int.Parse(packedValues[2]);
        result.survivalDifficulty        = (SurvivalDifficulty) int.Parse(packedValues[3]);
        // Only exactly 1 reads as true; "0", "2" or "-1" all give false.
        result.isFriendlyFireEnabled     = int.Parse(packedValues[4]) == 1;
        result.isResearchShared          = int.Parse(packedValues[5]) == 1;
        result.isMapShared               = int.Parse(packedValues[6]) == 1;
        result.isFlagShared              = int.Parse(packedValues[7]) == 1;
        result.isSpawnPointShared        = int.Parse(packedValues[8]) == 1;
        result.isUsingRandomSpawnPoints  = int.Parse(packedValues[9]) == 1;
        result.respawnTime               = int.Parse(packedValues[10]);
        result.lootRespawnIntervalInDays = int.Parse(packedValues[11]);
        
        return result;
    }
}

/// <summary>
/// Carries twelve of the profile's values over Fusion and leaves out worldDescription.
/// </summary>
public struct WorldSettingProfileNetworkStruct : INetworkStruct
{
    public EnemyDifficulty EnemyDifficulty { get; set; }
    
    public EnemyGarrisonDifficulty EnemyGarrisonDifficulty { get; set; }
    
    public EnemyRaidDifficulty EnemyRaidDifficulty { get; set; }
    
    public SurvivalDifficulty SurvivalDifficulty { get; set; }

    [Networked]
    public bool IsFriendlyFireEnabled { get; set; }

    [Networked]
    public bool IsResearchShared { get; set; }

    [Networked]
    public bool IsMapShared { get; set; }

    [Networked]
    public bool IsFlagShared { get; set; }

    [Networked]
    public bool IsSpawnPointShared { get; set; }

    [Networked]
    public bool IsUsingRandomSpawnPoints { get; set; }

    /// <summary>
    /// Plain ints; the profile's Range limits are not enforced here either.
    /// </summary>
    public int RespawnTime { get; set; }
    
    public int LootRespawnIntervalInDays { get; set; }

    /// <summary>
    /// Chaining to this() zero-initializes every backing field first, which a struct constructor
    /// needs before it may call property setters.
    /// </summary>
    public WorldSettingProfileNetworkStruct(WorldSettingProfile worldSettingProfile) : this()
    {
        EnemyDifficulty = worldSettingProfile.enemyDifficulty;
        EnemyGarrisonDifficulty = worldSettingProfile.enemyGarrisonDifficulty;
        EnemyRaidDifficulty = worldSettingProfile.enemyRaidDifficulty;
        SurvivalDifficulty = worldSettingProfile.survivalDifficulty;
        
        IsFriendlyFireEnabled = worldSettingProfile.isFriendlyFireEnabled;
        IsResearchShared = worldSettingProfile.isResearchShared;
        IsMapShared = worldSettingProfile.isMapShared;
        IsFlagShared = worldSettingProfile.isFlagShared;
        IsSpawnPointShared = worldSettingProfile.isSpawnPointShared;
        IsUsingRandomSpawnPoints = worldSettingProfile.isUsingRandomSpawnPoints;
        RespawnTime = worldSettingProfile.respawnTime;
        LootRespawnIntervalInDays = worldSettingProfile.lootRespawnIntervalInDays;
    }
    
}
