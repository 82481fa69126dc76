/*
 * Keeps a runtime navmesh for one area up to date. Awake creates an empty NavMeshData and
 * registers it with the navigation system. BuildNavMesh turns the Surface's NavMeshModifiers into
 * markups, collects build sources using the Surface's settings, and rebuilds that same data inside
 * the BuildingHolder's bounds. DestroyBaker unregisters the data and disables both the baker and
 * the Surface. Awake must run before either of the other methods, because both use the data and
 * the instance handle it creates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public partial class AreaNavBaker : MonoBehaviour
{
    public NavMeshSurface Surface;
    [SerializeField] private float updateRate;
    [SerializeField] private NavMeshData navMeshData;
    [SerializeField] private Vector3 navMeshSize;
    [SerializeField] private Vector3 center;
    List<NavMeshBuildSource> Sources;
    NavMeshDataInstance m_NavMeshDataInstance;
    public BuildingHolder M_BuildingHolder;

    /// <summary>
    /// These values are only defaults, because Unity applies serialized inspector values after the
    /// constructor runs.
    /// </summary>
    public AreaNavBaker()
    {
        navMeshSize = new Vector3(20, 20, 20);
        center = new Vector3(0, 0, 0);
        Sources = new List<NavMeshBuildSource>();
    }

    private void Awake()
    {
        navMeshData = new NavMeshData();
        // The returned handle is kept so that DestroyBaker can later remove exactly this data from
        // the navigation system.
        m_NavMeshDataInstance = NavMesh.AddNavMeshData(navMeshData);

        // BuildNavMesh reads M_Bounds from this component, so a BuildingHolder must be on the same
        // GameObject.
        M_BuildingHolder = GetComponent<BuildingHolder>();
    }

    public void DestroyBaker()
    {
        m_NavMeshDataInstance.Remove();
        enabled = false;
        Surface.enabled = false;
    }

    public void BuildNavMesh()
    {
        var bounds = M_BuildingHolder.M_Bounds;

        List<NavMeshBuildMarkup> markups = new List<NavMeshBuildMarkup>();
        List<NavMeshModifier> modifiers;

        // In Children mode only modifiers under the Surface's hierarchy count; otherwise every
        // active modifier in the scene applies.
        if (Surface.collectObjects == CollectObjects.Children)
        {
            modifiers = new List<NavMeshModifier>(Surface.GetComponentsInChildren<NavMeshModifier>());
        }
        else
        {
            modifiers = NavMeshModifier.activeModifiers;
        }

        for (int i = 0; i < modifiers.Count; ++i)
        {
            // Each markup applies the modifier's area override or ignore flag to everything under
            // that modifier's transform.
            markups.Add(new NavMeshBuildMarkup()
            {
                root = modifiers[i].transform,
                overrideArea = modifiers[i].overrideArea,
                area = modifiers[i].area,
                ignoreFromBuild = modifiers[i].ignoreFromBuild
            });
        }

        // Source collection makes the same choice: either the Surface's children or everything
        // inside the holder's bounds.
        if (Surface.collectObjects == CollectObjects.Children)
        {
            NavMeshBuilder.CollectSources(Surface.transform, Surface.layerMask, Surface.useGeometry, Surface.defaultArea, markups, Sources);
        }
        else
        {
            NavMeshBuilder.CollectSources(bounds, Surface.layerMask, Surface.useGeometry, Surface.defaultArea, markups, Sources);
        }
         
        // Rebuilds the data registered in Awake, limited to bounds, so the live navmesh changes
        // without being added again.
        NavMeshBuilder.UpdateNavMeshData(navMeshData, Surface.GetBuildSettings(), Sources, bounds);
    }
}
