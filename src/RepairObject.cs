/*
 * Networked repair point that swaps a broken model for a good one once the player holds every item
 * in NeedItems. Repaire checks and consumes the items on the calling client, then asks the state
 * authority by RPC to set IsFixed; the change callback swaps models, plays FixedClip and, on the
 * authority, marks the quest condition met.
 */
using Fusion;
using System.Collections.Generic;
using UnityEngine;

public class RepairObject : NetworkBehaviour
{
    public Interaction M_Interaction;
    public GameObject GoodModel;
    public GameObject BrokenModel;
    public AudioClip FixedClip;

    public List<Item> NeedItems = new List<Item>();
    
    // 对接 任务系统
    [Networked(OnChanged = nameof(OnIsFixedChanged))] public bool IsFixed { get; set; }
    QuestProgressCondition Condition;



    public override void Spawned()
    {
        GoodModel.SetActive(IsFixed);
        BrokenModel.SetActive(!IsFixed);

        Condition = GetComponent<QuestProgressCondition>();

        // Only the state authority writes the networked flag; other peers receive its value.
        if (Object.HasStateAuthority)
        {
            IsFixed = false;
        }

    }



    public void Repaire()
    {
        if (CanRepaire())
        {
            for (int i = 0; i < NeedItems.Count; i++)
            {
                // One unit of each listed item is taken, whatever count the Item entry holds.
                Global.code.Player.ConsumeItem(NeedItems[i].ItemID, 1); // 扣除物品
            }
            RPC_ChangeState(true);
            
        }
    }


    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public void RPC_ChangeState(bool Value )
    {
        IsFixed = Value;
    }


    /// <summary>
    /// Preserve keeps this method from being stripped, as it is referenced only by name in the
    /// attribute.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    static void OnIsFixedChanged(Changed<RepairObject> changed)
    {
        changed.Behaviour.M_Interaction.RefreshDisplay();

        // A change back to false only refreshes the interaction display; the models stay as they
        // are.
        if (changed.Behaviour.IsFixed)
        {
            changed.Behaviour.GoodModel.SetActive(true);
            changed.Behaviour.BrokenModel.SetActive(false);
            PlayAudioAtPos.PlayClipAt(changed.Behaviour.FixedClip, changed.Behaviour.transform.position, 1, Random.Range(0.8f, 1.2f), 5, 20, 2);


            if (changed.Behaviour.Object.HasStateAuthority && changed.Behaviour.Condition)
            {
                changed.Behaviour.Condition.IsOK = true;
            }
        }

    }

    
    public bool CanRepaire()
    {
        for (int i = 0; i < NeedItems.Count; i++)
        {
            Item _item = Global.code.Player.GetItemByID(NeedItems[i].ItemID);
            // Only presence is checked: any stack with that item ID passes.
            if (!_item) // 任意物品不满足，则不可修理
            {
                return false;
            }
        }
        return true;
    }
    
    
}
