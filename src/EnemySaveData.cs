using UnityEngine;

/// <summary>
/// Persists the raid timers of GameLogics; the cooldowns count CS ticks, one per second.
/// </summary>
[System.Serializable]
public sealed class EnemySaveData
{
    public int nextSiegeDay;                    // Day of the next invasion.
    public int revengeCD;                       // Time to next revenge attack.
    public int roamingAttackCD;                 // Time to next roaming attack.
}
