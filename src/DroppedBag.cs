/*
 * Runs a networked bag of dropped items, such as a death box, that falls with physics, settles or
 * sinks, and marks its place on screen. Init fills the chest storage, sets the owner name and
 * registers a cached snapshot in the global dropped-bag list. Spawned hooks the chest events and
 * starts the physics checks; Despawned undoes the hooks and removes the snapshot and the marker.
 * The marker is created in the name-change handler and is then positioned, scaled and shown or
 * hidden every frame in Update.
 */
using System.Collections.Generic;
using System.Linq;
using Crest;
using Fusion;
using JetBrains.Annotations;
using UnityEngine;

public sealed class DroppedBag : NetworkBehaviour
{
    public MarkerType M_MarkerType;
    public float VisibleDistance;
    public float PositonYValue;
    public Transform flag { get; set; }

    private ChestStorage _chestStorage; //仓库
    /// <summary>
    /// One snapshot per bag; the same object is added to and removed from the global list, so
    /// removal finds it by reference.
    /// </summary>
    private readonly DroppedBagData _cachedDroppedBagData = new DroppedBagData();

    [Networked(OnChanged = nameof(OnPlayerNameChanged))]
    public NetworkString<_32> PlayerName { get; set; }

    [Networked]
    public int BagStorageCapacity { get; set; }

    private Rigidbody _rb;

    /// <summary>
    /// The body stays kinematic until spawn. Storage markers show within 20 units, other types at
    /// any practical range.
    /// </summary>
    private void Awake()
    {
        _chestStorage = GetComponent<ChestStorage>();
        _rb = GetComponent<Rigidbody>();
        _rb.isKinematic = true;
        if (M_MarkerType == MarkerType.Storage)
        {
            VisibleDistance = 20f;
        }
        else
        {
            VisibleDistance = 10000000f;
        }
    }

    private bool _startGarging;
    private float _angle;
    private float _distance;
    private float _realDistance;

    /// <summary>
    /// Projects the bag, raised by PositonYValue, to screen space for the marker. The scale is the
    /// distance capped at 1, so it only shrinks within one unit. The marker shows only when the bag
    /// lies within 90 degrees either side of the camera's flat forward direction, is closer than
    /// VisibleDistance and at least 3 units away: a storage bag 25 units off or 2 units off stays
    /// hidden. Open UI hides it.
    /// </summary>
    private void Update()
    {
        if (!Object) return;
        if (flag)
        {
            if (Global.code.OnGUI)
            {
                if (flag.gameObject.activeSelf)
                {
                    flag.gameObject.SetActive(false);
                }
            }
            else
            {
                if (!OceanRenderer.Instance) return;
                var pos = transform.position;
                flag.transform.position = OceanRenderer.Instance
                    .ViewCamera.WorldToScreenPoint(pos + new Vector3(0, PositonYValue, 0));
                _distance = _realDistance = Vector3.Distance(pos, FPSPlayer.code.transform.position);
                if (_distance > 1f) _distance = 1f;
                flag.localScale = new Vector3(_distance, _distance, _distance);
                _angle = Utility.ContAngle(
                    Vector3.ProjectOnPlane(transform.position - FPSPlayer.code.transform.position, Vector3.up),
                    Vector3.ProjectOnPlane(OceanRenderer.Instance.ViewCamera.transform.forward, Vector3.up), Vector3.up);
                if (_angle is > -90 and < 90 && _realDistance < VisibleDistance && _realDistance >= 3f)
                {
                    if (!flag.gameObject.activeSelf)
                    {
                        flag.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (flag.gameObject.activeSelf)
                    {
                        flag.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    private void OnDisable()
    {
        if (Global.code && flag)
        {
            Global.code.uiCombat.RemoveBuoy(flag);
        }
    }

    private void OnDestroy()
    {
        if (Global.code && flag)
        {
            Global.code.uiCombat.RemoveBuoy(flag);
        }
    }

    /// <summary>
    /// Capacity equals the number of items passed in, so an empty array gives a bag with no slots.
    /// The snapshot records the position at this moment, not where the bag later comes to rest.
    /// </summary>
    public void Init(ItemSaveDataNetworkStruct[] items, string playerName)
    {
        BagStorageCapacity = items.Length;
        _chestStorage.Init(items.Length);
        _chestStorage.Storage.SyncWithItemNetworkStructArray(items);
        PlayerName = playerName;
        _cachedDroppedBagData.SetDroppedBagData(this, transform.position, _chestStorage.Storage);
        _chestStorage.SyncItemSaveDataArrayWithStorage();
        Mainframe.code.M_GlobalData.AllDroppedBags.AddIfNotContains(_cachedDroppedBagData);
    }

    /// <summary>
    /// Removing before adding keeps a handler from being attached twice. Only the state authority
    /// listens for the chest closing, since only it despawns the bag.
    /// </summary>
    public override void Spawned()
    {
        if (Object.HasStateAuthority)
        {
            _chestStorage.OnChestClosed -= OnChestClosed;
            _chestStorage.OnChestClosed += OnChestClosed;
        }

        _chestStorage.AllOnBeforeChestOpen -= AllOnBeforeChestOpen;
        _chestStorage.AllOnBeforeChestOpen += AllOnBeforeChestOpen;

        // The bag ignores the local player's controller so it does not push against them while
        // falling.
        Physics.IgnoreCollision(GetComponent<Collider>(),
            FPSPlayer.code.FPSWalkerComponent.characterController);
        _rb.isKinematic = false;
        // Settle checks wait 1.5 seconds so the bag is not frozen at its starting speed of zero.
        Invoke(nameof(StartGargingFuuc), 1.5f);
        InvokeRepeating(nameof(CheckVelocityAndPositionY), 0f, 0.2f);
    }


    private void AllOnBeforeChestOpen()
    {
        _chestStorage.CheckCapacity(BagStorageCapacity);
    }

    /// <summary>
    /// Despawns once no slot holds an item; each slot is tested with Unity's object truth check.
    /// </summary>
    private void OnChestClosed()
    {
        if (_chestStorage.Storage.Items.Any(item => item)) return;
        Runner.Despawn(Object);
    }


    private void StartGargingFuuc()
    {
        _startGarging = true;
    }

    /// <summary>
    /// Polled every 0.2 seconds. Once settling is allowed and the speed is at most 0.1, the body
    /// turns kinematic; polling continues. Dropping below the ocean object's height stops the
    /// polling and sets heavy drag so the bag sinks slowly.
    /// </summary>
    private void CheckVelocityAndPositionY()
    {
        if (_startGarging)
        {
            if (_rb.velocity.magnitude <= 0.1f)
            {
                _rb.isKinematic = true;
                return;
            }
        }

        if (transform.position.y < WorldScene.code.oceanObject.transform.position.y)
        {
            CancelInvoke(nameof(CheckVelocityAndPositionY));
            _rb.drag = 45f;
        }
    }

    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        if (Object.HasStateAuthority)
        {
            _chestStorage.OnChestClosed -= OnChestClosed;
        }

        _chestStorage.AllOnBeforeChestOpen -= AllOnBeforeChestOpen;
        Mainframe.code.M_GlobalData.AllDroppedBags.Remove(_cachedDroppedBagData);
        if (flag)
        {
            Destroy(flag.gameObject);
        }
    }

    [UsedImplicitly]
    private static void OnPlayerNameChanged(Changed<DroppedBag> changed)
    {
        var bag = changed.Behaviour;
        if (bag.M_MarkerType == MarkerType.DeathBox)
        {
            if (bag.PlayerName.Value != Global.code.Player.CharacterName) return;
        }

        bag.flag = Global.code.uiCombat.AddMarker(Color.white, buoyType:bag.M_MarkerType, playerName:bag.PlayerName.Value);
    }
}


[System.Serializable]
public partial class DroppedBagData
{
    public bool IsDeathBag;
    public string playerName;
    public Vector3 Pos;
    public List<ItemSaveData> items = new List<ItemSaveData>();


    /// <summary>
    /// Copies only filled slots, so empty slots are dropped and saved items do not keep their slot
    /// indexes.
    /// </summary>
    public void SetDroppedBagData(DroppedBag droppedBag, Vector3 pos, Storage storage)
    {
        items.Clear();
        foreach (var item in storage.Items)
        {
            if (item) items.Add(new ItemSaveData(item));
        }

        Pos = pos;
        IsDeathBag = droppedBag.M_MarkerType == MarkerType.DeathBox;
        playerName = droppedBag.PlayerName.Value;
    }
}
