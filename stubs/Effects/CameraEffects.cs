// Stand-in for camera image-effect assets (Standard Assets Blur, Frost, Camera Filter Pack water drops, blood overlay): hold their settings; draw nothing. Not the real assets.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Blur : MonoBehaviour { }
}

public class FrostEffect : MonoBehaviour
{
    public float FrostAmount;
}

public class CameraFilterPack_AAA_WaterDropPro : MonoBehaviour
{
    public float Distortion = 64f;
}

public class BleedBehavior : MonoBehaviour
{
    public static float BloodAmount;
}
