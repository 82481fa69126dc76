/*
 * A networked item dropped into the world. On spawn it becomes a free physics body that ignores
 * the local player's controller and joins the interaction list. A check that repeats every 0.1 s
 * freezes the item once it nearly stops, but only after a 1.5 s delay. The same check adds heavy
 * drag and stops itself once the item sinks below the ocean. On the server the item also registers
 * in the global data by network ID. Interacting hides its meshes and removes its Interaction
 * component, then asks the global data by RPC to hand the item to the local player.
 */
using Fusion;
using UnityEngine;

public sealed partial class DiscardedItem : NetworkBehaviour,IAfterSpawned, IInteractable
{
    Rigidbody _rb;
    bool _startGarging;
    // 销毁时间
    public int DestroyTime;
    float _timer;
    [Networked] public ItemSaveDataNetworkStruct ItemDataNetworkStruct { get; set; }

    void Awake()
    {
        // This value is set here, so it overrides any value set in the inspector.
        DestroyTime = 600;//10分钟
        _startGarging = false;
    }
    public override void Spawned()
    {
        _rb = GetComponent<Rigidbody>();
        InvokeRepeating("CheckState",0.0f, 0.1f);
        //设置丢弃的物体为可移动状态
        _rb.isKinematic = false;
        //设置不会与本地玩家碰撞
        Physics.IgnoreCollision(GetComponent<Collider>(), FPSPlayer.code.FPSWalkerComponent.characterController);
        Invoke("StartGarging",1.5f);
        //动态刷新交互列表
        if (WorldScene.code)
        {
            WorldScene.code.interactableItems.AddItemDifferentObject(transform);
        }
    }

 
    public void AfterSpawned()
    {
        if(!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            return;
        }
        if(GlobalDataHelper.IsGlobalDataValid())
        {
            Mainframe.code.M_GlobalData.SpawnedDiscardedItems.TryAdd(this.Object.Id, this);
        }
    }

    void StartGarging()
    {
        _startGarging = true;
    }


    void RequestTakeDiscardedItem()
    {
        if (!GlobalDataHelper.IsGlobalDataValid())
        {
            return;
        }

        GlobalData globalData = Mainframe.code.M_GlobalData;
        globalData.RequestGettingDiscardItemDict.TryAdd(this.Object.Id, ItemDataNetworkStruct);
        globalData.RPC_RequestTakeDiscardedItem(this.Runner.LocalPlayer, this.Object.Id);
    }

    void CheckState()
    {
        if (_startGarging)
        {
            // This branch only applies after the 1.5 s delay. Freezing returns early and does not
            // cancel the repeating check.
            if (_rb.velocity.magnitude <= 0.1f)
            {
                _rb.isKinematic = true;
                return;
            }
        }

        if (this.transform.position.y < WorldScene.code.oceanObject.transform.position.y)
        {
            CancelInvoke("CheckState");
            _rb.drag = 45.0f;
        }
    }

    public void Interact()
    {
        if (!Object)
        {
            return;
        }

        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in renderers)
        {
            renderer.enabled = false;
        }

        if(TryGetComponent<Interaction>(out Interaction interaction)){
            Destroy(interaction);
        }
        RequestTakeDiscardedItem();
    }
}
