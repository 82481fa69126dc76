/*
 * Central registry for shared prefabs, audio clips, indicators and loaded game data, reached
 * through the static field code. The first instance to wake claims code and fills its catalogues
 * from Resources folders; any later instance destroys its own GameObject. LoadResources runs in a
 * fixed order: radio messages and quests, then the prefab lists, then the item and building
 * dictionaries with every craftable reset to not needing a blueprint, then a blueprint pass that
 * sets the flag back for whatever a blueprint unlocks. Other code reads the results through the
 * public fields and read-only views, and plays UI sounds through PlayOneShot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RM : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and never cleared here, so it keeps pointing at that instance.
    /// </summary>
    public static RM code;
    /// <summary>
    /// Filled from item prefabs first and then building prefabs, in list order, and exposed only as
    /// the read-only AllCraftables view.
    /// </summary>
    private readonly List<Craftable> _allCraftables = new List<Craftable>();

    [SerializeField] private InteractionIndicator defaultInteractionIndicator;
    public InteractionIndicator DefaultInteractionIndicator => defaultInteractionIndicator;
    public InteractionIndicator AxeInteractionIndicator;
    public InteractionIndicator PickAxeInteractionIndicator;
    public InteractionIndicator WireIndicator;
    public InteractionIndicator DIYIndicator;
    /// <summary>
    /// Keyed by ItemID; when two prefabs share an ID, the one earlier in allItems.items stays and
    /// the later one is logged and left out.
    /// </summary>
    public Dictionary<int, Item> ItemDictionary = new Dictionary<int, Item>();
    public Transform objectIndicator;
    public Transform grenade;
    public Transform flashbang;
    public Transform rifleGrenade;
    public Transform smokeGrenade;
    public Transform muzzleFlash;
    public GameObject sfxObject;
    public Transform fxHeadshot;
    public Transform fxHeadshotsHelmet;
    public Transform fxSharkBite;
    public Transform fxBlocking;
    /// <summary>
    /// LoadResources replaces the items list of each CommonArray below except allMaterials, so
    /// inspector contents of the others are discarded at load time.
    /// </summary>
    public CommonArray allItems;
    public CommonArray allMaterials;
    public CommonArray allClothes;
    public CommonArray allDecorationItems;
    public CommonArray allSpecialLoots;
    public CommonArray allBrokenArmors;
    public CommonArray allBrokenWeapons;
    public CommonArray allBlueprints;
    public CommonArray allDecorationBlueprints;
    public CommonArray skinsMale;
    public CommonArray skinsFemale;
    public CommonArray hairsMale;
    public CommonArray hairsFemale;
    public Color[] hairColors;
    public CommonArray facesMale;
    public CommonArray facesFemale;
    public Texture2D iconBurst;
    public Texture2D iconAuto;
    public Texture2D iconSingle;
    public AudioClip[] sndRifleTails;
    public AudioClip[] sndPistolTails;
    public AudioClip[] sndHitBody;
    public AudioClip[] sndHitHead;
    public AudioClip[] sndHitHelmet;
    public AudioClip[] sndHitPlayer;
    public AudioClip[] sndFootstepsDefault;
    public AudioClip[] sndFootstepsMetal;
    public AudioClip[] sndFootstepsWood;
    public AudioClip[] sndFootstepsStone;
    public AudioClip[] sndFootStepsWater;
    public AudioClip sndDiscoveredLocation;
    public AudioClip sndLootCorpse;
    public AudioClip sndReceiveNewMap;
    public AudioClip sndSkillImproved;
    public AudioClip sndInventorySlotClick;
    public AudioClip sndCraftedItem;
    public AudioClip sndAddWishlist;
    public AudioClip sndRemoveWishlist;
    public AudioClip sndCompleteWishlist;
    public AudioClip sndTreasureFound;

    /// <summary>
    /// Replaced in LoadResources with every BuildingPiece found under the Resources "Buildings"
    /// folder.
    /// </summary>
    public List<BuildingPiece> AllBuildings = new List<BuildingPiece>();
    /// <summary>
    /// Keyed by BuildingID; a duplicate ID keeps the first piece and logs an error for the later
    /// one.
    /// </summary>
    public Dictionary<int, BuildingPiece> AllBuildingDic = new Dictionary<int, BuildingPiece>();

    public AudioClip sfxDestroyBuildingMetal;
    public AudioClip sfxDestroyBuildingWood;
    public AudioClip sfxDestroyBuildingGlass;





    [Header("Building AudioClips")]
    [SerializeField] private AudioClip repairSoundEffect;
    public AudioClip RepairSoundEffect => repairSoundEffect;

    [SerializeField] private AudioClip repairToFullSoundEffect;
    public AudioClip RepairToFullSoundEffect => repairToFullSoundEffect;

    public Transform fxCutTree;
    public Transform fxTreeImpactGround;
    public Transform fxFireOnBody;
    public Item EmptyWaterBottle;
    public Item FreshWaterBottle;
    public Item FishBait;
    public Item SubCannon;
    public Item bottleOfFuel;
    public Item ChemicalSubstance;
    public Item WoodPlank;
    public Item HLWoodPlank;
    public Item Coal;
    public Item ResearchMaterial;
    public Item treasureMapItem;
    public Wire WirePrefab;
    public Item Battery;
    public Item HeadLight;
    public Item AirTank;
    public Item Rubber;
    public Item IronIngot;
    public Item ReparingHammer;
    public Item BuildingStorage;
    public Item BuildingItem;
    public Item Torch;
    public Item Welding;
    public BuffInstance BuffPrefab;
    public Texture2D cursorNormal;
    public Transform genericQuest;
    public AudioSource aud;
    public AudioSource radio;
    public Transform NeedMaPrefab;

    /// <summary>
    /// Keyed by each RadioMessage asset's name, built by LoadRadioMessages.
    /// </summary>
    [Header("Radio System")] public Dictionary<string, RadioMessage> RadioMessagesDict = new Dictionary<string, RadioMessage>();

    [SerializeField] private List<EnviroWeatherPreset> enviroWeatherPresets;
    /// <summary>
    /// Read-only wrapper over the serialized list, so callers can't add or remove presets through
    /// it.
    /// </summary>
    public IReadOnlyList<EnviroWeatherPreset> EnviroWeatherPresets => enviroWeatherPresets.AsReadOnly();

    [Header("Quest System")]
    public Dictionary<string, QuestSystem.Quest> QuestsDict = new Dictionary<string, QuestSystem.Quest>();

    [SerializeField] [Header("UI Prefabs")]
    private UIConfirmation pfUIConfirmation;

    public UIConfirmation PrefabUIConfirmation => pfUIConfirmation;
    [SerializeField] private Image pfDraggingItemPhantom;
    public Image PrefabDraggingItemPhantom => pfDraggingItemPhantom;

    public IReadOnlyList<Craftable> AllCraftables => _allCraftables.AsReadOnly();

    public void Awake()
    {
        if (code == null)
        {
            code = this;
            Resources.UnloadUnusedAssets();
            // Overwrites any inspector value with the AudioSource on this GameObject; PlayOneShot
            // depends on it.
            aud = GetComponent<AudioSource>();
            LoadResources();
        }
        else
        {
            // Removes the whole duplicate GameObject, so its Awake does no loading and code keeps
            // the first instance.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Radio messages and quests load first; a duplicate key in either throws from ToDictionary,
    /// and the rest of this method then never runs.
    /// </summary>
    public void LoadResources()
    {
        LoadRadioMessages();
        LoadQuests();

        //Items
        allItems.items = Resources.LoadAll("Items", typeof(Transform)).Cast<Transform>().ToList();

        //Clothes
        allClothes.items = Resources.LoadAll("Items/Clothes", typeof(Transform)).Cast<Transform>().ToList();

        //Decoration Items
        allDecorationItems.items = Resources.LoadAll("Items/Decoration Items", typeof(Transform)).Cast<Transform>().ToList();

        //Special Loots
        allSpecialLoots.items = Resources.LoadAll("Items/Special Loots", typeof(Transform)).Cast<Transform>().ToList();

        //Blueprints
        allBlueprints.items = Resources.LoadAll("Items/Blueprints", typeof(Transform)).Cast<Transform>().ToList();
        allBrokenArmors.items = Resources.LoadAll("Items/3 Armors Broken", typeof(Transform)).Cast<Transform>().ToList();
        allBrokenWeapons.items = Resources.LoadAll("Items/2 Weapons Broken", typeof(Transform)).Cast<Transform>().ToList();

        allDecorationBlueprints.items = Resources.LoadAll("Items/Blueprints Decoration", typeof(Transform)).Cast<Transform>().ToList();

        AllBuildings = Resources.LoadAll("Buildings", typeof(BuildingPiece)).Cast<BuildingPiece>().ToList();

        //Customization
        hairsFemale.items = Resources.LoadAll("Customization/Hairs/Female", typeof(Transform)).Cast<Transform>().ToList();
        hairsMale.items = Resources.LoadAll("Customization/Hairs/Male", typeof(Transform)).Cast<Transform>().ToList();

        facesFemale.items = Resources.LoadAll("Customization/Faces/Female", typeof(Transform)).Cast<Transform>().ToList();
        facesMale.items = Resources.LoadAll("Customization/Faces/Male", typeof(Transform)).Cast<Transform>().ToList();

        //Skins
        skinsFemale.items = Resources.LoadAll("Customization/Skins/Female", typeof(Transform)).Cast<Transform>().ToList();
        skinsMale.items = Resources.LoadAll("Customization/Skins/Male", typeof(Transform)).Cast<Transform>().ToList();

        // Counts only non-null prefabs. With allItems.items = [A, null, B], A gets itemIndex 0 and
        // B gets 1, though B sits at list position 2. Prefabs without an Item component, or whose
        // ID is a duplicate, still use up an index.
        var index = 0;
        foreach (var item in allItems.items)
        {
            if (item != null)
            {
                if (item.TryGetComponent(out Craftable craftable))
                {
                    _allCraftables.Add(craftable);
                    // Reset here so the blueprint pass below is the only thing that turns the flag
                    // on.
                    craftable.NeedBlueprint = false;
                }

                if (item.TryGetComponent(out Item itemCom))
                {
                    if (ItemDictionary.TryAdd(itemCom.ItemID, itemCom))
                    {
                        itemCom.itemIndex = index;
                    }
                    else
                    {
                        // Warns with the duplicate ID and the prefab name; this prefab's itemIndex
                        // is left unset.
                        BrideBexLogger.LogWarning(this, $"重复的物品名字：{itemCom.ItemID} Prefab名称:{itemCom.name}, 未添加入字典，需要修复！");
                    }
                }

                index++;
            }
        }

        foreach (var buildingPiece in AllBuildings)
        {
            if (buildingPiece == null)
            {
                continue;
            }

            // Buildings get the same reset as items before the blueprint pass.
            if (buildingPiece.TryGetComponent(out Craftable craftable))
            {
                craftable.NeedBlueprint = false;
                _allCraftables.Add(craftable);
            }

            if (!AllBuildingDic.TryAdd(buildingPiece.BuildingID, buildingPiece))
            {
                BrideBexLogger.LogError(this, $"重复的建筑名字：{buildingPiece.BuildingID} Prefab:{buildingPiece.name}");
            }
        }

        // Runs after both reset loops, so any item or building unlocked by a blueprint ends up
        // needing it, whatever order the lists are in. Only blueprints found in allItems.items are
        // examined.
        foreach (var prefab in allItems.items)
        {
            if (!prefab) continue;
            if (!prefab.TryGetComponent(out Blueprint blueprint)) continue;
            if (blueprint && blueprint.UnlockItems.Length > 0)
            {
                foreach (var item in blueprint.UnlockItems)
                {
                    // An unlocked item without a Craftable component is logged as an error and
                    // skipped.
                    if (item.TryGetComponent(out Craftable craftable))
                    {
                        craftable.NeedBlueprint = true;
                    }
                    else
                    {
                        BrideBexLogger.LogError(this, "物品：" + item.name + " 没有Craftable组件，需要修复！");
                    }
                }
            }

            if (blueprint && blueprint.UnlockBuildings.Length > 0)
            {
                foreach (var item in blueprint.UnlockBuildings)
                {
                    // Null building entries in a blueprint are skipped.
                    if (item == null) continue;

                    item.GetComponent<Craftable>().NeedBlueprint = true;
                }
            }
        }

        foreach (var prefab in allDecorationItems.items)
        {
            if (!prefab) continue;
            // Marks the Item component of each non-null decoration prefab as a trophy.
            prefab.GetComponent<Item>().trophy = true;
        }
    }

    /// <summary>
    /// Builds a new list of the non-null prefabs whose Item level equals level; originList is not
    /// changed, and the result is empty when none match.
    /// </summary>
    public List<Transform> GetItemsByLevel(List<Transform> originList, int level)
    {
        var result = new List<Transform>();
        foreach (var prefab in originList)
        {
            if (!prefab) continue;
            if (prefab.GetComponent<Item>().level == level) result.Add(prefab);
        }

        return result;
    }

    /// <summary>
    /// Linear scan that returns the first texture whose name matches exactly, skipping null
    /// entries, or null when nothing matches.
    /// </summary>
    public Texture2D FindTexture(string targetName, Texture2D[] source)
    {
        foreach (var item in source)
        {
            if (item != null && item.name == targetName)
                return item;
        }

        return null;
    }

    /// <summary>
    /// Plays only while a WorldScene instance exists and its MapTime is above 2; otherwise the clip
    /// is dropped. Volume is forced to 1, and the pitch stays set on the shared source until the
    /// next call changes it.
    /// </summary>
    public void PlayOneShot(AudioClip clip, float pitch = 1)
    {
        if (WorldScene.code && WorldScene.code.MapTime > 2)
        {
            aud.volume = 1f;
            aud.pitch = pitch;
            aud.PlayOneShot(clip);
        }
    }

    #region 

    /// <summary>
    /// Loads every RadioMessage under "Radio"; two assets with the same name make ToDictionary
    /// throw.
    /// </summary>
    private void LoadRadioMessages()
    {
        RadioMessagesDict = Resources.LoadAll<RadioMessage>("Radio")
            .ToDictionary(x => x.name);
    }

    #endregion

    #region QuestSystem

    private void LoadQuests()
    {
        // Keyed by quest ID, which a saved quest is found by. ToDictionary throws if two quests share an ID.
        QuestsDict = Resources.LoadAll<QuestSystem.Quest>("Quests")
            .ToDictionary(x => x.ID);
        // Logs one line per loaded quest with its ID and the quest object.
        foreach (var questPair in QuestsDict)
        {
            BrideBexLogger.Log(this, $"QuestsDict: {questPair.Key} {questPair.Value}");
        }
    }

    #endregion
}
