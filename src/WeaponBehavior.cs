using UnityEngine;

/// <summary>
/// Stand-in for the Realistic FPS Prefab kit's WeaponBehavior (the weapon in the player's hands),
/// with the members the game added (WeaponItem, InitDone, MetalDetector,
/// ReFreshWaterBucketState). Only the kit's part that the game's classes need: the fire input
/// (Mouse0) shoots a gun through its WeaponRaycast and spends the round, swings a melee weapon
/// through the animator receiver's attack events, throws a grenade and casts or reels in a rod;
/// the reload input (R) reloads a gun from the rounds in the bag; a drawn scooter, metal detector
/// or welder is switched on and is switched off when holstered. Lives in src because it holds the
/// project's Item and MetalDetector.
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

    private float _nextFire;

    /// <summary>The recoil of one shot; counted, as there is no view to move.</summary>
    public void WeaponKick()
    {
        KickCount++;
    }

    /// <summary>The held bucket's water model follows the item's water; nothing to show here.</summary>
    public void ReFreshWaterBucketState()
    {
    }

    public void Draw()
    {
        if (TryGetComponentInChildren(out HandheldSwimmer swimmer)) swimmer.SetWorkingState(true, WeaponItem);
        if (MetalDetector) MetalDetector.SetWorkingState(true, WeaponItem);
        if (TryGetComponentInChildren(out Welding welding)) welding.SetWorkingState(true, WeaponItem);
        ShowAmmo();
    }

    public void Holster()
    {
        if (TryGetComponentInChildren(out HandheldSwimmer swimmer)) swimmer.SetWorkingState(false);
        if (MetalDetector) MetalDetector.SetWorkingState(false);
        if (TryGetComponentInChildren(out Welding welding)) welding.SetWorkingState(false);
        if (TryGetComponentInChildren(out FishingRod rod) && rod.IsFishing) rod.ResetState(0);
        CancelInvoke();
        if (TryGetComponentInChildren(out WeaponAnimatorReceiver receiver)) receiver.EndMeleeWeaponAttack();
    }

    private void Update()
    {
        if (!InitDone || PlayerWeapons.code.CurrentWeaponBehaviorComponent != this) return;
        var player = Global.code.Player;
        var weapon = player.weaponInHand;
        if (!weapon || Global.code.OnGUI || player.IsBusy || player.IsDead || player.MyBuildController.M_SelectedPiece) return;
        var input = InputManager.Instance;

        if (TryGetComponentInChildren(out FishingRod rod))
        {
            if (!input.FirePressed) return;
            if (rod.IsFishing) rod.ResetHook();
            else rod.ThrowHook();
        }
        else if (weapon.projectile && weapon.projectile.GetComponent<Grenade>())
        {
            if (input.FirePressed) Throw(weapon);
        }
        else if (weapon.weaponType == WeaponType.Melee)
        {
            if (input.FireHold && Time.time >= _nextFire) Swing(weapon);
        }
        else if (weapon.weaponType == WeaponType.Pistol || weapon.weaponType == WeaponType.Rifle)
        {
            if (input.ReloadPressed) Reload(weapon);
            else if (input.FireHold && Time.time >= _nextFire) Shoot(weapon, input.FirePressed);
        }
    }

    // One round from the magazine, and one from the bag, as long as both have one.
    private void Shoot(WeaponRaycast weapon, bool pressed)
    {
        var player = Global.code.Player;
        if (weapon.curMag <= 0 || player.GetAmmoAmount() <= 0)
        {
            if (pressed) RM.code.PlayOneShot(weapon.noammoSnd);
            return;
        }
        _nextFire = Time.time + 60f / weapon.rof;
        weapon.OpenFire();
        var gun = weapon.GetComponent<Ballistics.Weapon>();
        var direction = gun.bulletSpawnPoint.forward;
        gun.Shoot(direction, player.transform, weapon);
        player.playerDummy.RPC_ChangeShootingDirection(direction);
        player.ConsumeAmmo(1);
        WeaponKick();
        ShowAmmo();
    }

    private void Reload(WeaponRaycast weapon)
    {
        var rounds = Global.code.Player.GetAmmoAmount();
        if (weapon.curMag >= weapon.magSize || rounds <= weapon.curMag) return;
        weapon.curMag = Mathf.Min(weapon.magSize, rounds);
        WeaponAnimatorComponent.SetTrigger("Reload");
        Global.code.Player.playerDummy.RPC_Reload();
        ShowAmmo();
    }

    // The swing's animation events: the blade is live for the first half of the swing.
    private void Swing(WeaponRaycast weapon)
    {
        var interval = 60f / weapon.rof;
        _nextFire = Time.time + interval;
        WeaponAnimatorComponent.SetTrigger("Fire");
        GetComponentInChildren<WeaponAnimatorReceiver>().BeginMeleeWeaponAttack();
        Global.code.Player.playerDummy.RPC_ChangeWaveMeleeWeaponState();
        Invoke(nameof(EndSwing), interval * 0.5f);
    }

    private void EndSwing()
    {
        GetComponentInChildren<WeaponAnimatorReceiver>().EndMeleeWeaponAttack();
    }

    private void Throw(WeaponRaycast weapon)
    {
        var player = Global.code.Player;
        Vector3 position = transform.position + transform.forward, forward = transform.forward;
        Utility.Instantiate(weapon.projectile, null).GetComponent<Grenade>().Init(position, forward, true);
        player.playerDummy.RPC_CreatGrenade(WeaponItem.ItemID, position, forward, player.playerDummy.Runner.LocalPlayer);
        player.ConsumeItem(WeaponItem.ItemID, 1);
    }

    private void ShowAmmo()
    {
        var rounds = Global.code.Player.GetAmmoAmount();
        Global.code.uiCombat.ammoText.text = rounds == 1000000 ? "∞" : rounds.ToString();
    }

    private bool TryGetComponentInChildren<T>(out T part) where T : Component
    {
        part = GetComponentInChildren<T>(true);
        return part;
    }
}
