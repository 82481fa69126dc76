using UnityEngine;

/// <summary>
/// Stand-in for the Realistic FPS Prefab kit's WeaponBehavior (the weapon in the player's hands),
/// with the members the game added (WeaponItem, InitDone, MetalDetector,
/// ReFreshWaterBucketState). Lives in src because it holds the project's Item and MetalDetector.
/// </summary>
public class WeaponBehavior : MonoBehaviour
{
    public Item WeaponItem;
    public bool InitDone;
    public bool zoomIsBlock;
    public Animator WeaponAnimatorComponent;
    public Animator CameraAnimatorComponent;
    public MetalDetector MetalDetector;
    public int KickCount;

    /// <summary>The recoil of one shot; counted, as there is no view to move.</summary>
    public void WeaponKick()
    {
        KickCount++;
    }

    /// <summary>The held bucket's water model follows the item's water; nothing to show here.</summary>
    public void ReFreshWaterBucketState()
    {
    }
}
