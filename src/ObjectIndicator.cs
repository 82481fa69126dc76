/*
 * Builds the interaction prompt for the object a player is targeting. Initiate stores the target
 * transform and its Interaction, walks a fixed chain of component checks, and takes only the first
 * match: it registers which prompt labels react to which keys and calls that target's refresh
 * method. Two key tables are shared state: labels whose Animation ClickBtn plays on a press, and
 * labels that HoldBtn restyles while a key is down. Refresh replays Initiate on the stored target,
 * so Initiate must run first. Furnace and planter targets list the items the player owns, and
 * their index properties wrap the selection and scroll the list to keep it in view.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public sealed partial class ObjectIndicator : MonoBehaviour
{
    /// <summary>
    /// Key to the Animation components that ClickBtn plays. SubscribeTextAnimationToClickEvent
    /// fills it and skips duplicates. Initiate adds to it without clearing it, so entries from
    /// earlier targets on the same indicator stay registered.
    /// </summary>
    private Dictionary<KeyCode, List<Animation>> AnimationDic = new Dictionary<KeyCode, List<Animation>>();
    /// <summary>
    /// Key to the labels that HoldBtn restyles, filled by RegisterHoldKeys with the same
    /// no-duplicate rule and likewise not cleared by Initiate.
    /// </summary>
    private Dictionary<KeyCode, List<Text>> HoldKeysDic = new Dictionary<KeyCode, List<Text>>();

    /// <summary>
    /// Look applied by HoldBtn while a key is held. On release the label goes to white and unit
    /// scale, not back to its own earlier colour or scale.
    /// </summary>
    [Header("持续按住的按钮表现")] public Color HoldColor;
    public Vector3 HoldScale;

    [Header("通用（其它）互动组")] public GameObject interactionGroup;
    [SerializeField] private Text interactionKeyText;
    [SerializeField] private GameObject interactionKeyGroup;
    public Text interactionText;

    [Header("只显示名字组")] public GameObject onlyNameGroup;
    public Text onlyNameTxt;

    [Header("火堆组")] public GameObject campfireGroup;
    public GameObject addFireGroup;
    public GameObject openCraftingGroup;
    public Text txtCampfireFuel;
    public Text txtopenCrafting;

    [Header("烹饪组")] public GameObject PotGroup;
    public Text AddRawFoodTxt;
    public GameObject AddFoodGroupGroup;
    public GameObject PrepareGroup;
    public GameObject StartCookingGroup;
    public Text StartCookTxt;
    public Text FuelAmountTxt;
    public Transform FoodsRoot;
    public Transform FoodBtnPrefab;
    private Campfire _campfire;
    private Gridiron _gridiron;
    public ButtonGroup P_ButtonGroup;
    /// <summary>
    /// Selected pot button, kept between calls to ChangePotSelectOne and wrapped within
    /// P_ButtonGroup.Buttons there.
    /// </summary>
    private int _foodBtnIndex;
    private int _tempIndex;
    public GameObject TakeFoodGroup;

    /// <summary>
    /// Its width is compared with the button group's width to decide whether the pot list needs
    /// scrolling.
    /// </summary>
    [SerializeField] private RectTransform potScrollView;

    [Header("净水器组")] public GameObject WaterDistrillerGroup;

    public GameObject AddSeaWaterGroup;
    public Text WaterInfoTxt;
    public Text FuelInfoTxt;

    [Header("床组")] public GameObject BedGroup;

    public GameObject CoolingGroup;
    public Image TimeImage;
    public GameObject SleepGroup;
    public Text BedText;

    [Header("引擎组")] public GameObject EngineGroup;

    public GameObject EngineStateGroup;
    public Text EngineStateTxt;
    public Text EngineFuelTxt;


    /// <summary>
    /// Target stored by Initiate and read through GetComponent by Refresh and the refresh methods.
    /// Calling Refresh before any Initiate passes a null root, and the first GetComponent call on
    /// it throws.
    /// </summary>
    private Transform _root;
    private Interaction _interaction;
    [SerializeField] [Header("Trap Group")] private GameObject resetTrapGroup;
    [SerializeField] private GameObject resetTrapRequiredItemGroup;
    [SerializeField] private RequiredItemIconTMP pfRequiredItemIconTMP;
    private Transform tempTransform;

    [SerializeField] [Header("Horizontal Scroll Item")]
    private InteractionIndicatorHorizontalScrollViewContentItem pfInteractionIndicatorHorizontalScrollViewContentItem;

    public Image interactionProgress;

    [Header("材料储存组")] public GameObject MaterialStorageGroup;

    public GameObject AddMaterialGroup;
    public Text AddMaterialTxt;
    public GameObject TakeMaterialGroup;
    public Text TakeMaterialTxt;

    [Header("带有QE操作的组")] public GameObject TwoOptionGroup;

    public GameObject RotationGroup;

    public GameObject FInfoGroup;
    public Text txtFContent;


    [Header("带有WASD操作的组")] public GameObject FourOptionGroup;
    public GameObject WorkGroup;
    public Text txtOarContent;

    [Header("浮标组")] public GameObject BuoyGroup;
    public Text BuoyTxt;


    [Header("电灯")] [SerializeField] private GameObject electricLampGroup;
    [SerializeField] private Text textElectricLampInteraction;


    [SerializeField] [Header("发电机")] private GameObject electricGeneratorGroup;
    [SerializeField] private Text textElectricGeneratorInteraction;
    [SerializeField] private Text textElectricGeneratorAddFuel;
    [SerializeField] private Text textElectricGeneratorFuelAmount;
    public Image GeneratorProgress;


    [SerializeField] [Header("熔炉")] private GameObject furnaceGroup;
    [SerializeField] private GameObject furnaceOreSelectionGroup;
    [SerializeField] private GameObject furnacePutOre;
    [SerializeField] private Text textFurnacePutOre;
    [SerializeField] private GameObject furnaceTakeItem;
    [SerializeField] private Text textFurnaceTakeItem;
    [SerializeField] private Text textFurnaceAddWood;
    [SerializeField] private Text furnaceWoodAmount;
    [SerializeField] private RectTransform furnaceScrollViewContentRoot;
    [SerializeField] private RectTransform furnaceScrollView;
    /// <summary>
    /// Candidate ores set in the inspector; only those the player holds at least one of appear in
    /// the furnace list.
    /// </summary>
    [SerializeField] private List<Item> oreItems;

    /// <summary>
    /// Rebuilt on each furnace list refresh. Listing the same Item twice in oreItems makes Add
    /// throw ArgumentException.
    /// </summary>
    private readonly Dictionary<Item, int> _oreItemAmountDict = new Dictionary<Item, int>();
    /// <summary>
    /// Survives list rebuilds; RefreshFurnaceSelectedItem puts it back to 0 when the list has
    /// shrunk below it.
    /// </summary>
    private int _furnaceSelectedItemIndex;
    /// <summary>
    /// Shown furnace entries in the order they were created; the selected index points into this
    /// list.
    /// </summary>
    private readonly List<InteractionIndicatorHorizontalScrollViewContentItem> _furnaceContentItems = new List<InteractionIndicatorHorizontalScrollViewContentItem>();

    [SerializeField] [Header("菜园")] private GameObject planterGroup;
    [SerializeField] private GameObject planterSelectionGroup;
    [SerializeField] private GameObject planterTipPlantSeed;
    [SerializeField] private Text textPlanterPlantSeed;
    [SerializeField] private GameObject planterTipTakeItem;
    [SerializeField] private GameObject planterTipTakeItemKeyGroup;
    [SerializeField] private Text textPlanterTakeItem;

    [SerializeField] private RectTransform planterScrollView;

    [SerializeField] private RectTransform planterContent;
    /// <summary>
    /// Item components taken from the planter by RefreshPlanter. While it is null,
    /// RefreshPlanterScrollViewContent returns early.
    /// </summary>
    private List<Item> _plantableItems;

    private readonly Dictionary<Item, int> _plantItemAmountDict = new Dictionary<Item, int>();
    private int _planterSelectedItemIndex;
    private readonly List<InteractionIndicatorHorizontalScrollViewContentItem> _planterContentItems = new List<InteractionIndicatorHorizontalScrollViewContentItem>();

    [SerializeField] [Header("捕鱼笼")] private GameObject fishTrapGroup;
    [SerializeField] private Text textFishTrap;

    [SerializeField] [Header("生物燃油制造机")] private GameObject bioFuelLabGroup;
    [SerializeField] private Text textBioFuelLabAddWood;
    [SerializeField] private Text textBioFuelLabAddIngredient;
    [SerializeField] private Text bioFuelLabWoodAmount;
    [SerializeField] private Text bioFuelLabIngredientAmount;

    /// <summary>
    /// Replays setup on the stored target. The key registrations are not doubled, because both
    /// register methods skip entries that are already present.
    /// </summary>
    public void Refresh()
    {
        Initiate(_root, _interaction);
    }

    public void Initiate(Transform root, Interaction interaction)
    {
        _root = root;
        _interaction = interaction;
        // Check order decides the prompt when a root carries several matching components. For
        // example, a root with both an Item and a Bed gets the item prompt, because Item is tested
        // before Bed.
        if (_root.GetComponent<Gridiron>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.C, FuelAmountTxt);
            SubscribeTextAnimationToClickEvent(KeyCode.F, AddRawFoodTxt);
            RefreshGridiron();
        }
        else if (_root.GetComponent<Item>())
        {
            RefreshItem(_root.GetComponent<Item>());
        }
        else if (_root.GetComponent<WaterDistriller>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.C, txtCampfireFuel);
            SubscribeTextAnimationToClickEvent(KeyCode.F, interactionText);
            RefreshWaterDistriller();
        }
        else if (_root.GetComponent<WaterBucket>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.C, txtCampfireFuel);
            SubscribeTextAnimationToClickEvent(KeyCode.F, interactionText);
            RefreshWaterBucket();
        }
        else if (_root.GetComponent<WaterExtractor>())
        {
            // F is registered as a hold key here, so HoldBtn restyles this label while F is down
            // instead of ClickBtn animating it.
            RegisterHoldKeys(KeyCode.F, interactionText);
            RefreshWaterExtractor();
        }
        else if (_root.GetComponent<Bed>())
        {
            RefreshBed();
        }
        else if (_root.GetComponent<Door>())
        {
            RefreshDoor();
        }
        else if (_root.GetComponent<Tank>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, interactionText);
            RefreshTank();
        }
        else if (_root.GetComponent<Engine>())
        {
            // Both engine keys use the hold style, so both labels change look only while their key
            // is held.
            RegisterHoldKeys(KeyCode.F, EngineStateTxt);
            RegisterHoldKeys(KeyCode.C, EngineFuelTxt);
            RefreshEngine();
        }
        else if (_root.GetComponent<MainConsolePoint>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, interactionText);
            FreshMainConsole();
        }
        else if (_root.GetComponent<Boat>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, interactionText);
            ReFreshBoat();
        }
        else if (_root.GetComponent<BoatSeat>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, interactionText);
            ReFreshBoatSeat();
        }
        else if (_root.GetComponent<HelicopterController>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, interactionText);
            ReFreshHelicopter();
        }
        else if (_root.GetComponent<SteeringWheel>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, txtFContent);
            FreshSteeringWheel();
        }
        else if (_root.GetComponent<Oar>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, txtOarContent);
            FreshOar();
        }
        else if (_root.GetComponent<MaterialStorage>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, AddMaterialTxt);
            SubscribeTextAnimationToClickEvent(KeyCode.C, TakeMaterialTxt);
            RefreshMaterialStorage();
        }
        else if (_root.GetComponent<Buoy>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, BuoyTxt);
            RefreshBuoy();
        }
        else if (_root.GetComponent<SimpleCampfire>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.C, txtCampfireFuel);
            RefreshSimpleCampfire();
        }
        else if (_root.GetComponent<Siren>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, interactionText);
            RefreshSiren();
        }
        else if (_root.GetComponent<Sawmill>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.C, txtCampfireFuel);
            SubscribeTextAnimationToClickEvent(KeyCode.F, txtopenCrafting);
            RefreshSawmill();
        }
        else if (_root.GetComponent<DecomposeTable>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, interactionText);
            RefreshDecomposeTable();
        }
        else if (_root.GetComponent<BioFuelLab>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.C, textBioFuelLabAddWood);
            SubscribeTextAnimationToClickEvent(KeyCode.F, textBioFuelLabAddIngredient);
            RefreshBioFuelLab();
        }
        else if (_root.GetComponent<OilBarrel>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, interactionText);
            RefreshOilBarrel();
        }
        else if (_root.GetComponent<ElectricLamp>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, textElectricLampInteraction);
            RefreshElectricLamp();
        }
        else if (_root.GetComponent<ElectricGenerator>())
        {
            // Mixed styles: holding F restyles the interaction label, while pressing C plays the
            // add-fuel label's animation.
            RegisterHoldKeys(KeyCode.F, textElectricGeneratorInteraction);
            SubscribeTextAnimationToClickEvent(KeyCode.C, textElectricGeneratorAddFuel);
            RefreshElectricGenerator();
        }
        else if (_root.GetComponent<Furnace>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.C, textFurnaceAddWood);
            RefreshFurnace();
        }
        else if (_root.GetComponent<Planter>())
        {
            RefreshPlanter();
        }
        else if (_root.GetComponent<FishTrap>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, textFishTrap);
            RefreshFishTrap();
        }
        else if (_root.GetComponent<DialogueSystem.DialogueInteractable>())
        {
            SubscribeTextAnimationToClickEvent(KeyCode.F, interactionText);
            RefreshDialogueInteractable();
        }
        else if (_root.GetComponent<Choppable>())
        {
            // No key is registered for this target; the prompt only shows its name.
            RefreshOnlyNameGroup();
        }
        else if (_root.TryGetComponent(out ITrap trap))
        {
            RefreshTrapGroup(trap);
        }
        else
        {
            // Fallback for targets matching none of the checks above: F animates the generic
            // interaction label.
            SubscribeTextAnimationToClickEvent(KeyCode.F, interactionText);
            RefreshInteraction();
        }
    }

    /// <summary>
    /// Draws the reset-trap prompt with one icon per required item, each showing the required
    /// amount and the amount the player holds. For example, a requirement of 2 ropes while holding
    /// 1 calls Init(rope, 2, 1).
    /// </summary>
    private void RefreshTrapGroup(ITrap trap)
    {
        // An untriggered trap leaves resetTrapGroup in whatever state it already had.
        if (!trap.IsTriggered) return;

        resetTrapGroup.SetActive(true);
        // Old icons are removed before the count check. With an empty requirement list, the group
        // shows with no icons and the required-item group keeps its previous active state.
        resetTrapRequiredItemGroup.transform.DestroyAllChildren();
        if (trap.ResetTrapRequiredItems.Count <= 0) return;
        resetTrapRequiredItemGroup.SetActive(true);
        foreach (var itemEntry in trap.ResetTrapRequiredItems)
        {
            var icon = Instantiate(pfRequiredItemIconTMP, resetTrapRequiredItemGroup.transform);
            var requiredAmount = itemEntry.Amount;
            var ownedAmount = Global.code.Player.GetItemAmountByID(itemEntry.Item.ItemID);
            icon.Init(itemEntry.Item, requiredAmount, ownedAmount);
        }
    }

    private void RefreshDialogueInteractable()
    {
        interactionGroup.SetActive(true);
        // Fixed label; the Interaction's display name is not used for dialogue targets.
        interactionText.text = "Talk";
    }

    private void RefreshOnlyNameGroup()
    {
        onlyNameGroup.SetActive(true);
        // Name comes from the Interaction passed to Initiate, not from a component on the root.
        onlyNameTxt.text = _interaction.DisplayName;
    }

    /// <summary>
    /// Plays every animation registered for the key. A key with no registration is ignored.
    /// </summary>
    public void ClickBtn(KeyCode keyCode)
    {
        if (!AnimationDic.ContainsKey(keyCode)) return;
        for (int i = 0; i < AnimationDic[keyCode].Count; i++)
        {
            AnimationDic[keyCode][i].Play();
        }
    }

    /// <summary>
    /// A null label is logged and skipped. The key's list is created on first use, and a label
    /// already listed is not added again.
    /// </summary>
    private void RegisterHoldKeys(KeyCode keyCode, Text textGameObject)
    {
        if (!textGameObject)
        {
            Debug.LogError("textGameObject is null");
            return;
        }

        if (!HoldKeysDic.ContainsKey(keyCode))
        {
            HoldKeysDic.Add(keyCode, new List<Text>());
        }

        if (!HoldKeysDic[keyCode].Contains(textGameObject))
        {
            HoldKeysDic[keyCode].Add(textGameObject);
        }
    }

    /// <summary>
    /// With isOn, applies HoldColor and HoldScale to every label registered for the key. Otherwise
    /// it resets them to white and Vector3.one. Unregistered keys are ignored.
    /// </summary>
    public void HoldBtn(KeyCode keyCode, bool isOn)
    {
        if (!HoldKeysDic.ContainsKey(keyCode)) return;
        if (isOn)
        {
            for (int i = 0; i < HoldKeysDic[keyCode].Count; i++)
            {
                HoldKeysDic[keyCode][i].color = HoldColor;
                HoldKeysDic[keyCode][i].transform.localScale = HoldScale;
            }
        }
        else
        {
            for (int i = 0; i < HoldKeysDic[keyCode].Count; i++)
            {
                HoldKeysDic[keyCode][i].color = Color.white;
                HoldKeysDic[keyCode][i].transform.localScale = Vector3.one;
            }
        }
    }

    private void RefreshInteraction()
    {
    }

    private void RefreshItem(Item item)
    {
        interactionGroup.SetActive(true);
        // Uses the item's own display name rather than the Interaction's.
        interactionText.text = item.GetDisplayName();
    }


    public void RefreshGridiron(int index = -1)
    {
    }


    /// <summary>
    /// Steps the pot selection and wraps around. With 3 buttons, next from index 2 gives 3 and then
    /// 0, and previous from index 0 gives 2. Returns null when FoodsRoot has no children. The empty
    /// check reads FoodsRoot while indexing uses P_ButtonGroup.Buttons, so the two must stay in
    /// step.
    /// </summary>
    public FoodBtn ChangePotSelectOne(bool next)
    {
        if (FoodsRoot.childCount == 0)
        {
            return null;
        }

        if (next)
        {
            _foodBtnIndex++;
            if (_foodBtnIndex > P_ButtonGroup.Buttons.Count - 1)
            {
                _foodBtnIndex = 0;
            }
        }
        else
        {
            _foodBtnIndex--;
            if (_foodBtnIndex < 0)
            {
                _foodBtnIndex = P_ButtonGroup.Buttons.Count - 1;
            }
        }

        var viewport = P_ButtonGroup.GetComponent<RectTransform>();
        // The content is only scrolled when it is wider than the visible scroll area; otherwise it
        // goes back to the start, where every button is in view.
        if (viewport.rect.width > potScrollView.sizeDelta.x)
        {
            Vector3 temp = viewport.localPosition;
            // Shifts left in proportion to the index, so the first button sits at 0 and the last
            // at minus the full width. For example, width 600 with 4 buttons at index 2 gives 600
            // * (-2/3) = -400. The -1f keeps the division in floating point.
            var x = viewport.sizeDelta.x * (-1f * _foodBtnIndex / (P_ButtonGroup.Buttons.Count - 1));
            viewport.localPosition = new Vector3(x, temp.y, temp.z);
        }
        else
        {
            viewport.localPosition = new Vector3(0, viewport.localPosition.y, viewport.localPosition.z);
        }

        // Selects the button through the group before its FoodBtn is returned to the caller.
        P_ButtonGroup.ClickButtonByIndex(_foodBtnIndex);

        return P_ButtonGroup.Buttons[_foodBtnIndex].GetComponent<FoodBtn>();
    }

    public void RefreshWaterDistriller()
    {
        var temp = _root.GetComponent<WaterDistriller>();
        WaterDistrillerGroup.SetActive(true);
        // Advanced distillers hide the add-sea-water prompt.
        AddSeaWaterGroup.gameObject.SetActive(!temp.IsAdvanced);
    }

    public void RefreshWaterBucket()
    {
        var temp = _root.GetComponent<WaterBucket>();
        WaterDistrillerGroup.SetActive(true);
    }

    public void RefreshWaterExtractor()
    {
        interactionGroup.SetActive(true);
        interactionText.text = "Take Sea Water";
    }

    public void RefreshBed()
    {
        var temp = _root.GetComponent<Bed>();
        BedGroup.SetActive(true);
    }

    public void RefreshDoor()
    {
        interactionGroup.SetActive(true);
        // Shows the generic prompt and hides the campfire group for doors.
        campfireGroup.SetActive(false);
        var temp = _root.GetComponent<Door>();
    }

    public void RefreshTank()
    {
        interactionGroup.SetActive(true);
        var temp = _root.GetComponent<Tank>();
    }

    public void RefreshEngine()
    {
    }

    public void FreshMainConsole()
    {
        var temp = _root.GetComponent<MainConsolePoint>();
    }

    public void ReFreshBoat()
    {
        var temp = _root.GetComponent<Boat>();
    }

    public void ReFreshHelicopter()
    {
        var temp = _root.GetComponent<HelicopterController>();
    }

    public void ReFreshBoatSeat()
    {
        var temp = _root.GetComponent<BoatSeat>();
    }

    public void FreshSteeringWheel()
    {
        var temp = _root.GetComponent<SteeringWheel>();
    }

    public void FreshOar()
    {
        var temp = _root.GetComponent<Oar>();
    }


    public void RefreshSimpleCampfire()
    {
        var temp = _root.GetComponent<SimpleCampfire>();
    }

    public void RefreshMaterialStorage()
    {
        var temp = _root.GetComponent<MaterialStorage>();
    }

    public void RefreshBuoy()
    {
        // Buoy prompts only turn on their group; the label is animated through the F registration
        // made in Initiate.
        BuoyGroup.SetActive(true);
    }

    public void RefreshSawmill()
    {
        var temp = _root.GetComponent<Sawmill>();
    }

    public void RefreshDecomposeTable()
    {
        var temp = _root.GetComponent<DecomposeTable>();
    }

    /// <summary>
    /// 订阅按钮与动画
    /// </summary>
    private void SubscribeTextAnimationToClickEvent(KeyCode keycode, Text textGameObject)
    {
        // A null label is logged and skipped. The key's list is created on first use, and an
        // Animation already listed is not added again.
        if (!textGameObject)
        {
            Debug.LogError("textGameObject is null");
            return;
        }

        if (!AnimationDic.ContainsKey(keycode))
        {
            AnimationDic.Add(keycode, new List<Animation>());
        }

        // The label needs an Animation component, because ClickBtn calls Play on whatever
        // GetComponent returned here.
        var tempAnim = textGameObject.GetComponent<Animation>();
        if (!AnimationDic[keycode].Contains(tempAnim))
        {
            AnimationDic[keycode].Add(tempAnim);
        }
    }

//Electric
    public void RefreshElectricLamp()
    {
        electricLampGroup.SetActive(true);
        ElectricLamp component = _root.GetComponent<ElectricLamp>();
    }

    public void RefreshElectricGenerator()
    {
        ElectricGenerator component = _root.GetComponent<ElectricGenerator>();
    }

    //Furnace
    public int FurnaceSelectedItemIndex
    {
        get => _furnaceSelectedItemIndex;
        // Wraps one step in either direction, then redraws the selection. With 3 entries, setting
        // -1 gives 2 and setting 3 gives 0. Any negative value jumps to the last entry rather than
        // wrapping by its size. With no entries, the index becomes 0.
        set
        {
            if (value < 0)
            {
                if (_furnaceContentItems.Count > 0)
                {
                    _furnaceSelectedItemIndex = _furnaceContentItems.Count - 1;
                }
                else _furnaceSelectedItemIndex = 0;
            }
            else if (value > (_furnaceContentItems.Count - 1))
            {
                _furnaceSelectedItemIndex = 0;
            }
            else _furnaceSelectedItemIndex = value;

            RefreshFurnaceSelectedItem();
        }
    }

    private void RefreshFurnace()
    {
        Furnace component = _root.GetComponent<Furnace>();
        // Shows the furnace prompt and rebuilds the ore list from the player's current holdings.
        furnaceGroup.SetActive(true);
        RefreshFurnaceScrollViewContent();
    }

    public void RefreshFurnaceWoodAmount()
    {
        Furnace component = _root.GetComponent<Furnace>();
    }

    private void RefreshFurnaceScrollViewContent()
    {
        // Counts the player's holdings of each candidate ore before anything is drawn.
        _oreItemAmountDict.Clear();
        foreach (var item in oreItems)
        {
            _oreItemAmountDict.Add(item, Global.code.Player.GetItemAmountByID(item.ItemID));
        }

        // The on-screen children and the entry list are cleared together, so indexes into the list
        // match what is shown.
        furnaceScrollViewContentRoot.DestroyAllChildren();
        _furnaceContentItems.Clear();
        foreach (var kvp in _oreItemAmountDict)
        {
            // Ores the player has none of get no entry, so the list can be empty even when
            // oreItems is not.
            if (kvp.Value > 0)
            {
                var generatedContent = Instantiate(pfInteractionIndicatorHorizontalScrollViewContentItem,
                    furnaceScrollViewContentRoot);
                generatedContent.Init(kvp.Key, kvp.Key.icon, kvp.Value, false);
                _furnaceContentItems.Add(generatedContent);
            }
        }

        // Applies the kept index to the new list, which may reset it to 0 when the list has
        // shrunk.
        RefreshFurnaceSelectedItem();
    }

    private void RefreshFurnaceSelectedItem()
    {
        // With an empty list, nothing is marked and the scroll position is left unchanged.
        if (_furnaceContentItems.Count <= 0)
        {
            return;
        }

        // All entries are cleared first, so only the selected entry ends up marked.
        foreach (var item in _furnaceContentItems)
        {
            item.SetSelected(false);
        }

        if (_furnaceSelectedItemIndex >= _furnaceContentItems.Count)
        {
            _furnaceSelectedItemIndex = 0;
        }

        _furnaceContentItems[_furnaceSelectedItemIndex].SetSelected(true);


        float contentWidth = furnaceScrollViewContentRoot.rect.width;
        float viewportWidth = furnaceScrollView.sizeDelta.x;

        // Content narrower than the visible area is pinned to x = 0, where every entry is in view.
        if (contentWidth < viewportWidth)
        {
            furnaceScrollViewContentRoot.localPosition = new Vector3(0, furnaceScrollViewContentRoot.localPosition.y, furnaceScrollViewContentRoot.localPosition.z);
            return;
        }

        Vector3 temp = furnaceScrollViewContentRoot.localPosition;
        // The first entry sits at 0 and the last at minus the content width. For example, width
        // 800 with 5 entries at index 4 gives 800 * (-4/4) = -800, and index 2 gives -400.
        float x = furnaceScrollViewContentRoot.sizeDelta.x *
                  (-1f * _furnaceSelectedItemIndex / (_furnaceContentItems.Count - 1f));
        furnaceScrollViewContentRoot.localPosition = new Vector3(x, temp.y, temp.z);
    }

    public Item CurrentFurnaceSelectedItem
    {
        get
        {
            // Returns null when the list is empty or the index lies past its end, so callers must
            // handle having no ore selected.
            if (_furnaceContentItems.Count > _furnaceSelectedItemIndex)
            {
                return _furnaceContentItems[_furnaceSelectedItemIndex].Item;
            }

            return null;
        }
    }

    public Item CurrentPlanterSelectedItem
    {
        get
        {
            // Same rule as the furnace: null when the index is at or beyond the list length.
            if (_planterContentItems.Count <= _planterSelectedItemIndex)
            {
                return null;
            }

            return _planterContentItems[_planterSelectedItemIndex]?.Item;
        }
    }

    public int PlanterSelectedItemIndex
    {
        get => _planterSelectedItemIndex;
        // Same wrapping rules as FurnaceSelectedItemIndex. With 4 entries, setting 4 gives 0 and
        // setting -1 gives 3. The selection is redrawn afterwards.
        set
        {
            if (value < 0)
            {
                if (_planterContentItems.Count > 0)
                {
                    _planterSelectedItemIndex = _planterContentItems.Count - 1;
                }
                else _planterSelectedItemIndex = 0;
            }
            else if (value > (_planterContentItems.Count - 1))
            {
                _planterSelectedItemIndex = 0;
            }
            else _planterSelectedItemIndex = value;

            RefreshPlanterSelectedItem();
        }
    }

    private void RefreshPlanter()
    {
        var planter = _root.GetComponent<Planter>();

        // Each plantable entry must carry an Item component, because its ItemID is read when the
        // list is built.
        List<Item> items = new List<Item>();
        foreach (var seedItem in planter.plantableItems)
        {
            items.Add(seedItem.GetComponent<Item>());
        }

        _plantableItems = items;
        planterGroup.SetActive(true);
        RefreshPlanterScrollViewContent();
    }

    private void RefreshPlanterSelectedItem()
    {
        if (_planterContentItems.Count <= 0)
        {
            return;
        }

        foreach (var item in _planterContentItems)
        {
            item.SetSelected(false);
        }

        if (_planterSelectedItemIndex >= _planterContentItems.Count)
        {
            _planterSelectedItemIndex = 0;
        }

        _planterContentItems[_planterSelectedItemIndex].SetSelected(true);

        // Same scrolling rule as the furnace list: pinned to 0 when it fits, otherwise offset by
        // index / (count - 1) of the content width.
        float contentWidth = planterContent.rect.width;
        float viewportWidth = planterScrollView.sizeDelta.x;

        if (contentWidth < viewportWidth)
        {
            planterContent.localPosition = new Vector3(0, planterContent.localPosition.y, planterContent.localPosition.z);
            return;
        }

        Vector3 temp = planterContent.localPosition;
        float x = planterContent.sizeDelta.x *
                  (-1f * _planterSelectedItemIndex / (_planterContentItems.Count - 1f));
        planterContent.localPosition = new Vector3(x, temp.y, temp.z);
    }


    private void RefreshPlanterScrollViewContent()
    {
        _plantItemAmountDict.Clear();

        // Before RefreshPlanter has run, this clears the amounts and leaves the shown entries
        // untouched.
        if (_plantableItems == null)
        {
            return;
        }

        foreach (var item in _plantableItems)
        {
            _plantItemAmountDict.Add(item, Global.code.Player.GetItemAmountByID(item.ItemID));
        }

        planterContent.DestroyAllChildren();
        _planterContentItems.Clear();
        foreach (var kvp in _plantItemAmountDict)
        {
            // Seeds the player has none of are left out, so planterSelectedItemIndex only ranges
            // over seeds actually held.
            if (kvp.Value > 0)
            {
                var generatedContent = Instantiate(pfInteractionIndicatorHorizontalScrollViewContentItem,
                    planterContent);
                generatedContent.Init(kvp.Key, kvp.Key.icon, kvp.Value, false);
                _planterContentItems.Add(generatedContent);
            }
        }

        RefreshPlanterSelectedItem();
    }

    private void RefreshFishTrap()
    {
        FishTrap component = _root.GetComponent<FishTrap>();
        // Fish trap prompts only turn on their group; F animates textFishTrap through the
        // registration made in Initiate.
        fishTrapGroup.SetActive(true);
    }

    private void RefreshBioFuelLab()
    {
        BioFuelLab component = _root.GetComponent<BioFuelLab>();
        // C and F animate the wood and ingredient labels through the registrations made in
        // Initiate.
        bioFuelLabGroup.SetActive(true);
    }

    public void RefreshBioFuelLabIngredientAmount()
    {
        BioFuelLab component = _root.GetComponent<BioFuelLab>();
    }

    public void RefreshBioFuelLabWoodAmount()
    {
        BioFuelLab component = _root.GetComponent<BioFuelLab>();
    }

    public void RefreshOilBarrel()
    {
        // Oil barrels reuse the generic interaction group, with F bound to interactionText.
        interactionGroup.SetActive(true);
        OilBarrel component = _root.GetComponent<OilBarrel>();
    }


    public void RefreshSiren()
    {
        // Sirens also reuse the generic interaction group, with F bound to interactionText.
        interactionGroup.SetActive(true);
        Siren component = _root.GetComponent<Siren>();
    }
}
