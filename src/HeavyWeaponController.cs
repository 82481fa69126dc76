/*
 * Drives a mounted heavy weapon that one player at a time takes over; its HWType selects a
 * projectile launcher, a machine gun or a searchlight. Control switches the local view to the
 * weapon camera and asks the state authority, by RPC, to record the controller in ControlledId,
 * where -99 means free; StopControl reverses both. While ControlledId matches the local player,
 * Update aims the barrel from look input, broadcasts the rotation to the other peers and fires by
 * type. Each shot sends RPC_ChangeIsShoot to the state authority, which adds heat and flips
 * IsShoot. That flip makes every peer play the flash and sound, and the state authority then
 * schedules the cooling that Update applies.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Scripting;
using Fusion;
using Cysharp.Threading.Tasks;
using UnityEngine.Audio;
public partial class HeavyWeaponController : NetworkBehaviour
{
    public string Name;
    [Tooltip("")]
    public HWType M_HWType;
    public Camera WeaponCamera;
    public bool IsNewOne;

    /// <summary>
    /// The value itself carries no meaning; each flip fires IsShootChanged on every peer.
    /// </summary>
    [Networked(OnChanged = nameof(IsShootChanged))] bool IsShoot{ get; set; }

    /// <summary>
    /// PlayerRef of the controlling player, or -99 when nobody controls the weapon; it is written
    /// only on the state authority.
    /// </summary>
    [Networked] public PlayerRef ControlledId{ get; set; }

    public Transform PlayerLocator;
    InputManager InputComponent;

    /// <summary>
    /// Taken from WeaponCamera in Awake and kicked once per machine gun shot.
    /// </summary>
    CameraSpring _CameraSpring;

    //---------------
    // 武器
    //---------------
    [Header("Weapon")]
    public Transform GunBarrel;
    public Transform Muzzle;
    public GameObject Bullet;
    public float MuzzleSpeed;
    public float Interval;
    public AudioClip SndUnsilenced;
    public Transform MuzzleFlash;
    public float HMGDamage;
    /// <summary>
    /// Assigned only for HMG in Awake; Shoot relies on it.
    /// </summary>
    private Ballistics.Weapon _Weapon;
    /// <summary>
    /// Seconds accumulated while fire is held; Control sets it to Interval so the first held frame
    /// fires at once.
    /// </summary>
    private float shootTimer = 0;

    //---------------
    // 机枪
    //---------------
    [Header("HMG")]
    public Animation BeltAnim; //弹链动画
    public GameObject shellPrefab; //弹壳
    public Transform EjectPos; //弹壳抛出位置
    public float EjectSpeed; //弹壳抛出速度
    public Animation HMGAnimation; //机枪开火动画
    public Item HMGBullet; //消耗的弹药
    public AudioClip EmptySound;
    /// <summary>
    /// Both Heat and OverHeat trigger OverHeatChanged, and both are changed only on the state
    /// authority.
    /// </summary>
    [Networked(OnChanged = nameof(OverHeatChanged))] 
    public float Heat{ get; set; }
    [Networked(OnChanged = nameof(OverHeatChanged))] 
    bool OverHeat{ get; set; }
    public float MaxHeat;
    public float CoolingRate;
    public GameObject HeatGroup;
    /// <summary>
    /// Set true by a delayed Invoke after the last shot and set false by every shot; only the state
    /// authority reads it.
    /// </summary>
    bool StartCooling;
    public float Inaccuracy; //机枪射击的准确性

    //------------------
    // 探照灯
    //------------------
    [Header("探照灯")]
    public Transform SearchLightLocator;
     public ElectricLamp SearchLight;

    [Header("镜头操作")]
    public bool invertVerticalLook = false;
    public float minimumX = -360;
    public float maximumX = 360;
    public float minimumY = -85;
    public float maximumY = 85;
    public float sensitivityAmt = 4f;
    public float smoothSpeed = .35f;
    /// <summary>
    /// Yaw and pitch in degrees, accumulated from look input and applied relative to
    /// originalRotation.
    /// </summary>
    float rotationX = 0f;
    float rotationY = 0f;
    /// <summary>
    /// originalRotation is the barrel's base orientation, taken from the parent at spawn or from
    /// loaded save data.
    /// </summary>
    Quaternion originalRotation, xQuaternion, yQuaternion;
    private float inputY;
    float horizontalDelta;
    private float playerMovedTime;
    /// <summary>
    /// Offsets added on top of rotationX and rotationY; Update shifts the clamp limits by them.
    /// </summary>
    private float recoilX = 0;
    private float recoilY = 0;
    //(开导弹的时候锁定视角)
    private bool dzAiming = false;
    /// <summary>
    /// A single instance reused by GetHeavyWeaponControllerData, so every call overwrites the
    /// previous result.
    /// </summary>
    private HeavyWeaponControllerData M_HeavyWeaponControllerData = new HeavyWeaponControllerData();
    void Awake()
    {
        //HMG添加Ballistics.Weapon组件
        if (M_HWType == HWType.HMG)
        {
            // Builds a fresh BulletInfo whose muzzle speed comes from MuzzleSpeed; mass, drag,
            // diameter and hit mask are taken from the previously assigned info when there is one.
            _Weapon = GetComponent<Ballistics.Weapon>();
            if (_Weapon)
            {
                Ballistics.BulletInfo B = new Ballistics.BulletInfo();
                B.muzzleSpeed = MuzzleSpeed;

                if (_Weapon.bulletInfo)
                {
                    B.mass = _Weapon.bulletInfo.mass;
                    B.dragCoefficient = _Weapon.bulletInfo.dragCoefficient;
                    B.diameter = _Weapon.bulletInfo.diameter;
                    B.hitMask = _Weapon.bulletInfo.hitMask;
                }
                _Weapon.bulletInfo = B;
            }
        }

        // The camera stays off until Control enables it.
        WeaponCamera.gameObject.SetActive(false);
        _CameraSpring = WeaponCamera.GetComponent<CameraSpring>();
    }
    public override void Spawned()
    {
        // Only the state authority may write networked properties; -99 marks the weapon as free.
        if (Object.HasStateAuthority)
        {
            ControlledId = (PlayerRef)(-99);
        }

        if (GunBarrel.parent)
        {
            // Keeps the parent's pitch and yaw but drops its roll.
            originalRotation = Quaternion.Euler(GunBarrel.parent.transform.eulerAngles.x, GunBarrel.parent.transform.eulerAngles.y, 0f);
        }
        else
        {
            originalRotation = new Quaternion(0f, 0f, 0f, 1f);
        }
    }
    [PreserveAttribute]
    static void IsShootChanged(Changed<HeavyWeaponController> changed)
    {
        // Runs on every peer when IsShoot flips: a searchlight toggles its lamp component, and any
        // other type plays the firing effects.
        if(changed.Behaviour.M_HWType == HWType.SearchLight)
        {
            changed.Behaviour.SearchLight.enabled = !changed.Behaviour.SearchLight.enabled;
        }else{
            changed.Behaviour.SoundAndMuzzle();
        }
    }

    [PreserveAttribute]
    static void OverHeatChanged(Changed<HeavyWeaponController> changed)
    {
        if (changed.Behaviour.M_HWType == HWType.HMG)
        {
            // Because changes to Heat also call this, the heat indicator is set again on every
            // heat change.
            changed.Behaviour.HeatGroup.SetActive(changed.Behaviour.OverHeat);
        }
    }
    private void ChangeRotation(Quaternion quaternion)
    {
        // Sends the local player along so that receivers can tell which peer sent the rotation.
        RPC_ChangeRotation(Runner.LocalPlayer, quaternion);
    }
    // (使用Rpc让每个玩家看到其他玩家旋转的武器)
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_ChangeRotation(PlayerRef playerRef, Quaternion quaternion)
    {
        //如果不是自己就改变炮塔方向
        if (playerRef != Runner.LocalPlayer)
        {
            // The sender has already set its own barrel, so it skips its own RPC.
            GunBarrel.rotation = quaternion;
        }
    }

    public void Control()
    {
        //如果自己有添加的载具就不能锁定武器(要先离开载具)
        if (Global.code.Player.CurHelicopter || Global.code.Player.drivingObject || Global.code.Player.seatObject)
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.LeaveVehicleFirst.GetLocalizedString(), Color.yellow, -99);
        }
        else if (ControlledId != (PlayerRef)(-99))
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.SomeoneOccupyingHint.GetLocalizedString(), Color.yellow, -99);
        }
        else
        {
            PlayerWeapons.code.HolsterCurrentWeapon();
            if (InputComponent == null)
            {
                InputComponent = InputManager.Instance;
            }

            if (M_HWType == HWType.HMG)
            {
                // Starting the timer at Interval makes the first held frame fire immediately.
                shootTimer = Interval;
                Global.code.uiCombat.ammoText.text = Global.code.Player.GetItemAmountByID(HMGBullet.ItemID).ToString();
            }

            //(使用Rpc让其他玩家知道谁在控制武器)
            RPC_SetController(Runner.LocalPlayer);

            if (M_HWType == HWType.SearchLight && SearchLight.isOn == false)
            {
                SearchLight.Interact(true);
            }

            // Turns off the main camera and its audio listener and points the ocean renderer at
            // the weapon camera; StopControl restores all three.
            RPGCamera.code.cam.GetComponent<AudioListener>().enabled = false;
            RPGCamera.code.cam.enabled = false;
            WeaponCamera.gameObject.SetActive(true);
            Crest.OceanRenderer.Instance.ViewCamera = WeaponCamera;
            Global.code.Player.IsBusy = true;

            Global.code.uiCombat.ShowHWTips(M_HWType, this);
        }

    }

    public void StopControl()
    {
        //(停止控制使用rpc让其他玩家知道)
        RPC_SetController((PlayerRef)(-99));
        WeaponCamera.gameObject.SetActive(false);
        RPGCamera.code.cam.enabled = true;
        RPGCamera.code.cam.GetComponent<AudioListener>().enabled = true;
        Crest.OceanRenderer.Instance.ViewCamera = RPGCamera.code.cam;
        Global.code.uiCombat.ammoText.text = "∞";
        Global.code.Player.IsBusy = false;
        Global.code.uiCombat.HideHWTips();
    }
    // (让每个玩家用rpc包函谁在控制武器)
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_SetController(PlayerRef playerRef)
    {
        // Executes only on the state authority, because that is where the RPC is targeted.
        ControlledId = playerRef;
    }

    void Update()
    {
        // Update can run before Spawned or after a despawn, when networked properties can't be
        // read.
        if (!Object)
        {
            return;
        }
        if (!Object.IsValid)
        {
            return;
        }
        //状态登记往下冷却
        if (Object.HasStateAuthority)
        {
            if (StartCooling)
            {
                // Cooling is CoolingRate per frame at 60 fps; for example, a CoolingRate of 0.5
                // removes 30 heat per second. OverHeat clears only once Heat reaches zero.
                Heat -= CoolingRate * Time.deltaTime * 60f;
                if (Heat <= 0)
                {
                    Heat = 0;

                    if (OverHeat)
                    {
                        OverHeat = false;
                    }
                }
            }
        }

        //如果是自己控制的时候
        if (ControlledId == Runner.LocalPlayer)
        {
            // Aiming is skipped while the game is paused, when no time has passed, or while a GUI
            // is open.
            if (Time.timeScale > 0 && Time.smoothDeltaTime > 0 && !Global.code.OnGUI)
            {
                //插值计算武器的理论方向与预期方向
                horizontalDelta = rotationX;
                // Sensitivity is read from the settings every frame; a setting of 4 gives 1 degree
                // per input unit.
                sensitivityAmt = Mainframe.code.SettingManager.MouseSensitivity * .25f;
                if (!dzAiming)
                {
                    rotationX += InputComponent.LookX * sensitivityAmt * Time.timeScale;
                    if (!invertVerticalLook)
                    {
                        rotationY += InputComponent.LookY * sensitivityAmt * Time.timeScale;
                    }
                    else
                    {
                        rotationY -= InputComponent.LookY * sensitivityAmt * Time.timeScale;
                    }
                }
                // When the recoil exceeds the room left below the limit after this frame's input,
                // the recoil is folded into the base angle and cleared.
                if (maximumY - InputComponent.LookY * sensitivityAmt * Time.timeScale < recoilY)
                {
                    rotationY += recoilY;
                    recoilY = 0;
                }
                if (maximumX - InputComponent.LookX * sensitivityAmt * Time.timeScale < recoilX)
                {
                    rotationX += recoilX;
                    recoilX = 0;
                }
                // The limits are shifted by the recoil, so the base angle plus recoil stays within
                // min and max; for example, maximumY 85 with recoilY 5 caps rotationY at 80.
                rotationX = ClampAngle(rotationX, minimumX - recoilX, maximumX - recoilX);
                rotationY = ClampAngle(rotationY, minimumY - recoilY, maximumY - recoilY);
                inputY = rotationY + recoilY;
                xQuaternion = Quaternion.AngleAxis(rotationX + recoilX, Vector3.up);
                // Rotating about -right makes a positive rotationY pitch the barrel upward.
                yQuaternion = Quaternion.AngleAxis(rotationY + recoilY, -Vector3.right);
                horizontalDelta = Mathf.DeltaAngle(horizontalDelta, rotationX);
                if (playerMovedTime + 0.1f < Time.time)
                {
                    // The slerp factor is smoothSpeed scaled to 60 fps; at 60 fps and timeScale 1
                    // it covers 0.35 of the remaining angle each frame.
                    GunBarrel.rotation = Quaternion.Slerp(GunBarrel.rotation, originalRotation * xQuaternion * yQuaternion, smoothSpeed * Time.smoothDeltaTime * 60f / Time.timeScale);
                }
                else
                {
                    GunBarrel.rotation = originalRotation * xQuaternion * yQuaternion;
                }
                // Removes any roll the interpolation introduced.
                GunBarrel.rotation = Quaternion.Euler(GunBarrel.rotation.eulerAngles.x, GunBarrel.rotation.eulerAngles.y, 0);
                // The rotation is broadcast every frame while the player aims.
                ChangeRotation(GunBarrel.rotation);
            }
            if (M_HWType == HWType.FAAGun)
            {
                // One shot per press; the projectile is spawned before one SubCannon is consumed.
                if (InputManager.Instance.FirePressed)
                {
                    if (Global.code.Player.GetItemAmountByID(RM.code.SubCannon.ItemID) > 0)
                    {
                        CreatGrenadeLauncher();
                        Global.code.Player.ConsumeItem(RM.code.SubCannon.ItemID, 1);
                    }
                    else
                    {
                        Global.code.uiCombat.AddHint("No SubCannon In Inventory", Color.red, -99);
                    }
                }
                //游戏机枪
            }
            else if (M_HWType == HWType.HMG)
            {
                // While fire is held and the gun is not overheated, an attempt is made each time
                // the timer reaches Interval, and the timer resets whether or not ammo was there.
                // An Interval of 0.1 gives about 10 attempts per second, with leftover time
                // discarded.
                if (InputManager.Instance.FireHold)
                {
                    if (!OverHeat)
                    {
                        shootTimer += Time.deltaTime;
                        if (shootTimer >= Interval)
                        {
                            if (Global.code.Player.GetItemAmountByID(HMGBullet.ItemID) > 0)
                            {
                                Shoot();
                            }
                            else
                            {
                                PlayAudioAtPos.PlayClipAt(EmptySound, this.transform.position,1f,UnityEngine.Random.Range(0.8f, 1.2f), 5, 1500, 2);
                            }

                            shootTimer = 0;
                        }
                    }
                }

                //探照灯
            }
            else if (M_HWType == HWType.SearchLight)
            {
                if (InputManager.Instance.FirePressed)
                {
                    SearchLight.Interact(false);
                }
            }
            //按下交互键退出
            if (InputManager.Instance.InteractSecondaryPressed)
            {
                StopControl();
            }
        }
    }

    public static float ClampAngle(float angle, float min, float max)
    {
        // C# remainder keeps the sign, so -370 becomes -10 and 725 becomes 5 before the clamp; for
        // example, ClampAngle(370, -85, 85) returns 10.
        angle = angle % 360;
        if ((angle >= -360F) && (angle <= 360F))
        {
            if (angle < -360F)
            {
                angle += 360F;
            }
            if (angle > 360F)
            {
                angle -= 360F;
            }
        }
        return Mathf.Clamp(angle, min, max);
    }

    //道具组开火
    public void CreatGrenadeLauncher()
    {
        // Spawns a networked projectile through the runner and places it at the muzzle.
        var ball = Runner.Spawn(Bullet.GetComponent<NetworkObject>()).gameObject;
        ball.transform.position = Muzzle.position;
        var rig = ball.GetComponent<Rigidbody>();
        rig.isKinematic = true;
        rig.isKinematic = false;
        ball.transform.forward = Muzzle.forward;
        //不和自己玩家载具碰撞
        if (ball.GetComponent<Grenade>())
        {
            // Only projectiles that carry a Grenade component get the player set as their owner.
            ball.GetComponent<Grenade>().owner = Global.code.Player.transform;
        }
        // An impulse gives a velocity change of MuzzleSpeed divided by the rigidbody's mass.
        rig.AddForce(Muzzle.forward * MuzzleSpeed, ForceMode.Impulse);


        SendShootEvent();

    }

    //机枪开火
    public void Shoot()
    {
        //弹药偏移
        float inaccuracy = Inaccuracy;
        // Each axis gets a random offset in [-Inaccuracy, Inaccuracy] added to the unit forward
        // vector; an Inaccuracy of 0.02 tilts each axis by up to about 1.1 degrees.
        Vector3 accuracyOffset = new Vector3(UnityEngine.Random.Range(-inaccuracy, inaccuracy), UnityEngine.Random.Range(-inaccuracy, inaccuracy), UnityEngine.Random.Range(-inaccuracy, inaccuracy));
        _Weapon.Shoot(Muzzle.forward + accuracyOffset, Global.code.Player.transform, this);
        // Uses one round and refreshes the ammo count shown.
        Global.code.Player.ConsumeItem(HMGBullet.ItemID, 1);
        Global.code.uiCombat.ammoText.text = Global.code.Player.GetItemAmountByID(HMGBullet.ItemID).ToString();
        _CameraSpring.StartCameraSpring();
        HMGAnimation.Rewind();//rewind（回放）重洗播放
        HMGAnimation.Play();
        SendShootEvent();


    }
    //发送射击事件
    private void SendShootEvent()
    {
        // Every shot goes through the state authority, which owns heat and IsShoot.
        RPC_ChangeIsShoot();
    }
    //用rpc播放音效在每个端口上
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_ChangeIsShoot()
    {
        //积攒热量
        Heat += 1;
        StartCooling = false;
        //如果热量到达最高
        if (Heat >= MaxHeat)
        {
            Heat = MaxHeat;
            OverHeat = true;
        }
        // Flipping the value, rather than setting it, makes every shot count as a change that
        // fires IsShootChanged.
        IsShoot = !IsShoot;
    }
    //播火炮的轰鸣声
    public void SoundAndMuzzle()
    {
        //制作闪光
        if (Muzzle)
        {
            // The flash is a local, non-networked instance created on each peer.
            var flash = Instantiate(MuzzleFlash, Muzzle.position, Muzzle.rotation);
            flash.transform.forward = Muzzle.forward;
        }
        //轰鸣声的播出
        PlayAudioAtPos.PlayClipAt(SndUnsilenced, this.transform.position,1f,UnityEngine.Random.Range(0.8f, 1.2f), 5, 500, 2);
        //弹壳抛出
        if (M_HWType == HWType.HMG)
        {
            // Only the machine gun advances its belt and ejects a shell.
            BeltAnim.Play();
            EjectShell();
        }

        SoundTail();

        //在状态权威上清除冷却调用
        if (Object.HasStateAuthority)
        {
            //延迟给重置一下
            CancelInvoke(nameof(StartCoolingDelay));
            //重新播放然后延迟
            if (!OverHeat)
            {
                Invoke(nameof(StartCoolingDelay), 0.3f);
            }else{
                Invoke(nameof(StartCoolingDelay), 3f);
            }
        }
    }
    //开始冷却
    private void StartCoolingDelay()
    {
        StartCooling = true;
    }

    //回音
    void SoundTail()
    {
        // Picks a random tail clip from the shared list for variety.
        PlayAudioAtPos.PlayClipAt(RM.code.sndRifleTails[UnityEngine.Random.Range(0, RM.code.sndRifleTails.Length)], this.transform.position,1f,UnityEngine.Random.Range(0.8f, 1.2f), 5, 1500, 2);
    }
    private void EjectShell()
    {
        // Takes a shell from the pool at the ejection point and pushes it along EjectPos.forward.
        var shell = Ballistics.PoolingManager.instance.Get(shellPrefab, EjectPos.position, 2f);
        Vector3 ejectDirection = EjectPos.forward;
        shell.GetComponent<Rigidbody>().AddForce(ejectDirection * EjectSpeed, ForceMode.Impulse);
    }
    public void LoadHeavyWeaponController(HeavyWeaponControllerData heavyWeaponControllerData)
    {
        // Sets both the current and the base rotation, so later aiming is measured from the saved
        // direction, then broadcasts that direction.
        GunBarrel.rotation = heavyWeaponControllerData.Quaternion;
        originalRotation = heavyWeaponControllerData.Quaternion;
        ChangeRotation(GunBarrel.rotation);
    }
    public HeavyWeaponControllerData GetHeavyWeaponControllerData(int buildingID)
    {
        // Overwrites the shared instance, so a caller holding an earlier result sees the new
        // values.
        M_HeavyWeaponControllerData.SetHeavyWeaponControllerData(buildingID, this);
        return M_HeavyWeaponControllerData;
    }


}
public partial class HeavyWeaponControllerData
{
    public int BuildingID;
    public Quaternion Quaternion;
    public void SetHeavyWeaponControllerData(int buildingID, HeavyWeaponController heavyWeaponController)
    {
        // Stores the barrel's world rotation, which LoadHeavyWeaponController later restores.
        Quaternion = heavyWeaponController.GunBarrel.rotation;
        BuildingID = buildingID;
    }
}
