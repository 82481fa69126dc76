/*
 * Enabling creates empty nav mesh data, registers it with the navigation system and bakes it at
 * once. Bake can be called again later to rebuild from the colliders now inside the box, and
 * disabling unregisters the data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Bakes a nav mesh for the box around this object (a boat deck), on request.
/// </summary>
public class LocalNavMeshBuilder : MonoBehaviour
{
    [SerializeField] private Vector3 size = new Vector3(20f, 10f, 20f);
    [SerializeField] private LayerMask layerMask = ~0;
    [SerializeField] private NavMeshBuildSettings buildSettings = new NavMeshBuildSettings { agentRadius = 0.5f, agentHeight = 2f, agentSlope = 45f, agentClimb = 0.4f };

    private NavMeshData _navMesh;
    private NavMeshDataInstance _instance;
    private readonly List<NavMeshBuildSource> _sources = new List<NavMeshBuildSource>();

    private void OnEnable()
    {
        _navMesh = new NavMeshData();
        _instance = NavMesh.AddNavMeshData(_navMesh);
        Bake();
    }

    private void OnDisable()
    {
        _instance.Remove();
    }

    public void Bake()
    {
        // Before the first OnEnable there is no data to update, so a call does nothing.
        if (_navMesh == null) return;
        // The box is centred on the current position and stays axis-aligned in world space, so the
        // object's rotation does not turn it.
        var bounds = new Bounds(transform.position, size);
        NavMeshBuilder.CollectSources(bounds, layerMask, NavMeshCollectGeometry.PhysicsColliders, 0, new List<NavMeshBuildMarkup>(), _sources);
        NavMeshBuilder.UpdateNavMeshData(_navMesh, buildSettings, _sources, bounds);
    }
}
