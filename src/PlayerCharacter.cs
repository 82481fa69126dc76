/*
 * Runs the local player's survival simulation, equipment, item use and world interactions for a
 * Unity first-person character. Each frame, Update reads input, acts on the focused interaction,
 * updates swimming and survival meters and clamps them. LateUpdate then picks the next frame's
 * focus from a short list that CheckNearbyInteractions rebuilds every five seconds. Equipment and
 * buffs feed CalculatePlayerStats, which rebuilds rates, maxima, speeds and defence from fixed
 * bases, and every survival property setter copies its value into the current save data. Most
 * health changes go through AddHealth, which applies armour, blocking and bleeding and calls Die
 * at zero; Respawn reverses death. OnWorldSceneLoaded must run to start the one-second and
 * five-second timers that discovery, nearby scanning and regular stat refreshes depend on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Crest;
using Fusion;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.PostProcessing;
using Random = UnityEngine.Random;

/// <summary>
/// Sealed MonoBehaviour holding the player's state. Many members reach singletons such as
/// FPSPlayer.code, FPSRigidBodyWalker.code, PlayerWeapons.code, Global.code and Mainframe.code, and
/// most methods assume those exist; only a few, such as CalculatePlayerStats, UpdateBuffHint and
/// UpdateLastPresentWorldPositionToSaveData, check first and return early.
/// </summary>
public sealed class PlayerCharacter : MonoBehaviour
{
    /// <summary>
    /// Filled in Awake and read through TransformCached. At the end of every frame Update copies
    /// the first-person rig's position and rotation onto this transform, so it follows the rig
    /// instead of moving on its own.
    /// </summary>
    [Header("Cached Properties")]
    private Transform _transformCached;

    /// <summary>
    /// Backing field for the lazily fetched MainCamera property; it stays unset until that property
    /// is first read.
    /// </summary>
    private Camera _mainCamera;

    /// <summary>
    /// When set, CS copies the walker's crouch flag onto this dummy once a second, so its posture
    /// can lag the real one by up to a second.
    /// </summary>
    public PlayerDummy playerDummy;

    [Header("Inventory")]
    public Storage playerStorage;

    /// <summary>
    /// Hotbar storage. UpdateKeys maps quick-slot keys 1 to 8 to its indices 0 to 7, and most
    /// searches fall back to it after playerStorage.
    /// </summary>
    public Storage quickSlotStorage;

    [Header("Equipments")]
    public Item helmet;

    public Item mask;

    public Item clothes;

    public Item pants;

    public Item shoes;

    public Item armor;

    /// <summary>
    /// Counted toward body defence. Unlike the clothing slots above it, CalculatePlayerStats does
    /// not restore its Condition when it reaches zero.
    /// </summary>
    public Item backpack;

    public Item gloves;

    /// <summary>
    /// While its Condition is above zero, UpdateSwimming drains that Condition instead of Air
    /// underwater, and HasNoAir keeps reporting that the player can breathe.
    /// </summary>
    public Item rebreather;

    /// <summary>
    /// The four misc slots never hold two items with the same ItemID, because TryEquipItem refuses
    /// the duplicate. Like the backpack, CalculatePlayerStats never restores their Condition.
    /// </summary>
    public Item misc1;

    public Item misc2;

    public Item misc3;

    public Item misc4;

    [Header("Effects")]
    public Animation hitEffect;

    /// <summary>
    /// Enabled and played in Die, then disabled again in Respawn.
    /// </summary>
    public Animation deathEffect;

    /// <summary>
    /// Stun rewinds it before playing, so a second stun restarts the effect from the beginning.
    /// </summary>
    public Animation flashbangEffect;

    public Animation fadingEffect;

    public float injuryEffectWeight;

    /// <summary>
    /// Its weight eases toward 1 with factor 0.15 per second while HasNoAir is true and toward 0
    /// with factor 0.7 otherwise, so it fades in slowly and clears several times faster.
    /// </summary>
    public PostProcessVolume drowningEffect;

    /// <summary>
    /// Volume eases toward 1 while underwater and back toward 0 above, both at a factor of one per
    /// second.
    /// </summary>
    public AudioSource audioSourceUnderwater;

    /// <summary>
    /// Hidden in Awake; UpdateSurvival shows it while Stamina is below 10 or HasNoAir is true, and
    /// hides it otherwise.
    /// </summary>
    public GameObject NoEnergyEffect;

    public AudioClip[] sndCatchBreath;

    /// <summary>
    /// Backing field for Wet. UpdateSwimming pins it at 30 near the surface and lets it decay
    /// above; UpdateSurvival subtracts it from the target body temperature.
    /// </summary>
    private float _wet;
    /// <summary>
    /// Backing fields for DefenceBody and DefenceHead; in this class only CalculatePlayerStats
    /// writes them, through the private setters.
    /// </summary>
    private float _defenceBody;
    private float _defenceHead;

    [field: Header("Survival")]
    public float MaxHealth { get; set; } = 100;

    /// <summary>
    /// Health shown to the player. After any AddHealth it is at most _targetHealth, and
    /// UpdateSurvival raises it toward that value at 1.1 per second.
    /// </summary>
    private float _health = 100; 
    /// <summary>
    /// Ceiling that health recovers to. Healing raises only this value, damage lowers both, so a
    /// heal takes effect gradually.
    /// </summary>
    private float _targetHealth = 100;
    /// <summary>
    /// Hunger and thirst both drain at FoodConsumtionRate per second and are clamped to 0..100
    /// every frame by Update.
    /// </summary>
    private float _hunger = 100;
    private float _thirst = 100;
    /// <summary>
    /// Eases toward _targetBodyTemperature. Below 20 it drains stamina and health, and below 50 it
    /// drives the frost screen effect.
    /// </summary>
    private float _bodyTemperature = 100;
    private float _targetBodyTemperature = 100;
    /// <summary>
    /// Capped by Energy in both UpdateSurvival and Update, so a tired player also has less stamina.
    /// </summary>
    private float _stamina = 100;
    /// <summary>
    /// Update clamps it to 10..MaxEnergy every frame, so after a frame it never sits below 10
    /// however long the drains run.
    /// </summary>
    private float _energy = 100;
    /// <summary>
    /// Drained underwater at AirConsumtionRate per second when no rebreather has Condition left,
    /// refilled at eight times that rate above water, and clamped to 0..MaxAir.
    /// </summary>
    public float Air { get; set; } = 100;
    /// <summary>
    /// The default 5 is replaced by 3.4 plus buff additions in CalculatePlayerStats. With the 120
    /// MaxAir base, a full tank lasts about 120 / 3.4, roughly 35 seconds underwater.
    /// </summary>
    public float AirConsumtionRate { get; set; } = 5;
    /// <summary>
    /// Reset to 1.1 plus buff additions each time CalculatePlayerStats runs.
    /// </summary>
    public float StaminaRecoveryRate { get; set; } = 3;
    public float MaxAir { get; set; } = 100;
    public float MaxEnergy { get; set; } = 100;

    [Header("Buff")]
    public List<BuffInstance> Buffs = new List<BuffInstance>();

    [Header("Other")]
    public Bed CurBed;

    /// <summary>
    /// Transitioned to over 0.2 seconds on each frame spent underwater; onLandSnapshot gets the
    /// same on every other frame.
    /// </summary>
    public AudioMixerSnapshot underwaterSnapshot;

    public AudioMixerSnapshot onLandSnapshot;

    [Header("Status")]
    public float finalInaccuracy;

    /// <summary>
    /// Eases toward half the character controller's speed while a weapon is held.
    /// </summary>
    public float walkingShakeness;

    /// <summary>
    /// UpdateShakeness only ever lowers this value, decaying it toward 0; it is not raised in this
    /// class.
    /// </summary>
    public float recoilShakeness;

    /// <summary>
    /// Copy of recoilShakeness taken each frame, reduced to 70 percent while crouched.
    /// </summary>
    public float finalRecoilShakeness;

    /// <summary>
    /// Sum of the buffs' melee bonuses, rebuilt from 0 by CalculatePlayerStats.
    /// </summary>
    public float MeleeAttackPoint;

    /// <summary>
    /// UpdateSwimming plays index 1 for female characters and index 0 otherwise, so the array needs
    /// at least two clips.
    /// </summary>
    public AudioClip[] sndDrowning;

    public AudioClip sndEnterWater;

    public AudioClip sndExitWater;

    public AudioClip[] sndPickupLog;

    public AudioClip[] sndDropLog;

    public AudioClip[] sndBuild;

    public AudioClip sndBuildingDone;

    public AudioClip[] sndGenericPickup;

    public AudioClip[] sndAddFireWood;

    public AudioClip[] sndMeleeBlock;

    public AudioClip[] sndPlayerHitByMelee;

    public AudioClip sndAddFood;

    public AudioClip sndDrinkWater;

    public AudioClip sndFillSeawaterBucket;

    public AudioClip sndTorchExtinquish;

    public AudioClip sndTorchEquip;

    public AudioClip sndRefillAirCanister;

    public AudioClip sndEat;

    public AudioClip sndDrink;

    public AudioClip sndUseBandage;

    public AudioClip sndFoodPoisoning;

    public AudioClip[] sndHitMale;

    public AudioClip[] sndHitFemale;

    [Header("Interaction")]
    public Interaction FocusedInteraction;
    
    /// <summary>
    /// Remembers the target of a press or hold so that, if focus is lost mid-hold,
    /// UpdateInteractions can end the continuing interaction or chest sound on it once.
    /// </summary>
    private Interaction _lastFocusedInteraction;

    /// <summary>
    /// Vehicle references. If one of these or CurHelicopter is set when the player interacts with a
    /// boat, seat or helicopter, the current vehicle's exit method is called with the new target
    /// instead of entering it directly.
    /// </summary>
    public Boat drivingObject;

    public BoatSeat seatObject;

    /// <summary>
    /// While set, UseItem ignores every request; the secondary interact key calls ExitHelicopter on
    /// it.
    /// </summary>
    public HelicopterController CurHelicopter;

    /// <summary>
    /// Cleared by GenerateSoundAlert and set again five seconds later by AllowSoundAlert; Awake
    /// starts it as true.
    /// </summary>
    private bool canGenerateSoundAlert;

    /// <summary>
    /// Sentinel compared with boat and helicopter ControllerID and seat PassengerID to mean that
    /// nobody holds them.
    /// </summary>
    private static readonly PlayerRef NoPlayerRef = -99;

    /// <summary>
    /// Nearest player dummy within 3 units and 50 degrees of the camera, picked in LateUpdate; a
    /// squad leader pressing the next-item key clears it.
    /// </summary>
    public PlayerDummy FocusedPlayerDummy;

    [Header("研究桌和建造相关")]
    public BuildController MyBuildController;

    /// <summary>
    /// ItemID of the building piece chosen from an item, 0 when none. Together with CurBuildingItem
    /// it decides what a right-click in build mode reopens.
    /// </summary>
    public int DecorationPiece;

    /// <summary>
    /// Wire being connected. While set, LateUpdate focuses targets without highlighting them, and
    /// the secondary key does not start another wire.
    /// </summary>
    public WireComponent CurWire;

    /// <summary>
    /// Building item whose piece is selected; Start clears it, and ReSelectBuildingpart checks it
    /// together with DecorationPiece.
    /// </summary>
    public BuildingItem CurBuildingItem;

    /// <summary>
    /// Seconds the interact key has been held on the current target. It is compared against
    /// InteractionTime and reset on release, on completion or when focus is lost.
    /// </summary>
    public float InteractingTimer;

    /// <summary>
    /// False right after a building piece is chosen from the inventory, and set true 0.01 seconds
    /// later by ChangeInventoryState. A right-click in build mode only reopens the inventory once
    /// it is true.
    /// </summary>
    private bool CanSnap;

    [Header("交互相关")]
    public bool IsBusy;

    /// <summary>
    /// Set by InteractButtonDown and cleared by GetInteractionResult and InteractButtonUp. While it
    /// is true, UpdateInteractions calls InteractButtonHold every frame.
    /// </summary>
    public bool CanNextInteraction;

    public FishingRod CurFishingRod;

    /// <summary>
    /// First location within its discovery range, found by CS every second; null outside them all,
    /// in which case GetCurrentLocationLevel returns 1.
    /// </summary>
    public Location CurLocation;

    /// <summary>
    /// Awake overwrites any serialized reference with the component on this object; AddSkillExp
    /// calls through it.
    /// </summary>
    [SerializeField] private PlayerSkill playerSkill;
    /// <summary>
    /// Both lists stay free of duplicates through AddLearnedBlueprint and AddUnlockItems; they are
    /// readonly, so their contents change but the lists are never replaced.
    /// </summary>
    public readonly List<int> LearnedBlueprints = new();
    public readonly List<int> UnlockedItems = new();

    [Header("Discovered Locations")]
    public readonly List<string> DiscoveredLocations = new();
    /// <summary>
    /// Per-second drain rates, rebuilt by CalculatePlayerStats from the survival difficulty plus
    /// buffs; Normal gives 0.05 energy and 0.07 food.
    /// </summary>
    public float EnergyConsumptionRate { get; set; }
    public float FoodConsumtionRate { get; set; }
    public float HealthRecoveryRate { get; set; }
    /// <summary>
    /// Die resets it to 0 and then clamps it to 0..3.
    /// </summary>
    public int DifficultyBalancer { get; set; }
    /// <summary>
    /// Set in Die and cleared in Respawn; while true, AddHealth and UseItem return at once.
    /// </summary>
    public bool IsDead { get; set; }
    /// <summary>
    /// Not assigned in this class. It drives weapon shake, torch burn, water filling, ammo counting
    /// and the holster-on-unequip check.
    /// </summary>
    public WeaponRaycast weaponInHand { get; set; }

    /// <summary>
    /// Resolved through the save manager on every access, so each setter below writes into
    /// whichever save data is current at that moment.
    /// </summary>
    private PlayerSaveData PlayerSaveData => Mainframe.code.SaveManager.PlayerSaveData;
    public Transform TransformCached => _transformCached;
    /// <summary>
    /// Returns the cached camera, fetching Camera.main again whenever the cache is unset or was
    /// destroyed, since Unity's object test treats destroyed objects as false.
    /// </summary>
    private Camera MainCamera
    {
        get
        {
            if (_mainCamera)
            {
                return _mainCamera;
            }

            _mainCamera = Camera.main;
            return _mainCamera;
        }
    }
    public string CharacterName => Mainframe.code.SaveManager.CharacterCustomization.CharacterName;
    public bool IsFemale => Mainframe.code.SaveManager.CharacterCustomization.IsFemale;

    /// <summary>
    /// Null until networking has a local player; TryEquipItem, UnequipItemSlot and the
    /// discovered-locations request stop early in that case.
    /// </summary>
    private PlayerRef? LocalPlayerRef => Mainframe.code.GlobalNetworkingHelper.LocalPlayerRef;
    /// <summary>
    /// Each survival setter updates its field and the matching save field together, so the values
    /// Update clamps are written to save data every frame.
    /// </summary>
    public float Health
    {
        get => _health;
        set
        {
            _health = value;
            PlayerSaveData.playerStatusData.health = value;
        }
    }
    public float TargetHealth
    {
        get => _targetHealth;
        set
        {
            _targetHealth = value;
            PlayerSaveData.playerStatusData.targetHealth = value;
        }
    }
    public float Hunger
    {
        get => _hunger;
        set
        {
            _hunger = value;
            PlayerSaveData.playerStatusData.hunger = value;
        }
    }
    public float Thirst
    {
        get => _thirst;
        set
        {
            _thirst = value;
            PlayerSaveData.playerStatusData.thirst = value;
        }
    }
    public float BodyTemperature
    {
        get => _bodyTemperature;
        set
        {
            _bodyTemperature = value;
            PlayerSaveData.playerStatusData.bodyTemperature = value;
        }
    }
    public float TargetBodyTemperature
    {
        get => _targetBodyTemperature;
        set
        {
            _targetBodyTemperature = value;
            PlayerSaveData.playerStatusData.targetBodyTemperature = value;
        }
    }
    public float Stamina
    {
        get => _stamina;
        set
        {
            _stamina = value;
            PlayerSaveData.playerStatusData.stamina = value;
        }
    }
    public float Energy
    {
        get => _energy;
        set
        {
            _energy = value;
            PlayerSaveData.playerStatusData.energy = value;
        }
    }

    public float Wet
    {
        get => _wet;
        set
        {
            _wet = value;
            PlayerSaveData.playerStatusData.wet = value;
        }
    }
    /// <summary>
    /// Not copied into save data, unlike the meters above. It decays at 0.3 per second and is
    /// clamped to 0..100 in UpdateSurvival.
    /// </summary>
    public float Bleeding { get; set; }
    /// <summary>
    /// The private setter also refreshes the inventory screen's body defence readout, so
    /// Global.code.uiInventory must exist whenever CalculatePlayerStats finishes.
    /// </summary>
    public float DefenceBody
    {
        get => _defenceBody;
        private set
        {
            _defenceBody = value;
            Global.code.uiInventory.RefreshBodyDefence(value);
        }
    }
    /// <summary>
    /// Same pattern for the head value and its readout.
    /// </summary>
    public float DefenceHead
    {
        get => _defenceHead;
        private set
        {
            _defenceHead = value;
            Global.code.uiInventory.RefreshHeadDefence(value);
        }
    }

    /// <summary>
    /// Total coldArmor of worn items, rebuilt by CalculatePlayerStats and added to the target body
    /// temperature.
    /// </summary>
    public float ColdArmor { get; set; }
    /// <summary>
    /// Fifty per burning fire source in range, rebuilt by CS every second and added to the target
    /// body temperature.
    /// </summary>
    public float FireSourceHeat { get; set; }

    public PlayerSkill PlayerSkill => playerSkill;

    /// <summary>
    /// Runs before Start. Caches the transform, clears the injury weight, allows sound alerts,
    /// hides the low-energy effect and binds the PlayerSkill component.
    /// </summary>
    private void Awake()
    {
        injuryEffectWeight = 0f;
        canGenerateSoundAlert = true;

        gameObject.layer = 11; 
        _transformCached = transform;

        NoEnergyEffect.SetActive(false);

        // Replaces the serialized reference with the component found on this object; AddSkillExp
        // calls through it without a check.
        playerSkill = GetComponent<PlayerSkill>();
    }

    /// <summary>
    /// Health is filled before CalculatePlayerStats runs, so Health and TargetHealth take MaxHealth
    /// as it stands then, 100 by default, rather than the 160 base the recalculation sets.
    /// </summary>
    public void Start()
    {
        gameObject.SetActive(true);

        Health = MaxHealth;
        TargetHealth = MaxHealth;
        Bleeding = 0;

        DecorationPiece = 0;
        CurBuildingItem = null;

        CalculatePlayerStats();
    }


    /// <summary>
    /// Starts the repeating timers: CS every second after a one-second delay, and CS5 and
    /// CheckNearbyInteractions every five seconds after five seconds. Until that first scan the
    /// nearby list is empty, so nothing can be focused for about five seconds after load. Each call
    /// schedules another set of timers.
    /// </summary>
    public void OnWorldSceneLoaded()
    {
        BrideBexLogger.Log(this, "PlayerCharacter.OnWorldSceneLoaded");
        InvokeRepeating(nameof(CS), 1, 1);
        InvokeRepeating(nameof(CS5), 5, 5);
        InvokeRepeating(nameof(CheckNearbyInteractions), 5, 5);

        //Teleport player to the spawn position.
        if (Mainframe.code.WorldManager.IsUsingRandomSpawnPoints)
        {
            FPSPlayer.code.transform.position = GetRespawnPosition(false);
        }

        GlobalData globalData = Mainframe.code.M_GlobalData;
        // Without a local player reference the shared discovered locations are not requested, and
        // the method ends here.
        if (LocalPlayerRef == null) return;
        globalData.RPC_ClientRequestSharedDiscoveredLocations(LocalPlayerRef.Value);
    }

    /// <summary>
    /// Interactables within 30 units, rebuilt every five seconds; LateUpdate narrows it to 3 units
    /// each frame instead of scanning the whole scene list.
    /// </summary>
    public List<Transform> nearbyInteractions = new();

    /// <summary>
    /// Clears first, so if WorldScene.code is missing the list ends empty and nothing can be
    /// focused. Destroyed entries are skipped.
    /// </summary>
    public void CheckNearbyInteractions()
    {
        nearbyInteractions.Clear();

        if (!WorldScene.code) return;
        foreach (Transform item in WorldScene.code.interactableItems.items)
        {
            if (!item)
                continue;

            // Measured from the first-person rig. An object more than 30 units away at scan time
            // cannot be focused until the next scan, even if the player reaches it during those
            // five seconds.
            if (Vector3.Distance(FPSPlayer.code.myTransform.position, item.position) >= 30f)
                continue;

            nearbyInteractions.Add(item);
        }
    }

    /// <summary>
    /// Runs every five seconds; while Bleeding is above zero it adds one to
    /// BleedBehavior.BloodAmount, for example three times over fifteen seconds of bleeding.
    /// </summary>
    public void CS5()
    {
        if (Bleeding > 0)
        {
            BleedBehavior.BloodAmount++;
        }
    }

    /// <summary>
    /// Runs once a second. It recomputes fire heat, copies crouch onto the dummy, finds and
    /// discovers the current location, then refreshes buff hints and rebuilds all derived stats.
    /// UseItem also calls it directly after a weapon press.
    /// </summary>
    public void CS()
    {
        if (Global.code)
        {
            // 计算火源温度
            FireSourceHeat = 0;
            // Each burning source whose WorkDistance reaches the rig adds a flat 50, however close
            // it is. Two nearby fires give 100, enough to lift a night base of 30 to 130 before
            // wetness and armour are counted.
            foreach (var fireSource in WorldScene.code.FireSources
                .Where(fireSource => fireSource.IsBurning())
                .Where(fireSource =>
                    Vector3.Distance(FPSPlayer.code.transform.position, fireSource.transform.position) <= fireSource.WorkDistance))
            {
                FireSourceHeat += 50;
            }

            if (playerDummy)
            {
                playerDummy.crouched = FPSRigidBodyWalker.code.crouched;
            }

            // Cleared first, so leaving every location's range hides the location panel.
            CurLocation = null;

            // The negated test means strictly inside discoveryRange. Only the first match in list
            // order becomes CurLocation, and it is discovered the first time the player enters.
            foreach (var location in WorldScene.code.locationsList.Where(location =>
                         location.mapLocator && !(Vector3.Distance(location.mapLocator.position, TransformCached.position) >= location.discoveryRange)))
            {
                if (!location.IsDiscovered)
                {
                    location.DiscoverThisLocation();
                }

                CurLocation = location;
                break;
            }

            if (CurLocation)
            {
                Global.code.uiCombat.ShowLocationPenal(CurLocation);
            }
            else
            {
                Global.code.uiCombat.HideLocationPenal();
            }
        }

        // Outside the Global.code block, so stats are rebuilt even without it; UpdateBuffHint
        // itself returns early in that case.
        UpdateBuffHint();

        CalculatePlayerStats();
    }

    /// <summary>
    /// Returns false for a null item, when there is no local player yet, or for a Misc item whose
    /// ItemID already sits in any misc slot. Otherwise it records the slot on the item, stores the
    /// item in the matching field, rebuilds stats, parents the item under this object and lets an
    /// IEquipable component react. An unknown slot throws ArgumentOutOfRangeException after the
    /// item's slot type has already been changed.
    /// </summary>
    public bool TryEquipItem(Item item, PlayerEquipmentSlotType playerEquipmentSlotType)
    {
        if (!item)
        {
            return false;
        }

        GlobalData globalData = Mainframe.code.M_GlobalData;

        if (LocalPlayerRef == null)
            return false;

        PlayerRef currPlayerRef = LocalPlayerRef.Value;


        // The duplicate test covers all four misc slots, so putting a misc item back into the slot
        // that already holds the same ID is also refused.
        if (item.equipmentSlotType == EquipmentSlotType.Misc)
        {
            bool prevent = false;
            if (misc1 && misc1.ItemID == item.ItemID)
            {
                prevent = true;
            }

            if (misc2 && misc2.ItemID == item.ItemID)
            {
                prevent = true;
            }

            if (misc3 && misc3.ItemID == item.ItemID)
            {
                prevent = true;
            }

            if (misc4 && misc4.ItemID == item.ItemID)
            {
                prevent = true;
            }

            if (prevent)
            {
                return false;
            }
        }

        item.CurrentPlayerEquipmentSlotType = playerEquipmentSlotType;

        // Assigns the item to the field, replacing whatever reference that slot held.
        switch (playerEquipmentSlotType)
        {
            case PlayerEquipmentSlotType.Helmet:
                helmet = item;
                break;
            case PlayerEquipmentSlotType.Mask:
                mask = item;
                break;
            case PlayerEquipmentSlotType.Clothes:
                clothes = item;
                break;
            case PlayerEquipmentSlotType.Pants:
                pants = item;
                break;
            case PlayerEquipmentSlotType.Shoes:
                shoes = item;
                break;
            case PlayerEquipmentSlotType.Armor:
                armor = item;
                break;
            case PlayerEquipmentSlotType.Backpack:
                backpack = item;
                break;
            case PlayerEquipmentSlotType.Gloves:
                gloves = item;
                break;
            case PlayerEquipmentSlotType.Rebreather:
                rebreather = item;
                break;
            case PlayerEquipmentSlotType.Misc1:
                misc1 = item;
                break;
            case PlayerEquipmentSlotType.Misc2:
                misc2 = item;
                break;
            case PlayerEquipmentSlotType.Misc3:
                misc3 = item;
                break;
            case PlayerEquipmentSlotType.Misc4:
                misc4 = item;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(playerEquipmentSlotType), playerEquipmentSlotType, null);
        }

        // Stats are rebuilt before the item is parented, so CalculatePlayerStats already sees the
        // new slot field; it also makes the item's Rigidbody kinematic.
        CalculatePlayerStats();
        item.transform.SetParent(transform);

        if (item.TryGetComponent<IEquipable>(out var equipable))
        {
            equipable.Equip(playerEquipmentSlotType);
        }

        return true;
    }

    /// <summary>
    /// Clears one slot and reverses TryEquipItem: the item's slot type becomes null,
    /// IEquipable.Unequip runs, and if the item is the weapon in hand it is holstered. An empty
    /// slot only triggers the stat rebuild. The item is not reparented or moved into storage here.
    /// </summary>
    public void UnequipItemSlot(PlayerEquipmentSlotType playerEquipmentSlotType)
    {

        GlobalData globalData = Mainframe.code.M_GlobalData;

        if (LocalPlayerRef == null)
            return;

        PlayerRef currPlayerRef = LocalPlayerRef.Value;


        Item item = null;

        switch (playerEquipmentSlotType)
        {
            case PlayerEquipmentSlotType.Helmet:
                item = helmet;
                helmet = null;
                break;
            case PlayerEquipmentSlotType.Mask:
                item = mask;
                mask = null;
                break;
            case PlayerEquipmentSlotType.Clothes:
                item = clothes;
                clothes = null;
                break;
            case PlayerEquipmentSlotType.Pants:
                item = pants;
                pants = null;
                break;
            case PlayerEquipmentSlotType.Shoes:
                item = shoes;
                shoes = null;
                break;
            case PlayerEquipmentSlotType.Armor:
                item = armor;
                armor = null;
                break;
            case PlayerEquipmentSlotType.Backpack:
                item = backpack;
                backpack = null;
                break;
            case PlayerEquipmentSlotType.Gloves:
                item = gloves;
                gloves = null;
                break;
            case PlayerEquipmentSlotType.Rebreather:
                item = rebreather;
                rebreather = null;
                break;
            case PlayerEquipmentSlotType.Misc1:
                item = misc1;
                misc1 = null;
                break;
            case PlayerEquipmentSlotType.Misc2:
                item = misc2;
                misc2 = null;
                break;
            case PlayerEquipmentSlotType.Misc3:
                item = misc3;
                misc3 = null;
                break;
            case PlayerEquipmentSlotType.Misc4:
                item = misc4;
                misc4 = null;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(playerEquipmentSlotType), playerEquipmentSlotType, null);
        }

        if (item)
        {
            item.CurrentPlayerEquipmentSlotType = null;
            if (item.TryGetComponent<IEquipable>(out var equipable))
            {
                equipable.Unequip(playerEquipmentSlotType);
            }

            if (item.TryGetComponent<WeaponRaycast>(out var weaponRayCast))
            {
                if (weaponInHand == weaponRayCast)
                {
                    PlayerWeapons.code.HolsterCurrentWeapon();
                }
            }
        }

        CalculatePlayerStats();
    }

    /// <summary>
    /// Rebuilds the derived stats from bases assigned fresh on every call, then adds equipment and
    /// buff contributions. The consumption rates are only reassigned for the Easy, Normal and Hard
    /// cases. Speeds are written straight onto the walker, so without FPSRigidBodyWalker.code
    /// nothing changes.
    /// </summary>
    public void CalculatePlayerStats()
    {
        if (!FPSRigidBodyWalker.code)
        {
            return;
        }

        // Per-second drains. On Normal, 0.07 food means a full hunger bar of 100 lasts about 1430
        // seconds before the low-meter extras start.
        switch (Mainframe.code.WorldManager.SurvivalDifficulty)
        {
            case SurvivalDifficulty.Easy:
                EnergyConsumptionRate = 0.03f;
                FoodConsumtionRate = 0.04f;
                break;
            case SurvivalDifficulty.Normal:
                EnergyConsumptionRate = 0.05f;
                FoodConsumtionRate = 0.07f;
                break;
            case SurvivalDifficulty.Hard:
                EnergyConsumptionRate = 0.06f;
                FoodConsumtionRate = 0.13f;
                break;
        }

        // Base air use. With MaxAir 120 and no buffs, a full tank lasts about 35 seconds
        // underwater.
        AirConsumtionRate = 3.4f;

        // Base storage size before the slot boosts from worn items are added.
        var additionalStorageSlots = 15;
        // pantsArmor totals the armour of every slot except helmet and mask and ends up as
        // DefenceBody; upArmor totals helmet and mask and ends up as DefenceHead.
        float pantsArmor = 0;
        float upArmor = 0;
        MaxHealth = 160;
        MaxAir = 120;
        MaxEnergy = 130;
        ColdArmor = 0;

        StaminaRecoveryRate = 1.1f;
        HealthRecoveryRate = 0;

        MeleeAttackPoint = 0;

        FPSRigidBodyWalker.code.walkSpeed = 3.3f;
        FPSRigidBodyWalker.code.sprintSpeed = 5f;
        FPSRigidBodyWalker.code.jumpSpeed = 1.1f;
        // Swim speed depends on whether the walker is underwater at the moment of the call; CS
        // refreshes it every second.
        if (FPSRigidBodyWalker.code.isUnderWater)
        {
            FPSRigidBodyWalker.code.swimSpeed = 2.3f;
        }
        else
        {
            FPSRigidBodyWalker.code.swimSpeed = 3.8f;
        }

        // Every clothing slot below follows one pattern: a Condition at or below zero is restored
        // to 100, armour is scaled by ConditionPercentage, and swim, walk, storage and cold
        // bonuses are added. The Rigidbody is then made kinematic so the worn item does not
        // simulate. Example: armour 20 at ConditionPercentage 0.5 adds 10.
        if (helmet && helmet.TryGetComponent<Equipment>(out var equipment))
        {
            if (equipment.M_Item.Condition <= 0)
            {
                equipment.M_Item.Condition = 100;
            }

            upArmor += equipment.armor * equipment.M_Item.ConditionPercentage;
            FPSRigidBodyWalker.code.swimSpeed += equipment.swimSpeedBoost;
            FPSRigidBodyWalker.code.walkSpeed += equipment.walkSpeedBoost;
            additionalStorageSlots += equipment.inventorySlotBoost;
            ColdArmor += equipment.coldArmor;

            if (helmet.TryGetComponent<Rigidbody>(out var rigidbody))
            {
                rigidbody.isKinematic = true;
            }
        }

        // Mask armour joins the helmet's in the head total.
        if (mask && mask.TryGetComponent<Equipment>(out var equipment2))
        {
            if (equipment2.M_Item.Condition <= 0)
            {
                equipment2.M_Item.Condition = 100;
            }

            upArmor += equipment2.armor * equipment2.M_Item.ConditionPercentage;
            FPSRigidBodyWalker.code.swimSpeed += equipment2.swimSpeedBoost;
            FPSRigidBodyWalker.code.walkSpeed += equipment2.walkSpeedBoost;
            additionalStorageSlots += equipment2.inventorySlotBoost;
            ColdArmor += equipment2.coldArmor;

            if (mask.TryGetComponent<Rigidbody>(out var rigidbody2))
            {
                rigidbody2.isKinematic = true;
            }
        }

        // From here on, every slot's armour goes into the body total.
        if (pants && pants.TryGetComponent<Equipment>(out var equipment3))
        {
            if (equipment3.M_Item.Condition <= 0)
            {
                equipment3.M_Item.Condition = 100;
            }

            pantsArmor += equipment3.armor * equipment3.M_Item.ConditionPercentage;
            FPSRigidBodyWalker.code.swimSpeed += equipment3.swimSpeedBoost;
            FPSRigidBodyWalker.code.walkSpeed += equipment3.walkSpeedBoost;
            additionalStorageSlots += equipment3.inventorySlotBoost;
            ColdArmor += equipment3.coldArmor;

            if (pants.TryGetComponent<Rigidbody>(out var rigidbody3))
            {
                rigidbody3.isKinematic = true;
            }
        }

        if (shoes && shoes.TryGetComponent<Equipment>(out var equipment4))
        {
            if (equipment4.M_Item.Condition <= 0)
            {
                equipment4.M_Item.Condition = 100;
            }

            pantsArmor += equipment4.armor * equipment4.M_Item.ConditionPercentage;
            FPSRigidBodyWalker.code.swimSpeed += equipment4.swimSpeedBoost;
            FPSRigidBodyWalker.code.walkSpeed += equipment4.walkSpeedBoost;
            additionalStorageSlots += equipment4.inventorySlotBoost;
            ColdArmor += equipment4.coldArmor;

            if (shoes.TryGetComponent<Rigidbody>(out var rigidbody4))
            {
                rigidbody4.isKinematic = true;
            }
        }

        if (clothes && clothes.TryGetComponent<Equipment>(out var equipment5))
        {
            if (equipment5.M_Item.Condition <= 0)
            {
                equipment5.M_Item.Condition = 100;
            }

            pantsArmor += equipment5.armor * equipment5.M_Item.ConditionPercentage;

            FPSRigidBodyWalker.code.swimSpeed += equipment5.swimSpeedBoost;
            FPSRigidBodyWalker.code.walkSpeed += equipment5.walkSpeedBoost;
            additionalStorageSlots += equipment5.inventorySlotBoost;
            ColdArmor += equipment5.coldArmor;

            if (clothes.TryGetComponent<Rigidbody>(out var rigidbody5))
            {
                rigidbody5.isKinematic = true;
            }
        }

        if (gloves && gloves.TryGetComponent<Equipment>(out var equipment6))
        {
            if (equipment6.M_Item.Condition <= 0)
            {
                equipment6.M_Item.Condition = 100;
            }

            pantsArmor += equipment6.armor * equipment6.M_Item.ConditionPercentage;
            FPSRigidBodyWalker.code.swimSpeed += equipment6.swimSpeedBoost;
            FPSRigidBodyWalker.code.walkSpeed += equipment6.walkSpeedBoost;
            additionalStorageSlots += equipment6.inventorySlotBoost;
            ColdArmor += equipment6.coldArmor;

            if (gloves.TryGetComponent<Rigidbody>(out var rigidbody6))
            {
                rigidbody6.isKinematic = true;
            }
        }

        if (armor && armor.TryGetComponent<Equipment>(out var equipment7))
        {
            if (equipment7.M_Item.Condition <= 0)
            {
                equipment7.M_Item.Condition = 100;
            }

            pantsArmor += equipment7.armor * equipment7.M_Item.ConditionPercentage;
            FPSRigidBodyWalker.code.swimSpeed += equipment7.swimSpeedBoost;
            FPSRigidBodyWalker.code.walkSpeed += equipment7.walkSpeedBoost;
            additionalStorageSlots += equipment7.inventorySlotBoost;
            ColdArmor += equipment7.coldArmor;

            if (armor.TryGetComponent<Rigidbody>(out var rigidbody7))
            {
                rigidbody7.isKinematic = true;
            }
        }

        // The backpack and the four misc slots skip the Condition restore step but otherwise add
        // their bonuses the same way.
        if (backpack && backpack.TryGetComponent<Equipment>(out var equipment8))
        {
            pantsArmor += equipment8.armor * equipment8.M_Item.ConditionPercentage;
            FPSRigidBodyWalker.code.swimSpeed += equipment8.swimSpeedBoost;
            FPSRigidBodyWalker.code.walkSpeed += equipment8.walkSpeedBoost;
            additionalStorageSlots += equipment8.inventorySlotBoost;
            ColdArmor += equipment8.coldArmor;

            if (backpack.TryGetComponent<Rigidbody>(out var rigidbody8))
            {
                rigidbody8.isKinematic = true;
            }
        }

        if (misc1 && misc1.TryGetComponent<Equipment>(out var equipment9))
        {
            pantsArmor += equipment9.armor * equipment9.M_Item.ConditionPercentage;
            FPSRigidBodyWalker.code.swimSpeed += equipment9.swimSpeedBoost;
            FPSRigidBodyWalker.code.walkSpeed += equipment9.walkSpeedBoost;
            additionalStorageSlots += equipment9.inventorySlotBoost; 
            ColdArmor += equipment9.coldArmor;
            if (misc1.TryGetComponent<Rigidbody>(out var rigidbody9))
            {
                rigidbody9.isKinematic = true;
            }
        }

        if (misc2 && misc2.TryGetComponent<Equipment>(out var equipment10))
        {
            pantsArmor += equipment10.armor * equipment10.M_Item.ConditionPercentage;
            FPSRigidBodyWalker.code.swimSpeed += equipment10.swimSpeedBoost;
            FPSRigidBodyWalker.code.walkSpeed += equipment10.walkSpeedBoost;
            additionalStorageSlots += equipment10.inventorySlotBoost;
            ColdArmor += equipment10.coldArmor;
            if (misc2.TryGetComponent<Rigidbody>(out var rigidbody10))
            {
                rigidbody10.isKinematic = true;
            }
        }

        if (misc3 && misc3.TryGetComponent<Equipment>(out var equipment11))
        {
            pantsArmor += equipment11.armor * equipment11.M_Item.ConditionPercentage;
            FPSRigidBodyWalker.code.swimSpeed += equipment11.swimSpeedBoost;
            FPSRigidBodyWalker.code.walkSpeed += equipment11.walkSpeedBoost;
            additionalStorageSlots += equipment11.inventorySlotBoost;
            ColdArmor += equipment11.coldArmor;
            if (misc3.TryGetComponent<Rigidbody>(out var rigidbody11))
            {
                rigidbody11.isKinematic = true;
            }
        }

        if (misc4 && misc4.TryGetComponent<Equipment>(out var equipment12))
        {
            pantsArmor += equipment12.armor * equipment12.M_Item.ConditionPercentage;
            FPSRigidBodyWalker.code.swimSpeed += equipment12.swimSpeedBoost;
            FPSRigidBodyWalker.code.walkSpeed += equipment12.walkSpeedBoost;
            additionalStorageSlots += equipment12.inventorySlotBoost;
            ColdArmor += equipment12.coldArmor;
            if (misc4.TryGetComponent<Rigidbody>(out var rigidbody12))
            {
                rigidbody12.isKinematic = true;
            }
        }

        // AdditionalDefence is added to both the head and the body totals, and the rate additions
        // stack onto the difficulty bases. Example: a buff with AdditionalMaxHealth 20 on the 160
        // base gives MaxHealth 180.
        for (var i = 0; i < Buffs.Count; i++)
        {
            MaxEnergy += Buffs[i].AdditionalEnergy;
            MaxAir += Buffs[i].AdditionalAir;
            MaxHealth += Buffs[i].AdditionalMaxHealth;
            pantsArmor += Buffs[i].AdditionalDefence;
            upArmor += Buffs[i].AdditionalDefence;
            EnergyConsumptionRate += Buffs[i].AdditionalEnergyConsumptionRate;
            AirConsumtionRate += Buffs[i].AdditionalAirConsumtionRate;
            HealthRecoveryRate += Buffs[i].AdditionalHealthRecoveryRate;
            StaminaRecoveryRate += Buffs[i].AdditionalStaminaRecoveryRate;
            FoodConsumtionRate += Buffs[i].AdditionalFoodConsumtionRate;
            FPSRigidBodyWalker.code.swimSpeed += Buffs[i].AdditionalSwimSpped;
            FPSRigidBodyWalker.code.walkSpeed += Buffs[i].AdditionalWalkSpped;
            MeleeAttackPoint += Buffs[i].AdditionalMeleeAttackPoint;
        }

        // Assigned last; the two defence setters also refresh the inventory screen.
        playerStorage.MaxItemsAmount = additionalStorageSlots;
        DefenceBody = pantsArmor;
        DefenceHead = upArmor;
    }
    
    /// <summary>
    /// Returns without writing when the first-person rig is missing. Update calls it every frame,
    /// also while the player is dead.
    /// </summary>
    private void UpdateLastPresentWorldPositionToSaveData()
    {
        if (!FPSPlayer.code)
            return;

        PlayerSaveData.lastPresentWorldPosition = FPSPlayer.code.myTransform.position;
    }

    /// <summary>
    /// Saves the position every frame. Unless the tag marks the player dead, it runs input,
    /// interaction, swimming, survival and shake updates in that order, then clamps the meters so
    /// the values written to save data stay in range. It also hides the build preview while a GUI
    /// is open, and finally moves this transform onto the rig.
    /// </summary>
    public void Update()
    {
        UpdateLastPresentWorldPositionToSaveData();

        // Die sets the tag "D", so a dead player gets no input or survival updates until Respawn
        // restores "Player".
        if (Global.code && !gameObject.CompareTag("D"))
        {
            UpdateKeys();
            UpdateInteractions();
            UpdateSwimming();
            UpdateSurvival();
            UpdateShakeness();

            // Energy is clamped before Stamina, so Stamina is capped by the clamped Energy. The
            // energy floor of 10 keeps stamina's cap from reaching zero.
            Energy = Mathf.Clamp(Energy, 10, MaxEnergy);
            Stamina = Mathf.Clamp(Stamina, 0, Energy);
            Hunger = Mathf.Clamp(Hunger, 0, 100);
            Thirst = Mathf.Clamp(Thirst, 0, 100);
            BodyTemperature = Mathf.Clamp(BodyTemperature, 0, 100);
        }

        // While a buildable is selected, an open GUI hides both the building info panel and the
        // placement preview, and closing the GUI shows the preview again.
        if (MyBuildController && MyBuildController.EventHandler.SelectedBuildable.Get() != null)
        {
            if (Global.code && Global.code.OnGUI)
            {
                if (Global.code.uiCombat.BuildingInfo.activeSelf)
                {
                    Global.code.uiCombat.BuildingInfo.SetActive(false);
                }

                if (MyBuildController.m_BuildingHelpers.m_CurrentPreview.activeSelf)
                {
                    MyBuildController.m_BuildingHelpers.m_CurrentPreview.SetActive(false);
                }
            }
            else if (!MyBuildController.m_BuildingHelpers.m_CurrentPreview.activeSelf)
            {
                MyBuildController.m_BuildingHelpers.m_CurrentPreview.SetActive(true);
            }
        }

        if (FPSPlayer.code)
        {
            TransformCached.SetPositionAndRotation(FPSPlayer.code.myTransform.position, FPSPlayer.code.myTransform.rotation);
        }
    }

    /// <summary>
    /// Acts on an item by its first matching component: Food is eaten, WeaponRaycast is drawn or
    /// holstered, BuildingPiece or BuildingItem enters build mode, and Blueprint is learned.
    /// Ignored while busy, in a helicopter, during a focused interaction or when dead. A null item
    /// from a quick slot holsters the weapon in hand.
    /// </summary>
    public void UseItem(Item item, bool isQuickSlot = false)
    {
        if (IsBusy) return;

        if (CurHelicopter) return;

        if (Global.code.uiCombat.IsFocusedInteraction) return;

        if (IsDead) return;

        // Every request that passes the guards clears the swimmer move flag, the quick-slot start
        // flag and the hint panels first, even if the item then turns out to be unusable.
        FPSPlayer.code.SwimmerMove = false;

        PlayerWeapons.code.StartWithQuickSlot = false;
        Global.code.uiCombat.HideHint();
        Global.code.uiCombat.HideHintWithKeycodePenal();

        if (!item)
        {
            if (weaponInHand&&isQuickSlot)
            {
                PlayerWeapons.code.HolsterCurrentWeapon();
            }
            return;
        }

        if (item.GetComponent<Food>())
        {
            var food = item.GetComponent<Food>();
            // Items with a bleedAmount are refused while Bleeding is zero, leaving their stack
            // untouched.
            if (food.bleedAmount > 0 && Bleeding <= 0)
                return;
            // Meters may overshoot here; Update clamps them on the next frame. Example: foodAmount
            // 30 and waterAmount 10 give +30 hunger, +10 thirst and +8 energy from the two 0.2
            // factors.
            Hunger = Hunger + food.foodAmount;
            Thirst = Thirst + food.waterAmount;
            Energy = Energy + food.foodAmount * 0.2f;
            Energy = Energy + food.waterAmount * 0.2f;

            Stamina = Stamina + food.energyAmount;
            Stamina = Stamina + food.staminaAmount;
            Energy = Energy + food.energyAmount;

            Bleeding = Bleeding - food.bleedAmount;
            // A buff with a non-empty localized name spawns a BuffInstance from the prefab and
            // initialises it from the food's buff data.
            if (!food.Buff.localizedItemName.IsEmpty)
            {
                var buff = Utility.Instantiate(RM.code.BuffPrefab);
                var scriptableBuff = buff.GetComponent<BuffInstance>();
                scriptableBuff.InitBuff(food.Buff);
            }

            // HitPart 3 skips armour, hit effects and bleeding in AddHealth. A positive amount
            // raises TargetHealth, and Health then climbs toward it at 1.1 per second.
            AddHealth(food.healthAmount, 3, Vector3.zero, false, false, false);
            // Poison is applied as a separate negative call, so it lowers Health and TargetHealth
            // at once, while the healing above only raised the target.
            if (food.poisonAmount > 0)
            {
                AddHealth(-food.poisonAmount, 3, Vector3.zero, false, false, false);
                RM.code.PlayOneShot(sndFoodPoisoning);
            }

            UpdateBuffHint();

            // Each use consumes one unit, and the stack's object is destroyed immediately when the
            // count reaches zero.
            item.Amount--;
            if (item.Amount <= 0)
            {
                DestroyImmediate(item.gameObject); //Destroy item after take it.
            }

            // Random.Range with integers excludes 100, so an itemReceiveChance of 25 gives exactly
            // a 25 percent chance of the follow-up item, which goes into playerStorage.
            if (food.itemReceivedAfterEat && Random.Range(0, 100) < food.itemReceiveChance)
            {
                var transform1 = Utility.Instantiate(food.itemReceivedAfterEat, null);
                playerStorage.AddItem(transform1);
            }

            // A sound on the item wins. Otherwise the first positive amount among food, water and
            // health picks eating, drinking or bandage.
            if (item.sndUse)
            {
                RM.code.PlayOneShot(item.sndUse, Random.Range(0.9f, 1.1f));
            }
            else
            {
                if (food.foodAmount > 0)
                {
                    RM.code.PlayOneShot(sndEat, Random.Range(0.9f, 1.1f));
                }
                else if (food.waterAmount > 0)
                {
                    RM.code.PlayOneShot(sndDrink, Random.Range(0.9f, 1.1f));
                }
                else if (food.healthAmount > 0)
                {
                    RM.code.PlayOneShot(sndUseBandage, Random.Range(0.9f, 1.1f));
                }
            }

            // The inventory redraw is deferred one frame through the coroutine.
            StartCoroutine(RefreshInventoryUI());
        }
        else if (item.GetComponent<WeaponRaycast>())
        {
            // Drawing or holstering a weapon first cancels any wire connection and any build
            // selection.
            QuitConnectWire();
            if (MyBuildController.m_BuildingHelpers.m_CurrentPreview)
            {
                MyBuildController.SetSelectedPiece(null);
            }

            bool weaponCanCarryInWater = true;
            // A torch cannot be drawn underwater; in that case only the stat refresh below runs.
            if (FPSRigidBodyWalker.code.isUnderWater)
            {
                if (item.ItemID == RM.code.Torch.ItemID)
                {
                    weaponCanCarryInWater = false;
                }
            }

            if (weaponCanCarryInWater)
            {
                // Pressing the same item again holsters it, but only once the current weapon
                // behaviour holds the same ItemID and has finished initialising. Otherwise the
                // item is selected, which also switches weapons.
                if (weaponInHand && weaponInHand._item == item && PlayerWeapons.code.CurrentWeaponBehaviorComponent && PlayerWeapons.code.CurrentWeaponBehaviorComponent.WeaponItem.ItemID == item.ItemID && PlayerWeapons.code.CurrentWeaponBehaviorComponent.InitDone)
                {
                    PlayerWeapons.code.HolsterCurrentWeapon();
                }
                else
                {
                    PlayerWeapons.code.StartWithQuickSlot = isQuickSlot;
                    PlayerWeapons.code.SelectWeaponByPrefab(item.transform);
                }

                Global.code.uiCombat.HideFishPenal();
            }

            // CS refreshes stats and hints right away instead of at the next one-second tick.
            CS();
        }
        else if (item.TryGetComponent(out BuildingPiece buildingPiece))
        {
            // Selection uses the resource prefab looked up by ItemID rather than the inventory
            // instance; an unknown ID only logs an error.
            if (RM.code.ItemDictionary.TryGetValue(item.ItemID, out var itemFromResources))
            {
                CanSnap = false;
                MyBuildController.SetSelectedPiece(itemFromResources.GetComponent<BuildingPiece>());
                if (Global.code.uiInventory.gameObject.activeSelf)
                {
                    Global.code.uiInventory.Close();
                }

                DecorationPiece = item.ItemID;

                // From the inventory, CanSnap turns true 0.01 seconds later. From a quick slot it
                // stays false, so a right-click in build mode reopens nothing.
                if (!isQuickSlot)
                {
                    Invoke(nameof(ChangeInventoryState), 0.01f);
                }
            }
            else
            {
                BrideBexLogger.LogError(this, $"物品ID {item.ItemID}不存在");
            }
        }
        else if(item.TryGetComponent(out BuildingItem buildingItem))
        {
            // Same flow as a building piece, except the piece comes from GetBuildPiece and is
            // tracked in CurBuildingItem; DecorationPiece keeps its previous value.
            var prefab = buildingItem.GetBuildPiece();
            if (prefab)
            {
                CanSnap = false;
                MyBuildController.SetSelectedPiece(prefab);
                if (Global.code.uiInventory.gameObject.activeSelf)
                {
                    Global.code.uiInventory.Close();
                }
                CurBuildingItem = buildingItem;
                if (!isQuickSlot)
                {
                    Invoke(nameof(ChangeInventoryState), 0.01f);
                }
            }
            else
            {
                BrideBexLogger.LogError(this, $"建筑物 {buildingItem.BuildingID}不存在");
            }
        }
        else if (item.GetComponent<Blueprint>())
        {
            // Blueprints are recorded in the shared global data. The item is destroyed only when
            // AddLearnedBlueprint returns true; otherwise it stays in the inventory.
            if (GlobalDataHelper.IsGlobalDataValid())
            {
                var blueprint = item.GetComponent<Blueprint>();
                var learnResult = Mainframe.code.M_GlobalData.AddLearnedBlueprint(item.ItemID);

                if (learnResult)
                {
                    if (Global.code)
                    {
                        Global.code.uiCombat.OpenBlueprintPenal(blueprint, Global.code.uiInventory.gameObject.activeSelf);
                    }

                    DestroyImmediate(item.gameObject);
                    StartCoroutine(RefreshInventoryUI());
                }
            }
        }

        // With nothing in hand the ammo readout shows the infinity sign.
        if (!weaponInHand)
        {
            Global.code.uiCombat.ammoText.text = "∞";
        }
    }

    /// <summary>
    /// Waits one frame, then redraws the inventory, so an item destroyed or added during the use is
    /// reflected in the redraw.
    /// </summary>
    private IEnumerator RefreshInventoryUI()
    {
        yield return null;
        Global.code.uiInventory.Refresh();
    }

    /// <summary>
    /// Only runs with a weapon in hand; otherwise every shake value keeps whatever it last held.
    /// </summary>
    public void UpdateShakeness()
    {
        if (weaponInHand)
        {
            if (recoilShakeness > 0)
            {
                // Recoil loses about a factor of five of its remaining size per second.
                recoilShakeness = Mathf.Lerp(recoilShakeness, 0, Time.deltaTime * 5f);
            }

            finalInaccuracy = 0.05f;
            // Half the controller speed is the walking target: moving at 3.3 units per second
            // gives 1.65, which goes straight into inaccuracy once eased in.
            var t = FPSRigidBodyWalker.code.characterController.velocity.magnitude * 0.5f;
            // Near standstill the value eases faster, with factor 20, than while moving, with
            // factor 15, so aim settles quickly after stopping.
            if (t < 0.2f)
            {
                walkingShakeness = Mathf.Lerp(walkingShakeness, t, Time.deltaTime * 20f);
            }
            else
            {
                walkingShakeness = Mathf.Lerp(walkingShakeness, t, Time.deltaTime * 15f);
            }

            finalInaccuracy += weaponInHand.spread;
            finalInaccuracy += walkingShakeness;
            finalInaccuracy += weaponInHand.inaccuracy;
            finalRecoilShakeness = recoilShakeness;


            // Crouching scales the summed inaccuracy and recoil to 70 percent: for example 0.05 +
            // 0.1 + 0.3 + 0.05 = 0.5 becomes 0.35.
            if (FPSRigidBodyWalker.code.crouched)
            {
                finalInaccuracy *= 0.7f;
                finalRecoilShakeness *= 0.7f;
            }

            // If negative weapon values pull the sum below zero, it is set to 0.1.
            if (finalInaccuracy < 0)
            {
                finalInaccuracy = 0.1f;
            }
        }
    }

    /// <summary>
    /// Handles quick-slot keys, the gamepad right-stick shortcut and building-mode controls. Each
    /// quick-slot press uses the item at index key minus one and records that index as selected; an
    /// empty slot passes null to UseItem.
    /// </summary>
    public void UpdateKeys()
    {
        if (InputManager.Instance.QuickSlot1Press)
        {
            UseItem(quickSlotStorage.GetItemAtIndex(0), true);
            Global.code.uiCombat.QuickSlotIndex = 0;
        }

        if (InputManager.Instance.QuickSlot2Press)
        {
            UseItem(quickSlotStorage.GetItemAtIndex(1), true);
            Global.code.uiCombat.QuickSlotIndex = 1;
        }

        if (InputManager.Instance.QuickSlot3Press)
        {
            UseItem(quickSlotStorage.GetItemAtIndex(2), true);
            Global.code.uiCombat.QuickSlotIndex = 2;
        }

        if (InputManager.Instance.QuickSlot4Press)
        {
            UseItem(quickSlotStorage.GetItemAtIndex(3), true);
            Global.code.uiCombat.QuickSlotIndex = 3;
        }

        if (InputManager.Instance.QuickSlot5Press)
        {
            UseItem(quickSlotStorage.GetItemAtIndex(4), true);
            Global.code.uiCombat.QuickSlotIndex = 4;
        }

        if (InputManager.Instance.QuickSlot6Press)
        {
            UseItem(quickSlotStorage.GetItemAtIndex(5), true);
            Global.code.uiCombat.QuickSlotIndex = 5;
        }

        if (InputManager.Instance.QuickSlot7Press)
        {
            UseItem(quickSlotStorage.GetItemAtIndex(6), true);
            Global.code.uiCombat.QuickSlotIndex = 6;
        }

        if (InputManager.Instance.QuickSlot8Press)
        {
            UseItem(quickSlotStorage.GetItemAtIndex(7), true);
            Global.code.uiCombat.QuickSlotIndex = 7;
        }

        // The right stick uses whichever quick-slot item the combat UI has selected, and only
        // while an index is recorded.
        if (Gamepad.current != null && Gamepad.current.rightStickButton.wasPressedThisFrame)
        {
            Item item = Global.code.uiCombat.SelectedQuickSlotItem;
            if (item)
            {
                if (Global.code.uiCombat.QuickSlotIndex != null)
                {
                    UseItem(item, true);
                }
            }
        }

        // In building mode, scroll rotates the piece, right mouse or left trigger schedules a
        // reselection, middle mouse clears the selection, and left mouse or right trigger places
        // the piece.
        if (MyBuildController && MyBuildController.EventHandler.SelectedBuildable.Get() != null)
        {
            if (!Global.code.uiCombat.BuildingInfo.activeSelf)
            {
                Global.code.uiCombat.BuildingInfo.SetActive(true);
            }

            var num = Input.GetAxis("Mouse ScrollWheel");
            if (Mathf.Abs(num) > 0)
            {
                MyBuildController.EventHandler.RotateObject.Try(num);
            }

            if (Input.GetMouseButtonDown(1) || Gamepad.current is { leftTrigger: { wasPressedThisFrame: true } })
            {
                // Cancelling before invoking again means rapid right-clicks run
                // ReSelectBuildingpart only once, 0.06 seconds after the last click.
                CancelInvoke(nameof(ReSelectBuildingpart));
                Invoke(nameof(ReSelectBuildingpart), 0.06f);
            }

            if (Input.GetMouseButtonDown(2))
            {
                MyBuildController.SetSelectedPiece(null);
            }

            if (Input.GetMouseButtonDown(0) || Gamepad.current is { rightTrigger: { wasPressedThisFrame: true } })
            {
                // Placement needs the building UI closed and the preview flag true. Every frame
                // without a place press sets the flag back to true.
                if (!Global.code.uiBuilding.gameObject.activeSelf && MyBuildController.EventHandler.CanShowObjectPreview.Is(true))
                {
                    MyBuildController.EventHandler.PlaceObject.Try();
                }
            }
            else
            {
                MyBuildController.EventHandler.CanShowObjectPreview.Set(true);
            }
        }
        else
        {
            if (Global.code.uiCombat.BuildingInfo.activeSelf)
            {
                Global.code.uiCombat.BuildingInfo.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Decides what a right-click in build mode returns to. With neither a piece ID nor a building
    /// item chosen, it opens the building menu; otherwise it opens the inventory only when CanSnap
    /// is true. Either branch clears the selection, and with a piece chosen but CanSnap false
    /// nothing happens.
    /// </summary>
    private void ReSelectBuildingpart()
    {
        if (DecorationPiece == 0&&CurBuildingItem==null)
        {
            Global.code.uiBuilding.Open();
            MyBuildController.SetSelectedPiece(null);
        }
        else if (CanSnap)
        {
            Global.code.uiInventory.Open();
            MyBuildController.SetSelectedPiece(null);
        }
    }

    /// <summary>
    /// Invoked 0.01 seconds after a building piece is chosen from the inventory rather than a quick
    /// slot.
    /// </summary>
    private void ChangeInventoryState()
    {
        CanSnap = true;
    }

    /// <summary>
    /// True when air is at or below zero and there is either no rebreather or one with no Condition
    /// left. Example: Air 0 with a rebreather at Condition 12 gives false, so the player stays
    /// under while the rebreather drains.
    /// </summary>
    public bool HasNoAir()
    {
        return Air <= 0 && !rebreather
               || Air <= 0 && rebreather && rebreather.Condition <= 0;
    }

    /// <summary>
    /// Per-frame survival step. It applies drains and torch burn, heals toward the target, takes
    /// damage from bleeding, starvation, thirst and cold, steers body temperature, toggles the
    /// exhaustion effect and ends bed use. Only Update calls it, and only while the player is not
    /// dead.
    /// </summary>
    private void UpdateSurvival()
    {
        // Thirst and hunger share FoodConsumtionRate, so they fall at the same pace.
        Thirst -= FoodConsumtionRate * Time.deltaTime;
        Hunger -= FoodConsumtionRate * Time.deltaTime;
        Energy -= EnergyConsumptionRate * Time.deltaTime;
        // Bleeding decays 0.3 per second, so a Bleeding of 6 stops on its own after 20 seconds,
        // costing about 10 health at 0.5 per second.
        Bleeding -= 0.3f * Time.deltaTime;
        Stamina = Mathf.Clamp(Stamina, 0, Energy);
        Bleeding = Mathf.Clamp(Bleeding, 0, 100);

        if (weaponInHand)
        {
            // A held torch loses 0.2 Condition per second. At zero it is removed from both
            // storages and holstered.
            if (weaponInHand.GetComponent<Item>().ItemID == RM.code.Torch.ItemID)
            {
                var item = weaponInHand.GetComponent<Item>();
                item.Condition -= 0.2f * Time.deltaTime;
                if (item.Condition <= 0)
                {
                    playerStorage.RemoveItem(item);
                    quickSlotStorage.RemoveItem(item);
                    DistinguishTorch();
                }
            }
        }

        // Buff healing goes through AddHealth and raises TargetHealth; the lines below then raise
        // Health toward it at 1.1 per second.
        AddHealth(HealthRecoveryRate * Time.deltaTime, 0, Vector3.one, false, false, false);
        if (Health < TargetHealth)
        {
            Health += 1.1f * Time.deltaTime;
        }

        if (Bleeding > 0)
        {
            AddHealth(-0.5f * Time.deltaTime, 3, Vector3.zero, false, false, false);
        }

        // At empty hunger or thirst the meter is held at 0, and each costs 0.4 health per second.
        if (Hunger < 0)
        {
            Hunger = 0;
            AddHealth(-0.4f * Time.deltaTime, 3, Vector3.zero, false, false, false);
        }

        if (Thirst < 0)
        {
            Thirst = 0;
            AddHealth(-0.4f * Time.deltaTime, 3, Vector3.zero, false, false, false);
        }

        // Below 20 thirst, and again below 20 hunger, energy and stamina each lose an extra 0.8
        // times the energy rate.
        if (Thirst < 20)
        {
            Energy -= EnergyConsumptionRate * 0.8f * Time.deltaTime;
            Stamina -= EnergyConsumptionRate * 0.8f * Time.deltaTime;
        }

        if (Hunger < 20)
        {
            Energy -= EnergyConsumptionRate * 0.8f * Time.deltaTime;
            Stamina -= EnergyConsumptionRate * 0.8f * Time.deltaTime;
        }
        
        // Below 20 body temperature, stamina drains by half the energy rate and health drops 0.25
        // per second.
        if (BodyTemperature < 20)
        {
            Stamina -= EnergyConsumptionRate * 0.5f * Time.deltaTime;
            AddHealth(-0.25f * Time.deltaTime, 3, Vector3.zero, false, false, false);
        }

        // Hours 19 to 3 count as night with a base of 30, otherwise 100. Target = base - Wet +
        // ColdArmor + FireSourceHeat, so a soaked player at night with ColdArmor 10 and one fire
        // gets 30 - 30 + 10 + 50 = 60.
        int hour = EnviroSkyMgr.instance.GetCurrentHour();
        float baseTemperature = 100;
        if (hour > 18 || hour < 4)
        {
            baseTemperature = 30;
        }
        else
        {
            baseTemperature = 100;
        }
        TargetBodyTemperature = baseTemperature;
        TargetBodyTemperature -= Wet;
        TargetBodyTemperature += ColdArmor;
        TargetBodyTemperature += FireSourceHeat;
        // The lerp closes about 5 percent of the gap per second, so half of any change in the
        // target shows after roughly 14 seconds.
        BodyTemperature = Mathf.Lerp(BodyTemperature, TargetBodyTemperature, Time.deltaTime * 0.05f);

        // Frost runs from 0 at 50 degrees to 1 at 0, so 25 gives 0.5. Each frame also has a 30
        // percent chance of a screen hit sized (50 - temperature) x 0.2, which is 5 at 25.
        if (BodyTemperature < 50)
        {
            RPGCamera.code.frostEffect.FrostAmount = 1f - (BodyTemperature / 50f);
            if (UnityEngine.Random.Range(0,100) < 30)
            {
                RPGCamera.code.HitScreenEffect((50 - BodyTemperature) * 0.2f);
            }
        }
        else
        {
            RPGCamera.code.frostEffect.FrostAmount = 0;
        }

        if (Stamina < 10 || HasNoAir())
        {
            if (!NoEnergyEffect.activeSelf) NoEnergyEffect.SetActive(true); 
        }
        else
        {
            if (NoEnergyEffect.activeSelf) NoEnergyEffect.SetActive(false); 
        }

        // Walking more than 3 units from the bed ends bed use.
        if (CurBed && Vector3.Distance(transform.position, CurBed.transform.position) > 3)
        {
            CurBed.QuitBed();
        }
    }

    /// <summary>
    /// Sorts the camera's height above the ocean surface into bands and updates controller shape,
    /// water flags, audio, camera effects, air and wetness. Below -2 the controller shrinks, below
    /// 1 the player is in water, below -0.25 underwater, below 0.3 swimming and wet, and above 0.5
    /// dry. Between 0.3 and 0.5 the swimming flag and Wet keep their previous state, so bobbing at
    /// the surface does not toggle them.
    /// </summary>
    private void UpdateSwimming()
    {
        if (OceanRenderer.Instance.ViewerHeightAboveWater < -2f)
        {
            // Deep underwater the capsule shrinks to 0.5 high with an almost zero step offset;
            // otherwise it returns to 1.5 with a 0.7 step.
            FPSRigidBodyWalker.code.characterController.height = 0.5f;
            FPSRigidBodyWalker.code.characterController.center = new Vector3(0, 0.7f, 0);
            FPSRigidBodyWalker.code.characterController.stepOffset = 0.01f;
        }
        else
        {
            FPSRigidBodyWalker.code.characterController.height = 1.5f;

            FPSRigidBodyWalker.code.characterController.stepOffset = 0.7f;
            FPSRigidBodyWalker.code.characterController.center = new Vector3(0, 0.2f, 0);
        }

        if (OceanRenderer.Instance.ViewerHeightAboveWater < 1)
        {
            // The splash only plays on the change into water, while airborne and not in a boat or
            // seat.
            if (!FPSRigidBodyWalker.code.isInWater)
            {
                FPSRigidBodyWalker.code.isInWater = true;
                if (
                    !FPSPlayer.code.FPSWalkerComponent.isGrounded && 
                    !drivingObject
                    && !seatObject)
                {
                    RM.code.PlayOneShot(sndEnterWater, Random.Range(0.9f, 1.1f));
                }
            }
        }
        else
        {
            FPSRigidBodyWalker.code.isInWater = false;
            FPSRigidBodyWalker.code.isFloating = false;
        }

        if (OceanRenderer.Instance.ViewerHeightAboveWater < -0.25f)
        {
            // The floating flag keeps the underwater state off even below -0.25.
            if (!FPSRigidBodyWalker.code.isFloating)
            {
                FPSRigidBodyWalker.code.isUnderWater = true;
                underwaterSnapshot.TransitionTo(0.2f);
                RPGCamera.code.waterDropPro.Distortion =
                    Mathf.Lerp(RPGCamera.code.waterDropPro.Distortion, 19, Time.deltaTime);
                RPGCamera.code.waterDropPro.enabled = true;
                // A rebreather with Condition left absorbs the whole drain; the unlimited-air
                // game-menu option also stops the Air drain.
                if (rebreather && rebreather.Condition > 0)
                {
                    rebreather.Condition -= Time.deltaTime * AirConsumtionRate;
                }
                else
                {
                    if(!Global.code.uiGameMenu.unlimitedAir)
                    {
                        Air -= Time.deltaTime * AirConsumtionRate;
                    }
                }


                audioSourceUnderwater.volume = Mathf.Lerp(audioSourceUnderwater.volume, 1, Time.deltaTime);

                // A torch in hand is holstered on every underwater frame.
                DistinguishTorch();
            }
        }
        else
        {
            // The exit sound plays only when the player was underwater, RM.code.aud is not
            // playing, and no boat or seat is set.
            if (FPSRigidBodyWalker.code.isUnderWater && !RM.code.aud.isPlaying && !drivingObject && !seatObject)
            {
                RM.code.PlayOneShot(sndExitWater, Random.Range(0.9f, 1.1f));
            }

            FPSRigidBodyWalker.code.isUnderWater = false;
            onLandSnapshot.TransitionTo(0.2f);
            // Air refills at eight times the consumption rate: 3.4 x 8 = 27.2 per second, so an
            // empty 120 tank is full again in about 4.4 seconds.
            Air += Time.deltaTime * AirConsumtionRate * 8;
            Air = Mathf.Clamp(Air, 0, MaxAir);

            audioSourceUnderwater.volume = Mathf.Lerp(audioSourceUnderwater.volume, 0, Time.deltaTime);

            RPGCamera.code.waterDropPro.Distortion =
                Mathf.Lerp(RPGCamera.code.waterDropPro.Distortion, 64, Time.deltaTime);
            // The water-drop effect turns off once its distortion has eased past 50 on the way to
            // 64.
            if (RPGCamera.code.waterDropPro.Distortion > 50)
            {
                RPGCamera.code.waterDropPro.enabled = false;
            }
        }

        if (OceanRenderer.Instance.ViewerHeightAboveWater < 0.3f)
        {
            MainCamera.nearClipPlane = 0.08f;

            if (!FPSRigidBodyWalker.code.isSwimming)
            {
                FPSRigidBodyWalker.code.isSwimming = true;
            }

            // At or below 0.3 Wet is held at 30, lowering the target body temperature by 30. Above
            // 0.5 it eases toward 0 at about a tenth of its value per second.
            Wet = 30;
        }
        else if (OceanRenderer.Instance.ViewerHeightAboveWater > 0.5f)
        {
            RPGCamera.code.cam.nearClipPlane = 0.02f;

            if (FPSRigidBodyWalker.code.isSwimming)
            {
                FPSRigidBodyWalker.code.isSwimming = false;
            }

            Wet = Mathf.Lerp(Wet, 0, Time.deltaTime * 0.1f);
        }

        // Drowning pins Air at 0 and costs 3.5 health per second. Roughly one frame in a hundred
        // tries a drowning sound, skipped while RM.code.aud is playing.
        if (HasNoAir())
        {
            Air = 0;
            AddHealth(-Time.deltaTime * 3.5f, 3, Vector3.zero, false, false, false);
            if (Random.Range(0, 100) < 1 && !RM.code.aud.isPlaying)
            {
                RM.code.PlayOneShot(sndDrowning[IsFemale ? 1 : 0], Random.Range(0.9f, 1.1f));
            }

            drowningEffect.weight = Mathf.Lerp(drowningEffect.weight, 1, Time.deltaTime * 0.15f);
        }
        else
        {
            drowningEffect.weight = Mathf.Lerp(drowningEffect.weight, 0, Time.deltaTime * 0.7f);
        }

        // With a water container in hand, in water and empty, the interact key fills it with 1
        // unit and refreshes the quick slot and weapon state; a non-empty container hides the
        // hint.
        if (weaponInHand && weaponInHand.GetComponent<WaterContainer>())
        {
            if (FPSRigidBodyWalker.code.isInWater)
            {
                var waterContainer = weaponInHand.GetComponent<WaterContainer>();
                if (waterContainer.amount <= 0)
                {
                    if (waterContainer && waterContainer.amount <= 0)
                    {
                        Global.code.uiCombat.ShowHintWithKeycodePenal(InputManager.Instance.InteractKeyAction.keyCode,
                            MyBuildController.FillSeaWater.GetLocalizedString());
                        if (InputManager.Instance.InteractPressed)
                        {
                            waterContainer.amount = 1;
                            RM.code.PlayOneShot(sndFillSeawaterBucket, Random.Range(0.9f, 1.1f));
                            Global.code.uiCombat.RefreshQuickSlot();
                            Global.code.uiCombat.HideHint();
                            PlayerWeapons.code.CurrentWeaponBehaviorComponent.ReFreshWaterBucketState();
                        }
                    }
                }
                else
                {
                    Global.code.uiCombat.HideHintWithKeycodePenal();
                }
            }
            else
            {
                Global.code.uiCombat.HideHintWithKeycodePenal();
            }
        }
    }

    /// <summary>
    /// Turns interact input into down, hold and up calls on FocusedInteraction, ends held
    /// interactions when focus is lost, and handles item cycling and the secondary interact key.
    /// Nothing runs while a GUI is open.
    /// </summary>
    public void UpdateInteractions()
    {
        if (Global.code.OnGUI)
            return;

        if (FocusedInteraction)
        {
            // A press arms CanNextInteraction, so the hold branch below runs in the same frame.
            // For an instant interaction, GetInteractionResult has already cleared the flag by
            // then.
            if (InputManager.Instance.InteractPressed)
            {
                InteractButtonDown();
                _lastFocusedInteraction = FocusedInteraction;
            }
            else if (InputManager.Instance.InteractUp)
            {
                InteractButtonUp();
                _lastFocusedInteraction = null;
            }
            

            // While armed, the hold handler runs every frame, and the target is remembered so that
            // losing focus can end it.
            if (CanNextInteraction)
            {
                InteractButtonHold();
                _lastFocusedInteraction = FocusedInteraction;
            }
        }
        else
        {
            // Focus was lost during a hold: whichever of the continuing interaction, the plain
            // continuing interaction or the chest the last target had is ended once, and the timer
            // and progress bar reset.
            if (_lastFocusedInteraction&&_lastFocusedInteraction.TryGetComponent<CollectableContinuingInteraction>(out var collectableContinuingInteraction))
            {
                collectableContinuingInteraction.OnEndInteraction(InteractingTimer);
                _lastFocusedInteraction = null;
            }

            if (_lastFocusedInteraction && _lastFocusedInteraction.TryGetComponent<ContinuingInteraction>(out var continuingInteraction))
            {
                continuingInteraction.StopInteract();
                _lastFocusedInteraction = null;
            }

            if (_lastFocusedInteraction && _lastFocusedInteraction.TryGetComponent<Chest>(out var chest))
            {
                chest.StopInteractionSfx();
                _lastFocusedInteraction = null;
            }

            InteractingTimer = 0;
            CanNextInteraction = false;
            Global.code.uiCombat.HideInteractionBar();

            if (FocusedInteraction)
            {
                FocusedInteraction.InteractionIndicator.HoldBtn(KeyCode.F, false);
            }
        }

        if (InputManager.Instance.BuildingSelectPreviousItemPressed)
        {
            // Cycles to the previous option on the focused root, preferring IItemSelectable over a
            // gridiron.
            if (FocusedInteraction)
            {
                var transform1 = FocusedInteraction.GetRoot();

                if (transform1.TryGetComponent<IItemSelectable>(out var itemSelectable))
                {
                    itemSelectable.SelectPrevItem();
                }
                else
                {
                    if (transform1.TryGetComponent<Gridiron>(out var gridiron))
                    {
                        gridiron.ChangeSelectOne(false);
                    }
                }
            }
        }

        if (InputManager.Instance.BuildingSelectNextItemPressed || (Gamepad.current != null && Gamepad.current.buttonEast.wasPressedThisFrame))
        {
            if (FocusedInteraction)
            {
                // A disabled or timed focus returns from the whole method, so the secondary
                // interact key is not handled on that frame.
                if (!FocusedInteraction.enabled)
                    return;
                if (FocusedInteraction.InteractionTime > 0)
                    return;
                var transform1 = FocusedInteraction.GetRoot();

                if (transform1.TryGetComponent<IItemSelectable>(out var itemSelectable))
                {
                    itemSelectable.SelectNextItem();
                }
                else
                {
                    if (transform1.TryGetComponent<Gridiron>(out var gridiron))
                    {
                        gridiron.ChangeSelectOne(true);
                    }
                }
            }

            // A squad leader pressing the next-item key also drops the focused player dummy.
            if (Mainframe.code.M_GlobalData.IsSqaudLeader)
            {
                if (FocusedPlayerDummy)
                {
                    FocusedPlayerDummy = null;
                }
            }
        }

        // The secondary key first leaves a driven boat or a helicopter, then applies the first
        // matching refuel or add-wood style action on the focused root. Boat pushing and wire
        // actions are checked independently after that chain.
        if (InputManager.Instance.InteractSecondaryPressed)
        {
            if (drivingObject)
            {
                drivingObject.ExitBoat();
            }

            if (CurHelicopter)
            {
                CurHelicopter.ExitHelicopter();
            }

            if (FocusedInteraction)
            {
                FocusedInteraction.InteractionIndicator.ClickBtn(KeyCode.C);

                var interactionRoot = FocusedInteraction.GetRoot();

                // Only the first component found in this order acts; a root with IAddWood never
                // reaches the concrete types below.
                if (interactionRoot.TryGetComponent<IAddWood>(out var addWoodComponent))
                {
                    addWoodComponent.AddWood();
                }
                else
                {
                    if (interactionRoot.TryGetComponent<Campfire>(out var campfire))
                    {
                        campfire.AddFireWood();
                    }
                    else
                    {
                        if (interactionRoot.TryGetComponent<CampfireDisplay>(out var campfireDisplay))
                        {
                            campfireDisplay.AddFireWood();
                        }
                        else
                        {
                            if (interactionRoot.TryGetComponent<SimpleCampfire>(out var simpleCampfire))
                            {
                                simpleCampfire.AddFireWood();
                            }
                            else
                            {
                                if (interactionRoot.TryGetComponent<Gridiron>(out var gridiron))
                                {
                                    if (gridiron.IsFinished)
                                    {
                                        gridiron.EatFood();
                                    }
                                    else
                                    {
                                        gridiron.AddFireWood();
                                    }
                                }
                                else
                                {
                                    if (interactionRoot.TryGetComponent<WaterDistriller>(out var waterDistriller))
                                    {
                                        waterDistriller.AddFireWood();
                                    }
                                    else
                                    {
                                        if (interactionRoot.TryGetComponent<WaterBucket>(out var waterBucket))
                                        {
                                            waterBucket.FullFreshBottle();
                                        }
                                        else
                                        {
                                            if (interactionRoot.TryGetComponent<Engine>(out var engine))
                                            {
                                                engine.AddFuel();
                                            }
                                            else
                                            {
                                                if (interactionRoot.TryGetComponent<ElectricGenerator>(out var electricGenerator))
                                                {
                                                    electricGenerator.AddFuel();
                                                }
                                                else
                                                {
                                                    if (interactionRoot.TryGetComponent<BioFuelLab>(out var bioFuelLab))
                                                    {
                                                        bioFuelLab.AddWood();
                                                    }
                                                    else
                                                    {
                                                        if (interactionRoot.TryGetComponent<MaterialStorage>(out var materialStorage))
                                                        {
                                                            if (materialStorage.GetLicense(false))
                                                            {
                                                                materialStorage.TakeMaterial();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (interactionRoot.TryGetComponent<ChestStorage>(out var chestStorage))
                                                            {
                                                                chestStorage.RenameChest();
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // 一個人往岸上推船
                if (interactionRoot.TryGetComponent<Boat>(out var boat))
                {
                    // The push direction is the rig's forward with its vertical part removed and
                    // normalised.
                    boat.PushBoat(Vector3.ProjectOnPlane(FPSPlayer.code.transform.forward, Vector3.up).normalized);
                }

                // For a wire with no generator, a full wire drops its first connection. Otherwise
                // a new wire starts only when none is in progress and the player carries rubber,
                // and the target is unfocused.
                if (interactionRoot.TryGetComponent<WireComponent>(out var wireComponent) && !wireComponent.M_ElectricGenerator)
                {
                    if (wireComponent.Full())
                    {
                        wireComponent.Disconnect(wireComponent.connections[0]);
                    }
                    else if (!wireComponent.Full() && !CurWire)
                    {
                        if (GetItemAmountByID(RM.code.Rubber.ItemID) > 0)
                        {
                            wireComponent.Initialize(true);
                            FocusedInteraction.Unfocus();
                        }
                        else
                        {
                            Global.code.uiCombat.AddHint(MyBuildController.DontHaveHint.GetLocalizedString() +
                                                         RM.code.Rubber.DisplayName, Color.red, -99);
                        }
                    }
                }

                //连接电线
                if (interactionRoot.TryGetComponent<WireConnectPoint>(out var wireConnectPoint))
                {
                    // A connection point starts a wire only when its wire has room, no wire is in
                    // progress, and the player carries rubber; without rubber a red hint names the
                    // missing item.
                    if (!wireConnectPoint.CurWireComponent.Full() && !CurWire)
                    {
                        if (GetItemAmountByID(RM.code.Rubber.ItemID) > 0)
                        {
                            wireConnectPoint.ConnectWire();
                            FocusedInteraction.Unfocus();
                        }
                        else
                        {
                            Global.code.uiCombat.AddHint(MyBuildController.DontHaveHint.GetLocalizedString() +
                                                         RM.code.Rubber.DisplayName, Color.red, -99);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Chooses the next frame's focus after movement. Nothing is chosen while a building piece is
    /// selected. Otherwise it picks the interactable within 3 units closest to the camera's forward
    /// inside 40 degrees, and likewise a player dummy inside 50 degrees. While busy, both are
    /// cleared.
    /// </summary>
    private void LateUpdate()
    {
        if (MyBuildController.M_SelectedPiece != null)
        {
            if (FocusedInteraction)
            {
                FocusedInteraction.Unfocus();
            }

            return;
        }

        if (!IsBusy)
        {
            FocusedInteraction = null;
            // A fresh list every frame. Entries within 3 units but outside the 40-degree cone are
            // unfocused here, while those further away are left as they were.
            var _physicsInteractables = new List<Transform>();

            foreach (var item in nearbyInteractions)
            {
                if (!item)
                    continue;
                if (!item.gameObject.activeSelf)
                    continue;

                if (Vector3.Distance(item.position, FPSPlayer.code.myTransform.position) < 3)
                {
                    var dir = item.position - (Crest.OceanRenderer.Instance).ViewCamera.transform.position;
                    var angle = Vector3.Angle(dir, (Crest.OceanRenderer.Instance).ViewCamera.transform.forward);

                    if (angle < 40)
                    {
                        _physicsInteractables.Add(item);
                    }
                    else
                    {
                        if (item.TryGetComponent<Interaction>(out var interaction))
                        {
                            interaction.Unfocus();
                        }
                    }
                }
            }

            if (_physicsInteractables.Count > 0)
            {
                // Sorted by angle to the camera's forward, so index 0 is the most centred; only it
                // is focused and the rest are unfocused.
                Utility.BubbleSortSmallestAngle(_physicsInteractables, (Crest.OceanRenderer.Instance).ViewCamera.transform.forward, (Crest.OceanRenderer.Instance).ViewCamera.transform.position);
                if (_physicsInteractables[0].TryGetComponent<Interaction>(out var interaction1))
                {
                    // While a wire is being connected the target still becomes FocusedInteraction
                    // but is not highlighted.
                    if (!CurWire)
                    {
                        interaction1.Focus();
                    }

                    FocusedInteraction = interaction1;
                }

                foreach (var interactable in _physicsInteractables)
                {
                    if (!interactable)
                        continue;
                    if (FocusedInteraction)
                    {
                        if (interactable == FocusedInteraction.transform) continue;
                    }

                    if (interactable.TryGetComponent<Interaction>(out var x))
                    {
                        x.Unfocus();
                    }
                }
            }

            FocusedPlayerDummy = null;
            var _physicsPlayerDummies = new List<Transform>();

            foreach (var item in WorldScene.code.allPlayerDummies.items)
            {
                if (!item) continue;
                if (!(Vector3.Distance(item.position, FPSPlayer.code.myTransform.position) < 3)) continue;
                var dir = item.position - (Crest.OceanRenderer.Instance).ViewCamera.transform.position;
                var angle = Vector3.Angle(dir, (Crest.OceanRenderer.Instance).ViewCamera.transform.forward);

                if (angle < 50)
                {
                    _physicsPlayerDummies.Add(item);
                }
            }

            // With no dummy in range the method ends with FocusedPlayerDummy null.
            if (_physicsPlayerDummies.Count <= 0) return;
            Utility.BubbleSortSmallestAngle(_physicsPlayerDummies, (Crest.OceanRenderer.Instance).ViewCamera.transform.forward, (Crest.OceanRenderer.Instance).ViewCamera.transform.position);
            FocusedPlayerDummy = _physicsPlayerDummies[0].GetComponent<PlayerDummy>();
        }
        else
        {
            if (FocusedInteraction)
            {
                FocusedInteraction = null;
            }

            if (FocusedPlayerDummy)
            {
                FocusedPlayerDummy = null;
            }
        }
    }

    /// <summary>
    /// Instant interactions, with InteractionTime 0, complete on the press; timed ones only arm
    /// CanNextInteraction for InteractButtonHold.
    /// </summary>
    private void InteractButtonDown()
    {
        if (!FocusedInteraction)
        {
            return;
        }

        FocusedInteraction.InteractionIndicator.ClickBtn(KeyCode.F);
        
        CanNextInteraction = true;

        if (FocusedInteraction.InteractionTime == 0)
        {
            GetInteractionResult();
        }
    }

    /// <summary>
    /// Called every frame while CanNextInteraction is set. It adds frame time to InteractingTimer
    /// and drives the matching progress bar or continuing action. Once the timer reaches
    /// InteractionTime it runs GetInteractionResult and clears focus. Example: InteractionTime 2
    /// completes after about 120 frames at 60 fps.
    /// </summary>
    private void InteractButtonHold()
    {
        if (!FocusedInteraction)
        {
            return;
        }

        if (!FocusedInteraction.enabled)
            return;

        // Zero or negative times were already handled on the press.
        if (FocusedInteraction.InteractionTime <= 0)
        {
            return;
        }

        var interactionRoot = FocusedInteraction.GetRoot();

        InteractingTimer += Time.deltaTime;
        if (interactionRoot.TryGetComponent<CollectableContinuingInteraction>(out var collectableContinuingInteraction))
        {
            // While another player occupies the collectable, the red hint is added on every frame
            // of the hold.
            if (collectableContinuingInteraction.CanBeInteracted)
            {
                collectableContinuingInteraction.Interact(InteractingTimer);
                if (collectableContinuingInteraction.ShowInteractionProgress)
                {
                    // Here the bar fraction is InteractingTimer over RemainingInteractionTime
                    // rather than over InteractionTime.
                    Global.code.uiCombat.ShowInteractionBar(InteractingTimer / collectableContinuingInteraction.RemainingInteractionTime, MyBuildController.InteractionProgress.GetLocalizedString());
                }
            }
            else
            {
                Global.code.uiCombat.AddHint(MyBuildController.SomeoneOccupyingHint.GetLocalizedString(), Color.red,-99);
            }
        }
        else
        {
            if (interactionRoot.TryGetComponent<ContinuingInteraction>(out var continuingInteraction))
            {
                Global.code.uiCombat.ShowInteractionBar(InteractingTimer / continuingInteraction.TotalInteractionTime, MyBuildController.InteractionProgress.GetLocalizedString());
                continuingInteraction.Interact(InteractingTimer);
            }
            else
            {
                if (interactionRoot.TryGetComponent<WaterExtractor>(out var waterExtractor))
                {
                    waterExtractor.SetRockingRodState(true);
                }
                else
                {
                    if (interactionRoot.TryGetComponent<AirFillingStationExtractor>(out var airFillingStationExtractor))
                    {
                        airFillingStationExtractor.SetRockingRodState(true);
                    }
                    else
                    {
                        if (interactionRoot.TryGetComponent<Chest>(out var chest))
                        {
                            Global.code.uiCombat.ShowInteractionBar(InteractingTimer / FocusedInteraction.InteractionTime,
                                MyBuildController.InteractionProgress.GetLocalizedString());
                            chest.PlayInteractionSfx();
                        }
                        else
                        {
                            Global.code.uiCombat.ShowInteractionBar(InteractingTimer / FocusedInteraction.InteractionTime,"");
                        }
                    }
                }
            }
        }

        if (FocusedInteraction)
        {
            FocusedInteraction.InteractionIndicator.HoldBtn(KeyCode.F, true);
        }

        if (InteractingTimer >= FocusedInteraction.InteractionTime)
        {
            GetInteractionResult();
            // Focus and timer reset so the next hold starts from zero; LateUpdate chooses the
            // focus again.
            FocusedInteraction = null;
            InteractingTimer = 0;
            Global.code.uiCombat.HideInteractionBar();
            if (FocusedInteraction)
            {
                FocusedInteraction.InteractionIndicator.HoldBtn(KeyCode.F, false);
            }
        }
    }

    /// <summary>
    /// Performs the interaction on FocusedInteraction, which callers have checked is set. A focused
    /// Item is picked up. Any other Interaction dispatches to the first matching component on its
    /// root in the listed order, so that order decides which behaviour wins when a root carries
    /// several. Unless an exception escapes, it ends by clearing CanNextInteraction.
    /// </summary>
    public void GetInteractionResult()
    {
        if (FocusedInteraction.TryGetComponent<Item>(out var itemInteraction))
        {
            if (itemInteraction.TryGetComponent<BuildingPiece>(out var buildingPiece))
            {
                // A placed building piece can be picked up once: a copy with the same Amount goes
                // into storage, the world object is destroyed through a global event, and
                // CanPickUp is cleared.
                if (buildingPiece.CanPickUp)
                {
                    var item = Utility.Instantiate(itemInteraction.transform, null).GetComponent<Item>();
                    item.Amount = itemInteraction.Amount;
                    if (playerStorage.AddItem(item))
                    {
                        // Focus is dropped only when storage accepts the copy.
                        FocusedInteraction = null;
                    }

                    Mainframe.code.CreateGlobalEventDestroyWorldObject(itemInteraction.transform);
                    buildingPiece.CanPickUp = false;
                }
                else
                {
                    if (buildingPiece.TryGetComponent<ElectricLamp>(out var electricLamp))
                    {
                        electricLamp.Interact();
                    }
                }
            }
            else
            {
                // A loose world item is copied with its Amount into storage, and the original is
                // removed through the global event.
                var item = Utility.Instantiate(itemInteraction.transform, null).GetComponent<Item>();
                item.Amount = itemInteraction.Amount;
                if (playerStorage.AddItem(item))
                {
                    FocusedInteraction = null;
                }

                Mainframe.code.CreateGlobalEventDestroyWorldObject(itemInteraction.transform);
            }
        }
        else if (FocusedInteraction.TryGetComponent<Interaction>(out var interaction))
        {
            QuitConnectWire();
            var interactionRoot = interaction.GetRoot();

            BrideBexLogger.Log(this, ("Interacting with " + interactionRoot.name).ColorYellow());
            // IInteractable is checked first, so a root that implements it skips every concrete
            // type below.
            if (interactionRoot.TryGetComponent<IInteractable>(out var iInteractable))
            {
                iInteractable.Interact();
            }
            else if (interactionRoot.TryGetComponent<Campfire>(out var campfire))
            {
                Global.code.uiMakeFood.Open(campfire);
            }
            else
            {
                if (interactionRoot.TryGetComponent<Workstation>(out var workstation))
                {
                    workstation.Interact();
                }
                else
                {
                    if (interactionRoot.TryGetComponent<ElectricLamp>(out var electricLamp))
                    {
                        electricLamp.Interact();
                    }
                    else
                    {
                        if (interactionRoot.TryGetComponent<CampfireDisplay>(out var campfireDisplay))
                        {
                            campfireDisplay.Interact();
                        }
                        else
                        {
                            if (interactionRoot.TryGetComponent<Gridiron>(out var gridiron))
                            {
                                if (gridiron.IsFinished)
                                {
                                    gridiron.TakeWIPItem();
                                }
                                else
                                {
                                    gridiron.AddRawFood();
                                }
                            }
                            else
                            {
                                if (interactionRoot.TryGetComponent<FoodTable>(out var foodTable))
                                {
                                    foodTable.Interact();
                                }
                                else
                                {
                                    if (interactionRoot.TryGetComponent<WaterDistriller>(out var waterDistriller))
                                    {
                                        if (!waterDistriller.IsAdvanced)
                                        {
                                            waterDistriller.AddSeaWater();
                                        }
                                    }
                                    else
                                    {
                                        if (interactionRoot.TryGetComponent<WaterBucket>(out var waterBucket))
                                        {
                                            waterBucket.DrinkWater();
                                        }
                                        else
                                        {
                                            if (interactionRoot.TryGetComponent<Door>(out var door))
                                            {
                                                door.Interact();
                                            }
                                            else
                                            {
                                                if (interactionRoot.TryGetComponent<Bed>(out var bed))
                                                {
                                                    bed.Interact();
                                                }
                                                else if (interactionRoot.TryGetComponent<HeavyWeaponController>(out var heavyWeaponController))
                                                {
                                                    heavyWeaponController.Control();
                                                    interaction.Unfocus();
                                                }
                                                else
                                                {
                                                    if (interactionRoot.TryGetComponent<Trader>(out var trader))
                                                    {
                                                        trader.StartTrading();
                                                    }
                                                    else
                                                    {
                                                        if (interactionRoot.TryGetComponent<Tank>(out var tank))
                                                        {
                                                            tank.AddFuel();
                                                        }
                                                        else
                                                        {
                                                            if (interactionRoot.TryGetComponent<Engine>(out var engine))
                                                            {
                                                            }
                                                            else
                                                            {
                                                                if (interactionRoot.TryGetComponent<MainConsole>(out var mainConsole))
                                                                {
                                                                    if (mainConsole.IsEngineSwitch)
                                                                    {
                                                                        mainConsole.ToggleEngine();
                                                                    }
                                                                    else
                                                                    {
                                                                        mainConsole.ToggleLights();
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if (interactionRoot.TryGetComponent<Chest>(out var chest))
                                                                    {
                                                                        chest.Interact();
                                                                        chest.StopInteractionSfx();
                                                                        // After the first opening the chest's
                                                                        // InteractionTime becomes 0, so later opens are
                                                                        // instant.
                                                                        interaction.InteractionTime = 0;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (interactionRoot.TryGetComponent<Collectable>(out var collectable))
                                                                        {
                                                                            collectable.Interact();
                                                                        }
                                                                        else
                                                                        {
                                                                            if (interactionRoot.TryGetComponent<Siren>(out var siren))
                                                                            {
                                                                                siren.ChangeState(false);
                                                                            }
                                                                            else
                                                                            {
                                                                                if (interactionRoot.TryGetComponent<BioFuelLab>(out var bioFuelLab))
                                                                                {
                                                                                    bioFuelLab.AddIngredient();
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (interactionRoot.TryGetComponent<Oar>(
                                                                                            out
                                                                                            var oar))
                                                                                    {
                                                                                        oar.Control(true,
                                                                                            Mainframe.code
                                                                                                .GlobalNetworkingHelper
                                                                                                .InstantiatedNetworkRunner
                                                                                                .LocalPlayer);
                                                                                        interaction.Unfocus();
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (interactionRoot
                                                                                            .TryGetComponent<
                                                                                                OilBarrel>(out
                                                                                                var oilBarrel))
                                                                                        {
                                                                                            oilBarrel.TakeFuel();
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            if (interactionRoot
                                                                                                .TryGetComponent<
                                                                                                    MaterialStorage>(
                                                                                                    out
                                                                                                    var
                                                                                                        materialStorage))
                                                                                            {
                                                                                                if (materialStorage
                                                                                                    .GetLicense(
                                                                                                        true))
                                                                                                {
                                                                                                    materialStorage
                                                                                                        .AddMaterial();
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (interactionRoot
                                                                                                    .TryGetComponent<
                                                                                                        Buoy>(out
                                                                                                        var buoy))
                                                                                                {
                                                                                                    buoy.ChangeColor();
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    if (interactionRoot
                                                                                                        .TryGetComponent<
                                                                                                            Boat>(
                                                                                                            out var boat))
                                                                                                    {
                                                                                                        // A boat can be taken when nobody controls it, or
                                                                                                        // when a controller ID is set but both seat locators
                                                                                                        // are empty. If the player is already driving,
                                                                                                        // seated or flying, that vehicle's exit is asked to
                                                                                                        // hand over to this boat; otherwise control is
                                                                                                        // requested over the network.
                                                                                                        if (boat
                                                                                                            .ControllerID ==
                                                                                                            NoPlayerRef ||
                                                                                                            boat
                                                                                                            .ControllerID !=
                                                                                                            NoPlayerRef
                                                                                                            && boat
                                                                                                            .FPSLocator.childCount ==
                                                                                                            0 && boat
                                                                                                            .TPSlocator
                                                                                                            .childCount ==
                                                                                                            0)
                                                                                                        {
                                                                                                            if (drivingObject)
                                                                                                            {
                                                                                                                drivingObject
                                                                                                                    .ExitBoat(
                                                                                                                        boat);
                                                                                                            }
                                                                                                            else if (
                                                                                                                seatObject)
                                                                                                            {
                                                                                                                seatObject.AskForExitBoat(
                                                                                                                    boat);
                                                                                                            }
                                                                                                            else if (
                                                                                                                CurHelicopter)
                                                                                                            {
                                                                                                                CurHelicopter
                                                                                                                    .ExitHelicopter(
                                                                                                                        boat);
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                boat.RPC_RequestToTakeBoat(Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.LocalPlayer);
                                                                                                            }
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            Global.code
                                                                                                                .uiCombat
                                                                                                                .AddHint(MyBuildController.SomeoneOccupyingHint.GetLocalizedString(),
                                                                                                                    Color.red,-99); 
                                                                                                        }
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        if (interactionRoot.TryGetComponent<BoatSeat>(out var boatSeat))
                                                                                                        {
                                                                                                            // A free seat is taken the same way: a current
                                                                                                            // vehicle exits toward it, otherwise Seat is called
                                                                                                            // directly.
                                                                                                            if (boatSeat.PassengerID == NoPlayerRef)
                                                                                                            {
                                                                                                                if (drivingObject)
                                                                                                                {
                                                                                                                    drivingObject.ExitBoat(null, boatSeat);
                                                                                                                }
                                                                                                                else if (seatObject)
                                                                                                                {
                                                                                                                    seatObject.AskForExitBoat(null,boatSeat);
                                                                                                                }
                                                                                                                else if (CurHelicopter)
                                                                                                                {
                                                                                                                    CurHelicopter.ExitHelicopter( null, boatSeat);
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    boatSeat.Seat();
                                                                                                                }
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                Global.code
                                                                                                                    .uiCombat.AddHint(
                                                                                                                        MyBuildController.SomeoneOccupyingHint.GetLocalizedString(),
                                                                                                                        Color.red,-99);
                                                                                                            }
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            if (interactionRoot.TryGetComponent<HelicopterController>(out var helicopterController))
                                                                                                            {
                                                                                                                // A helicopter is free when nobody controls it or
                                                                                                                // its locator is empty; any current vehicle exits
                                                                                                                // toward it before flying is requested.
                                                                                                                if (helicopterController.ControllerID == NoPlayerRef ||
                                                                                                                    helicopterController.ControllerID != NoPlayerRef
                                                                                                                    && helicopterController.locator.childCount == 0)
                                                                                                                {
                                                                                                                    if (drivingObject)
                                                                                                                    {
                                                                                                                        drivingObject
                                                                                                                            .ExitBoat(null,null, helicopterController);
                                                                                                                    }
                                                                                                                    else if (
                                                                                                                        seatObject)
                                                                                                                    {
                                                                                                                        seatObject.AskForExitBoat(null,null,
                                                                                                                            helicopterController);
                                                                                                                    }
                                                                                                                    else if (
                                                                                                                        CurHelicopter)
                                                                                                                    {
                                                                                                                        CurHelicopter
                                                                                                                            .ExitHelicopter(null,null,
                                                                                                                                helicopterController);
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        helicopterController.RequestToFlyHelicopter();
                                                                                                                    }
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    Global.code
                                                                                                                        .uiCombat.AddHint(MyBuildController.SomeoneOccupyingHint.GetLocalizedString(),
                                                                                                                            Color.red,-99);
                                                                                                                }
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                if (interactionRoot
                                                                                                                    .TryGetComponent<
                                                                                                                        Animal>(
                                                                                                                        out
                                                                                                                        var
                                                                                                                            animal))
                                                                                                                {
                                                                                                                    animal.Interact();
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    if (interactionRoot
                                                                                                                        .TryGetComponent<
                                                                                                                            LocalAnimal
                                                                                                                        >(out
                                                                                                                            var
                                                                                                                                localAnimal))
                                                                                                                    {
                                                                                                                        localAnimal
                                                                                                                            .Interact();
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        if (interactionRoot.TryGetComponent<Boar>(out var boar))
                                                                                                                        {
                                                                                                                            boar.Interact();
                                                                                                                        }
                                                                                                                        else
                                                                                                                        {
                                                                                                                            if (interactionRoot.TryGetComponent<FishAI>(out var fish))
                                                                                                                            {
                                                                                                                                fish.Interact();
                                                                                                                            }
                                                                                                                            else
                                                                                                                            {
                                                                                                                                if (interactionRoot.TryGetComponent<Bird>(out var bird))
                                                                                                                                {
                                                                                                                                    bird.Interact();
                                                                                                                                }
                                                                                                                                else
                                                                                                                                {
                                                                                                                                    if (interactionRoot.TryGetComponent<Piranha>(out var piranha))
                                                                                                                                    {
                                                                                                                                        piranha.Interact();
                                                                                                                                    }
                                                                                                                                    else
                                                                                                                                    {
                                                                                                                                        if (interactionRoot
                                                                                                                                            .TryGetComponent<
                                                                                                                                                Engine>(
                                                                                                                                                out
                                                                                                                                                    var
                                                                                                                                                    boatEngine))
                                                                                                                                        {
                                                                                                                                            boatEngine
                                                                                                                                                .ToggleEngine();
                                                                                                                                        }
                                                                                                                                        else
                                                                                                                                        {
                                                                                                                                            if (interactionRoot.TryGetComponent<ElectricGenerator>(out var electricGenerator))
                                                                                                                                            {
                                                                                                                                                electricGenerator.Interact();
                                                                                                                                            }
                                                                                                                                            else
                                                                                                                                            {
                                                                                                                                                if (interactionRoot.TryGetComponent<Sawmill>(out var sawmill))
                                                                                                                                                {
                                                                                                                                                    if (sawmill.IsFinished)
                                                                                                                                                    {
                                                                                                                                                        sawmill.TakeWIPItem();
                                                                                                                                                    }
                                                                                                                                                    else
                                                                                                                                                    {
                                                                                                                                                        sawmill.AddWood();
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                                else
                                                                                                                                                {
                                                                                                                                                    if (interactionRoot.TryGetComponent<DecomposeTable>(out var decomposeTable))
                                                                                                                                                    {
                                                                                                                                                        decomposeTable.Interact();
                                                                                                                                                    }
                                                                                                                                                    else
                                                                                                                                                    {
                                                                                                                                                        if (interactionRoot.TryGetComponent<BatteryCharger>(out var batteryCharger))
                                                                                                                                                        {
                                                                                                                                                            batteryCharger.Interact();
                                                                                                                                                        }
                                                                                                                                                        else
                                                                                                                                                        {
                                                                                                                                                            if (interactionRoot.TryGetComponent<AirFillingStation>(out var airFillingStation))
                                                                                                                                                            {
                                                                                                                                                                if (!airFillingStation.isReady)
                                                                                                                                                                {
                                                                                                                                                                    airFillingStation.Fill();
                                                                                                                                                                }
                                                                                                                                                                else
                                                                                                                                                                {
                                                                                                                                                                    airFillingStation.TakeAirTank();
                                                                                                                                                                }
                                                                                                                                                            }
                                                                                                                                                            else
                                                                                                                                                            {
                                                                                                                                                                if (interactionRoot.TryGetComponent<TeleportationGate>(out var teleportationGate))
                                                                                                                                                                {
                                                                                                                                                                    teleportationGate.Interact();
                                                                                                                                                                }
                                                                                                                                                                else
                                                                                                                                                                {
                                                                                                                                                                    if (interactionRoot.TryGetComponent<ConditionalDoor>(out var conditionalDoor))
                                                                                                                                                                    {
                                                                                                                                                                        conditionalDoor.OpenDoor();
                                                                                                                                                                    }
                                                                                                                                                                    else
                                                                                                                                                                    {
                                                                                                                                                                        if (interactionRoot.TryGetComponent<ExplosiveDoor>(out var explosiveDoor))
                                                                                                                                                                        {
                                                                                                                                                                            explosiveDoor.InstallExplosives();
                                                                                                                                                                        }
                                                                                                                                                                        else
                                                                                                                                                                        {
                                                                                                                                                                            if (interactionRoot.TryGetComponent<ElectronicDoor>(out var electronicDoor))
                                                                                                                                                                            {
                                                                                                                                                                                electronicDoor.OpenDoor();
                                                                                                                                                                            }
                                                                                                                                                                            else
                                                                                                                                                                            {
                                                                                                                                                                                if (interactionRoot.TryGetComponent<RepairObject>(out var repairObject))
                                                                                                                                                                                {
                                                                                                                                                                                    repairObject.Repaire();
                                                                                                                                                                                }
                                                                                                                                                                                else
                                                                                                                                                                                {
                                                                                                                                                                                    if (interactionRoot.TryGetComponent<WallTrapState>(out var wallTrapState))
                                                                                                                                                                                    {
                                                                                                                                                                                        wallTrapState.AddFWood();
                                                                                                                                                                                    }
                                                                                                                                                                                    else
                                                                                                                                                                                    {
                                                                                                                                                                                        if (interactionRoot.TryGetComponent<RepairStation>(out var repairStation))
                                                                                                                                                                                        {
                                                                                                                                                                                            repairStation.Repair();
                                                                                                                                                                                        }
                                                                                                                                                                                        else
                                                                                                                                                                                        {
                                                                                                                                                                                            if (interactionRoot.TryGetComponent<DriftingBottle>(out var driftingBottle))
                                                                                                                                                                                            {
                                                                                                                                                                                                driftingBottle.PickUp();
                                                                                                                                                                                            }
                                                                                                                                                                                        }
                                                                                                                                                                                    }
                                                                                                                                                                                }
                                                                                                                                                                            }
                                                                                                                                                                        }
                                                                                                                                                                    }
                                                                                                                                                                }
                                                                                                                                                            }
                                                                                                                                                        }
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Reached after every branch, so a hold never continues past a completed interaction.
        CanNextInteraction = false;
    }

    /// <summary>
    /// Ends a hold on release. It stops continuing interactions, hides the bar, resets the timer
    /// and indicator, clears the engine's progress fill, stops extractor rods and stops the chest
    /// sound. Unlike the focus-loss path, each check is independent, so a root with several of
    /// these components has all of them reset.
    /// </summary>
    private void InteractButtonUp()
    {
        if (!FocusedInteraction)
        {
            return;
        }

        var interactionRoot = FocusedInteraction.GetRoot();
        
        if (interactionRoot.TryGetComponent<CollectableContinuingInteraction>(
                out var collectableContinuingInteraction))
        {
            collectableContinuingInteraction.OnEndInteraction(InteractingTimer);
        }

        if (interactionRoot.TryGetComponent<ContinuingInteraction>(
                out var continuingInteraction))
        {
            continuingInteraction.StopInteract();
        }

        Global.code.uiCombat.HideInteractionBar();
        InteractingTimer = 0;

        FocusedInteraction.InteractionIndicator.HoldBtn(KeyCode.F, false);

        if (interactionRoot.TryGetComponent<Engine>(out var engine))
        {
            engine.M_ObjectIndicator.interactionProgress.fillAmount = 0;
        }

        if (interactionRoot.TryGetComponent<WaterExtractor>(out var waterExtractor))
        {
            waterExtractor.SetRockingRodState(false);
        }

        if (interactionRoot.TryGetComponent<AirFillingStationExtractor>(out var airFillingStationExtractor))
        {
            airFillingStationExtractor.SetRockingRodState(false);
        }

        if (interactionRoot.TryGetComponent<Chest>(out var chest))
        {
            chest.StopInteractionSfx();
        }


        CanNextInteraction = false;
    }

    /// <summary>
    /// Thresholds: freezing below 30 body temperature, bleeding above 0, tired below 20 energy, and
    /// hungry and thirsty below 20.
    /// </summary>
    public void UpdateBuffHint()
    {
        if (!Global.code)
        {
            return;
        }

        Global.code.uiCombat.buffHintFreezing.SetActive(BodyTemperature < 30);

        Global.code.uiCombat.buffHintBleeding.SetActive(Bleeding > 0);

        Global.code.uiCombat.buffHintTired.SetActive(Energy < 20);

        Global.code.uiCombat.buffHintHungry.SetActive(Hunger < 20);

        Global.code.uiCombat.buffHintThirsty.SetActive(Thirst < 20);
    }

    /// <summary>
    /// Runs once per death, because the "D" tag guards against further damage calling it again. It
    /// drops a bag with the inventory if anything is carried and global data is valid, empties the
    /// inventory, disables the character controller, closes UI, opens the death screen and leaves
    /// any vehicle.
    /// </summary>
    private void Die()
    {
        if (!transform.CompareTag("D"))
        {
            IsDead = true;
            transform.tag = "D";

            PlayerWeapons.code.HolsterCurrentWeapon();
            deathEffect.gameObject.SetActive(true);
            deathEffect.Play("death effect");

            var p = false;
            // Only whether any slot holds a non-null item matters; the bag receives the storage's
            // compact item array and the character name.
            for (var i = 0; i < playerStorage.Items.Count; i++)
            {
                if (playerStorage.Items[i] != null)
                {
                    p = true;
                    break;
                }
            }

            if (p && GlobalDataHelper.IsGlobalDataValid())
            {
                Mainframe.code.M_GlobalData.RPC_GenerateDroppedBag(playerStorage.GetMinSizeItemsNetworkArray(),
                    FPSPlayer.code.transform.position, true, CharacterName);
            }

            // The inventory is emptied on every death.
            playerStorage.RemoveAndDestroyAllItems(false);

            FPSRigidBodyWalker.code.characterController.enabled = false;
            Global.code.CloseAllUI(false);
            FPSPlayer.code.Die();
            Global.code.uiDeath.Open();

            if (DifficultyBalancer > 0)
            {
                DifficultyBalancer = 0;
            }

            FPSRigidBodyWalker.code.climbing = false;

            ResetVehicle();

            if (Global.code.uiInventory.gameObject.activeSelf)
            {
                Global.code.uiInventory.Close();
            }

            DifficultyBalancer = Mathf.Clamp(DifficultyBalancer, 0, 3);
        }
    }

    /// <summary>
    /// Leaves every vehicle role that is set; more than one can be exited in a single call.
    /// </summary>
    public void ResetVehicle()
    {
        if (drivingObject)
        {
            drivingObject.ExitBoat();
        }

        if (seatObject)
        {
            seatObject.AskForExitBoat();
        }

        if (CurHelicopter)
        {
            CurHelicopter.ExitHelicopter();
        }
    }

    /// <summary>
    /// Reverses Die. It restores the "Player" tag, revives the rig, sets health to 60 percent of
    /// MaxHealth (96 with the 160 base) and air to full, resets the meters to 70 in battle royale
    /// or 40 otherwise, leaves vehicles and re-enables the controller before moving the rig.
    /// Without a bed the spot comes from a nearby respawn zone; with one, 2 units above it.
    /// </summary>
    public void Respawn(Transform bed = null)
    {
        transform.tag = "Player";
        IsDead = false;
        deathEffect.gameObject.SetActive(false);
        FPSPlayer.code.Revive();
        RPGCamera.code.gameObject.SetActive(true);
        Health = MaxHealth * 0.6f;
        TargetHealth = MaxHealth * 0.6f;
        Air = MaxAir;

        if (Mainframe.code.isBattleRoyale)
        {
            Bleeding = 0f;
            Hunger = 70f;
            Thirst = 70f;
            Energy = 70f;
            Stamina = 70f;
        }
        else
        {
            Bleeding = 0f;
            Hunger = 40f;
            Thirst = 40f;
            Energy = 40f;
            Stamina = 40f;
        }

        if (drivingObject)
        {
            drivingObject.ExitBoat();
        }

        if (CurHelicopter)
        {
            CurHelicopter.ExitHelicopter();
        }

        if (seatObject)
        {
            seatObject.ExitSeat(true);
        }

        FPSRigidBodyWalker.code.characterController.enabled = true;

        if (bed == null)
        {
            FPSPlayer.code.transform.position = GetRespawnPosition();
        }
        else
        {
            FPSPlayer.code.transform.position = bed.position + new Vector3(0, 2, 0);
        }

        // Location LOD checks run 0.1 seconds later, after the move.
        Invoke(nameof(CheckLocationLOD), 0.1f);
    }

    private void CheckLocationLOD()
    {
        foreach (var location in WorldScene.code.locationsList)
        {
            if (location)
            {
                location.CheckLOD();
            }
        }
    }

    /// <summary>
    /// With NeedNearest it picks at random among zones within 150 units of the rig, falling back to
    /// the single nearest zone; otherwise among all zones. The point is offset randomly by up to
    /// the zone's range on x and z and set to height 35. Example: a zone at (100, 0, 40) with range
    /// 10 can give (93, 35, 47).
    /// </summary>
    private Vector3 GetRespawnPosition(bool NeedNearest = true)
    {
        List<Transform> list = new List<Transform>();
        if (NeedNearest)
        {
            foreach (var zone in WorldScene.code.RespawnZones)
            {
                if (Vector3.Distance(zone.position, FPSPlayer.code.transform.position) < 150)
                {
                    list.Add(zone);
                }
            }

            if (list.Count == 0)
            {
                list.Add(Utility.GetNearestObject(WorldScene.code.RespawnZones, FPSPlayer.code.transform));
            }
        }
        else
        {
            // The scene's own list is used here, and it is only read.
            list = WorldScene.code.RespawnZones;
        }

        var zoneIndex = Random.Range(0, list.Count);
        var zone1 = list[zoneIndex].GetComponent<RespawnZone>();
        var position = list[zoneIndex].position;
        position += new Vector3(Random.Range(-zone1.range, zone1.range), 0, Random.Range(-zone1.range, zone1.range));
        position = new Vector3(position.x, 35, position.z);
        return position;
    }

    public void Stun()
    {
        flashbangEffect.Rewind();
        flashbangEffect.Play();
    }

    /// <summary>
    /// Total count across both storages.
    /// </summary>
    public int GetItemAmountByID(int itemID)
    {
        int storageAmount = playerStorage.GetItemAmountByID(itemID);
        int itemAmount = quickSlotStorage.GetItemAmountByID(itemID);
        return storageAmount + itemAmount;
    }

    /// <summary>
    /// Takes from playerStorage first and the rest from quickSlotStorage, subtracting the count
    /// each reports. Example: 5 requested, 3 in storage and 4 in quick slots leaves 0 and returns
    /// true; with only 1 in the quick slots, 1 remains and it returns false. The quick slots and
    /// wishlist are refreshed either way.
    /// </summary>
    public bool ConsumeItem(int itemId, int amount = 1)
    {
        bool isConsumeSuccess = false;

        amount -= playerStorage.ConsumeItem(itemId, amount);
        amount -= quickSlotStorage.ConsumeItem(itemId, amount);

        if (amount <= 0)
            isConsumeSuccess = true;

        Global.code.uiCombat.RefreshQuickSlot();
        Global.code.uiCombat.RefreshWishlist();

        return isConsumeSuccess;
    }

    public Item GetItemByID(int itemID)
    {
        if (playerStorage.TryGetItemByID(itemID, out var getItem))
            return getItem;

        if (quickSlotStorage.TryGetItemByID(itemID, out var quickSlotItem))
            return quickSlotItem;

        return null;
    }

    /// <summary>
    /// Without a weapon in hand or an ammo prefab it returns 1000000; otherwise it sums the Amount
    /// of matching stacks in both storages.
    /// </summary>
    public int GetAmmoAmount()
    {
        var amount = 0;
        if (weaponInHand && weaponInHand.GetComponent<WeaponRaycast>().ammoPrefab)
        {
            foreach (var playerItem in playerStorage.Items.Where(playerItem =>
                         playerItem && playerItem.ItemID == weaponInHand.GetComponent<WeaponRaycast>().ammoPrefab
                             .GetComponent<Item>().ItemID))
            {
                amount += playerItem.Amount;
            }

            foreach (var quickSlotItem in quickSlotStorage.Items.Where(quickSlotItem =>
                         quickSlotItem && quickSlotItem.ItemID == weaponInHand.GetComponent<WeaponRaycast>().ammoPrefab
                             .GetComponent<Item>().ItemID))
            {
                amount += quickSlotItem.Amount;
            }
        }
        else
        {
            amount = 1000000;
        }

        return amount;
    }

    /// <summary>
    /// Holsters when no weapon is in hand, and returns silently if the weapon has no ammo item.
    /// Ammo is taken from storage first, then quick slots; a shortfall is logged as an error before
    /// the quick slots refresh.
    /// </summary>
    public void ConsumeAmmo(int amount)
    {
        if (!weaponInHand)
        {
            PlayerWeapons.code.HolsterCurrentWeapon();
            return;
        }

        if (!weaponInHand.TryGetComponent<WeaponRaycast>(out var weapon))
        {
            return;
        }

        var ammoPrefab = weapon.ammoPrefab;
        if (!ammoPrefab)
        {
            return;
        }

        if (!ammoPrefab.TryGetComponent<Item>(out var itemPrefab))
        {
            return;
        }

        amount -= playerStorage.ConsumeItem(itemPrefab.ItemID, amount);
        amount -= quickSlotStorage.ConsumeItem(itemPrefab.ItemID, amount);

        if (amount > 0)
        {
            BrideBexLogger.LogError(this, "玩家弹药不够消费数额，调用消费逻辑的方法有问题！");
        }

        Global.code.uiCombat.RefreshQuickSlot();
    }

    /// <summary>
    /// Searches storage first, then the quick slots, passing needFullOne to both lookups; null when
    /// neither has one.
    /// </summary>
    public Item GetBattery(bool needFullOne)
    {
        Item getItem = playerStorage.GetItemByID(RM.code.Battery.ItemID, needFullOne);
        if (getItem)
        {
            return getItem;
        }

        getItem = quickSlotStorage.GetItemByID(RM.code.Battery.ItemID, needFullOne);
        if (getItem)
        {
            return getItem;
        }

        return null;
    }

    /// <summary>
    /// Same two-step search for air tanks.
    /// </summary>
    public Item GetAirTank(bool needFullOne)
    {
        Item getItem = playerStorage.GetItemByID(RM.code.AirTank.ItemID, needFullOne);
        if (getItem)
        {
            return getItem;
        }

        getItem = quickSlotStorage.GetItemByID(RM.code.AirTank.ItemID, needFullOne);
        if (getItem)
        {
            return getItem;
        }

        return null;
    }

    /// <summary>
    /// If the main storage consumes the item the method returns without refreshing the quick-slot
    /// UI; only the quick-slot path refreshes.
    /// </summary>
    public void ConsumeSpecificItem(Item item)
    {
        if (playerStorage.TryConsumeItem(item))
        {
            return;
        }

        quickSlotStorage.TryConsumeItem(item);

        Global.code.uiCombat.RefreshQuickSlot();
    }

    /// <summary>
    /// Starts a five-second cooldown; calls during the cooldown change nothing.
    /// </summary>
    public void GenerateSoundAlert()
    {
        if (canGenerateSoundAlert)
        {
            canGenerateSoundAlert = false;
            CancelInvoke(nameof(AllowSoundAlert));
            Invoke(nameof(AllowSoundAlert), 5);
        }
    }

    private void AllowSoundAlert()
    {
        canGenerateSoundAlert = true;
    }

    /// <summary>
    /// Central health change, ignored for dead or invincible players. Negative points with a
    /// HitPart other than 3 are treated as hits: a direction marker, effects, a possible melee
    /// block, armour and head multipliers, a minimum chip damage and possible bleeding. Then
    /// negative points lower Health and TargetHealth while positive ones raise only TargetHealth;
    /// both are clamped, and Die runs at zero health.
    /// </summary>
    public void AddHealth(float point, int HitPart, Vector3 damageSource, bool canBleed, bool showBiteFx = false,
        bool IsMeleeWeapon = false)
    {
        if (IsDead)
        {
            return;
        }

        if (Global.code.uiGameMenu.invincible)
            return;

        if (point < 0)
        {
            if (HitPart != 3)
            {
                bool canBlockHurt = false;
                // A block needs a blocking weapon zoomed in, a melee source and the weapon
                // animator idle; the angle test below can still cancel it.
                if ((PlayerWeapons.code.CurrentWeaponBehaviorComponent.zoomIsBlock && FPSPlayer.code.zoomed) &&
                    IsMeleeWeapon &&
                    PlayerWeapons.code.CurrentWeaponBehaviorComponent.WeaponAnimatorComponent
                        .GetComponent<WeaponAnimatorReceiver>().IsInIdleState())
                {
                    canBlockHurt = true;
                }

                // Signed angle between the rig's facing and the damage source around the up axis;
                // the hit marker is rotated by it.
                var angle = Utility.ContAngle(FPSPlayer.code.transform.forward,
                    damageSource - FPSPlayer.code.transform.position,
                    Vector3.up);
                var hitDirection = Instantiate(Global.code.uiCombat.hitDirectionPrefab);
                hitDirection.SetParent(Global.code.uiCombat.hitDirectionPanel);
                hitDirection.localPosition = Vector3.zero;
                hitDirection.localScale = Vector3.one;
                hitDirection.localEulerAngles = new Vector3(0, 0, -angle);
                hitDirection.gameObject.SetActive(true);
                // A hit with an angle above 40 cannot be blocked.
                if (angle > 40)
                {
                    canBlockHurt = false;
                }

                hitEffect.Play("hit effect");
                RPGCamera.code.HitScreenEffect(point * 2f);
                RM.code.PlayOneShot(RM.code.sndHitPlayer[Random.Range(0, RM.code.sndHitPlayer.Length)],
                    Random.Range(0.9f, 1.1f));
                if (!canBlockHurt)
                {
                    BleedBehavior.BloodAmount += 0.7f;
                }
                else
                {
                    // A blocked hit's damage becomes zero here, but the defence added below then
                    // makes it non-negative, so the chip rule still applies.
                    point *= 0f;
                    RPGCamera.code.HitScreenEffect(150f);
                    PlayerWeapons.code.CurrentWeaponBehaviorComponent.WeaponKick();
                    RM.code.PlayOneShot(sndMeleeBlock[Random.Range(0, sndMeleeBlock.Length)], Random.Range(0.9f, 1.1f));
                    PlayerWeapons.code.CurrentWeaponBehaviorComponent.CameraAnimatorComponent.SetTrigger(
                        "CamMeleeSwingRight");
                    Instantiate(RM.code.fxBlocking, RPGCamera.code.transform.position, RPGCamera.code.transform.rotation);
                }

                // Head hits, HitPart 0: defence is added to the negative damage, armour wears, and
                // with DefenceHead below 10 the result is multiplied by 1.5. Example: -30 with
                // DefenceHead 4 gives -26, then -39.
                if (HitPart == 0)
                {
                    point += DefenceHead;
                    DamageArmor(point, 0);
                    if (DefenceHead < 10f)
                    {
                        point *= 1.5f;
                    }

                    if (DefenceHead > 0)
                    {
                        Ballistics.PoolingManager.instance.Get(RM.code.fxHeadshotsHelmet.gameObject,
                            RPGCamera.code.transform.position, 2);
                    }

                    RPGCamera.code.HitScreenEffect(point * 7f);
                }
                else
                {
                    // Any other HitPart uses body defence: -30 with DefenceBody 12 gives -18.
                    point += DefenceBody;
                    DamageArmor(point, 1);
                }

                // Armour can cancel damage entirely; a result of 0 or more becomes a random 2 to 5
                // damage, since the integer range excludes 6.
                if (point >= 0)
                {
                    point = -Random.Range(2, 6);
                }

                if (showBiteFx)
                {
                    Instantiate(RM.code.fxSharkBite, RPGCamera.code.transform.position, Quaternion.identity);
                    RPGCamera.code.HitScreenEffect(1000f);
                }

                if (canBleed)
                {
                    // Bleeding needs canBleed, more than 10 damage and a 15 percent roll; it adds
                    // the damage size, for example 18 for -18.
                    if (point < -10 && Random.Range(0, 100) < 15)
                    {
                        Bleeding += Mathf.Abs(point);
                    }
                }
            }
        }

        // Damage lowers both values, while healing raises only TargetHealth.
        if (point < 0)
        {
            Health += point;
            TargetHealth += point;
        }
        else
        {
            TargetHealth += point;
        }

        TargetHealth = Mathf.Clamp(TargetHealth, 0, MaxHealth);

        // Health cannot exceed TargetHealth. A heal of 20 at Health 80 raises TargetHealth to 100
        // but leaves Health at 80 for UpdateSurvival to raise.
        Health = Mathf.Clamp(Health, 0, TargetHealth);

        if (Health <= 0)
        {
            Die();
        }
    }

    /// <summary>
    /// Wears equipment by the damage size, at least 5. Head hits split wear 70/30 between helmet
    /// and mask; body hits take 40 percent from armour and 15 percent from each of pants, shoes,
    /// clothes and gloves. Condition is clamped to 1..100, so this never drives it to 0. Example:
    /// 18 damage costs the helmet 12.6 and the mask 5.4.
    /// </summary>
    public void DamageArmor(float point, int type) //type - 0 is for head/. 1 is for body
    {
        point = Mathf.Abs(point);
        if (point < 5)
        {
            point = 5f;
        }

        if (type == 0)
        {
            if (helmet && helmet.TryGetComponent<Equipment>(out var equipment))
            {
                equipment.M_Item.Condition -= point * 0.7f;
                equipment.M_Item.Condition = Mathf.Clamp(equipment.M_Item.Condition, 1f, 100f);
            }

            if (mask && mask.TryGetComponent<Equipment>(out var equipment2))
            {
                equipment2.M_Item.Condition -= point * 0.3f;
                equipment2.M_Item.Condition = Mathf.Clamp(equipment2.M_Item.Condition, 1f, 100f);
            }
        }
        else
        {
            if (armor && armor.TryGetComponent<Equipment>(out var equipment))
            {
                equipment.M_Item.Condition -= point * 0.4f;
                equipment.M_Item.Condition = Mathf.Clamp(equipment.M_Item.Condition, 1f, 100f);
            }

            if (pants && pants.TryGetComponent<Equipment>(out var equipment2))
            {
                equipment2.M_Item.Condition -= point * 0.15f;
                equipment2.M_Item.Condition = Mathf.Clamp(equipment2.M_Item.Condition, 1f, 100f);
            }

            if (shoes && shoes.TryGetComponent<Equipment>(out var equipment3))
            {
                equipment3.M_Item.Condition -= point * 0.15f;
                equipment3.M_Item.Condition = Mathf.Clamp(equipment3.M_Item.Condition, 1f, 100f);
            }

            if (clothes && clothes.TryGetComponent<Equipment>(out var equipment4))
            {
                equipment4.M_Item.Condition -= point * 0.15f;
                equipment4.M_Item.Condition = Mathf.Clamp(equipment4.M_Item.Condition, 1f, 100f);
            }

            if (gloves && gloves.TryGetComponent<Equipment>(out var equipment5))
            {
                equipment5.M_Item.Condition -= point * 0.15f;
                equipment5.M_Item.Condition = Mathf.Clamp(equipment5.M_Item.Condition, 1f, 100f);
            }
        }
    }

    /// <summary>
    /// Condition-weighted share of full armour for the head or body slots, and 0 when no armour is
    /// worn. Example: helmet armour 10 at 0.5 and mask 5 at 1 give (5 + 5) / 15, about 0.67. The
    /// body set also counts the backpack and misc slots.
    /// </summary>
    public float GetDefencePercentage(int type) //type - 0 is for head. 1 is for body
    {
        float defenceAmount = 0;
        float totalDefence = 0;
        if (type == 0)
        {
            if (helmet && helmet.TryGetComponent<Equipment>(out var equipment))
            {
                defenceAmount += equipment.armor * equipment.M_Item.ConditionPercentage;
                totalDefence += equipment.armor;
            }

            if (mask && mask.TryGetComponent<Equipment>(out var equipment2))
            {
                defenceAmount += equipment2.armor * equipment2.M_Item.ConditionPercentage;
                totalDefence += equipment2.armor;
            }

            return totalDefence > 0 ? defenceAmount / totalDefence : 0;
        }
        else
        {
            if (armor && armor.TryGetComponent<Equipment>(out var equipment))
            {
                defenceAmount += equipment.armor * equipment.M_Item.ConditionPercentage;
                totalDefence += equipment.armor;
            }

            if (pants && pants.TryGetComponent<Equipment>(out var equipment2))
            {
                defenceAmount += equipment2.armor * equipment2.M_Item.ConditionPercentage;
                totalDefence += equipment2.armor;
            }

            if (shoes && shoes.TryGetComponent<Equipment>(out var equipment3))
            {
                defenceAmount += equipment3.armor * equipment3.M_Item.ConditionPercentage;
                totalDefence += equipment3.armor;
            }

            if (clothes && clothes.TryGetComponent<Equipment>(out var equipment4))
            {
                defenceAmount += equipment4.armor * equipment4.M_Item.ConditionPercentage;
                totalDefence += equipment4.armor;
            }

            if (gloves && gloves.TryGetComponent<Equipment>(out var equipment5))
            {
                defenceAmount += equipment5.armor * equipment5.M_Item.ConditionPercentage;
                totalDefence += equipment5.armor;
            }

            if (backpack && backpack.TryGetComponent<Equipment>(out var equipment6))
            {
                defenceAmount += equipment6.armor * equipment6.M_Item.ConditionPercentage;
                totalDefence += equipment6.armor;
            }

            if (misc1 && misc1.TryGetComponent<Equipment>(out var equipment7))
            {
                defenceAmount += equipment7.armor * equipment7.M_Item.ConditionPercentage;
                totalDefence += equipment7.armor;
            }

            if (misc2 && misc2.TryGetComponent<Equipment>(out var equipment8))
            {
                defenceAmount += equipment8.armor * equipment8.M_Item.ConditionPercentage;
                totalDefence += equipment8.armor;
            }

            if (misc3 && misc3.TryGetComponent<Equipment>(out var equipment9))
            {
                defenceAmount += equipment9.armor * equipment9.M_Item.ConditionPercentage;
                totalDefence += equipment9.armor;
            }

            if (misc4 && misc4.TryGetComponent<Equipment>(out var equipment10))
            {
                defenceAmount += equipment10.armor * equipment10.M_Item.ConditionPercentage;
                totalDefence += equipment10.armor;
            }

            return totalDefence > 0 ? defenceAmount / totalDefence : 0;
        }
    }

    /// <summary>
    /// Returns the first misc slot, in order 1 to 4, holding the ID; null if none does.
    /// </summary>
    public Item GetMiscByID(int miscID)
    {
        if (misc1 && misc1.ItemID == miscID)
            return misc1;
        if (misc2 && misc2.ItemID == miscID)
            return misc2;
        if (misc3 && misc3.ItemID == miscID)
            return misc3;
        if (misc4 && misc4.ItemID == miscID)
            return misc4;
        return null;
    }

    /// <summary>
    /// Reused by GetFuelBottle. The returned list is this field, so its contents change on the next
    /// call.
    /// </summary>
    private readonly List<Item> tempFuelBottles = new();

    /// <summary>
    /// Quick-slot bottles are listed before main-storage bottles.
    /// </summary>
    public List<Item> GetFuelBottle()
    {
        tempFuelBottles.Clear();
        tempFuelBottles.AddRange(quickSlotStorage.GetItemsByID(RM.code.bottleOfFuel.ItemID));
        tempFuelBottles.AddRange(playerStorage.GetItemsByID(RM.code.bottleOfFuel.ItemID));

        return tempFuelBottles;
    }

    public void AddSkillExp(PlayerSkillType skillType, int point)
    {
        playerSkill.AddSkillExp(skillType, point);
    }

    /// <summary>
    /// Cancels a wire connection in progress; called before weapon use and before general
    /// interactions.
    /// </summary>
    public void QuitConnectWire()
    {
        if (CurWire)
        {
            CurWire.CancelConnect();
        }
    }

    /// <summary>
    /// Holsters only when the weapon in hand is the torch.
    /// </summary>
    private void DistinguishTorch()
    {
        if (weaponInHand && weaponInHand.GetComponent<Item>().ItemID == RM.code.Torch.ItemID)
        {
            PlayerWeapons.code.HolsterCurrentWeapon();
        }
    }

    /// <summary>
    /// Level of the current location, or 1 outside every location.
    /// </summary>
    public int GetCurrentLocationLevel()
    {
        if (CurLocation)
        {
            return CurLocation.level;
        }

        return 1;
    }

    /// <summary>
    /// Adds an ID only once; repeats are ignored.
    /// </summary>
    public void AddLearnedBlueprint(int blueprintId)
    {
        if (!LearnedBlueprints.Contains(blueprintId))
            LearnedBlueprints.Add(blueprintId);
    }

    /// <summary>
    /// Same duplicate-free add for unlocked items.
    /// </summary>
    public void AddUnlockItems(int blueprintId)
    {
        if (!UnlockedItems.Contains(blueprintId))
            UnlockedItems.Add(blueprintId);
    }
}
