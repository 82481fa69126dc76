/*
 * Places building pieces for the local player. A preview copy of the chosen prefab follows the
 * view each frame, or snaps to the nearest free socket of an already placed piece. The socket is
 * chosen by LookForSnaps and then used by ManagePreview and PlacePiece. Placing sends the prefab's
 * network guid, the preview's pose and the socket's owner and path through the global building
 * event. BoltPlacePiece is the state-authority side: it attaches the spawned piece to a holder and
 * occupies the socket. Initialize must run before the other methods, because they use the stored
 * transform, event handler and build controller.
 */
using System;
using Fusion;
using UltimateSurvival;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The local placement helper: keeps the preview in front of the view (or on a free socket of a
/// placed piece nearby), and asks the state authority to spawn the real piece.
/// </summary>
[Serializable]
public class BuildingHelpers
{
    /// <summary>
    /// Length of the view ray, and also how far ahead the preview floats when the ray hits nothing.
    /// </summary>
    [SerializeField] private float m_PlaceDistance = 4f;
    /// <summary>
    /// A socket counts only if it is no farther than this from the free placement point.
    /// </summary>
    [SerializeField] private float m_SnapRadius = 1.5f;
    /// <summary>
    /// The default of ~0 lets the placement ray hit every layer.
    /// </summary>
    [SerializeField] private LayerMask m_PlaceMask = ~0;
    [SerializeField] private AudioClip m_PlaceClip;
    [SerializeField] private Color m_DisallowedColor = Color.red;

    /// <summary>
    /// The preview's own instance. It is destroyed by ClearPreview and never networked.
    /// </summary>
    [NonSerialized] public GameObject m_CurrentPreview;
    /// <summary>
    /// Tint used when placement is allowed; m_DisallowedColor is used otherwise.
    /// </summary>
    [NonSerialized] public Color PreviewColor;
    /// <summary>
    /// Extra yaw in degrees for free placement; SpawnPreview resets it to 0.
    /// </summary>
    [NonSerialized] public float RotationOffset;
    /// <summary>
    /// Extra yaw in degrees about the socket's own up axis while snapped; SpawnPreview resets it to
    /// 0.
    /// </summary>
    [NonSerialized] public float SnapRotationOffset;
    [NonSerialized] public bool PlacementAllowed;
    /// <summary>
    /// Mirrors whether LookForSnaps found a socket; ClearPreview also resets it.
    /// </summary>
    [NonSerialized] public bool HasSocket;

    private Transform m_Transform;
    private PlayerEventHandler m_EventHandler;
    private AudioSource m_AudioSource;
    private BuildController m_BuildController;
    private Socket m_CurrentSocket;

    public BuildingPiece CurrentPreviewPiece { get; private set; }

    /// <summary>
    /// Falls back to the player's own transform when no RPG camera exists.
    /// </summary>
    private Transform View => RPGCamera.code ? RPGCamera.code.transform : m_Transform;

    public void Initialize(Transform transform, PlayerEventHandler eventHandler, AudioSource audioSource)
    {
        m_Transform = transform;
        m_EventHandler = eventHandler;
        m_AudioSource = audioSource;
        m_BuildController = transform.GetComponent<BuildController>();
    }

    public bool PreviewExists()
    {
        return m_CurrentPreview;
    }

    public void ClearPreview()
    {
        // The socket state is cleared as well, so a later placement cannot reuse a socket chosen
        // for the old preview.
        if (m_CurrentPreview)
            Object.Destroy(m_CurrentPreview);
        m_CurrentPreview = null;
        CurrentPreviewPiece = null;
        m_CurrentSocket = null;
        HasSocket = false;
    }

    public void SpawnPreview(GameObject prefab)
    {
        m_CurrentPreview = Object.Instantiate(prefab);
        // Copies the prefab's name, so the preview does not carry Unity's "(Clone)" suffix.
        m_CurrentPreview.name = prefab.name;
        CurrentPreviewPiece = m_CurrentPreview.GetComponent<BuildingPiece>();
        // Preview state turns the copy's colliders off.
        CurrentPreviewPiece.SetState(PieceState.Preview);
        RotationOffset = 0;
        SnapRotationOffset = 0;
        m_CurrentSocket = null;
    }

    /// <summary>
    /// Picks the nearest free socket of a placed piece within the snap radius of the free
    /// placement point.
    /// </summary>
    public void LookForSnaps()
    {
        m_CurrentSocket = null;
        var point = GetFreePlacementPoint();
        // Starts at the snap radius, so only sockets within it can win. With radius 1.5 and free
        // sockets at 1.2 and 0.8, the one at 0.8 is chosen, while one at exactly 1.5 would still
        // qualify.
        var bestDistance = m_SnapRadius;
        foreach (var piece in Global.code.PlayerBuildings)
        {
            if (!piece || piece.State != PieceState.Placed) continue;
            foreach (var socket in piece.Sockets)
            {
                if (!socket || !socket.IsFree) continue;
                var distance = Vector3.Distance(socket.transform.position, point);
                // Uses <=, so when two sockets are equally near, the one met later wins.
                if (distance <= bestDistance)
                {
                    bestDistance = distance;
                    m_CurrentSocket = socket;
                }
            }
        }
        HasSocket = m_CurrentSocket;
    }

    public void ManagePreview()
    {
        // Needs an existing preview; calling this after ClearPreview would dereference null.
        var previewTransform = m_CurrentPreview.transform;
        if (HasSocket && m_CurrentSocket)
        {
            previewTransform.position = m_CurrentSocket.transform.position;
            // A snapped piece takes the socket's full rotation, then turns about its local Y axis.
            previewTransform.rotation = m_CurrentSocket.transform.rotation * Quaternion.Euler(0f, SnapRotationOffset, 0f);
        }
        else
        {
            previewTransform.position = GetFreePlacementPoint();
            // Free placement keeps only the view's yaw plus the offset, so the piece stays upright
            // whatever the camera's pitch is.
            previewTransform.rotation = Quaternion.Euler(0f, View.eulerAngles.y + RotationOffset, 0f);
        }

        // Without a BuildController, only the event handler's preview check decides.
        PlacementAllowed = m_EventHandler.CanShowObjectPreview.Get() && (!m_BuildController || m_BuildController.HasRequiredItems());

        var color = PlacementAllowed ? PreviewColor : m_DisallowedColor;
        foreach (var renderer in CurrentPreviewPiece.Renderers)
        {
            if (renderer && renderer.material != null)
                renderer.material.color = color;
        }
    }

    /// <summary>
    /// Asks the state authority to spawn the selected prefab where the preview stands. With
    /// <paramref name="isNewBuilding"/> the build counts as a new construction (quests listen).
    /// </summary>
    public void PlacePiece(bool isNewBuilding)
    {
        var prefab = m_EventHandler.SelectedBuildable.Get();
        // Nothing is sent when no buildable is selected or no preview exists.
        if (!prefab || !m_CurrentPreview) return;
        // The NetworkObject's guid is what identifies the prefab in the spawn request.
        if (!prefab.TryGetComponent(out NetworkObject networkObject))
        {
            Debug.LogError($"Building piece {prefab.name} has no NetworkObject and cannot be placed");
            return;
        }

        var previewTransform = m_CurrentPreview.transform;
        // Stays default, with an empty path, for free placement or when the socket's owner has no
        // network object.
        NetworkId socketOwnerId = default;
        var socketPath = string.Empty;
        if (HasSocket && m_CurrentSocket)
        {
            var owner = m_CurrentSocket.GetComponentInParent<BuildingPiece>();
            if (owner && owner.Object)
            {
                socketOwnerId = owner.Object.Id;
                // The path is relative to the owner, so the receiving peer can find the same
                // socket under its own instance of that piece.
                socketPath = GetPath(owner.transform, m_CurrentSocket.transform);
            }
        }

        Mainframe.code.M_GlobalData.GlobalBuildingPieceEvent(networkObject.NetworkGuid,
            previewTransform.position, previewTransform.rotation, socketOwnerId, socketPath, socketOwnerId);

        if (m_AudioSource && m_PlaceClip)
            m_AudioSource.PlayOneShot(m_PlaceClip);

        // Only new constructions raise BuiltEvent, which quests listen to.
        if (isNewBuilding && m_BuildController)
            m_BuildController.BuiltEvent?.Invoke(prefab);
    }

    /// <summary>
    /// Runs on the state authority once the piece is spawned: joins it to the supporting piece's
    /// holder (or a new one), occupies the socket and records who built it.
    /// </summary>
    public void BoltPlacePiece(GameObject placed, Socket socket, PlayerRef playerRef, BuildingPiece support, Guid creater)
    {
        var piece = placed.GetComponent<BuildingPiece>();
        piece.InitByBuilding = true;
        // Records the spawn pose as the piece's saved pose.
        piece.SavePosition = placed.transform.position;
        piece.SaveRotation = placed.transform.rotation;

        // A piece on a socket joins the supporting piece's holder. Otherwise it gets a fresh
        // holder placed at the piece.
        var holder = support ? support.Building : null;
        if (!holder)
        {
            holder = Utility.Instantiate(m_BuildController.BuildingHolder.transform, null).GetComponent<BuildingHolder>();
            holder.transform.position = placed.transform.position;
        }
        piece.SetBuilding(holder);
        // Recomputed after the piece is added, so the holder's bounds include it.
        holder.ChangeCenterAndSize();

        if (socket)
            socket.OccupySpaces(piece);

        // Buoys and beds remember who built them.
        if (placed.TryGetComponent(out Buoy buoy))
            buoy.BuilderID = creater;
        if (placed.TryGetComponent(out Bed bed))
            bed.BuilderID = creater;
    }

    private Vector3 GetFreePlacementPoint()
    {
        var view = View;
        // A hit on one of the preview's own colliders is ignored, so the preview cannot place
        // itself against itself.
        if (Physics.Raycast(new Ray(view.position, view.forward), out var hit, m_PlaceDistance, m_PlaceMask, QueryTriggerInteraction.Ignore)
            && !(CurrentPreviewPiece && CurrentPreviewPiece.HasCollider(hit.collider)))
            return hit.point;
        // On a miss, the point floats at full distance. For example, with the view at (0,1,0)
        // facing +z and distance 4, the point is (0,1,4).
        return view.position + view.forward * m_PlaceDistance;
    }

    private static string GetPath(Transform root, Transform child)
    {
        // Walks up from the socket and stops below root, so root's name is left out. For example,
        // owner/Sockets/Top gives "Sockets/Top".
        var path = child.name;
        for (var t = child.parent; t && t != root; t = t.parent)
            path = t.name + "/" + path;
        return path;
    }
}
