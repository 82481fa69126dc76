/*
 * Represents one player's body across a Fusion network session. The owning client (input
 * authority) does two things. It feeds position, movement and aim into network input. It also
 * sends RPCs to the state authority whenever its appearance, equipment, weapon or state differs
 * from the networked copy. The state authority writes these into networked properties. Their
 * change callbacks then run on each peer. There they drive the Animator, rebuild clothing, hair
 * and skin on remote copies, attach the held weapon model, play shot and reload effects and toggle
 * the death ragdoll. Damage hitting any copy is routed by RPC to the owner's own health. The owner
 * also shows or hides other players' name hints each tick.
 */
using Crest;
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Localization;
using UnityEngine.AI;
using UnityEngine.Scripting;
using Ballistics;

/// <summary>
/// Implements IDamageable through TakeDamage, which forwards every accepted hit to RPC_Addhealth
/// rather than changing any health here.
/// </summary>
public sealed class PlayerDummy : NetworkBehaviour, IDamageable
{
    #region Networked Properties

    /// <summary>
    /// Properties with OnChanged call the named static callback on each peer when the replicated
    /// value changes. Capacity(16) limits the networked name to 16 characters.
    /// </summary>
    [field: Header("Networked Properties")]
    [Networked(OnChanged = nameof(CharacterNameChanged)), Capacity(16)] public string CharacterName { get; set; }
    /// <summary>
    /// IsFemale, hair and skin values and every equipment index share RefreshNetworkingDummy, so a
    /// change to any one of them rebuilds the whole remote appearance.
    /// </summary>
    [Networked(OnChanged = nameof(RefreshNetworkingDummy))] public bool IsFemale { get; set; }
    /// <summary>
    /// Filled by the owner through RPC_ChangePlayerRef on spawn, or later through RPC_ChangeID with
    /// type 1.
    /// </summary>
    [Networked] public PlayerRef PlayerRef { get; set; }
    [Networked] public System.Guid CharacterGuid { get; set; }
    /// <summary>
    /// Derived by the owner as local health &lt;= 0; IsDeadChanged switches the body between
    /// animated and ragdoll.
    /// </summary>
    [Networked(OnChanged = nameof(IsDeadChanged))] public bool IsDead { get; set; }
    [Networked(OnChanged = nameof(RefreshNetworkingDummy))] public int HairIndex { get; set; }
    [Networked(OnChanged = nameof(RefreshNetworkingDummy))] public Color HairColor { get; set; }
    [Networked(OnChanged = nameof(RefreshNetworkingDummy))] public int SkinIndex { get; set; }
    [Networked(OnChanged = nameof(RefreshNetworkingDummy))] public int ClothesIndex { get; set; }
    /// <summary>
    /// Equipment indices index RM.code.allItems.items and use -1 for an empty slot; the state
    /// authority resets them to -1 in Spawned, and the owner sends -1 whenever its slot is empty.
    /// </summary>
    [Networked(OnChanged = nameof(RefreshNetworkingDummy))] public int HelmetIndex { get; set; }
    [Networked(OnChanged = nameof(RefreshNetworkingDummy))] public int ArmorIndex { get; set; }
    [Networked(OnChanged = nameof(RefreshNetworkingDummy))] public int BackpackIndex { get; set; }
    [Networked(OnChanged = nameof(RefreshNetworkingDummy))] public int MaskIndex { get; set; }
    [Networked(OnChanged = nameof(RefreshNetworkingDummy))] public int PantsIndex { get; set; }
    [Networked(OnChanged = nameof(RefreshNetworkingDummy))] public int ShoesIndex { get; set; }
    [Networked(OnChanged = nameof(RefreshNetworkingDummy))] public int GlovesIndex { get; set; }
    /// <summary>
    /// WeaponIndex is a weapon category for the Animator, not an item index: 10 while swimming, 0
    /// with empty hands, otherwise the held weapon's weaponIndex.
    /// </summary>
    [Networked(OnChanged = nameof(WeaponIndexChanged))] public int WeaponIndex { get; set; }
    /// <summary>
    /// Item index of the held weapon in RM.code.allItems.items, or -1 when nothing is held; remote
    /// copies instantiate that item in WeaponInHandChanged.
    /// </summary>
    [Networked(OnChanged = nameof(WeaponInHandChanged))] public int WeaponInHandIndex { get; set; }
    /// <summary>
    /// Holds a world position (the camera aim point), not a direction; OnAnimatorIK uses it as the
    /// look-at target.
    /// </summary>
    [Networked] public Vector3 LookingDirection { get; set; }
    /// <summary>
    /// Each new value makes remote copies fire one shot toward it; only a value that differs from
    /// the current one reaches ShootingDirectionChanged.
    /// </summary>
    [Networked(OnChanged = nameof(ShootingDirectionChanged))] public Vector3 ShootingDirection { get; set; }
    /// <summary>
    /// 0 standing, 1 crouched, set by RPC_OwnerCrouch; also scales Camouflage in CS.
    /// </summary>
    [Networked(OnChanged = nameof(StanceChanged))] public int Stance { get; set; }
    /// <summary>
    /// WaveMeleeWeapon and IsReload are flipped by their RPCs, so each flip, not the true or false
    /// value, is the event that remote callbacks react to.
    /// </summary>
    [Networked(OnChanged = nameof(WaveMeleeWeaponChanged))] public bool WaveMeleeWeapon { get; set; }
    /// <summary>
    /// SpeedX and SpeedY are smoothed copies of the move axes written in ApplyInput and pushed to
    /// the Animator floats "X" and "Y".
    /// </summary>
    [Networked(OnChanged = nameof(SpeedXChanged))] public float SpeedX { get; set; }
    [Networked(OnChanged = nameof(SpeedYChanged))] public float SpeedY { get; set; }
    [Networked(OnChanged = nameof(PullingBowChanged))] public bool PullingBow { get; set; }
    [Networked(OnChanged = nameof(IsReloadChanged))] public bool IsReload { get; set; }
    [Networked(OnChanged = nameof(SprintChanged))] public bool Sprint { get; set; }
    /// <summary>
    /// 0 on foot, 1 when the owner sits in a seat object, a helicopter or a driven object.
    /// </summary>
    [Networked(OnChanged = nameof(VehicleIndexChanged))] public int VehicleIndex { get; set; }
    [Networked(OnChanged = nameof(HasHeadLightChanged))] public bool HasHeadLight { get; set; }
    /// <summary>
    /// Squad identifier stored as a PlayerRef and set through RPC_ChangeID with type 2.
    /// </summary>
    [Networked] public PlayerRef SquadID { get; set; }
    #endregion

    #region Fixed Variable
    [Header("Fixed Variable")]
    public Avatar avatarNormal;
    public Avatar avatarHighHeels;
    public Transform eye;
    public Transform body;
    public Transform headLocator;
    /// <summary>
    /// Ragdoll bones. Each one must carry a Rigidbody, a Collider and a LivingBallisticObject,
    /// because Awake and IsDeadChanged fetch these without null checks. bones[0] also supplies the
    /// impact effect in RPC_Addhealth.
    /// </summary>
    public Transform[] bones;
    /// <summary>
    /// Grip points that WeaponInHandChanged parents the held weapon to, chosen by weapon category;
    /// rGripBow also holds the bow string while it is pulled.
    /// </summary>
    public Transform rGrip;
    public Transform rGripRifle;
    public Transform rGripSpear;
    public Transform rGripTwohandAxe;
    public Transform rGripBow;
    public Transform lGrip;
    /// <summary>
    /// Weapon model instantiated on remote copies only; it is destroyed and replaced on each
    /// WeaponInHandIndex change.
    /// </summary>
    public Transform weaponInHand;
    /// <summary>
    /// Cached from weaponInHand for left-hand IK and melee sounds.
    /// </summary>
    private WeaponRaycast _WeaponRaycast;
    /// <summary>
    /// Tracks every instantiated skin, hair and clothing piece so DeleteItems can clear them before
    /// each rebuild.
    /// </summary>
    public CommonArray tempClothes;
    /// <summary>
    /// Underwear shown only while the matching clothes or pants slot is empty.
    /// </summary>
    public GameObject bra, panties;
    public BallisticMaterial ballisticMaterial;
    /// <summary>
    /// Remote copies mirror the owner's head light through HasHeadLightChanged; it starts off in
    /// Awake.
    /// </summary>
    public GameObject HeadLight;
    #endregion

    /// <summary>
    /// Cached shader property id used by GenerateHair to tint every hair material.
    /// </summary>
    private static readonly int ColorPropertyId = Shader.PropertyToID("_Color");

    /// <summary>
    /// When set, OnInput sends no input and ApplyInput leaves position, rotation and speeds alone;
    /// LookingDirection is still applied.
    /// </summary>
    public bool IsSeverControl;

    /// <summary>
    /// Recomputed every 5 seconds on the state authority as Stance * 20 - Noise. For example,
    /// crouched (Stance 1) with Noise 10 gives 10, and standing with Noise 50 gives -50.
    /// </summary>
    public float Camouflage { set; get; }

    /// <summary>
    /// Raised by RPC_ChangeNoise and decayed by CS, which clamps it to 0..50 only when it runs.
    /// </summary>
    public float Noise;
    public bool crouched;

    /// <summary>
    /// Screen-space name label that exists only on remote copies; it is created in
    /// CharacterNameChanged and moved in LateUpdate.
    /// </summary>
    [SerializeField] Transform NameHint;
    /// <summary>
    /// Puts every bone in the animated state: no gravity, kinematic, trigger colliders on layer 9,
    /// and sharing this body's ballistic material. IsDeadChanged restores the same physics settings
    /// on revival.
    /// </summary>
    private void Awake()
    {
        myTransform = transform;
        anim = GetComponent<Animator>();
        // Keeps the pose updating while the body is off screen or its renderers are disabled, as
        // they are on the owner's own copy.
        anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        networkTransform = GetComponent<NetworkTransform>();
        foreach (Transform t in bones)
        {
            t.GetComponent<Rigidbody>().useGravity = false;
            t.GetComponent<Rigidbody>().isKinematic = true;
            t.gameObject.layer = 9;
            t.GetComponent<Collider>().isTrigger = true;
            t.GetComponent<LivingBallisticObject>().ballisticMaterial = ballisticMaterial;
        }
        HeadLight.SetActive(false);
    }

    /// <summary>
    /// Gates OnAnimatorIK so IK only runs once the network object has been spawned.
    /// </summary>
    private bool startIK;
    public override void Spawned()
    {
        base.Spawned();
        startIK = true;
        // Every copy subscribes, and OnInput filters to the input authority; Despawned removes the
        // handler.
        Mainframe.code.NetworkRunnerCallbackManager.Input += OnInput;
        // The state authority marks every equipment slot empty before the owner's RPCs arrive. It
        // uses predicted interpolation and starts CS every 5 seconds after a 5-second delay.
        if (HasStateAuthority)
        {
            ArmorIndex = -1;
            HelmetIndex = -1;
            ClothesIndex = -1;
            BackpackIndex = -1;
            MaskIndex = -1;
            PantsIndex = -1;
            ShoesIndex = -1;
            GlovesIndex = -1;
            networkTransform.InterpolationDataSource = InterpolationDataSources.Predicted;
            InvokeRepeating("CS", 5, 5);
        }

        // Owner-side setup. It registers this object as the local player object and moves the
        // bones to layer 8 instead of 9. It hides all renderers so the owner does not see its own
        // body, then sends its identity through RPCs.
        if (HasInputAuthority)
        {
            Runner.SetPlayerObject(Runner.LocalPlayer, Object);
            foreach (Transform t in bones)
            {
                t.gameObject.layer = 8;
            }
            Mainframe.code.HasSpawnedPlayerDummy = true;//PlayerDummy Has been Spawned!
            Global.code.Player.playerDummy = this;
            foreach (Renderer render in GetComponentsInChildren<Renderer>())
            {
                render.enabled = false;
            }
            // The character GUID is sent only outside single-player testing; the name, PlayerRef
            // and gender are always sent.
            if (!Mainframe.code.GlobalNetworkingHelper.IsSinglePlayerTesting)
            {
                Debug.Log("Mainframe.code.SaveManager.CurrentCharacterIdentifier " + Mainframe.code.SaveManager.CurrentCharacterIdentifier);
                RPC_ChangeGUID(Mainframe.code.SaveManager.CurrentCharacterGuid);
            }
            RPC_ChangeName(Global.code.Player.CharacterName);
            RPC_ChangePlayerRef(Runner.LocalPlayer);
            RPC_ChangeBool(DummyNetworkedPropertiesIndex.IsFemale, Mainframe.code.SaveManager.CharacterCustomization.IsFemale);
            Global.code.uiCombat.RefreshQuickSlot(); //Quick Slot!
            // Sent to every peer, the owner included, so each one posts the joined message in its
            // own chat.
            NoticePlayerJoined_RPC(Global.code.Player.CharacterName);
        }
        // Each copy registers itself in the shared list that RefreshDisplayOfHint walks.
        WorldScene.code.allPlayerDummies.AddItemDifferentObject(transform);
    }

    /// <summary>
    /// The left message is posted locally rather than by RPC, so each peer writes it when its own
    /// copy of this body despawns.
    /// </summary>
    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        Mainframe.code.NetworkRunnerCallbackManager.Input -= OnInput;
        if (Object)
        {
            NoticePlayerLeft(CharacterName);
        }

        if (Object.HasInputAuthority)
        {
            // Unparents the local first-person player when the owner's dummy goes away.
            FPSPlayer.code.transform.SetParent(null);
        }

        Debug.Log("Despawned " + myTransform.name);
    }

    /// <summary>
    /// Decays Noise by 10 per run and clamps it. For example, 35 becomes 25, 5 becomes 0, and 80
    /// becomes 50. Camouflage is then derived from the result.
    /// </summary>
    void CS()
    {
        if (!Object)
        {
            return;
        }
        Noise -= 10;
        Noise = Mathf.Clamp(Noise, 0, 50);
        Camouflage = Stance * 20 - Noise;
    }

    /// <summary>
    /// Runs only in the "World" scene and only while networked.
    /// </summary>
    public void LateUpdate()
    {
        if (SceneManager.GetActiveScene().name != "World")
        {
            return;
        }

        if (!Object)
        {
            return;
        }

        if (NameHint)
        {
            // Places the name hint 0.3 units above the eye, projected to screen coordinates
            // through the ocean renderer's view camera.
            NameHint.transform.position = OceanRenderer.Instance.ViewCamera.WorldToScreenPoint(eye.position + new Vector3(0, 0.3f, 0));
        }

        if (Object.HasStateAuthority)
        {
            return;
        }

        // On copies without state authority, a parented body is pinned to its parent's origin and
        // rotation every frame.
        if (transform.parent != null)
        {
            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;
        }
    }


    /// <summary>
    /// The state authority applies the owner's input each tick. The owner compares its local state
    /// with every networked value and sends one RPC per field that differs. Until the new value
    /// comes back from the state authority, the comparison keeps differing and the same RPC is sent
    /// again each tick. The equality checks in RPC_ChangeIndex make those repeats change nothing.
    /// </summary>
    public override void FixedUpdateNetwork()
    {
        if (HasStateAuthority)
        {
            if (GetInput<PlayerNetworkInput>(out var input))
            {
                ApplyInput(input);
            }
        }

        if (HasInputAuthority)
        {
            RefreshDisplayOfHint();
            if (Mainframe.code.SaveManager.CharacterCustomization.HairIndex != HairIndex)
            {
                RPC_ChangeIndex(DummyNetworkedPropertiesIndex.HairIndex, Mainframe.code.SaveManager.CharacterCustomization.HairIndex);
            }

            if (Mainframe.code.SaveManager.CharacterCustomization.SkinIndex != SkinIndex)
            {
                RPC_ChangeIndex(DummyNetworkedPropertiesIndex.SkinIndex, Mainframe.code.SaveManager.CharacterCustomization.SkinIndex);
            }
            // An empty slot maps to -1, the same value the state authority starts with, so an
            // unequipped slot sends nothing.
            int currentClothesIndex = Global.code.Player.clothes ? Global.code.Player.clothes.itemIndex : -1;

            if (currentClothesIndex != ClothesIndex)
            {
                RPC_ChangeIndex(DummyNetworkedPropertiesIndex.ClothesIndex, currentClothesIndex);
            }
            int currentHelmetIndex = Global.code.Player.helmet ? Global.code.Player.helmet.itemIndex : -1;

            if (currentHelmetIndex != HelmetIndex)
            {
                RPC_ChangeIndex(DummyNetworkedPropertiesIndex.HelmetIndex, currentHelmetIndex);
            }
            int currentArmorIndex = Global.code.Player.armor ? Global.code.Player.armor.itemIndex : -1;

            if (currentArmorIndex != ArmorIndex)
            {
                RPC_ChangeIndex(DummyNetworkedPropertiesIndex.ArmorIndex, currentArmorIndex);
            }
            int currentBackpackIndex = Global.code.Player.backpack ? Global.code.Player.backpack.itemIndex : -1;

            if (currentBackpackIndex != BackpackIndex)
            {
                RPC_ChangeIndex(DummyNetworkedPropertiesIndex.BackpackIndex, currentBackpackIndex);
            }
            int currentMaskIndex = Global.code.Player.mask ? Global.code.Player.mask.itemIndex : -1;

            if (currentMaskIndex != MaskIndex)
            {
                RPC_ChangeIndex(DummyNetworkedPropertiesIndex.MaskIndex, currentMaskIndex);
            }
            int currentPantsIndex = Global.code.Player.pants ? Global.code.Player.pants.itemIndex : -1;

            if (currentPantsIndex != PantsIndex)
            {
                RPC_ChangeIndex(DummyNetworkedPropertiesIndex.PantsIndex, currentPantsIndex);
            }
            int currentShoesIndex = Global.code.Player.shoes ? Global.code.Player.shoes.itemIndex : -1;

            if (currentShoesIndex != ShoesIndex)
            {
                RPC_ChangeIndex(DummyNetworkedPropertiesIndex.ShoesIndex, currentShoesIndex);
            }
            int currentGlovesIndex = Global.code.Player.gloves ? Global.code.Player.gloves.itemIndex : -1;

            if (currentGlovesIndex != GlovesIndex)
            {
                RPC_ChangeIndex(DummyNetworkedPropertiesIndex.GlovesIndex, currentGlovesIndex);
            }

            // Any one of seat, helicopter or driven object yields 1; none of them yields 0.
            int currentVehicleIndex = (!Global.code.Player.seatObject && !Global.code.Player.CurHelicopter && !Global.code.Player.drivingObject) ? 0 : 1;
            if (currentVehicleIndex != VehicleIndex)
            {
                RPC_ChangeIndex(DummyNetworkedPropertiesIndex.VehicleIndex, currentVehicleIndex);
            }

            if (HairColor != Mainframe.code.SaveManager.CharacterCustomization.HairColor)
            {
                RPC_ChangeHairColor(Mainframe.code.SaveManager.CharacterCustomization.HairColor);
            }

            if (IsFemale != Mainframe.code.SaveManager.CharacterCustomization.IsFemale)
            {
                RPC_ChangeBool(DummyNetworkedPropertiesIndex.IsFemale, Mainframe.code.SaveManager.CharacterCustomization.IsFemale);
            }
            if (Sprint != FPSRigidBodyWalker.code.sprintActive)
            {
                RPC_ChangeBool(DummyNetworkedPropertiesIndex.Sprint, FPSRigidBodyWalker.code.sprintActive);
            }

            // Compares the networked bool with a freshly derived one; for example, health 0 or -3
            // sends true once.
            if (IsDead != Global.code.Player.Health <= 0)
            {
                RPC_ChangeBool(DummyNetworkedPropertiesIndex.IsDead, Global.code.Player.Health <= 0);
            }


            // The bow pull mirrors the zoom-hold input.
            if (PullingBow != InputManager.Instance.ZoomHold)
            {
                RPC_ChangeBool(DummyNetworkedPropertiesIndex.PullingBow, InputManager.Instance.ZoomHold);
            }

            // The light counts as on only when its object is active and its own enabled flag is
            // set.
            hasHeadLight = PlayerWeapons.code.HeadLight.gameObject.activeSelf && PlayerWeapons.code.HeadLight._lightEnabled;

            if (HasHeadLight != hasHeadLight)
            {
                RPC_ChangeBool(DummyNetworkedPropertiesIndex.HasHeadLight, hasHeadLight);
            }

            // Chooses the weapon category in order: swimming forces 10, else the held weapon's
            // category, else 0. The empty-hands branch sends its RPC every tick without comparing.
            if (FPSRigidBodyWalker.code.isSwimming)
            {
                if (WeaponIndex != 10)
                {
                    RPC_ChangeIndex(DummyNetworkedPropertiesIndex.WeaponIndex, 10);
                }
            }
            else if (Global.code.Player.weaponInHand)
            {
                if (WeaponIndex != Global.code.Player.weaponInHand.weaponIndex)
                {
                    RPC_ChangeIndex(DummyNetworkedPropertiesIndex.WeaponIndex, Global.code.Player.weaponInHand.weaponIndex);
                }
            }
            else
            {
                RPC_ChangeIndex(DummyNetworkedPropertiesIndex.WeaponIndex, 0);
            }

            // Uses the held weapon's Item.itemIndex, which is separate from the category sent
            // above.
            int currentWeaponInHandIndex = Global.code.Player.weaponInHand ? Global.code.Player.weaponInHand.GetComponent<Item>().itemIndex : -1;

            if (currentWeaponInHandIndex != WeaponInHandIndex)
            {
                RPC_ChangeIndex(DummyNetworkedPropertiesIndex.WeaponInHandIndex, currentWeaponInHandIndex);
            }
        }
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    private void RPC_ChangeGUID(System.Guid guid)
    {
        CharacterGuid = guid;
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    private void RPC_ChangePlayerRef(PlayerRef playerRef)
    {
        PlayerRef = playerRef;
    }

    /// <summary>
    /// Any peer may send this RPC, and every peer, the sender included, receives it.
    /// </summary>
    [Rpc(RpcSources.InputAuthority | RpcSources.StateAuthority | RpcSources.All, RpcTargets.All)]
    void NoticePlayerJoined_RPC(string characterName)
    {
        string NoticeSender = noticeSenderName.GetLocalizedString();
        // The message is the character name, a space, then the localized joined text.
        string NoticeMessage = characterName + " " + noticePlayerJoinedMessage.GetLocalizedString();
        Global.code.inGameTextChatSystem.AddChatMessageAndShow((NoticeSender, NoticeMessage));
    }

    [SerializeField, Header("Notice PlayerJoined Left")]
    LocalizedString noticeSenderName;

    [SerializeField]
    LocalizedString noticePlayerJoinedMessage;

    [SerializeField]
    LocalizedString noticePlayerLeftMessage;

    void NoticePlayerLeft(string characterName)
    {
        string NoticeSender = noticeSenderName.GetLocalizedString();
        string NoticeMessage = characterName + " " + noticePlayerLeftMessage.GetLocalizedString();
        Global.code.inGameTextChatSystem.AddChatMessageAndShow((NoticeSender, NoticeMessage));
    }

    /// <summary>
    /// Called by the runner's input callback on every subscribed copy. Only the owner's copy, when
    /// not under server control, fills the input.
    /// </summary>
    public void OnInput(NetworkRunner runner, NetworkInput input)
    {
        if (!Object)
        {
            return;
        }

        if (!Object.HasInputAuthority)
        {
            return;
        }

        if (IsSeverControl)
        {
            return;
        }

        PlayerNetworkInput networkInputData = PrepareInput();

        input.Set(networkInputData);
    }
    /// <summary>
    /// Sends the foot locator position rather than the player root position, along with the root
    /// rotation, the raw move axes and the camera aim point.
    /// </summary>
    PlayerNetworkInput PrepareInput()
    {
        return new PlayerNetworkInput()
        {
            PlayPosition = FPSPlayer.code.footLocator.position,
            PlayRotation = FPSPlayer.code.transform.rotation,
            SpeedX = InputManager.Instance.MoveX,
            SpeedY = InputManager.Instance.MoveY,
            LookingDirection = RPGCamera.code.aimpoint.position,
        };
    }

    /// <summary>
    /// Speeds move toward the input by Lerp with factor DeltaTime * 10. At 60 ticks per second the
    /// factor is about 0.167, so a jump from 0 to 1 reads 0.167, then 0.306 on the next tick. With
    /// DeltaTime of 0.1 or more, Lerp clamps the factor to 1 and the speed snaps.
    /// </summary>
    void ApplyInput(PlayerNetworkInput input)
    {
        if (!IsSeverControl)
        {
            myTransform.position = input.PlayPosition;
            myTransform.rotation = input.PlayRotation;
            SpeedX = Mathf.Lerp(SpeedX, input.SpeedX, Runner.DeltaTime * 10);
            SpeedY = Mathf.Lerp(SpeedY, input.SpeedY, Runner.DeltaTime * 10);
        }

        LookingDirection = input.LookingDirection;
    }

    /// <summary>
    /// Accumulates without a limit; the 0..50 clamp happens only in CS, so Noise can exceed 50
    /// between runs.
    /// </summary>
    [Rpc(RpcSources.InputAuthority | RpcSources.StateAuthority | RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_ChangeNoise(float value)
    {
        Noise += value;
    }

    /// <summary>
    /// Routes a bool to the matching networked property; enum values without a case are ignored.
    /// </summary>
    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_ChangeBool(DummyNetworkedPropertiesIndex type, bool value)
    {
        switch (type)
        {
            case DummyNetworkedPropertiesIndex.IsFemale:
                IsFemale = value;
                break;
            case DummyNetworkedPropertiesIndex.Sprint:
                Sprint = value;
                break;
            case DummyNetworkedPropertiesIndex.IsDead:
                IsDead = value;
                break;
            case DummyNetworkedPropertiesIndex.PullingBow:
                PullingBow = value;
                break;
            case DummyNetworkedPropertiesIndex.HasHeadLight:
                HasHeadLight = value;
                break;
        }
    }

    /// <summary>
    /// Routes an int to the matching property, skipping values that are already set. WeaponIndex
    /// alone is written again when both old and new are 0.
    /// </summary>
    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority, InvokeResim = true)]
    public void RPC_ChangeIndex(DummyNetworkedPropertiesIndex type, int index)
    {
        switch (type)
        {
            case DummyNetworkedPropertiesIndex.HairIndex:
                if (index == HairIndex)
                {
                    return;
                }

                HairIndex = index;
                break;
            case DummyNetworkedPropertiesIndex.SkinIndex:
                if (SkinIndex == index)
                {
                    return;
                }

                SkinIndex = index;
                break;
            case DummyNetworkedPropertiesIndex.ClothesIndex:
                if (ClothesIndex == index)
                {
                    return;
                }

                ClothesIndex = index;
                break;
            case DummyNetworkedPropertiesIndex.HelmetIndex:
                if (HelmetIndex == index)
                {
                    return;
                }

                HelmetIndex = index;
                break;
            case DummyNetworkedPropertiesIndex.ArmorIndex:
                if (ArmorIndex == index)
                {
                    return;
                }

                ArmorIndex = index;
                break;
            case DummyNetworkedPropertiesIndex.BackpackIndex:
                if (BackpackIndex == index)
                {
                    return;
                }

                BackpackIndex = index;
                break;
            case DummyNetworkedPropertiesIndex.MaskIndex:
                if (MaskIndex == index)
                {
                    return;
                }

                MaskIndex = index;
                break;
            case DummyNetworkedPropertiesIndex.PantsIndex:
                if (PantsIndex == index)
                {
                    return;
                }

                PantsIndex = index;
                break;
            case DummyNetworkedPropertiesIndex.ShoesIndex:
                if (ShoesIndex == index)
                {
                    return;
                }

                ShoesIndex = index;
                break;
            case DummyNetworkedPropertiesIndex.GlovesIndex:
                if (GlovesIndex == index)
                {
                    return;
                }

                GlovesIndex = index;
                break;
            case DummyNetworkedPropertiesIndex.VehicleIndex:
                if (VehicleIndex == index)
                {
                    return;
                }

                VehicleIndex = index;
                break;
            case DummyNetworkedPropertiesIndex.WeaponIndex:
                if (WeaponIndex == index && WeaponIndex != 0)
                {
                    return;
                }

                WeaponIndex = index;
                break;
            case DummyNetworkedPropertiesIndex.WeaponInHandIndex:
                if (WeaponInHandIndex == index)
                {
                    return;
                }

                WeaponInHandIndex = index;
                break;
        }
        return;
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_ChangeHairColor(Color color)
    {
        HairColor = color;
    }

    /// <summary>
    /// The parameter shadows the public crouched field, which this RPC leaves unchanged; Stance
    /// becomes 1 when crouched and 0 otherwise.
    /// </summary>
    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_OwnerCrouch(bool crouched)
    {
        if (!Object)
        {
            return;
        }

        if (crouched)
        {
            if (Stance != 1)
            {
                Stance = 1;
            }
        }
        else
        {
            if (Stance != 0)
            {
                Stance = 0;
            }
        }
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_Reload()
    {
        // The toggle itself is the reload event; IsReloadChanged plays it on every peer.
        IsReload = !IsReload;
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_ChangeShootingDirection(Vector3 vector3)
    {
        ShootingDirection = vector3;
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_ChangeWaveMeleeWeaponState()
    {
        WaveMeleeWeapon = !WaveMeleeWeapon;
    }

    /// <summary>
    /// Every peer except the thrower spawns a grenade from the item's projectile at the given
    /// position and direction. An unknown grenadeID is ignored.
    /// </summary>
    [Rpc(RpcSources.InputAuthority, RpcTargets.All)]
    public void RPC_CreatGrenade(int grenadeID, Vector3 pos, Vector3 forward, PlayerRef playerRef)
    {
        if (Runner.LocalPlayer != playerRef && RM.code.ItemDictionary.TryGetValue(grenadeID, out Item item))
        {
            Utility.Instantiate(item.GetComponent<WeaponRaycast>().projectile, null).GetComponent<Grenade>().Init(pos, forward, false);
        }
    }

    #region OnChange

    [PreserveAttribute]
    static void StanceChanged(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;
        playerDummy.anim.SetInteger("Stance", playerDummy.Stance);
    }

    /// <summary>
    /// Runs on every peer. weaponInHand is only created on remote copies, so the owner's copy
    /// normally plays the animation trigger without sound or muzzle effects.
    /// </summary>
    [PreserveAttribute]
    static void WaveMeleeWeaponChanged(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;

        playerDummy.anim.SetTrigger("IsShoot");
        if (playerDummy.weaponInHand)
        {
            playerDummy.weaponInHand.GetComponent<WeaponRaycast>().SoundAndMuzzle();
        }
    }

    [PreserveAttribute]
    static void IsReloadChanged(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;

        // Reload sound plays at the held weapon's position, only when a weapon model exists.
        playerDummy.anim.SetTrigger("IsReload");
        if (playerDummy.weaponInHand)
        {
            PlayAudioAtPos.PlayClipAt(playerDummy.weaponInHand.GetComponent<WeaponRaycast>().reloadSnd, playerDummy.weaponInHand.position, 1, 1, 5, 10, 2);
        }
    }

    [PreserveAttribute]
    static void SpeedXChanged(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;
        playerDummy.anim.SetFloat("X", playerDummy.SpeedX);
    }

    [PreserveAttribute]
    static void SpeedYChanged(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;
        playerDummy.anim.SetFloat("Y", playerDummy.SpeedY);
    }

    [PreserveAttribute]
    static void SprintChanged(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;
        playerDummy.anim.SetBool("Sprint", playerDummy.Sprint);
    }

    [PreserveAttribute]
    static void VehicleIndexChanged(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;
        playerDummy.anim.SetInteger("VehicleIndex", playerDummy.VehicleIndex);
    }

    /// <summary>
    /// Only remote copies mirror the light; the owner's copy keeps the light object it switched off
    /// in Awake.
    /// </summary>
    [PreserveAttribute]
    static void HasHeadLightChanged(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;

        if (!playerDummy.HasInputAuthority)
        {
            playerDummy.HeadLight.SetActive(playerDummy.HasHeadLight);
        }
    }

    /// <summary>
    /// Attaches the bow string to the right-hand bow grip and shows the arrow on remote copies when
    /// pulling starts. Releasing is done by FireArrow when a shot arrives, not when PullingBow
    /// turns false.
    /// </summary>
    [PreserveAttribute]
    static void PullingBowChanged(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;

        if (!playerDummy.Object)
        {
            return;
        }

        playerDummy.anim.SetBool("PullingBow", playerDummy.PullingBow);

        if (!playerDummy.Object.HasInputAuthority)
        {
            if (playerDummy.weaponInHand)
            {
                if (playerDummy.weaponInHand.GetComponent<WeaponRaycast>().bowString)
                {
                    WeaponRaycast _choose_WeaponRaycast = playerDummy.weaponInHand.GetComponent<WeaponRaycast>();
                    Transform bowString = _choose_WeaponRaycast.bowString;
                    if (playerDummy.PullingBow)
                    {
                        bowString.SetParent(playerDummy.rGripBow);
                        bowString.localPosition = Vector3.zero;
                        bowString.localEulerAngles = Vector3.zero;
                        _choose_WeaponRaycast.arrowModel.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the bow string to the weapon at its stored original local position and hides the
    /// arrow. It does nothing unless the held weapon has a bow string.
    /// </summary>
    public void FireArrow()
    {
        Debug.Log("FireArrow !!!!!!!!!!");
        if (weaponInHand)
        {
            if (weaponInHand.GetComponent<WeaponRaycast>().bowString)
            {
                Debug.Log("Release !!!!!!!!!!");
                WeaponRaycast _choose_WeaponRaycast = weaponInHand.GetComponent<WeaponRaycast>();
                Transform bowString = _choose_WeaponRaycast.bowString;
                bowString.SetParent(weaponInHand);
                bowString.localPosition = _choose_WeaponRaycast.bowStringOriginalPos;
                _choose_WeaponRaycast.arrowModel.SetActive(false);
            }
        }
    }

    /// <summary>
    /// On remote copies this plays the shoot trigger, then releases the bow, then spawns the
    /// networked bullet toward ShootingDirection with sound and muzzle. Without a weapon model only
    /// the animation plays.
    /// </summary>
    [PreserveAttribute]
    static void ShootingDirectionChanged(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;

        if (!playerDummy.Object)
        {
            return;
        }

        if (!playerDummy.Object.HasInputAuthority)
        {
            playerDummy.anim.SetTrigger("IsShoot");

            if (!playerDummy.weaponInHand)
            {
                return;
            }

            playerDummy.FireArrow();

            playerDummy.weaponInHand.GetComponent<WeaponRaycast>().SpawnNetworkingBullet(playerDummy.ShootingDirection);
            Debug.Log("ShootingDirectionChanged");
            playerDummy.weaponInHand.GetComponent<WeaponRaycast>().SoundAndMuzzle();
        }
    }

    /// <summary>
    /// Rebuilds the held weapon on remote copies. It destroys the old model, instantiates the item
    /// by index and parents it by category: 1 rifle grip; 2, 3, 11 and 12 the plain right grip; 4
    /// spear; 5 two-hand axe; 6 left grip. Any other category gets no grip parent. An index of -1
    /// leaves the hand empty.
    /// </summary>
    [PreserveAttribute]
    static void WeaponInHandChanged(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;

        if (!playerDummy.Object)
        {
            return;
        }

        if (playerDummy.Object.HasInputAuthority)
        {
            return;
        }

        if (playerDummy.weaponInHand)
        {
            Destroy(playerDummy.weaponInHand.gameObject);
        }

        if (playerDummy.WeaponInHandIndex != -1)
        {
            playerDummy.weaponInHand = Utility.Instantiate(RM.code.allItems.items[playerDummy.WeaponInHandIndex], null);
            switch (playerDummy.weaponInHand.GetComponent<WeaponRaycast>().weaponIndex)
            {
                case 1:
                    playerDummy.weaponInHand.SetParent(playerDummy.rGripRifle);
                    break;
                case 2:
                    playerDummy.weaponInHand.SetParent(playerDummy.rGrip);
                    break;
                case 3:
                    playerDummy.weaponInHand.SetParent(playerDummy.rGrip);
                    break;
                case 4:
                    playerDummy.weaponInHand.SetParent(playerDummy.rGripSpear);
                    break;
                case 5:
                    playerDummy.weaponInHand.SetParent(playerDummy.rGripTwohandAxe);
                    break;
                case 6:
                    playerDummy.weaponInHand.SetParent(playerDummy.lGrip);
                    break;
                case 11:
                    playerDummy.weaponInHand.SetParent(playerDummy.rGrip);
                    break;
                case 12:
                    playerDummy.weaponInHand.SetParent(playerDummy.rGrip);
                    break;
            }

            // Strips the Rigidbody, Interaction and Outline components and disables all colliders,
            // so the held copy neither simulates physics nor blocks collisions.
            if (playerDummy.weaponInHand.TryGetComponent(out Rigidbody _rigidbody))
            {
                Destroy(_rigidbody);
            }
            if (playerDummy.weaponInHand.TryGetComponent(out Interaction _interact))
            {
                Destroy(_interact);
            }
            if (playerDummy.weaponInHand.TryGetComponent(out Outline _outline))
            {
                Destroy(_outline);
            }

            playerDummy.weaponInHand.localEulerAngles = Vector3.zero;
            playerDummy.weaponInHand.localPosition = Vector3.zero;
            playerDummy.weaponInHand.localScale = Vector3.one;
            if (playerDummy.weaponInHand.GetComponent<Collider>())
            {
                playerDummy.weaponInHand.GetComponent<Collider>().enabled = false;
            }

            Collider[] col = playerDummy.weaponInHand.GetComponentsInChildren<Collider>();
            foreach (Collider c in col)
            {
                c.enabled = false;
            }
            // Caches the weapon's raycast component for IK and melee sounds; after the model is
            // destroyed, Unity's bool check on it turns false.
            playerDummy._WeaponRaycast = playerDummy.weaponInHand.GetComponent<WeaponRaycast>();
        }
    
    }

    [PreserveAttribute]
    static void WeaponIndexChanged(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;
        // Writes the Animator parameter only when it differs from the networked value.
        if (playerDummy.anim.GetInteger("WeaponIndex") != playerDummy.WeaponIndex)
        {
            playerDummy.anim.SetInteger("WeaponIndex", playerDummy.WeaponIndex);
        }
    }
    #endregion
    /// <summary>
    /// On death the Animator is disabled and the bones become dynamic, gravity-driven, solid
    /// colliders, and the root is tagged "D". Reviving reverses this and restores the untagged
    /// state.
    /// </summary>
    [PreserveAttribute]
    static void IsDeadChanged(Changed<PlayerDummy> changed)
    {
        if (changed.Behaviour.IsDead)
        {
            changed.Behaviour.anim.enabled = false;
            foreach (Transform t in changed.Behaviour.bones)
            {
                t.GetComponent<Rigidbody>().useGravity = true;
                t.GetComponent<Rigidbody>().isKinematic = false;
                t.GetComponent<Collider>().isTrigger = false;
            }
            changed.Behaviour.transform.tag = "D";
        }
        else
        {
            changed.Behaviour.anim.enabled = true;
            foreach (Transform t in changed.Behaviour.bones)
            {
                t.GetComponent<Rigidbody>().useGravity = false;
                t.GetComponent<Rigidbody>().isKinematic = true;
                t.GetComponent<Collider>().isTrigger = true;
            }
            changed.Behaviour.transform.tag = "Untagged";
        }
    }

    /// <summary>
    /// Rebuilds a remote copy's appearance from scratch. The order is clear, helmet or else hair,
    /// armor, clothes, mask, shoes, gloves, pants, backpack, then the skin. Underwear visibility is
    /// set last.
    /// </summary>
    [PreserveAttribute]
    public static void RefreshNetworkingDummy(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;

        if (playerDummy.Object.HasInputAuthority)
        {
            return;
        }
        playerDummy.anim.avatar = playerDummy.avatarNormal;
        playerDummy.tempClothes.DeleteItems();
        if (playerDummy.HelmetIndex != -1)
        {
            GenerateTempClothes(playerDummy, playerDummy.HelmetIndex, playerDummy.IsFemale);
        }
        else
        {
            // Passes false so the hair check skips Global.code.Player.helmet, which belongs to the
            // local player, not to this remote body.
            GenerateHair(playerDummy, playerDummy.HairIndex, playerDummy.IsFemale, playerDummy.HairColor, false);
        }
        if (playerDummy.ArmorIndex != -1)
        {
            GenerateTempClothes(playerDummy, playerDummy.ArmorIndex, playerDummy.IsFemale);
        }
        if (playerDummy.ClothesIndex != -1)
        {
            GenerateTempClothes(playerDummy, playerDummy.ClothesIndex, playerDummy.IsFemale);
        }
        if (playerDummy.MaskIndex != -1)
        {
            GenerateTempClothes(playerDummy, playerDummy.MaskIndex, playerDummy.IsFemale);
        }
        if (playerDummy.ShoesIndex != -1)
        {
            GenerateTempClothes(playerDummy, playerDummy.ShoesIndex, playerDummy.IsFemale);
        }
        if (playerDummy.GlovesIndex != -1)
        {
            GenerateTempClothes(playerDummy, playerDummy.GlovesIndex, playerDummy.IsFemale);
        }
        if (playerDummy.PantsIndex != -1)
        {
            GenerateTempClothes(playerDummy, playerDummy.PantsIndex, playerDummy.IsFemale);
        }
        if (playerDummy.BackpackIndex != -1)
        {
            GenerateTempClothes(playerDummy, playerDummy.BackpackIndex, playerDummy.IsFemale);
        }
        if (playerDummy.IsFemale)
        {
            // SkinIndex selects from the female or male skin list, and MountSkin rebinds the skin
            // to this body's skeleton.
            Transform tempFemale = Instantiate(RM.code.skinsFemale.items[playerDummy.SkinIndex]);
            MountSkin(tempFemale, playerDummy.transform);
            playerDummy.tempClothes.AddItem(tempFemale);
        }
        else
        {
            Transform tempMale = Instantiate(RM.code.skinsMale.items[playerDummy.SkinIndex]);
            MountSkin(tempMale, playerDummy.transform);
            playerDummy.tempClothes.AddItem(tempMale);
        }

        if (playerDummy.bra)
        {
            playerDummy.bra.SetActive(playerDummy.ClothesIndex == -1);
        }
        if (playerDummy.panties)
        {
            playerDummy.panties.SetActive(playerDummy.PantsIndex == -1);
        }
    }

    /// <summary>
    /// Instantiates the item at clothesItemIndex and mounts it when it carries a Clothes component.
    /// The result is added to tempClothes either way, so DeleteItems removes it on the next
    /// rebuild.
    /// </summary>
    static void GenerateTempClothes(PlayerDummy playerDummy, int clothesItemIndex, bool isFemale)
    {
        Transform trans = RM.code.allItems.items[clothesItemIndex];
        trans = Utility.Instantiate(trans, null);
        if (trans)
        {
            if (trans.GetComponent<Clothes>())
            {
                trans.GetComponent<Clothes>().MountClothing(playerDummy, isFemale);
            }
        }

        playerDummy.tempClothes.AddItem(trans);
    }

    /// <summary>
    /// With needGargeHelmet true, hair is skipped whenever the local player wears a helmet.
    /// Otherwise the hair is parented to headLocator with a reset transform. Every material on it
    /// is tinted; Renderer.materials gives per-renderer copies, so the shared asset is not changed.
    /// </summary>
    static void GenerateHair(PlayerDummy playerDummy, int hairIndex, bool isFemale, Color hairColor, bool needGargeHelmet = true)
    {
        //if helmet no need hair but have garge helmet
        if (needGargeHelmet && Global.code && Global.code.Player.helmet)
        {
            return;
        }

        Transform trans;
        if (isFemale)
        {
            trans = Utility.Instantiate(RM.code.hairsFemale.items[hairIndex], null);
        }
        else
        {
            trans = Utility.Instantiate(RM.code.hairsMale.items[hairIndex], null);
        }
        trans.SetParent(playerDummy.headLocator);
        trans.localPosition = Vector3.zero;
        trans.localEulerAngles = Vector3.zero;
        trans.localScale = Vector3.one;
        foreach (Renderer r in trans.GetComponentsInChildren<Renderer>())
        {
            foreach (Material m in r.materials)
            {
                m.SetColor(ColorPropertyId, hairColor);
            }
        }
        playerDummy.tempClothes.AddItem(trans);
    }

    /// <summary>
    /// Builds the owner-side look from local save data and local equipment. Skin comes first, then
    /// clothes, then hair, and all renderers are enabled at the end. Without Global.code only skin
    /// and hair are built, and underwear is always shown.
    /// </summary>
    public void RefreshCharacterModel()
    {
        tempClothes.DeleteItems();
        anim.avatar = avatarNormal;

        if (Mainframe.code.SaveManager.CharacterCustomization.IsFemale)
        {
            Transform tempFemale = Instantiate(RM.code.skinsFemale.items[Mainframe.code.SaveManager.CharacterCustomization.SkinIndex]);
            MountSkin(tempFemale, transform);
            tempClothes.AddItem(tempFemale);
        }
        else
        {
            Transform tempMale = Instantiate(RM.code.skinsMale.items[Mainframe.code.SaveManager.CharacterCustomization.SkinIndex]);
            MountSkin(tempMale, transform);
            tempClothes.AddItem(tempMale);
        }

        //Load Clothes
        if (Global.code)
        {
            if (Global.code.Player.helmet)
            {
                GenerateTempClothes(this, Global.code.Player.helmet.itemIndex, Mainframe.code.SaveManager.CharacterCustomization.IsFemale);
            }

            if (Global.code.Player.armor)
            {
                GenerateTempClothes(this, Global.code.Player.armor.itemIndex, Mainframe.code.SaveManager.CharacterCustomization.IsFemale);
            }

            if (Global.code.Player.clothes)
            {
                GenerateTempClothes(this, Global.code.Player.clothes.itemIndex, Mainframe.code.SaveManager.CharacterCustomization.IsFemale);
            }

            if (Global.code.Player.mask)
            {
                GenerateTempClothes(this, Global.code.Player.mask.itemIndex, Mainframe.code.SaveManager.CharacterCustomization.IsFemale);
            }

            if (Global.code.Player.pants)
            {
                GenerateTempClothes(this, Global.code.Player.pants.itemIndex, Mainframe.code.SaveManager.CharacterCustomization.IsFemale);
            }

            if (Global.code.Player.shoes)
            {
                GenerateTempClothes(this, Global.code.Player.shoes.itemIndex, Mainframe.code.SaveManager.CharacterCustomization.IsFemale);
            }

            if (Global.code.Player.gloves)
            {
                GenerateTempClothes(this, Global.code.Player.gloves.itemIndex, Mainframe.code.SaveManager.CharacterCustomization.IsFemale);
            }

            if (Global.code.Player.backpack)
            {
                GenerateTempClothes(this, Global.code.Player.backpack.itemIndex, Mainframe.code.SaveManager.CharacterCustomization.IsFemale);
            }
        }

        // Uses the default helmet check, so a local helmet suppresses the hair here.
        GenerateHair(this, Mainframe.code.SaveManager.CharacterCustomization.HairIndex, Mainframe.code.SaveManager.CharacterCustomization.IsFemale, Mainframe.code.SaveManager.CharacterCustomization.HairColor);

        if (Global.code)
        {
            if (bra)
            {
                bra.SetActive(!Global.code.Player.clothes);
            }

            if (panties)
            {
                panties.SetActive(!Global.code.Player.pants);
            }
        }
        else
        {
            if (bra)
            {
                bra.SetActive(true);
            }

            if (panties)
            {
                panties.SetActive(true);
            }
        }

        // Re-enables every renderer, including those hidden in Spawned for the owner's copy.
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            r.enabled = true;
        }
    }

    /// <summary>
    /// Rebinds each SkinnedMeshRenderer in the original to the target's bones by matching names;
    /// the first match wins and an unmatched bone stays null. For example, a skin bone named
    /// "spine" is bound to the target transform named "spine". targetBones is gathered before the
    /// original is parented, so the original's own bones are never candidates. Its leftover "root"
    /// child is then destroyed.
    /// </summary>
    static void MountSkin(Transform original, Transform target)
    {
        Transform[] targetBones = target.GetComponentsInChildren<Transform>();
        SkinnedMeshRenderer[] skins = original.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer skin in skins)
        {
            Transform[] bones = new Transform[skin.bones.Length];
            for (int i = 0; i < skin.bones.Length; i++)
            {
                foreach (Transform trans in targetBones)
                {
                    if (skin.bones[i] && skin.bones[i].name == trans.name)
                    {
                        bones[i] = trans;
                        if (trans.name == skin.rootBone.name)
                        {
                            skin.rootBone = trans;
                        }
                        break;
                    }
                }
            }
            skin.bones = bones;
        }
        original.SetParent(target);
        if (original.Find("root"))
        {
            Destroy(original.Find("root").gameObject);
        }
    }

    public void Step()
    {
    }

    /// <summary>
    /// Ignores every player-caused hit when friendly fire is off, and always ignores hits from this
    /// body's own player. A hit without a body part keeps HitPart 0, the same as a head hit. Bite
    /// effects are requested when the source has any of the four creature components.
    /// </summary>
    public void TakeDamage(DamageInfo damageInfo)
    {
        PlayerCharacter playerCharacter;
        if (!Mainframe.code.WorldManager.IsFriendlyFireEnabled && damageInfo.Source.TryGetComponent<PlayerCharacter>(out PlayerCharacter _PlayerCharacter))
        {
            return;
        }

        if (damageInfo.Source.TryGetComponent(out playerCharacter) && playerCharacter.playerDummy == this)
        {
            return;
        }
        Vector3 DamageSourceVector = damageInfo.Source.position;
        int HitPart = 0;
        if (damageInfo.BodyPartType.HasValue)
        {
            HitPart = damageInfo.BodyPartType switch
            {
                DamageableBodyPartType.Head => 0,
                DamageableBodyPartType.Body => 1,
                DamageableBodyPartType.Limb => 2,
                _ => 1
            };
        }
        RPC_Addhealth(damageInfo.Damage,
                      DamageSourceVector,
                      damageInfo.Source.GetComponent<FishAI>() || damageInfo.Source.GetComponent<Animal>() || damageInfo.Source.GetComponent<Boar>() || damageInfo.Source.GetComponent<Piranha>()
                      , HitPart,
                      damageInfo.IsMeleeWeapon
                      , damageInfo.ContactPoint);
    }

    /// <summary>
    /// Runs on every peer. Only the owner subtracts the damage from its player health. Each peer
    /// spawns the pooled impact effect of bones[0]'s ballistic material at the contact point,
    /// unless that point is the zero vector.
    /// </summary>
    [Rpc(RpcSources.InputAuthority | RpcSources.StateAuthority | RpcSources.All, RpcTargets.All)]
    public void RPC_Addhealth(float point, Vector3 DamageSourceVector, bool ShowBiteFx, int HitPart, bool IsMeleeWeapon, Vector3 ContactPoint)
    {
        if (HasInputAuthority)
        {
            Global.code.Player.AddHealth(-point, HitPart, DamageSourceVector, true, ShowBiteFx, IsMeleeWeapon);
        }

        if (ContactPoint != Vector3.zero)
        {
            PoolingManager.instance.Get(bones[0].GetComponent<BallisticObject>().ballisticMaterial.impactObject.gameObject, ContactPoint, 2);
        }
    }

    #region NetworkName
    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_ChangeName(string characterName)
    {
        Debug.Log("characterName  " + characterName);
        // The networked name holds at most 16 characters.
        CharacterName = characterName;
    }
    /// <summary>
    /// Remote copies create a name hint that starts hidden until RefreshDisplayOfHint shows it.
    /// </summary>
    [PreserveAttribute]
    static void CharacterNameChanged(Changed<PlayerDummy> changed)
    {
        PlayerDummy playerDummy = changed.Behaviour;

        if (playerDummy.HasInputAuthority)
        {
            return;
        }

        playerDummy.NameHint = Global.code.uiCombat.AddDummyNameHint(playerDummy.CharacterName);
        playerDummy.NameHint.gameObject.SetActive(false);
    }

    /// <summary>
    /// Toggles only on a real change, and does nothing when this copy has no hint.
    /// </summary>
    public void ChangeDisplayOfHint(bool show)
    {
        if (!NameHint)
        {
            return;
        }

        if (show != NameHint.gameObject.activeSelf)
        {
            NameHint.gameObject.SetActive(show);
        }
    }

    private float angle;

    /// <summary>
    /// Called each tick by the owner's copy for every other registered body. A hint is shown when
    /// that body is under 30 units from the local player, unparented, and has a ContAngle between
    /// -90 and 90 against the camera forward. For example, 20 units at 45 degrees shows it, while
    /// 20 units at 150 degrees or 40 units at any angle hides it.
    /// </summary>
    void RefreshDisplayOfHint()
    {
        if (WorldScene.code)
        {
            for (int i = 0; i < WorldScene.code.allPlayerDummies.items.Count; i++)
            {
                if (WorldScene.code.allPlayerDummies.items[i] != transform && WorldScene.code.allPlayerDummies.items[i] != null)
                {
                    angle = Utility.ContAngle((WorldScene.code.allPlayerDummies.items[i].position - FPSPlayer.code.transform.position),
                    OceanRenderer.Instance.ViewCamera.transform.forward, Vector3.up);
                    if (Vector3.Distance(WorldScene.code.allPlayerDummies.items[i].position, FPSPlayer.code.transform.position) < 30 && angle > -90 && angle < 90 && WorldScene.code.allPlayerDummies.items[i].parent == null)
                    {
                        WorldScene.code.allPlayerDummies.items[i].GetComponent<PlayerDummy>().ChangeDisplayOfHint(true);
                    }
                    else
                    {
                        WorldScene.code.allPlayerDummies.items[i].GetComponent<PlayerDummy>().ChangeDisplayOfHint(false);
                    }
                }
            }
        }
    }


    #endregion

    #region GeneralPlayerPrefsSystem
    /// <summary>
    /// Player ID
    /// </summary>
    public void ChangePlayerConnectionID(int _ID)
    {
        // The int converts to a PlayerRef; type 1 selects PlayerRef.
        RPC_ChangeID(_ID, 1);
    }

    /// <summary>
    /// SquadID
    /// </summary>
    public void ChangeSqaudID(int _ID)
    {
        // Type 2 selects SquadID.
        RPC_ChangeID(_ID, 2);
    }

    /// <summary>
    /// Type 1 writes PlayerRef, type 2 writes SquadID, and any other type is ignored.
    /// </summary>
    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_ChangeID(PlayerRef id, int type)
    {
        if (type == 1)
        {
            PlayerRef = id;
        }
        else if (type == 2)
        {
            SquadID = id;
        }
    }

    #endregion

    #region Utility

    /// <summary>
    /// Drops null entries from the shared body list and removes this copy's name hint from the
    /// combat UI.
    /// </summary>
    private void OnDestroy()
    {
        if (WorldScene.code)
        {
            WorldScene.code.allPlayerDummies.RemoveNullIndex();
        }
        if (Global.code && NameHint)
        {
            Global.code.uiCombat.RemoveDummyName(NameHint);
        }
    }

    private Animator anim;
    private Transform myTransform;
    private NetworkTransform networkTransform;
    private bool hasHeadLight;

    /// <summary>
    /// Skips IK while sprinting in the water category (10). With empty hands the head looks 5 units
    /// above the aim point with light body weight. An armed body looks straight at it, with full
    /// weights when VehicleIndex is 1. The left hand is then pinned to the weapon's leftHandIK
    /// point.
    /// </summary>
    private void OnAnimatorIK(int layerIndex)
    {
        if (!startIK)
        {
            return;
        }

        if (Sprint && WeaponIndex == 10)
        {
            return;
        }

        if (WeaponIndex == 0)
        {
            anim.SetLookAtPosition(LookingDirection + new Vector3(0, 5, 0));
            anim.SetLookAtWeight(0.4f, 0.15f, 0.9f, 0.3f, 0.3f);
        }
        else
        {
            anim.SetLookAtPosition(LookingDirection);
            if (VehicleIndex == 0)
            {
                anim.SetLookAtWeight(0.7f, 1f, 1f, 1f, 0.6f);
            }
            else
            {
                anim.SetLookAtWeight(1f, 1f, 1f, 1f, 1f);
            }
        }

        if (_WeaponRaycast)
        {
            if (_WeaponRaycast.leftHandIK)
            {
                anim.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1);
                anim.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1);
                anim.SetIKPosition(AvatarIKGoal.LeftHand, _WeaponRaycast.leftHandIK.position);
                anim.SetIKRotation(AvatarIKGoal.LeftHand, _WeaponRaycast.leftHandIK.rotation);
            }
        }
    }

    private bool IsSwimming;

    /// <summary>
    /// Plays a random firing sound of the cached weapon at this body's position with pitch between
    /// 0.9 and 1.1; it does nothing without a weapon.
    /// </summary>
    private void OnBeginMeleeWeaponAttack()
    {
        if (!_WeaponRaycast)
        {
            return;
        }

        PlayAudioAtPos.PlayClipAt(_WeaponRaycast.firingSounds[Random.Range(0, _WeaponRaycast.firingSounds.Length)], myTransform.position, 1, Random.Range(0.9f, 1.1f), 3, 10, 2);
    }

    private void OnEndMeleeWeaponAttack()
    {
    }
    #endregion
}
