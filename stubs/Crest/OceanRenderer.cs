// Stand-in for Crest (ocean asset): a flat sea at height 0 seen from a view camera. Not the real asset.
using UnityEngine;

namespace Crest
{
    public class OceanRenderer : MonoBehaviour
    {
        public static OceanRenderer Instance { get; private set; }

        public float _globalWindSpeed = 150f;
        Camera viewCamera;

        public Camera ViewCamera
        {
            get => viewCamera != null ? viewCamera : Camera.main;
            set => viewCamera = value;
        }

        // Height of the view camera above the sea surface (sea level is y = 0).
        public float ViewerHeightAboveWater
        {
            get
            {
                var cam = ViewCamera;
                return cam != null ? cam.transform.position.y : 0f;
            }
        }

        void Awake() => Instance = this;

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
