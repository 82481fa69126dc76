// Stand-in for camera controller scripts from asset packs (Standard Assets SimpleMouseRotator, the URP template SimpleCameraController, CameraControl): switched on and off by the game. Not the real scripts.
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    public class SimpleMouseRotator : MonoBehaviour
    {
        Quaternion original;
        bool stored;

        void Awake() { original = transform.localRotation; stored = true; }

        // Turns the object back to the rotation it started with.
        public void Reset()
        {
            if (stored) transform.localRotation = original;
        }
    }
}

namespace UnityTemplateProjects
{
    public class SimpleCameraController : MonoBehaviour { }
}

public class CameraControl : MonoBehaviour { }
