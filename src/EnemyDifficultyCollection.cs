/// <summary>
/// Both enums start at None = 0; raid adds VeryHigh as 4.
/// </summary>
public enum EnemyGarrisonDifficulty
{
    None,
    Low,
    Mid,
    High
}
public enum EnemyRaidDifficulty
{
    None,
    Low,
    Mid,
    High,
    VeryHigh,
}
