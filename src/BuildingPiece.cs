/*
 * A building piece that exists both as a local preview and as a networked placed object. On spawn
 * it becomes Placed, fills its durability on the state authority and joins the global building
 * list. Damage and repairs travel by RPC to the state authority, which keeps fractional amounts
 * until they add up to whole points and despawns the piece at zero. On despawn or destroy,
 * Unregister removes every reference to the piece from its holder, the global lists, other pieces'
 * wallpapers and the sockets' occupied lists. GetPieceID hands out ids above the highest one in
 * use, which keeps saved references between pieces stable.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// A placed (or previewed) building piece. Durability lives on the state authority; a piece whose
/// durability reaches zero is despawned and leaves its holder, sockets and the building lists.
/// </summary>
public class BuildingPiece : NetworkBehaviour, IDamageable
{
    [Header("Identity")]
    public int BuildingID;
    public LocalizedString localizedBuildingName;
    [SerializeField] private LocalizedString localizedBuildingDescription;
    public Texture2D icon;

    [Header("Build Data")]
    public BuildType M_BuildingType;
    public bool HideUI;
    public bool LeftDisplay;
    public bool IsFoundation;
    public bool IsFloor;
    public bool IsFactionFlag;
    /// <summary>
    /// The starting and highest durability; it is stored as an int in Durability.
    /// </summary>
    [SerializeField] private float maxDurability = 100f;

    [Header("Links")]
    public List<Transform> enemyAttackLocators = new List<Transform>();
    public List<Socket> Sockets = new List<Socket>();

    /// <summary>
    /// 0 means no id has been assigned yet; see GetPieceID.
    /// </summary>
    [System.NonSerialized] public int PieceID;
    [System.NonSerialized] public BuildingHolder Building;
    [System.NonSerialized] public List<BuildingPiece> WallPapers = new List<BuildingPiece>();
    [System.NonSerialized] public bool EnemyCannotTarget;
    [System.NonSerialized] public bool CanPickUp;
    [System.NonSerialized] public bool InitByBuilding;
    [System.NonSerialized] public Vector3 SavePosition;
    [System.NonSerialized] public Quaternion SaveRotation = Quaternion.identity;

    private Collider[] _colliders;
    private List<Renderer> _renderers;
    /// <summary>
    /// The fraction of damage or repair not yet applied, kept between RPC calls on the state
    /// authority.
    /// </summary>
    private float _pendingDurability;

    [Networked]
    public int Durability { get; set; }

    public float MaxDurability => maxDurability;
    public PieceState State { get; private set; }

    public string DisplayName => localizedBuildingName == null || localizedBuildingName.IsEmpty ? string.Empty : localizedBuildingName.GetLocalizedString();
    public string DisplayDescription => localizedBuildingDescription == null || localizedBuildingDescription.IsEmpty ? string.Empty : localizedBuildingDescription.GetLocalizedString();

    public Craftable M_Craftable => GetComponent<Craftable>();
    public Boat M_Boat => GetComponent<Boat>();
    public HelicopterController M_Helicopter => GetComponent<HelicopterController>();
    public Buoy M_Buoy => GetComponent<Buoy>();
    public FishTrap M_FishTrap => GetComponent<FishTrap>();

    /// <summary>
    /// Cached on first use and includes inactive children, so renderers added later are not in the
    /// list.
    /// </summary>
    public List<Renderer> Renderers => _renderers ??= new List<Renderer>(GetComponentsInChildren<Renderer>(true));
    private Collider[] Colliders => _colliders ??= GetComponentsInChildren<Collider>(true);

    private void Awake()
    {
        // Sockets come from the children only when none were assigned in the inspector.
        if (Sockets.Count == 0)
            Sockets.AddRange(GetComponentsInChildren<Socket>(true));
    }

    public override void Spawned()
    {
        // Every spawned network piece counts as placed, which turns its colliders back on.
        SetState(PieceState.Placed);
        SavePosition = transform.position;
        SaveRotation = transform.rotation;
        CanPickUp = true;
        if (HasStateAuthority)
            Durability = (int)maxDurability;
        // Checked first so a piece is listed at most once.
        if (Global.code && !Global.code.PlayerBuildings.Contains(this))
            Global.code.PlayerBuildings.Add(this);
    }

    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        // Runs both here and in OnDestroy. Each removal is harmless when the piece is already gone
        // from a list.
        Unregister();
    }

    private void OnDestroy()
    {
        Unregister();
    }

    /// <summary>
    /// A preview has its colliders off, so it neither blocks the view ray nor pushes the player.
    /// </summary>
    public void SetState(PieceState state)
    {
        State = state;
        foreach (var col in Colliders)
        {
            // Colliders are enabled only in the Placed state.
            if (col) col.enabled = state == PieceState.Placed;
        }
    }

    public bool HasCollider(Collider col)
    {
        return System.Array.IndexOf(Colliders, col) >= 0;
    }

    public void SetBuilding(BuildingHolder holder)
    {
        // Leaves the old holder before joining the new one, so a piece is never listed in two
        // holders.
        if (Building && Building != holder)
            Building.m_Pieces.Remove(this);
        Building = holder;
        holder.AddPiece(this);
    }

    /// <summary>
    /// Gives a piece without an id the next free one, so saved cross-references stay stable.
    /// </summary>
    public int GetPieceID()
    {
        if (PieceID != 0) return PieceID;
        // Takes the highest id in use plus one. With ids 3 and 7 in use, the next id is 8; with
        // none in use, it is 1.
        var max = 0;
        foreach (var piece in Global.code.PlayerBuildings)
        {
            if (piece && piece.PieceID > max) max = piece.PieceID;
        }
        PieceID = max + 1;
        return PieceID;
    }

    public BuildingData GetBuildingData()
    {
        var data = new BuildingData();
        data.SetBuildingData(this);
        return data;
    }

    /// <summary>
    /// Negative damage repairs (the welder uses this).
    /// </summary>
    public void TakeDamage(DamageInfo damageInfo)
    {
        var source = Runner ? Runner.LocalPlayer : PlayerRef.None;
        // The damage is negated, so negative damage becomes a positive change, which is a repair.
        ChangeDurability(-damageInfo.Damage, source, damageInfo.IsMeleeWeapon, damageInfo.ContactPoint);
    }

    /// <summary>
    /// Fractions are kept until they add up to a whole point, so small per-frame repairs still count.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void ChangeDurability(float amount, PlayerRef source, bool isMeleeWeapon, Vector3 contactPoint = default)
    {
        // Does nothing on a piece that has no network object.
        if (!Object) return;
        _pendingDurability += amount;
        // The cast truncates toward zero. Four repairs of 0.4 give 0.4, 0.8, then 1.2, which
        // applies 1 and keeps 0.2. A hit of -1.3 applies -1 and keeps -0.3.
        var whole = (int)_pendingDurability;
        _pendingDurability -= whole;
        // Clamped to between 0 and the maximum. With a maximum of 100, a repair of 10 on 95 gives
        // 100.
        Durability = Mathf.Clamp(Durability + whole, 0, (int)maxDurability);
        if (Durability <= 0)
            Runner.Despawn(Object);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_DespawnOutSide()
    {
        if (Object && Runner)
            Runner.Despawn(Object);
    }

    public void DestroyByPickingUp()
    {
        // A networked piece is despawned by the state authority; a purely local one is simply
        // destroyed.
        if (Object)
            RPC_DespawnOutSide();
        else
            Destroy(gameObject);
    }

    private void Unregister()
    {
        if (Building)
            Building.m_Pieces.Remove(this);
        if (!Global.code) return;
        Global.code.PlayerBuildings.Remove(this);
        Global.code.TargetablePlayerBuildings.Remove(this);
        // Scrubs this piece from the wallpaper lists and occupied sockets of every remaining
        // piece, so nothing keeps pointing at it.
        foreach (var piece in Global.code.PlayerBuildings)
        {
            if (!piece) continue;
            piece.WallPapers.Remove(this);
            foreach (var socket in piece.Sockets)
            {
                if (socket) socket.m_OccupiedPieces.Remove(this);
            }
        }
    }
}
