// Stand-in for NWH Dynamic Water Physics 2 (buoyancy asset): an object that knows whether it touches the sea (level y = 0). Not the real asset.
using UnityEngine;

namespace NWH.DWP2.WaterObjects
{
    public class WaterObject : MonoBehaviour
    {
        public bool IsTouchingWater() => transform.position.y < 0f;
    }
}
