/*
 * Keeps a networked count of one material in a building, which players fill from their inventory
 * and take back from. Each request goes from the local player to the state authority. The
 * authority clamps the count and answers with an RPC delivered only to the requesting player, who
 * then changes their own inventory. Changes to the count show matching visual objects. On
 * destruction the count becomes item stacks in the attached Storage, and a small data object
 * carries the count for saving.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine.Scripting;
using UnityEngine;
using System;

[Serializable]
public class MaterialStorageData
{
    public int BuildingID;
    public int MaterialCount;

    /// <summary>
    /// Copies the building ID and the count as it is at call time; later changes are not tracked.
    /// </summary>
    public void SetMaterialStorageData(int _BuildingID, MaterialStorage materialStorage)
    {
        BuildingID = _BuildingID;
        MaterialCount = materialStorage.MaterialCount;
    }
}

public class MaterialStorage : NetworkBehaviour
{
    public Item StorageMaterial;

    public int MaxCount;

    public AudioClip SndPlacement;

    [SerializeField] private Interaction interaction;

    public bool CanAddMaterial;
    
    private bool CanTakeMaterial;
    
    [Networked(OnChanged = nameof(OnMaterialCountChanged))]
    public int MaterialCount { get; set; }

    private Storage m_Storage;

    private int availableAmount;

    private DoorIndicator _indicator => interaction.InteractionIndicator as DoorIndicator;
    
    public List<GameObject> Materials = new List<GameObject>();

    private void Awake()
    {
        for(int i = 0; i < Materials.Count; i++)
        {
            Materials[i].SetActive(false);
        }

        m_Storage = GetComponent<Storage>();
    }

    public override void Spawned()
    {
        if (HasStateAuthority) 
            MaterialCount = 0;

        CanAddMaterial = true;
    }
    
    public void AddMaterial()
    {
        if (!CanAddMaterial)
            return;
        
        int haveCount = Global.code.Player.GetItemAmountByID(StorageMaterial.ItemID);
        if (haveCount == 0)
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() + StorageMaterial.DisplayName, Color.red);
            return;
        }

        // Stays locked until RPC_ConsumeItem answers, so a second click cannot send another
        // request in the meantime.
        CanAddMaterial = false;
        // At most five items are offered per request: holding 12 sends 5, holding 3 sends 3.
        if(haveCount >= 5) haveCount = 5;
        RPC_AddMaterial(Runner.LocalPlayer, haveCount);
    }
    
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_AddMaterial(PlayerRef playerRef, int count)
    {
        bool pass = false;
        int passCount = 0;
        // Clamps to the free room: with MaterialCount 18, MaxCount 20 and count 5, passCount is 2
        // and the count becomes 20.
        if (count > 0 && MaterialCount < MaxCount)
        {
            if (MaterialCount + count <= MaxCount)
            {
                MaterialCount += count;
                passCount = count;
            }
            else
            {
                passCount = MaxCount - MaterialCount;
                MaterialCount = MaxCount;
            }
            pass = true;
        }

        // Sent even when nothing was added, so the requester's lock is always released.
        RPC_ConsumeItem(playerRef, pass, StorageMaterial.ItemID, passCount);
    }
    
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ConsumeItem([RpcTarget]PlayerRef playerRef, bool pass, int itemId, int count)
    {
        if (pass)
        {
            PlayAudioAtPos.PlayClipAt(SndPlacement, transform.position, 1, 1, 5, 10, 2);
            Global.code.Player.ConsumeItem(itemId, count);
        }
        
        // Runs whether or not pass is true, ending the lock set in AddMaterial.
        CanAddMaterial = true;
    }
    
    public void TakeMaterial()
    {
        // Asks how many of up to five items fit in the player's storage; zero means the inventory
        // is full.
        Global.code.Player.playerStorage.IsAbleToAddItemWithAmount(StorageMaterial, 5, out availableAmount);
        if (availableAmount <= 0)
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.InventoryIsFull.GetLocalizedString(), Color.red);
            return;
        }

        if (availableAmount >= 5) availableAmount = 5;
        RPC_TakeItemEvent(Runner.LocalPlayer, availableAmount);
    }
    
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_TakeItemEvent(PlayerRef playerRef, int count)
    {
        bool pass = false;
        int GiveCount = 0;
        if (count > 0 && MaterialCount > 0)
        {
            pass = true;

            // Gives at most what is stored: with 3 stored and count 5, GiveCount is 3 and the
            // count drops to 0.
            if (MaterialCount >= count)
            {
                GiveCount = count;
                MaterialCount -= count;
            }
            else
            {
                GiveCount = MaterialCount;
                MaterialCount = 0;
            }
        }
        RPC_ConfirmTakeItem(playerRef, pass, GiveCount);
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ConfirmTakeItem([RpcTarget]PlayerRef playerRef, bool pass, int count)
    {
        if (pass)
        {
            Item TempItem = Utility.Instantiate(StorageMaterial).GetComponent<Item>();
            TempItem.Amount = count;
            Global.code.Player.playerStorage.AddItem(TempItem, true);
        }
    }
    
    [Preserve]
    static void OnMaterialCountChanged(Changed<MaterialStorage> changed)
    {
        // Shows the first MaterialCount objects and hides the rest; a count of 2 shows
        // Materials[0] and Materials[1].
        for (int i = 0; i < changed.Behaviour.Materials.Count; i++)
        {
            changed.Behaviour.Materials[i].SetActive(changed.Behaviour.MaterialCount > i);
        }

        if (changed.Behaviour.interaction)
        {
            changed.Behaviour.interaction.RefreshDisplay();
        }
    }

    #region Destory&Build&Save

    public void DestroyThis()
    {
        // Empties the Storage first, then refills it with stacks: 23 material with a stackAmount
        // of 10 gives two stacks of 10 and one of 3.
        m_Storage.RemoveAndDestroyAllItems(true);
        int fullCount = MaterialCount / StorageMaterial.stackAmount;
        int part = MaterialCount % StorageMaterial.stackAmount;
        for (int i = 0; i < fullCount; i++)
        {
            Item TempItem = Utility.Instantiate(StorageMaterial);
            TempItem.Amount = TempItem.stackAmount;
            m_Storage.AddItem(TempItem, false);
        }
        
        if (part > 0)
        {
            Item TempItem = Utility.Instantiate(StorageMaterial);
            TempItem.Amount = part;
            m_Storage.AddItem(TempItem, false);
        }
    }

    /// <summary>
    /// With add true, reports whether room is left; with add false, whether anything is left to
    /// take.
    /// </summary>
    public bool GetLicense(bool add)
    {
        if (add)
        {
            if (MaterialCount < MaxCount)
                return true;
        }
        else
        {
            if(MaterialCount > 0)
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// One instance is reused, so each call overwrites the object returned by the previous call.
    /// </summary>
    MaterialStorageData m_MaterialStorageData = new MaterialStorageData();
    public MaterialStorageData GetMaterialStorageData(int _BuildingID)
    {
        m_MaterialStorageData.SetMaterialStorageData(_BuildingID, this);
        return m_MaterialStorageData;
    }
    
    public void LoadMaterialStorage(MaterialStorageData materialStorage)
    {
        MaterialCount = materialStorage.MaterialCount;
    }

    #endregion
} 
