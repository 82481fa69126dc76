/*
 * Keeps a boat built from rafts upright and moving. FixedUpdate eases pitch and roll back toward
 * level. AddForce scales an engine's push by how many rafts the boat has. ChangeCenter moves the
 * boat's origin to the rafts' average horizontal position and then rebakes its local navigation
 * mesh, using the components Awake caches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NWH.DWP2.WaterObjects;

public partial class BoatController : MonoBehaviour
{
    [Tooltip("旋转lerp速率")]
    public float RotationLerpRate; // lerp rate for the rotation of the boat
    [Space(25)]
    public WaterObject M_WaterObject;
    
    
    [HideInInspector] public Rigidbody M_Rigidbody;
    [SerializeField] public List<Engine> engines = new List<Engine>();
    [SerializeField] public List<Transform> Rafts = new List<Transform>();
    public LocalNavMeshBuilder M_LocalNavMeshBuilder;
    private Vector3 tempEngineForce;

    private void Awake()  
    {  
        M_Rigidbody = transform.GetComponent<Rigidbody>();
        M_LocalNavMeshBuilder = GetComponent<LocalNavMeshBuilder>();
    }

    void Start()
    {
    }

    private void FixedUpdate()
    {
        // The target keeps only the y and w parts of the current rotation, so each step pulls x
        // and z rotation toward zero while keeping the heading.
        transform.rotation = Quaternion.Lerp(transform.rotation, new Quaternion(0f, transform.rotation.y, 0, transform.rotation.w), RotationLerpRate * Time.deltaTime);
    }

    /// <summary>
    /// The net push is tempEngineForce times Rafts.Count. With 3 rafts that is 3 × force/2.5 = 1.2
    /// × force. With 10 rafts it is 10 × (2 × force/10) = 2 × force. With 25 rafts it is 25 ×
    /// force/25 = force. With no rafts nothing is applied.
    /// </summary>
    public void AddForce(Vector3 _force, Engine _engine = null)
    {
        if(_engine != null)
        {
            // The Contains check registers each engine only once however often it calls.
            if (!engines.Contains(_engine))
            {
                engines.Add(_engine);
            }
        }
        if(Rafts.Count <= 5)
        {
            tempEngineForce = _force / 2.5f;
        }
        else if(Rafts.Count > 5 && Rafts.Count < 20)
        {
            tempEngineForce = _force * 2 / Rafts.Count;
        }
        else
        {
            tempEngineForce = _force / Rafts.Count;
        }
        for (int i = 0; i < Rafts.Count; i++)
        {
            M_Rigidbody.AddForce(tempEngineForce, ForceMode.Force);
        }
    }

    public bool IfEngineRunning()
    {
        return false;
    }

    bool isChangingPosition = false;
    public void ChangeCenter()
    {
        if (Rafts.Count > 0)
        {
            isChangingPosition = true;
            // Rafts[0] is unparented while the boat moves, so it stays where it is in the world,
            // and is then parented again.
            Rafts[0].SetParent(null);
            transform.position = Calculate_CenterPoint(Rafts);
            Rafts[0].SetParent(transform);
            isChangingPosition = false;
            M_LocalNavMeshBuilder.Bake();
        }
    }

    public void Aboard()
    {

    }
    public void Disembark()
    {

    }

    /// <summary>
    /// Averages only x and z and keeps the boat's own y. For example, rafts at x 0 and 4 give x 2.
    /// ChangeCenter calls it only with at least one raft.
    /// </summary>
    public Vector3 Calculate_CenterPoint(List<Transform> Points)
    {
        int numberOfPositions = Points.Count;
        float totalX = 0;
        float totalZ = 0;

        foreach (Transform point in Points)
        {
            totalX += point.transform.position.x;
            totalZ += point.transform.position.z;
        }

        totalX /= numberOfPositions;
        totalZ /= numberOfPositions;

        return new Vector3(totalX, transform.position.y, totalZ);
    }
}
