using UnityEngine;

namespace Ballistics
{
    /// <summary>
    /// Stand-in for the Ballistics kit's ImpactObject: the effect placed on a struck surface.
    /// </summary>
    public class ImpactObject : MonoBehaviour
    {
        public virtual void Impact(SurfaceImpactInfo surfaceImpactInfo)
        {
            transform.forward = surfaceImpactInfo.rayHit.normal;
        }
    }
}
