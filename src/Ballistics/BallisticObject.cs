using UnityEngine;

namespace Ballistics
{
    /// <summary>
    /// Stand-in for the Ballistics kit's BallisticObject: a surface that bullets hit, with the
    /// material that picks the impact effect. Lives in src because its Impact takes the
    /// project's ImpactInfo.
    /// </summary>
    public class BallisticObject : MonoBehaviour
    {
        public BallisticMaterial ballisticMaterial;

        public virtual void Impact(ImpactInfo impactInfo)
        {
        }
    }
}
