/*
 * Plain holder of world-wide progress fields with no behavior: sleep permission and time, research
 * level, learned blueprint and unlocked research IDs, IDs of destroyed objects, tutorial step, and
 * lists of items, bags and collectables lying in the world.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class SaveGlobalData : MonoBehaviour
{
    [Header("睡觉相关")]
    public bool CanSleep;
    public int SleepHour;
    public int SleepMinute;


    public int ResearchLevel = 0;
    public List<int> M_LearnedBlueprints = new List<int>();

    public List<long> DestroyObjects = new List<long>();
    public int TutorialIndex = 0;
    public List<int> M_UnlockedResearchItems = new List<int>();

       

    public List<DiscardedItem> AllDiscardedItems = new List<DiscardedItem>();//掉在地上的物品
    public List<DroppedBagData> AllDroppedBags = new List<DroppedBagData>();//玩家死亡后掉落的背包

    public List<CollectableData> AllCollectables = new List<CollectableData>();//掉落在地上的 可拾取物
}
