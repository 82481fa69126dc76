/*
 * Connects buildings with wires. A pair may connect only if one side has an ElectricGenerator and
 * the other does not, and neither is the other or already linked, and the other side is below its
 * maxConnections. Initialize spawns a preview Wire. Connect records the link on both sides, names
 * the used connect points after the partner's network ID, asks the generator side to recompute its
 * supply and finishes the wire model. Disconnect and DisconnectAll only send requests through the
 * global data, while RPCDisconnect and RPCDisconnectAll undo links locally and reset the point
 * names to "Null", which marks a free point.
 */
using System.Collections.Generic;

using Fusion;
using UnityEngine;

public class WireComponent : MonoBehaviour
{
    [Header("最大连接距离")]
    [Header("最大连接数量")]
    public int maxConnections = 1;
    /// <summary>
    /// Each point's name is its state: "Null" means free, and otherwise the name is the partner's
    /// NetworkObject Id as a string.
    /// </summary>
    public List<Transform> ConnectPoints = new List<Transform>();
    [Header("电量消耗")]
    public float Consumption;

    /// <summary>
    /// Kept on both sides: Connect and RPCDisconnect always add or remove the link on both
    /// components.
    /// </summary>
    public List<WireComponent> connections = new List<WireComponent>();

    public bool IsWorking;
    private bool isHead;
    private LineRenderer lineRenderer;
    private bool isWorking;

    [HideInInspector]
    public Wire CurWire;
    public ElectricGenerator M_ElectricGenerator;
    /// <summary>
    /// Maps each partner to the Wire between them. Both sides store the same Wire instance.
    /// </summary>
    public Dictionary<WireComponent, Wire> wires = new Dictionary<WireComponent, Wire>();
    [SerializeField]
    private Interaction interaction;
    [HideInInspector]
    public BuildingPiece M_buildingPiece;
    private void Awake()
    {
        M_ElectricGenerator = GetComponent<ElectricGenerator>();
        M_buildingPiece = GetComponent<BuildingPiece>();
    }

    public void Initialize(bool isHead)
    {
        this.isHead = isHead;
        // Each call spawns a new preview wire tied to this component.
        CurWire = Utility.Instantiate<Wire>(RM.code.WirePrefab);
        CurWire.Init(this);
        lineRenderer = CurWire.lineRenderer;
        if (isHead)
        {
            // For the head, the player's current wire is this component, which lets Update here
            // cancel it with a right click.
            Global.code.Player.CurWire = this;
            isWorking = true;
        }
        Global.code.uiCombat.ShowWirePenal();
        interaction.RefreshDisplay();
    }
    public void Connect(WireComponent other, int startIndex, int endIndex, Wire wire = null)
    {
        // Checked from both sides because maxConnections belongs to each side. For example, a lamp
        // that is not full still cannot join a generator that is already full.
        if (CanConnect(other) && other.CanConnect(this))
        {
            connections.Add(other);
            other.connections.Add(this);
            // With no wire given, the local preview becomes the stored wire.
            if (!wire)
            {
                // ContainsKey keeps Dictionary.Add from throwing when an entry for this pair
                // already exists.
                if (!wires.ContainsKey(other))
                {
                    wires.Add(other, CurWire);
                }
                if (!other.wires.ContainsKey(this))
                {
                    other.wires.Add(this, CurWire);
                }
            }
            else
            {
                if (!wires.ContainsKey(other))
                {
                    wires.Add(other, wire);
                }
                if (!other.wires.ContainsKey(this))
                {
                    other.wires.Add(this, wire);
                }
            }
            // Marks the points used at both ends so that GetAvailablePoint skips them and
            // RPCDisconnect can find them again.
            ConnectPoints[startIndex].name = other.GetComponent<NetworkObject>().Id.ToString();
            other.ConnectPoints[endIndex].name = GetComponent<NetworkObject>().Id.ToString();
            // CanConnect guarantees that exactly one side has a generator, so supply is recomputed
            // once, for its partner.
            if (M_ElectricGenerator)
            {
                M_ElectricGenerator.CalculateSupply(other, true);
            }
            if (other.M_ElectricGenerator)
            {
                other.M_ElectricGenerator.CalculateSupply(this, true);
            }
            isWorking = false;
            interaction.RefreshDisplay();
            other.interaction.RefreshDisplay();
            // Finishing the wire stops its aiming Update and leaves the line where it is.
            if (!wire)
            {
                CurWire.CreateModel();
            }
            else
            {
                wire.CreateModel();
            }
        }

    }
    public bool CanConnect(WireComponent other)
    {
        // Examples: generator to lamp is true, lamp to lamp and generator to generator are false,
        // and any component to itself is false.
        return (other.connections.Count < other.maxConnections && !connections.Contains(other) && other != this)
            && ((M_ElectricGenerator && other.M_ElectricGenerator == null) || (M_ElectricGenerator == null && other.M_ElectricGenerator));
    }
    public bool Full()
    {
        return connections.Count >= maxConnections;
    }
    /// <summary>
    /// Only sends the request. RPCDisconnect does the actual removal.
    /// </summary>
    public void Disconnect(WireComponent other)
    {
        if (GlobalDataHelper.IsGlobalDataValid())
        {
            Mainframe.code.M_GlobalData.WireDisconnect(GetComponent<NetworkObject>().Id, other.GetComponent<NetworkObject>().Id);
        }
    }
    public void RPCDisconnect(WireComponent other)
    {
        if (connections.Contains(other))
        {
            connections.Remove(other);
            other.connections.Remove(this);
            // The shared wire is destroyed once, and the entries on both sides are removed.
            if (wires[other])
            {
                Destroy(wires[other].gameObject);
            }
            if (wires.ContainsKey(other))
            {
                wires.Remove(other);
            }
            if (other.wires.ContainsKey(this))
            {
                other.wires.Remove(this);
            }

            interaction.RefreshDisplay();
            other.interaction.RefreshDisplay();
            // Frees the point at each end by matching the partner's ID name, which returns it to
            // GetAvailablePoint.
            ConnectPoints.Find(t => t.name == other.GetComponent<NetworkObject>().Id.ToString()).name = "Null";
            other.ConnectPoints.Find(t => t.name == GetComponent<NetworkObject>().Id.ToString()).name = "Null";
            if (M_ElectricGenerator)
            {
                M_ElectricGenerator.CalculateSupply(other, false);
            }
            if (other.M_ElectricGenerator)
            {
                other.M_ElectricGenerator.CalculateSupply(this, false);
            }

        }
    }
    public void DisconnectAll()
    {
        Mainframe.code.M_GlobalData.WireDisconnectAll(GetComponent<NetworkObject>().Id);
    }
    public void RPCDisconnectAll()
    {
        // Counts down because RPCDisconnect removes entries from connections during the loop.
        for (int i = connections.Count - 1; i >= 0; i--)
        {
            if (connections[i])
                RPCDisconnect(connections[i]);
        }
    }
    /// <summary>
    /// Returns the first point named "Null", or this object's own transform when none is free.
    /// </summary>
    public Transform GetAvailablePoint()
    {
        for (int i = 0; i < ConnectPoints.Count; i++)
        {
            if (ConnectPoints[i].name == "Null")
            {
                return ConnectPoints[i];
            }
        }
        return transform;
    }
    public int GetAvailablePointindex(Transform point)
    {
        for (int i = 0; i < ConnectPoints.Count; i++)
        {
            if (ConnectPoints[i] == point)
            {
                return i;
            }
        }
        // Returns 0 when the point is not in the list, which includes the transform fallback from
        // GetAvailablePoint.
        return 0;
    }
    private void Update()
    {
        // A right click cancels only while this component holds the player's current wire.
        if (Global.code.Player.CurWire == this && Input.GetMouseButtonDown(1))
        {
            CancelConnect();
        }
    }
    public void CancelConnect()
    {
        Global.code.Player.CurWire = null;
        isWorking = false;
        if (CurWire)
        {
            Destroy(CurWire.gameObject);
        }
        CurWire = null;
        Destroy(lineRenderer);
        Global.code.uiCombat.HideWirePenal();
    }
}
