using UnityEngine;

/// <summary>
/// Stand-in for the Realistic FPS Prefab kit's PlayerWeapons, with the members the game added
/// (static code, StartWithQuickSlot, HeadLight). Selecting a weapon puts a held-weapon object
/// with a WeaponBehavior under this one; holstering removes it. Lives in src because it holds
/// the project's HeadLight.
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
        var held = new GameObject(weaponPrefab.name + " (held)");
        held.transform.SetParent(transform, false);
        var behavior = held.AddComponent<WeaponBehavior>();
        behavior.WeaponItem = weaponPrefab.GetComponent<Item>();
        behavior.WeaponAnimatorComponent = held.AddComponent<Animator>();
        behavior.CameraAnimatorComponent = behavior.WeaponAnimatorComponent;
        behavior.InitDone = true;
        CurrentWeaponBehaviorComponent = behavior;
    }

    WeaponBehavior _hands;

    // As in the kit, holstering selects the empty hands (weapon 0): there is always a current weapon.
    public void HolsterCurrentWeapon()
    {
        if (CurrentWeaponBehaviorComponent && CurrentWeaponBehaviorComponent != _hands) Destroy(CurrentWeaponBehaviorComponent.gameObject);
        if (!_hands)
        {
            _hands = new GameObject("Unarmed").AddComponent<WeaponBehavior>();
            _hands.transform.SetParent(transform, false);
        }
        CurrentWeaponBehaviorComponent = _hands;
    }
}
