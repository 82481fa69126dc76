/*
 * Lets the player lay out a wire from an origin WireComponent by aiming at the screen centre. Each
 * frame until it is finished, it raycasts and colours the line: white for plain ground, green for
 * a valid target, red for an invalid target or no hit. A left click either commits the connection
 * or places a node between the ends. The drawn path runs from the origin's free point, through the
 * placed nodes, to the target's free point or the hit point. Init must be called before Update
 * does anything. CreateDisplayModel instead draws a finished wire from a given path.
 */
using System.Collections.Generic;

using Fusion;
using UnityEngine;

public partial class Wire : MonoBehaviour
{
    public GameObject NodeModel;

    public LineRenderer lineRenderer;
    public float length = 1;

    /// <summary>
    /// These fields carry the raycast from one frame to the next.
    /// </summary>
    private Ray m_ray;
    private RaycastHit hit;
    /// <summary>
    /// Set by Init. While it is null, Update does nothing.
    /// </summary>
    private WireComponent OriTransform;

    /// <summary>
    /// Set by CreateModel once a connection is made, which freezes the line as it was last drawn.
    /// </summary>
    private bool IsFinished;
    public LayerMask M_layerMask;
    public LayerMask CheakConnectLayer;

    public Collider[] colliders;
    public WireComponent ConnectTarget;
    public int StartIndex;
    public int EndIndex;
    /// <summary>
    /// Holds the intermediate nodes the player has placed, not counting either end.
    /// </summary>
    public List<Vector3> Points = new List<Vector3>();
    private Vector3[] path;
    public Vector3[] WirePoints;
    void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        IsFinished = false;
    }
    public void Update()
    {
        if (!OriTransform)
        {
            return;
        }
        if (IsFinished)
        {
            return;
        }
        // Rays start from the screen centre and reach 50 units, limited to M_layerMask.
        m_ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));
        if (Physics.Raycast(m_ray, out hit, 50, M_layerMask))
        {
            lineRenderer.material.color = Color.white;
            // Cleared on every hit so that a target from an earlier frame does not carry over.
            ConnectTarget = null;
            // Targets are found through a hit body part whose mainObj carries a WireComponent.
            if (hit.collider.TryGetComponent(out DamageableBodyPart a) &&
                a.mainObj.TryGetComponent(out WireComponent b))
            {
                ConnectTarget = b;
            }
            if (ConnectTarget)
            {
                if (!OriTransform.CanConnect(ConnectTarget))
                {
                    lineRenderer.material.color = Color.red;
                }
                else
                {
                    lineRenderer.material.color = Color.green;
                }
            }
            if (Input.GetMouseButtonDown(0))
            {
                if (ConnectTarget)
                {
                    // CanConnect is checked again at the click. The path sent is the one built at
                    // the end of the previous frame.
                    if (OriTransform.CanConnect(ConnectTarget) && GlobalDataHelper.IsGlobalDataValid())
                    {
                        Global.code.Player.CurWire = null;
                        Global.code.uiCombat.HideWirePenal();
                        // The connection goes through the global network data using both objects'
                        // IDs and the indices of their current free points. This preview then
                        // consumes one rubber and destroys itself.
                        Mainframe.code.M_GlobalData.WireConnect(OriTransform.GetComponent<NetworkObject>().Id, ConnectTarget.GetComponent<NetworkObject>().Id, path, OriTransform.GetAvailablePointindex(OriTransform.GetAvailablePoint()), ConnectTarget.GetAvailablePointindex(ConnectTarget.GetAvailablePoint()));
                        Global.code.Player.ConsumeItem(RM.code.Rubber.ItemID, 1);

                        Destroy(gameObject);
                    }
                }
                else
                {
                    // Allows at most 8 placed nodes, so a path has at most 10 points. With 8
                    // nodes, 8+2 reaches 10 and the player gets a hint instead.
                    if (Points.Count + 2 >= 10) 
                    {
                        Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.MaxConnectPointHint.GetLocalizedString(), Color.red, -99f);
                    }
                    else 
                    {
                        Points.Add(hit.point);
                        Transform node = Instantiate(NodeModel, transform).transform;
                        node.position = hit.point;
                        node.rotation = Quaternion.identity;
                    }
                }
            }
        }
        else
        {
            lineRenderer.material.color = Color.red;
        }

        // The path is rebuilt every frame with the origin first, the end last and the nodes in the
        // order they were placed.
        path = new Vector3[Points.Count + 2];
        path[0] = OriTransform.GetAvailablePoint().position;
        if (!ConnectTarget)
        {
            // With no target, the line ends at the last raycast hit.
            path[path.Length - 1] = hit.point;
        }
        else
        {
            path[path.Length - 1] = ConnectTarget.GetAvailablePoint().position;
        }
        for (int i = 0; i < Points.Count; i++)
        {
            path[i + 1] = Points[i];
        }

        lineRenderer.positionCount = path.Length;
        lineRenderer.SetPositions(path);
    }
    public void Init(WireComponent ori)
    {
        OriTransform = ori;
        lineRenderer.startWidth = 0.02f;
        lineRenderer.endWidth = 0.02f;
    }
    public void CreateModel()
    {
        IsFinished = true;
    }
    /// <summary>
    /// Draws a finished wire in black from a given path and puts a node model at each inner point.
    /// The two ends get no node.
    /// </summary>
    public void CreateDisplayModel(Vector3[] vector3s)
    {
        lineRenderer.startWidth = 0.02f;
        lineRenderer.endWidth = 0.02f;
        lineRenderer.material.color = Color.black;
        lineRenderer.positionCount = vector3s.Length;
        lineRenderer.SetPositions(vector3s);
        for (int i = 0; i < vector3s.Length; i++)
        {
            if (i != 0 && i != vector3s.Length - 1)
            {
                Transform node = Instantiate(NodeModel, transform).transform;
                node.position = vector3s[i];
                node.rotation = Quaternion.identity;
            }
        }
    }
}
