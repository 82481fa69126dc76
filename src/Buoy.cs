/*
 * Shows each buoy as a screen-space marker and keeps it networked through Fusion. When a buoy
 * spawns, the state authority resets its color, faction and location and records its position. The
 * authority then runs the buoyancy and physics, while other peers make the body kinematic. Each
 * frame LateUpdate places, scales, shows or hides the marker by distance, camera direction, GUI
 * state and flag sharing, and the authority pulls fishnets back horizontally to their stored
 * position. Color changes go through an RPC to the authority, and change handlers on each peer
 * recolor the marker. BuoyData snapshots the saved fields, and LoadBuoy restores them.
 */
using System.Collections.Generic;
using Fusion;
using NWH.DWP2.WaterObjects;
using UnityEngine;

public partial class Buoy : NetworkBehaviour
{
    public List<Color> Flagcolors = new List<Color>();

    public MarkerType M_MarkerType;

    public float VisibleDistance;
    public float PositonYValue;

    public Transform M_Buoy;

    /// <summary>
    /// FlagColor is an index into Flagcolors, and every reader indexes the list directly, so it
    /// must stay within 0 to Count-1.
    /// </summary>
    [Networked(OnChanged = nameof(OnFlagColorChanged), Default = nameof(_FlagColor))]
    public int FlagColor { get; set; }
    [SerializeField] int _FlagColor;

    /// <summary>
    /// BuilderID is compared with the current character GUID, both to decide marker visibility and
    /// to allow flag occupation.
    /// </summary>
    [Networked(OnChanged = nameof(OnBuilderIDChanged), Default = nameof(_BuilderID))]
    public System.Guid BuilderID { get; set; }
    [SerializeField] System.Guid _BuilderID;

    float distance;
    float angle;
    float realDistance;

    BuoyData m_BuoyData = new BuoyData();

    bool StartControlPos;
    [HideInInspector] public Vector3 stayPos;

    public override void Spawned()
    {
        if (Object.HasStateAuthority)
        {
            FlagColor = 0;

            // A value of -1 means no occupied location is recorded, so DestroySelf has nothing to
            // hand back.
            FactionID = -1;
            LocationID = -1;

            // Fishnets are pulled back toward the x and z of this spawn position in LateUpdate.
            stayPos = transform.position;
        }

        waterObject = GetComponent<WaterObject>();
        Rigid = GetComponent<Rigidbody>();

        // On the authority, WaterObject and the rigidbody are switched on; other peers switch
        // WaterObject off and make the body kinematic.
        if (waterObject)
        {
            if (Object.HasStateAuthority)
            {
                if (!waterObject.enabled)
                {
                    waterObject.enabled = true;
                }

                if (Rigid.isKinematic)
                {
                    Rigid.isKinematic = false;
                }
            }
            else
            {
                if (waterObject.enabled)
                {
                    waterObject.enabled = false;
                }

                if (!Rigid.isKinematic)
                {
                    Rigid.isKinematic = true;
                }
            }
        }

        if (M_MarkerType == MarkerType.Fishnet)
        {
            // Fishnet markers show only within 65 units, while other types get a distance so large
            // that the distance test practically never hides them.
            VisibleDistance = 65;
        }
        else
        {
            VisibleDistance = 10000000;
        }

        // On the authority this uses index 0, set above, so Flagcolors needs at least one entry.
        M_Buoy = Global.code.uiCombat.AddMarker(Flagcolors[FlagColor], M_MarkerType);

        // Only buoys that are building pieces join AllBuoy, and the Contains check keeps
        // duplicates out.
        if (GetComponent<BuildingPiece>() && !Global.code.AllBuoy.Contains(this))
        {
            Global.code.AllBuoy.Add(this);
        }

        // This flag lets LateUpdate start pulling fishnets only once Spawned has set stayPos.
        StartControlPos = true;
    }

    private WaterObject waterObject;

    private Rigidbody Rigid;

    private void LateUpdate()
    {
        if (M_Buoy)
        {
            // When flag sharing is off, only the builder's own character sees the marker.
            if (!Mainframe.code.WorldManager.IsFlagShared && BuilderID != Mainframe.code.SaveManager.CurrentCharacterGuid)
            {
                if (M_Buoy.gameObject.activeSelf)
                {
                    M_Buoy.gameObject.SetActive(false);
                }
                return;
            }
            if (Global.code.OnGUI)
            {
                if (M_Buoy.gameObject.activeSelf)
                {
                    M_Buoy.gameObject.SetActive(false);
                }
            }
            else
            {
                if (Crest.OceanRenderer.Instance == false)
                {
                    return;
                }
                // The marker is a UI element placed at the screen projection of a point
                // PositonYValue above the buoy.
                M_Buoy.transform.position = Crest.OceanRenderer.Instance.ViewCamera.WorldToScreenPoint(transform.position + new Vector3(0f, PositonYValue, 0f));
                realDistance = distance = Vector3.Distance(transform.position, FPSPlayer.code.transform.position);
                // The scale equals the distance capped at 1, so the marker is size 0.4 at 0.4
                // units away and full size at 5 units; realDistance keeps the uncapped value for
                // the visibility test.
                if (distance > 1f)
                {
                    distance = 1f;
                }

                M_Buoy.localScale = new Vector3(distance, distance, distance);

                angle = Utility.ContAngle(Vector3.ProjectOnPlane(transform.position - FPSPlayer.code.transform.position, Vector3.up), Vector3.ProjectOnPlane(Crest.OceanRenderer.Instance.ViewCamera.transform.forward, Vector3.up), Vector3.up);

                // The marker shows only when Utility.ContAngle, taken between the flattened
                // direction to the buoy and the flattened camera forward, lies strictly between
                // -90 and 90, and the buoy is within VisibleDistance; a fishnet 70 units away
                // stays hidden.
                if (angle > -90 && angle < 90 && realDistance < VisibleDistance)
                {
                    if (!M_Buoy.gameObject.activeSelf)
                    {
                        M_Buoy.gameObject.SetActive(true);
                    }
                }
                else if (M_Buoy.gameObject.activeSelf)
                {
                    M_Buoy.gameObject.SetActive(false);
                }
            }
        }

        // The marker update above runs even without a network object, but position control needs
        // one.
        if (!Object) return;
        
        if (Object.HasStateAuthority)
        {
            if (M_MarkerType == MarkerType.Fishnet && StartControlPos)
            {
                // Only x and z move. At 60 fps the lerp factor deltaTime*7 is about 0.117, so each
                // frame closes roughly 12% of the horizontal gap while buoyancy keeps y.
                transform.position = Vector3.Lerp(transform.position, new Vector3(stayPos.x, transform.position.y, stayPos.z), Time.deltaTime * 7);
            }
        }
    }

    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        if (M_Buoy)
        {
            Destroy(M_Buoy.gameObject);
        }
    }

    public void ChangeColor()
    {
        // Any peer may ask for a change, but the RPC runs on the state authority, which alone
        // writes FlagColor.
        RPC_ChangeColor();
    }
    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority, Channel = RpcChannel.Reliable)]
    public void RPC_ChangeColor()
    {
        // The index cycles: with three colors, 2 becomes 3, which is above 2, so it wraps to 0.
        FlagColor++;
        if (FlagColor > Flagcolors.Count - 1)
        {
            FlagColor = 0;
        }
    }

    [UnityEngine.Scripting.Preserve]
    static void OnFlagColorChanged(Changed<Buoy> changed)
    {
        if (!changed.Behaviour.M_Buoy) return;

        Global.code.uiCombat.ChangeBuoyColor(changed.Behaviour.M_Buoy, changed.Behaviour.Flagcolors[changed.Behaviour.FlagColor]);
    }



    [UnityEngine.Scripting.Preserve]
    static void OnBuilderIDChanged(Changed<Buoy> changed)
    {
        if (!changed.Behaviour.M_Buoy) return;

        if(changed.Behaviour.M_MarkerType != MarkerType.Flag) 
            return;

        var mBuildingPiece = changed.Behaviour.GetComponent<BuildingPiece>();

        if (!mBuildingPiece) return;

        // A flag occupies a location only on the peer whose character built a faction flag while
        // standing in a location that the player faction does not own and whose power is zero or
        // less.
        if (mBuildingPiece.IsFactionFlag 
            && changed.Behaviour.BuilderID == Mainframe.code.SaveManager.CurrentCharacterGuid 
            && Global.code.Player.CurLocation 
            && Global.code.Player.CurLocation.MyFactionType != FactionType.Player
            && Global.code.Player.CurLocation.GetPower() <= 0)
        {
            // The previous owner faction and the location's save-reference id are stored so that
            // DestroySelf can return the location to that faction.
            changed.Behaviour.FactionID = (int)Global.code.Player.CurLocation.MyFactionType;
            changed.Behaviour.LocationID = ES3Internal.ES3ReferenceMgrBase.Current.Get(Global.code.Player.CurLocation.transform);
            Global.code.Player.CurLocation.OccupyCurrentLocation(FactionType.Player);
        }

        Global.code.uiCombat.ChangeBuoyColor(changed.Behaviour.M_Buoy, changed.Behaviour.Flagcolors[changed.Behaviour.FlagColor]);
    }

    public int FactionID;
    public long LocationID;
    public void DestroySelf(bool destroyByEnemy)
    {
        // The location is handed back only when both a faction and a location were recorded; the
        // reference is resolved back to a Transform that must carry a Location.
        if (FactionID != -1)
        {
            if (LocationID != -1)
            {
                Transform loc = (Transform)ES3Internal.ES3ReferenceMgrBase.Current.Get(LocationID);
                if (loc)
                {
                    if (loc.TryGetComponent<Location>(out Location _location))
                    {
                        Debug.LogError("  OccupyCurrentLocation  " + loc.name);
                        _location.OccupyCurrentLocation((FactionType)FactionID);
                    }
                }
            }
        }
    }
    private void OnDestroy()
    {
        // The UI marker is removed and the buoy is dropped from AllBuoy.
        if (Global.code && M_Buoy)
        {
            Global.code.uiCombat.RemoveBuoy(M_Buoy);
        }

        if (Global.code.AllBuoy.Contains(this))
        {
            Global.code.AllBuoy.Remove(this);
        }
    }
    /// <summary>
    /// This buoy owns a single BuoyData that is refilled on each call, so an earlier returned
    /// reference changes too, and callers must copy the values before calling again.
    /// </summary>
    public BuoyData GetBuoyData(int _BuildingID)
    {
        m_BuoyData.SetBuoyData(_BuildingID, this);
        return m_BuoyData;
    }

    public void LoadBuoy(BuoyData buoyData)
    {
        BuilderID = buoyData.BuilderID;
        stayPos = buoyData.stayPos;
        // The loaded FlagColor must be a valid index into Flagcolors.
        FlagColor = buoyData.FlagColor;
    }
}
public partial class BuoyData
{
    public int BuildingID;
    public int FlagColor;
    public System.Guid BuilderID;
    public Vector3 stayPos;

    /// <summary>
    /// This copies the buoy's current networked and saved fields, tagged with the given building
    /// id.
    /// </summary>
    public void SetBuoyData(int _BuildingID, Buoy buoy)
    {
        BuildingID = _BuildingID;
        FlagColor = buoy.FlagColor;
        stayPos = buoy.stayPos;
        BuilderID = buoy.BuilderID;
    }
}
