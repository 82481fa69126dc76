using UnityEngine;

/// <summary>
/// Stand-in for the Realistic FPS Prefab kit's PlayerWeapons, with the members the game added
/// (static code, StartWithQuickSlot, HeadLight). Selecting a weapon brings the drawn item's own
/// object into the hands (at eye height, facing the player's way) with a WeaponBehavior on it and
/// sets the player's weaponInHand; holstering puts it back where it lay. Lives in src because it
/// holds the project's HeadLight.
/// </summary>
public class PlayerWeapons : MonoBehaviour
{
    public static PlayerWeapons code;

    public bool StartWithQuickSlot;
    public HeadLight HeadLight;
    public WeaponBehavior CurrentWeaponBehaviorComponent;

    private void Awake()
    {
        code = this;
        if (!HeadLight) HeadLight = GetComponentInChildren<HeadLight>(true);
        HolsterCurrentWeapon();
    }

    public void SelectWeaponByPrefab(Transform weaponPrefab)
    {
        HolsterCurrentWeapon();
        if (!weaponPrefab) return;
        _heldFrom = weaponPrefab.parent;
        weaponPrefab.SetParent(transform, false);
        weaponPrefab.localPosition = Vector3.up * FPSRigidBodyWalker.code.eyeHeight;
        weaponPrefab.localRotation = Quaternion.identity;
        var behavior = weaponPrefab.GetComponent<WeaponBehavior>();
        if (!behavior) behavior = weaponPrefab.gameObject.AddComponent<WeaponBehavior>();
        behavior.WeaponItem = weaponPrefab.GetComponent<Item>();
        if (!behavior.WeaponAnimatorComponent) behavior.WeaponAnimatorComponent = weaponPrefab.GetComponent<Animator>();
        if (!behavior.WeaponAnimatorComponent) behavior.WeaponAnimatorComponent = weaponPrefab.gameObject.AddComponent<Animator>();
        behavior.CameraAnimatorComponent = behavior.WeaponAnimatorComponent;
        behavior.MetalDetector = weaponPrefab.GetComponentInChildren<MetalDetector>(true);
        CurrentWeaponBehaviorComponent = behavior;
        Global.code.Player.weaponInHand = weaponPrefab.GetComponent<WeaponRaycast>();
        weaponPrefab.gameObject.SetActive(true);
        behavior.Draw();
        behavior.InitDone = true;
    }

    WeaponBehavior _hands;
    Transform _heldFrom;

    // As in the kit, holstering selects the empty hands (weapon 0): there is always a current weapon.
    public void HolsterCurrentWeapon()
    {
        var held = CurrentWeaponBehaviorComponent;
        if (held && held != _hands)
        {
            held.Holster();
            held.InitDone = false;
            if (_heldFrom) held.transform.SetParent(_heldFrom, false);
            held.gameObject.SetActive(false);
        }
        if (Global.code && Global.code.Player) Global.code.Player.weaponInHand = null;
        if (!_hands)
        {
            _hands = new GameObject("Unarmed").AddComponent<WeaponBehavior>();
            _hands.transform.SetParent(transform, false);
        }
        CurrentWeaponBehaviorComponent = _hands;
    }
}
