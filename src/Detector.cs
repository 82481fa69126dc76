/*
 * Every two seconds, starting one second after Start, the instance with state authority box-tests
 * its area for colliders on CheckLayerMask. The first hit that is a body part of a live networked
 * character turns on the nearest siren. Bounds turns the serialized local box into a world-space
 * box, used by both the overlap query and the selection gizmo.
 */
using UnityEngine;

public class Detector : MonoBehaviour
{
    public LayerMask CheckLayerMask;
    [SerializeField]
    private Bounds m_Bounds;
    public Bounds Bounds
    {
        get
        {
            // The center offset goes through TransformVector, so rotation and scale move it, but
            // the size stays the unscaled local size. Bounds cannot hold a rotation, so the
            // overlap query passes transform.rotation on its own.
            return new Bounds(transform.position + transform.TransformVector(m_Bounds.center),
                m_Bounds.size);
        }
    }
    BuildingPiece buildingPiece;
    Siren siren;
    private void Start()
    {
        InvokeRepeating("CheckState", 1, 2);
        buildingPiece = GetComponent<BuildingPiece>();
    }

    void CheckState()
    {
        // Skips the check while the piece has no network object yet, and on peers without state
        // authority, so only one peer triggers sirens.
        if (!buildingPiece.Object)
            return;
        if (!buildingPiece.Object.HasStateAuthority)
            return;
        // Collide makes trigger colliders count as hits too.
        Collider[] collides = Physics.OverlapBox(Bounds.center, Bounds.extents, transform.rotation, CheckLayerMask, QueryTriggerInteraction.Collide);
        foreach (Collider item in collides)
        {
            if (item.GetComponent<DamageableBodyPart>() && item.GetComponent<DamageableBodyPart>().mainObj && item.GetComponent<DamageableBodyPart>().mainObj.TryGetComponent(out Character chara) && chara.Object && chara.IsDead == false)
            {
                siren = GetNearestSiren();
                if (siren)
                {
                    siren.ChangeState(true);
                }
                // Stops at the first living character, so a check changes at most one siren
                // however many targets are inside.
                break;
            }
        }
    }

    Siren GetNearestSiren()
    {
        return Utility.GetNearestObject(WorldScene.code.Sirens, transform, 10000).
            GetComponent<Siren>();
    }

    private void OnDrawGizmosSelected()
    {
        var currentMatrix = Gizmos.matrix;

        Gizmos.color = Color.yellow;
        Gizmos.matrix = Matrix4x4.TRS(transform.position + transform.TransformVector(m_Bounds.center), transform.rotation, m_Bounds.size);
        Gizmos.DrawWireCube(Vector3.zero, Vector3.one);

        Gizmos.matrix = currentMatrix;
    }
}
