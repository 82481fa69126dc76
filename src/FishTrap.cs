/*
 * Runs a floating fish trap that fills with catches on the state authority and hands them to the
 * player who empties it. After Spawned, the authority calls CS once per second to roll for fish
 * and pins the trap's horizontal position in LateUpdate. Other peers make the body kinematic with
 * buoyancy off. Interact turns the networked count into items in the local player's storage, then
 * RPC_Reset zeroes the count on the authority. FishTrapData saves and restores the count, position
 * and buoy flag colour.
 */
using Fusion;
using NWH.DWP2.WaterObjects;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

/// <summary>
/// 钓鱼机关
/// </summary>
public partial class FishTrap : NetworkBehaviour,IInteractable
{
    public List<Transform> Fishes = new List<Transform>();

    public int fishCapacity;
    private float _catchFishTimer;
    [SerializeField]
    private float tryCatchFishInterval = 300; //尝试捕获鱼类的时间间隔【单位为秒】
    [SerializeField]
	private float catchFishChance = 0.3f;
    public Buoy M_Buoy;
    public Transform BuoyLocator;


    public List<Transform> HarvestHoolders = new List<Transform>();
    public List<Transform> M_Harvests = new List<Transform>();

    private Item tempItem;
    [SerializeField]
    private List<string> tempFishes= new List<string>();

    private Transform tempTransform;


    [SerializeField]
    private Interaction _interaction;

    [Networked(OnChanged = nameof(OnFishCaughtAmountChanged)), SerializeField, UnityEngine.Scripting.PreserveAttribute]
    public int FishCaughtAmount { get; set; }

    NetworkObject BuoyEntity;
    bool StartControlPos;
    [HideInInspector] public Vector3 stayPos;

    NWH.DWP2.WaterObjects.WaterObject waterObject;

    Rigidbody Rigid;
    #region 重写
    private void Awake()
    {
        CurrentInteractingPlayerConnectionID = null;
    }

    public override void Spawned()
    {
        waterObject = GetComponent<WaterObject>();
        Rigid = GetComponent<Rigidbody>();
        if(Object.HasStateAuthority)
        {
            FishCaughtAmount = 0;
            //存储生成时候的位置以确保水浮不会改变鱼篓的中心位置
            stayPos = transform.position;
            // Only the authority simulates buoyancy, with a non-kinematic body.
            if (waterObject)
            {
                if (!waterObject.enabled) waterObject.enabled = true;
                if (Rigid.isKinematic) Rigid.isKinematic = false;
            }
            InvokeRepeating("CS", 1, 1);
        }
        else
        {
            if (waterObject)
            {
                if (waterObject.enabled) waterObject.enabled = false;
                if (!Rigid.isKinematic) Rigid.isKinematic = true;
            }
        }

        StartControlPos = true;
	}

    
    
    private void SetSyncObj()
    {
		if (M_Buoy)
		{

			Destroy(M_Buoy.gameObject);

			// Swaps the local buoy for the Buoy on BuoyEntity and parents it at BuoyLocator's
			// origin; nothing happens when no buoy is present.
			M_Buoy = BuoyEntity.GetComponent<Buoy>();
			M_Buoy.transform.SetParent(BuoyLocator);

			M_Buoy.transform.localPosition = Vector3.zero;
		}
	}


    public void CS()
    {
        if (!Object) return;
        if (!Object.HasStateAuthority) return;
        if (FishCaughtAmount >= fishCapacity) return;

        // The timer counts CS calls, one per second. With an interval of 300 and a chance of 0.3,
        // the trap rolls every five minutes with a 30% chance of one fish. Once FishCaughtAmount
        // reaches fishCapacity, the timer stops advancing.
        _catchFishTimer += 1;
        if (_catchFishTimer >= tryCatchFishInterval)
        {
            _catchFishTimer = 0f;
            if (UnityEngine.Random.value <= catchFishChance) FishCaughtAmount++;
        }
    }

    private void LateUpdate()
    {
		if (!Object) return;
		if (!Object.HasStateAuthority) return;

		if (!StartControlPos) return;

		// Holds x and z at stayPos while buoyancy still moves y.
		transform.position = new Vector3(stayPos.x, transform.position.y, stayPos.z);
    }

    [UnityEngine.Scripting.PreserveAttribute]
    private static void OnFishCaughtAmountChanged(Changed<FishTrap> changed)
    {
        if (!changed.Behaviour.Object)
        {
            return;
		}

        // Refreshes the prompt on every peer so it shows the new catch count.
        changed.Behaviour._interaction.RefreshDisplay();

    }
    #endregion

    public void Interact()
    {

        // Copies the count before the loop. Each catch draws a random prefab from Fishes, which
        // must be non-empty, and a prefab without an Item component still uses up that catch.
        int FishCaughtAmount1 = FishCaughtAmount;

        if (FishCaughtAmount1 <= 0) return;
        for (int i = 0; i < FishCaughtAmount1; i++)
        {

			if (Fishes[UnityEngine.Random.Range(0, Fishes.Count)].TryGetComponent(out Item item))
            {
               

                if (RM.code.ItemDictionary.TryGetValue(item.ItemID, out Item newitem))
                {
                    //鱼只有小鱼量都为1，直接新建就好
                    tempItem = Utility.Instantiate(newitem);
                    // Each catch becomes a separate single copy added to this client's player
                    // storage.
                    tempItem.Amount = 1;
                    Global.code.Player.playerStorage.AddItem(tempItem);
                }
                else
                {
                    BrideBexLogger.LogError(this, $"鱼类ID {item.ItemID}不存在");
                }
            }
        }

        // Only the authority clears the count; until that change arrives, the local value still
        // holds the old count.
        RPC_Reset();
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority, Channel = RpcChannel.Reliable)]
    public void RPC_Reset()
    {
        FishCaughtAmount = 0;
    }

    #region 接口实现
    public PlayerRef? CurrentInteractingPlayerConnectionID
    {
        // Always reports no interacting player and discards assignments.
        get { return null; }
        set { }
    }
    #endregion

    #region 储存读取

    /// <summary>
    /// Reused across calls, so each GetFishTrapData call overwrites the previous result.
    /// </summary>
    FishTrapData m_FishTrapData= new FishTrapData();

    public FishTrapData GetFishTrapData(int _BuildingID)
    {
        m_FishTrapData.SetFishTrapData(_BuildingID, this);
        return m_FishTrapData;
    }

    public void LoadFishTrap(FishTrapData fishTrap)
    {
        // Restoring stayPos moves the anchor that LateUpdate pins to; M_Buoy must be assigned here
        // and in SetFishTrapData.
        this.stayPos = fishTrap.stayPos;
        this.FishCaughtAmount = fishTrap.FishCaughtAmount;
        this.M_Buoy.FlagColor = fishTrap.ColorIndex;
    }

	


	#endregion

}

public partial class FishTrapData
{
    public int BuildingID;
    public int FishCaughtAmount;
    public int ColorIndex;
    public Vector3 stayPos;

    public void SetFishTrapData(int _BuildingID,FishTrap fishTrap)
    {
        this.BuildingID = _BuildingID;
        this.FishCaughtAmount = fishTrap.FishCaughtAmount;
        this.stayPos = fishTrap.stayPos;
        this.ColorIndex = fishTrap.M_Buoy.FlagColor;
    }
}
