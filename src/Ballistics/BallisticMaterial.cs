using UnityEngine;

namespace Ballistics
{
    /// <summary>
    /// Stand-in for the Ballistics kit's BallisticMaterial: names the effect spawned where a
    /// bullet strikes.
    /// </summary>
    [CreateAssetMenu(menuName = "Ballistics/Ballistic Material")]
    public class BallisticMaterial : ScriptableObject
    {
        public ImpactObject impactObject;
    }
}
