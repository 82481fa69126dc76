/*
 * Groups building pieces under one transform, tracks a world-space bounds box for that group, and
 * rebuilds its navigation mesh. On Awake the holder adds itself to the shared
 * Global.code.BuildingHolders list, but only when WorldScene.code is set, and it removes itself on
 * destroy. ChangeCenterAndSize merges overlapping interactive holders into this one, then
 * recomputes bounds from renderers and rebakes. InItByLoad performs only the bounds and rebake
 * steps.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BuildingHolder : MonoBehaviour
{
    private AreaNavBaker M_AreaNavBaker;
    public Bounds M_Bounds;
    public List<BuildingPiece> m_Pieces = new List<BuildingPiece>();
    public bool Interactive;
    public int HolderID;

    private List<BuildingHolder> IntersectsBounds = new List<BuildingHolder>();
    private List<BuildingPiece> tempGroup = new List<BuildingPiece>();

    void Awake()
    {
        Interactive = true;
        M_AreaNavBaker = GetComponent<AreaNavBaker>();
        // The starting box is centred on the transform and sized from the nav surface; merges and
        // loads later replace it with renderer bounds.
        M_Bounds = new Bounds(transform.position, M_AreaNavBaker.Surface.size);

        if (WorldScene.code && !Global.code.BuildingHolders.Contains(this))
        {
            Global.code.BuildingHolders.Add(this);
        }
    }
    public void OnDestroy()
    {
        if (Global.code.BuildingHolders.Contains(this))
        {
            Global.code.BuildingHolders.Remove(this);
        }
    }
    public bool HasCollider(Collider col)
    {
        for (int i = 0; i < m_Pieces.Count; i++)
        {
            if (m_Pieces[i].HasCollider(col))
            {
                return true;
            }
        }

        return false;
    }

    public void AddPiece(BuildingPiece piece)
    {
        if (!m_Pieces.Contains(piece))
        {
            if (piece.transform.parent != transform)
            {
                piece.transform.SetParent(transform);
            }

            m_Pieces.Add(piece);
        }
    }

    public void Bake()
    {
        Debug.Log(" M_AreaNavBaker !!!!!!!");
        M_AreaNavBaker.BuildNavMesh();
    }
    public bool CantInteract()
    {
        // A holder counts as unusable only when it has no listed pieces, no children, and its
        // Interactive flag is false.
        return m_Pieces.Count == 0 && transform.childCount == 0 && !Interactive;
    }
    public void ChangeCenterAndSize()
    {
        IntersectsBounds.Clear();

        M_Bounds.center = transform.position;
        M_Bounds.size = M_AreaNavBaker.Surface.size;


        for (int i = 0; i < Global.code.BuildingHolders.Count; i++)
        {
            // Compares against each other holder's stored M_Bounds, which may be renderer bounds
            // from its last merge or load rather than its surface size.
            if ((Global.code.BuildingHolders[i] != this && !Global.code.BuildingHolders[i].CantInteract()) && M_Bounds.Intersects(Global.code.BuildingHolders[i].M_Bounds))
            {
                IntersectsBounds.Add(Global.code.BuildingHolders[i]);
            }
        }

        for (int i = 0; i < IntersectsBounds.Count; i++)
        {
            for (int p = 0; p < IntersectsBounds[i].m_Pieces.Count; p++)
            {
                if (IntersectsBounds[i].m_Pieces[p] != null)
                {
                    IntersectsBounds[i].m_Pieces[p].Building = this;
                    // Appended directly, without AddPiece's duplicate check or reparenting; the
                    // child loop below handles parenting.
                    this.m_Pieces.Add(IntersectsBounds[i].m_Pieces[p]);
                }
            }


            // Walks backwards because SetParent removes the child from this list, which would
            // shift the indices still to be visited.
            for (int j = IntersectsBounds[i].transform.childCount - 1; j >= 0; j--)
            {
                if (IntersectsBounds[i].transform.GetChild(j).TryGetComponent<BuildingPiece>(out var piece))
                {
                    // Boats, helicopters, buoys and fish traps stay under their old holder.
                    if(!piece.M_Boat && !piece.M_Helicopter && !piece.M_Buoy &&  !piece.M_FishTrap)IntersectsBounds[i].transform.GetChild(j).SetParent(this.transform);
                }



            }
            IntersectsBounds[i].m_Pieces.Clear();

        }
        foreach (BuildingHolder item in IntersectsBounds)
        {
            // Merged holders stop counting as interactive and lose their baker.
            item.Interactive = false;
            item.M_AreaNavBaker.DestroyBaker();
        }



        // The new box encloses every renderer under this object, including adopted pieces.
        M_Bounds = GetBounds(gameObject);

        Bake();
    }
    public void InItByLoad()
    {
        M_Bounds = GetBounds(gameObject);

        Bake();
    }
    private Bounds GetBounds(GameObject g)
    {
        var renderers = g.GetComponentsInChildren<Renderer>();
        // With no renderers, the result is a zero-size box at the origin.
        if (renderers.Length == 0) return default(Bounds);
        var bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }
        return bounds;
    }
    public Vector3 Calculate_CenterPoint(List<BuildingPiece> Points)
    {
        int TotalPoints = Points.Count;

        if (TotalPoints == 0)
        {
            return transform.position;
        }

        float x = 0f;
        float z = 0f;
        float y = 0f;

        foreach (BuildingPiece Point in Points)
        {
            if (Point != null)
            {
                x += Point.transform.position.x;
                z += Point.transform.position.z;
                y += Point.transform.position.y;
            }

        }

        // Divides by the full count, including null entries; for example, pieces at x=2 and x=4
        // plus one null entry give x=2.
        x /= TotalPoints;
        z /= TotalPoints;
        y /= TotalPoints;

        return new Vector3(x, y, z);
    }

    public void SetID()
    {
        // Zero is treated as unassigned, so an existing ID is kept.
        if (HolderID == 0)
        {
            HolderID = GetInstanceID();
        }
    }
}
