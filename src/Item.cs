/*
 * Inventory item component. Static GetNewItem builds live items from saved or networked data by
 * looking up the prefab by ItemID in RM.code.ItemDictionary, then restores amount, condition and
 * the property map. The Amount and Condition setters enforce stack and wear rules, and a zero
 * amount removes the item from its storage slot and destroys it. Storage membership is set by
 * InitAsStorageItem, cleared by DeactivateFromStorage, and used by OnDestroy to free the slot.
 * Name and description are re-read from Unity Localization on each access, while description and
 * price are derived from sibling components and priceLevel.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;
using TMPro;
using Random = System.Random;
using Fusion;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Ballistics;

public sealed class Item : MonoBehaviour
{
    [Header("Localization")]
    public LocalizedString localizedItemName;
    public LocalizedString localizedItemDescription;

    /// <summary>
    /// Key into RM.code.ItemDictionary. IsSameItem compares items by this value alone.
    /// </summary>
    public int ItemID;
    WeaponRaycast _weaponRaycast;
    [Header("Unity Event")]
    public UnityEvent onDragItem;
    public UnityEvent onDropItem;
    [SerializeField]
    UnityEvent onObtainItem;
    public UnityEvent OnObtainItem { get => onObtainItem; }

    public PriceLevel priceLevel;

    /// <summary>
    /// Per-instance key/value data that GetNewItem clears and refills from save data.
    /// </summary>
    public Dictionary<int, ItemProperty> itemProperties = new Dictionary<int, ItemProperty>();

    [Header("Item Attributes")]
    public int level = 0;
    public bool rare;
    public bool trophy;
    public bool canBeSold;
    public bool showCondition = false;
    int _amount = 1;
    /// <summary>
    /// Positive values are stored. Zero frees the storage slot and destroys the object at once with
    /// DestroyImmediate. Negative values are ignored and leave the amount unchanged.
    /// </summary>
    public int Amount
    {
        get => _amount;
        set
        {
            int nextAmount = value; //Catch the value
            if (nextAmount > 0)
            {
                _amount = value;
            }
            else if (nextAmount == 0)
            {
                if (StorageBelongTo) //If it has irregular storage parent, remove this item from the storage
                {
                    StorageBelongTo.RemoveItemAtIndex(SlotIndex);
                }

                DestroyImmediate(gameObject); //Destroy the item
            }
        }
    }
    public int stackAmount = 10; //Amount allowed
    public int craftAmount = 1;
    /// <summary>
    /// Room left in the stack: stackAmount 10 with Amount 3 gives 7. It goes negative when Amount
    /// exceeds stackAmount, since Amount has no upper cap.
    /// </summary>
    public int AvailableStackAmount => stackAmount - Amount;


    [SerializeField]
    float condition = 100; //Percentage
    public float MaxCondition = 100; //Percentage
    /// <summary>
    /// A value above MaxCondition by more than 0.01 is clamped to it. Smaller overshoots and low or
    /// negative values are kept as given. With MaxCondition 100, 150 becomes 100 and 100.005 stays.
    /// onConditionChanged fires on every set, even when the value does not change.
    /// </summary>
    public float Condition
    {
        get => condition;
        set
        {
            float nextCondition = value; //Catch the value
            if (nextCondition - MaxCondition > 0.01f)
            {
                condition = MaxCondition;
            }
            else
            {
                condition = nextCondition;
            }

            onConditionChanged?.Invoke(this);
        }
    }
    /// <summary>
    /// Fraction of the maximum, so 50 of 100 gives 0.5. AvailableCondition is the room left below
    /// the maximum, here 100 - 50 = 50.
    /// </summary>
    public float ConditionPercentage => Condition / MaxCondition;
    public float AvailableCondition => MaxCondition - Condition;
    public UnityEvent<Item> onConditionChanged;
    public DataInstance dataInstance;

    [FormerlySerializedAs("slotType")]
    public EquipmentSlotType equipmentSlotType;
    

    public Texture2D icon = null;
    public AudioClip sndPickup = null;
    public AudioClip sndUse = null;

    public bool notStudyMaterial;

    public event Action OnItemCreated;

    /// <summary>
    /// Returns null for null or invalid data, or for an ItemID with no prefab. Otherwise it clones
    /// the prefab and applies amount and condition through their setters. A saved amount of zero
    /// therefore destroys the clone at once, and a negative one keeps the clone's existing amount.
    /// </summary>
    public static Item GetNewItem(ItemSaveData itemSaveData)
    {
        //Check if the data is correct: not null, not null ID, ID > 0
        if (itemSaveData == null)
        {
            return null;
        }
        else
        {
            if (itemSaveData.IsInvalid)
            {
                return null;
            }
        }

        //Find the prefab in the dictionary
        bool b = RM.code.ItemDictionary.TryGetValue(itemSaveData.ItemID, out Item prefab);
        if (!b)
        {
            return null;
        }

        //Creat a new item and return to the handle
        Item instance;
        instance = Utility.Instantiate<Item>(prefab);
        instance.Amount = itemSaveData.Amount;
        instance.Condition = itemSaveData.Condition;

        //Restore Item Properties
        instance.itemProperties.Clear();
        // Properties are cleared first so the clone carries only the saved ones.
        foreach(var itemPropKV in itemSaveData.ItemProperties)
        {
            instance.itemProperties.Add(itemPropKV.Key, itemPropKV.Value);
        }
       
        //If there are events register
        instance.OnItemCreated?.Invoke();

        return instance;
    }

    /// <summary>
    /// Follows the same steps as the other overload. The network form is a value type, so it is
    /// checked only with IsInvalid.
    /// </summary>
    public static Item GetNewItem(ItemSaveDataNetworkStruct itemSaveData)
    {
        //Check if the data is correct: not null, not null ID, ID > 0
        if (itemSaveData.IsInvalid)
        {
            return null;
        }

        //Find the prefab in the dictionary
        bool b = RM.code.ItemDictionary.TryGetValue(itemSaveData.ItemID, out Item prefab);
        if (!b)
        {
            return null;
        }

        //Creat a new item and return to the handle
        Item instance;
        instance = Utility.Instantiate<Item>(prefab);
        instance.Amount = itemSaveData.Amount;
        instance.Condition = itemSaveData.Condition;

        //Restore Item Properties
        instance.itemProperties.Clear();
        foreach (var itemPropKV in itemSaveData.ItemProperties)
        {
            // Int properties are stored as boxed ints. Any other entry is wrapped as the
            // ItemPropertyNetworkStruct itself, because the struct carries no string.
            instance.itemProperties.Add(itemPropKV.Key, new ItemProperty(itemPropKV.Value.IsInt ? (object)itemPropKV.Value.intValue : itemPropKV.Value));
        }

        //If there are events register
        instance.OnItemCreated?.Invoke();

        return instance;
    }

    /// <summary>
    /// Null when the ID has no prefab; otherwise the prefab's name in the current locale.
    /// </summary>
    public static string GetItemDisplayNameByID(int itemID)
    {
        bool b = RM.code.ItemDictionary.TryGetValue(itemID, out Item prefab);
        if (!b)
        {
            return null;
        }

        return prefab.GetDisplayName();
    }

    /// <summary>
    /// Index inside StorageBelongTo; set to -1 by DeactivateFromStorage.
    /// </summary>
    public int SlotIndex { get; private set; }

    public PlayerEquipmentSlotType? CurrentPlayerEquipmentSlotType { get; set; } = null;
    Storage _storageBelongTo;
    public Storage StorageBelongTo
    {
        get => _storageBelongTo;
        private set
        {
            _storageBelongTo = value;
        }
    }
    /// <summary>
    /// Links the item to a storage slot. Amount reaching zero and OnDestroy both use this link to
    /// clear the slot.
    /// </summary>
    public void InitAsStorageItem(Storage storage, int index)
    {
        StorageBelongTo = storage;
        SlotIndex = index;
    }
    /// <summary>
    /// Ignored unless the call comes from the storage the item is linked to. The -1 index stops
    /// OnDestroy from clearing a slot the item no longer holds.
    /// </summary>
    public void DeactivateFromStorage(Storage fromStorage)
    {
        if(StorageBelongTo != fromStorage)
        {
            return;
        }

        StorageBelongTo = null;
        SlotIndex = -1;
    }

    /// <summary>
    /// Fills the cached name and description before any locale listener is registered.
    /// </summary>
    private void Awake()
    {
        GetCurrentLocaleAndRefresh();
    }

    /// <summary>
    /// Locale change tracking lasts only while the component is enabled.
    /// </summary>
    private void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += RefreshLocale;
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= RefreshLocale;
    }

    /// <summary>
    /// Destroying a linked item, by any path, frees its storage slot here.
    /// </summary>
    private void OnDestroy()
    {
        onConditionChanged.RemoveAllListeners();
        LocalizationSettings.SelectedLocaleChanged -= RefreshLocale;
        if(StorageBelongTo && SlotIndex >= 0)
        {
            StorageBelongTo.RemoveItemAtIndex(SlotIndex);
        }
    }

    public bool IsSameItem(Item item)
    {
        if(!item)
        {
            return false;
        }

        return item.ItemID == ItemID;
    }

    string _displayName;
    /// <summary>
    /// Each read re-queries the selected locale, so the value follows locale changes even while the
    /// component is disabled.
    /// </summary>
    public string DisplayName
    {
        get
        {
            GetCurrentLocaleAndRefresh();
            return _displayName;
        }
        private set
        {
            _displayName = value;
        }
    }
    string _displayDescription;
    public string DisplayDescription
    {
        get
        {
            GetCurrentLocaleAndRefresh();
            return _displayDescription;
        }
        private set
        {
            _displayDescription = value;
        }
    }

    void GetCurrentLocaleAndRefresh()
    {
        RefreshLocale(LocalizationSettings.SelectedLocale);
    }
    /// <summary>
    /// An empty localized string leaves the previous value in place, which stays null until a value
    /// is first set.
    /// </summary>
    void RefreshLocale(Locale locale)
    {
        if(!localizedItemName.IsEmpty)
        {
            DisplayName = localizedItemName.GetLocalizedString(locale);
        }

        if (!localizedItemDescription.IsEmpty)
        {
            DisplayDescription = localizedItemDescription.GetLocalizedString(locale);
        }
    }

    public string GetDisplayName()
    {
        GetCurrentLocaleAndRefresh();
        return DisplayName;
    }

    /// <summary>
    /// A stat summary is built only when no localized description exists. It comes from the first
    /// of Equipment, WeaponRaycast or Food found on the object. Otherwise, or when none of them is
    /// present, DisplayDescription is returned.
    /// </summary>
    public string GetDisplayDescription()
    {
        GetCurrentLocaleAndRefresh();
        string desc = string.Empty;
        if (localizedItemDescription.IsEmpty)
        {
            if (TryGetComponent(out Equipment equip))
            {
               
                // Each positive stat appends its label, " +" and the value, with no separator
                // between stats. For example, armor 5 gives the armor label followed by " +5".
                if (equip.armor > 0)
                {
                    desc += LocalizationSettings.StringDatabase.GetLocalizedString( "ItemDescriptionDisplay_Armor") + " +" + equip.armor;
                }
                if (equip.inventorySlotBoost > 0)
                {
                    desc +=  LocalizationSettings.StringDatabase.GetLocalizedString("ItemDescriptionDisplay_Inventory") + " +" + equip.inventorySlotBoost;
                }
                if (equip.swimSpeedBoost > 0)
                {
                    desc +=  LocalizationSettings.StringDatabase.GetLocalizedString("ItemDescriptionDisplay_SwimSpeed") + " +" + equip.swimSpeedBoost;
                }
                if (equip.walkSpeedBoost > 0)
                {
                    desc +=  LocalizationSettings.StringDatabase.GetLocalizedString("ItemDescriptionDisplay_MovementSpeed") + " +" + equip.walkSpeedBoost;

                   
                }
                return desc;
            }

            if (TryGetComponent(out WeaponRaycast weapon))
            {
                // Weapons always get a damage line, even at zero, and the ammo prefab's name
                // follows on a new line.
                desc =  LocalizationSettings.StringDatabase.GetLocalizedString("ItemDescriptionDisplay_Damage") + " +" + weapon.damage;

                if (weapon.ammoPrefab)
                {
                    desc += "\n" + weapon.ammoPrefab.GetComponent<Item>().DisplayName;
                }
               
                return desc;
            }
            if (TryGetComponent(out Food food))
            {
                if (food.foodAmount > 0)
                {
                    desc +=  LocalizationSettings.StringDatabase.GetLocalizedString("ItemDescriptionDisplay_Hunger") +" +" + food.foodAmount;
                }
                if (food.waterAmount > 0)
                {
                    desc +=  LocalizationSettings.StringDatabase.GetLocalizedString("ItemDescriptionDisplay_Thirst") + " +" + food.waterAmount;
                }
                if (food.healthAmount > 0)
                {
                    desc +=  LocalizationSettings.StringDatabase.GetLocalizedString("ItemDescriptionDisplay_Health") + " +" + food.healthAmount;
                }
                if (food.energyAmount > 0)
                {
                    desc +=  LocalizationSettings.StringDatabase.GetLocalizedString("ItemDescriptionDisplay_Energy") + " +" + food.energyAmount;
                }
                if (food.bleedAmount > 0)
                {
                    // Bleeding is the one stat written with " -" before its value.
                    desc +=  LocalizationSettings.StringDatabase.GetLocalizedString("ItemDescriptionDisplay_Bleeding") + " -" + food.bleedAmount;
                }
                return desc;
            }
        }

        desc = DisplayDescription;
        return desc;
    }

    /// <summary>
    /// Price is the unit price for the level multiplied by Amount and divided by craftAmount. For
    /// example, twenty with Amount 3 and craftAmount 2 gives 30.
    /// </summary>
    public float GetPrice()
    {
        // A zero or negative craftAmount is rewritten to 1 on the item itself before dividing,
        // which avoids division by zero.
        if(craftAmount <= 0)
        {
            craftAmount = 1;
        }
        float p = 0;
        // Any priceLevel not listed leaves the unit price at 0, so the whole price is 0.
        switch (priceLevel)
        {
            case PriceLevel.two:
                p = 2;
                break;
            case PriceLevel.five:
                p = 5;
                break;
            case PriceLevel.ten:
                p = 10;
                break;
            case PriceLevel.fifteen:
                p = 15;
                break;
            case PriceLevel.twenty:
                p = 20;
                break;
            case PriceLevel.thirty:
                p = 30;
                break;
            case PriceLevel.fifty:
                p = 50;
                break;
            case PriceLevel.hundred:
                p = 100;
                break;
            case PriceLevel.hundredfifty:
                p = 150;
                break;
            case PriceLevel.twohundred:
                p = 200;
                break;
            case PriceLevel.threehundred:
                p = 300;
                break;
        }
        p *= Amount;
        p /= craftAmount;
        return p;
    }

    public int itemIndex = 0;
}
