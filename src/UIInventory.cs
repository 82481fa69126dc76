/*
 * Runs the inventory screen: it fills the player's backpack, equipment, quick-slot, chest,
 * decompose-table and crafting views, and handles clicks and drags on their slots. Open(),
 * Open(ChestStorage), Open(Storage) and OpenDecomposeTable choose which group is shown, and each
 * ends in Refresh, which rebuilds every section in a fixed order. _currentOperatingChestStorage is
 * the shared mode flag: while it is set, plain Open() returns early, crafting is not rebuilt, and
 * a left click moves items between the backpack and the chest. Close undoes this state, and Awake
 * must run first because it collects the slot lists that the refresh methods index into.
 */
using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using MonoBehaviour = UnityEngine.MonoBehaviour;

/// <summary>
/// Open and Close switch this GameObject on and off, so Update, with its take-all key and
/// decompose-button polling, runs only while the panel is showing.
/// </summary>
public sealed class UIInventory : MonoBehaviour
{
	[SerializeField]
	[Header("Backpack")]
	private Transform backpackSlotsGroupRoot;

	/// <summary>
	/// Filled in Awake from the direct children of backpackSlotsGroupRoot, in hierarchy order; list
	/// index i shows player storage index i, so the third valid child shows index 2.
	/// </summary>
	private readonly List<UIInventoryStorageSlot> _backpackSlots = new List<UIInventoryStorageSlot>();

	[SerializeField]
	[Header("Sort")]
	private GameObject buttonSortChest;

	[SerializeField]
	[Header("Discard")]
	private GameObject discardZone;

	[SerializeField]
	[Header("Chest")]
	private Transform chestItemIconGroup;

	[SerializeField]
	private GameObject chestGroup;

	/// <summary>
	/// Built the same way from chestItemIconGroup; list index i shows index i of whichever chest
	/// storage is open.
	/// </summary>
	private readonly List<UIInventoryStorageSlot> _chestSlots = new List<UIInventoryStorageSlot>();

	[SerializeField]
	[Header("Crafting")]
	private Transform craftingIconPrefab;

	[SerializeField]
	private Transform craftingIconGroup;

	[SerializeField]
	private GameObject craftingBuildingGroup;

	[SerializeField]
	private ButtonGroup CraftingCatogory_ButtonGroup;

	/// <summary>
	/// Awake overwrites the serialized value with weapons. Only ButtonChangeCraftingCategory
	/// changes it afterwards, and RefreshCraftingGroup lists only craftables in this category.
	/// </summary>
	[SerializeField]
	private CraftingCategory currentCraftingCategory;

	[SerializeField]
	[Header("Equipment")]
	private Transform equipmentSlotsGroupRoot;

	/// <summary>
	/// Used only to attach drag handlers; the named slot fields below are the ones that get Init
	/// with the player's equipped items.
	/// </summary>
	private readonly List<UIEquipmentSlot> _equipmentSlots = new List<UIEquipmentSlot>();

	[SerializeField]
	private UIEquipmentSlot helmetSlot;

	[SerializeField]
	private UIEquipmentSlot maskSlot;

	[SerializeField]
	private UIEquipmentSlot armorSlot;

	[SerializeField]
	private UIEquipmentSlot clothesSlot;

	[SerializeField]
	private UIEquipmentSlot pantsSlot;

	[SerializeField]
	private UIEquipmentSlot shoesSlot;

	[SerializeField]
	private UIEquipmentSlot glovesSlot;

	[SerializeField]
	private UIEquipmentSlot miscSlot1;

	[SerializeField]
	private UIEquipmentSlot miscSlot2;

	[SerializeField]
	private UIEquipmentSlot miscSlot3;

	[SerializeField]
	private UIEquipmentSlot miscSlot4;

	[SerializeField]
	private UIEquipmentSlot backpackSlot;
	[SerializeField]
	private UIEquipmentSlot rebreatherSlot;

	[SerializeField]
	private Text txtBodyArmor;

	[SerializeField]
	private Text txtHeadArmor;

	[SerializeField]
	[Header("Character")]
	private PlayerDummy inventoryCharacter;

	[SerializeField]
	private RuntimeAnimatorController renderCharacterAnimatorController;

	[SerializeField]
	private Transform renderCharacterLocator;

	public GameObject characterRendererScene;

	[SerializeField]
	[Header("Squad")]
	private Button ShowSquadPenalBtn;

	[SerializeField]
	private Button SquadBtn;

	[SerializeField]
	private GameObject SquadPenal;

	[SerializeField]
	private Slider SquadCapacitySlider;

	[SerializeField]
	private Text SquadCapacityTxt;

	[SerializeField]
	private InputField SquadNameTxt;

	/// <summary>
	/// Reset to 4 each time the squad panel is shown, then updated by the slider, and passed to
	/// CreateSquad.
	/// </summary>
	[SerializeField]
	private int squadCapacity;

	[SerializeField]
	private string SquadName;

	/// <summary>
	/// Set only by Open(ChestStorage); it decides whether the chest accepts items and whether the
	/// sort button is shown.
	/// </summary>
	private ChestStorage _currentOperatingChest;
	/// <summary>
	/// Non-null means chest mode. Close clears it last, so until then Open() stays blocked.
	/// </summary>
	private Storage _currentOperatingChestStorage;

	[Header("DecomposeTable")]
	public DecomposeTable M_DecomposeTable;

	[SerializeField]
	private Button DecomposeBtn;

	[SerializeField]
	private GameObject DecomposeTableGroup;

	[SerializeField]
	private UIInventoryStorageSlot decomposingSlot;

	/// <summary>
	/// Set by OpenDecomposeTable; while it is non-null, every Refresh binds decomposingSlot to
	/// index 0 of this storage.
	/// </summary>
	private Storage _decomposeTableStorage;

	[Header("CraftItemEventChannel")]
	[SerializeField]
	private CraftItemEventChannel craftItemEventChannel;

	[Header("SeparateCombinedItem")]
	[SerializeField]
	private GameObject separateCombinedItemDropArea;

	[Header("SplitItem")]
	[SerializeField]
	private GameObject ShowSplitPenalBtn;

	[SerializeField]
	private GameObject SplitPenal;

	[SerializeField]
	private RawImage SplitItemIcon1;

	[SerializeField]
	private RawImage SplitItemIcon2;

	[SerializeField]
	private Text SplitItemCount1;

	[SerializeField]
	private Text SplitItemCount2;

	[SerializeField]
	private Slider SplitSlider;

	[SerializeField]
	private Button SplitBtn;

	/// <summary>
	/// Set by ShowSplitPenal and cleared by SplitItem or Close; SplitItem does nothing while it is
	/// null.
	/// </summary>
	private Item _itemToSplit;

	private int _amountToSplit;

	/// <summary>
	/// Slot lists are cleared before they are filled and the button listeners are attached here
	/// once, so reopening the panel never adds these handlers twice.
	/// </summary>
	private void Awake()
	{
		_backpackSlots.Clear();
		// Iterating a Transform visits direct children only. A child without a slot component is
		// logged and skipped, and the list index then no longer matches its sibling index.
		foreach (Transform slot in backpackSlotsGroupRoot)
		{
			if (slot.TryGetComponent(out UIInventoryStorageSlot component))
			{
				_backpackSlots.Add(component);
			}
			else
			{
				BrideBexLogger.LogError(this, "slot is not UIInventoryStorageSlot");
			}
		}
		_chestSlots.Clear();
		foreach (Transform chestSlot in chestItemIconGroup)
		{
			if (chestSlot.TryGetComponent(out UIInventoryStorageSlot storageSlot))
			{
				_chestSlots.Add(storageSlot);
			}
			else
			{
				BrideBexLogger.LogError(this, "slot is not UIInventoryStorageSlot");
			}
		}
		_equipmentSlots.Clear();
		// Without includeInactive, inactive slot objects are left out, and the root is included if
		// it carries a slot itself.
		_equipmentSlots.AddRange(equipmentSlotsGroupRoot.GetComponentsInChildren<UIEquipmentSlot>());
		SplitBtn.onClick.AddListener(SplitItem);
		SplitSlider.onValueChanged.AddListener(OnSplitCountChanged);
		ShowSquadPenalBtn.onClick.AddListener(ShowSquadPenal);
		SquadCapacitySlider.onValueChanged.AddListener(OnSquadCapacityChanged);
		SquadBtn.onClick.AddListener(BuildSquad);
		SquadNameTxt.onEndEdit.AddListener(OnSquadNameChanged);
		currentCraftingCategory = CraftingCategory.weapons;
		// Index 0 is selected to match the weapons category set on the line above.
		CraftingCatogory_ButtonGroup.ClickButtonByIndex(0);
	}

	public void Open()
	{
		discardZone.SetActive(false);
		separateCombinedItemDropArea.SetActive(false);
		ShowSplitPenalBtn.SetActive(false);
		// When a chest is already open, only the three drag helpers are hidden and the panel stays
		// in chest mode instead of switching to crafting.
		if (_currentOperatingChestStorage)
		{
			return;
		}
		if (Global.code.uiCombat.VehicleGroup.activeSelf)
		{
			Global.code.uiCombat.VehicleGroup.SetActive(false);
		}
		SplitPenal.gameObject.SetActive(false);
		SquadPenal.gameObject.SetActive(false);
		// Other UI is closed before this panel and the main view are shown, so the inventory ends
		// up as the only open screen.
		Global.code.CloseAllUI(false);
		Global.code.uiMain.Open(0);
		chestGroup.SetActive(false);
		DecomposeTableGroup.SetActive(false);
		craftingBuildingGroup.SetActive(true);
		HideInfo();
		gameObject.SetActive(true);
		characterRendererScene.SetActive(true);
		Global.code.uiCombat.SimplifyWishlist(true);
		Refresh();
	}

	/// <summary>
	/// The ChestStorage is stored even when it has no Storage; in that case the panel does not
	/// open.
	/// </summary>
	public void Open(ChestStorage chestStorage)
	{
		if (!chestStorage)
		{
			return;
		}
		_currentOperatingChest = chestStorage;
		Storage storage = chestStorage.Storage;
		if (storage)
		{
			_currentOperatingChestStorage = storage;
			Open(storage);
		}
	}

	public void Open(Storage storage)
	{
		if (storage)
		{
			_currentOperatingChestStorage = storage;
			chestGroup.SetActive(true);
			DecomposeTableGroup.SetActive(false);
			craftingBuildingGroup.SetActive(false);
			ShowSquadPenalBtn.gameObject.SetActive(false);
			// The implicit Unity bool conversion shows chest sorting only when the storage came
			// through Open(ChestStorage).
			buttonSortChest.SetActive(_currentOperatingChest);
			gameObject.SetActive(true);
			characterRendererScene.SetActive(true);
			Global.code.uiCombat.SimplifyWishlist(true);
			Refresh();
		}
	}

	/// <summary>
	/// Setting M_DecomposeTable makes RefreshChestStorage skip the chest slots and lets Update
	/// drive DecomposeBtn; _currentOperatingChestStorage is left as it was.
	/// </summary>
	public void OpenDecomposeTable(DecomposeTable decomposeTable, Storage decomposeTableStorage)
	{
		DecomposeTableGroup.SetActive(true);
		chestGroup.SetActive(false);
		craftingBuildingGroup.SetActive(false);
		M_DecomposeTable = decomposeTable;
		_decomposeTableStorage = decomposeTableStorage;
		gameObject.SetActive(true);
		characterRendererScene.SetActive(true);
		Global.code.uiCombat.SimplifyWishlist(true);
		Refresh();
	}

	private void RefreshDecomposeTable()
	{
		if (_decomposeTableStorage)
		{
			// The table uses a single slot, index 0. Dragging out of it refreshes the whole
			// screen.
			decomposingSlot.Init(_decomposeTableStorage, 0);
			decomposingSlot.onEndDragEvent.AddListener(delegate
			{
				Refresh();
			});
		}
	}

	public void ButtonDecompose()
	{
		// The panel closes only when StartWorking returns true. Close then resets the table's
		// storage and drops the reference.
		if (M_DecomposeTable.StartWorking())
		{
			Close();
		}
	}

	/// <summary>
	/// openShipTips is not read here; hideBlueprintsPenal = false keeps the new-blueprint panel
	/// open.
	/// </summary>
	public void Close(bool openShipTips = true, bool hideBlueprintsPenal = true)
	{
		gameObject.SetActive(false);
		SquadPenal.gameObject.SetActive(false);
		_itemToSplit = null;
		SplitPenal.gameObject.SetActive(false);
		// Reset before it is nulled, so a table that did not start working gets its storage back
		// to its reset state.
		if (M_DecomposeTable)
		{
			M_DecomposeTable.ResetStorage();
			M_DecomposeTable = null;
		}
		if (hideBlueprintsPenal && Global.code.uiCombat.NewBlueprintPanel.activeSelf)
		{
			Global.code.uiCombat.HideNewBlueprintHint();
		}
		Global.code.uiMain.Close();
		// Either or both close calls can run: one for a Chest on the storage object, one for the
		// ChestStorage given to Open.
		if (_currentOperatingChestStorage && _currentOperatingChestStorage.TryGetComponent(out Chest component))
		{
			component.CloseChest();
		}
		if (_currentOperatingChest)
		{
			_currentOperatingChest.CloseChest();
			_currentOperatingChest = null;
		}
		characterRendererScene.SetActive(false);
		_currentOperatingChestStorage = null;
		Global.code.uiCombat.HideTooltip();
		Global.code.uiCombat.HideInfo();
		Global.code.uiCombat.SimplifyWishlist(false);
	}

	private void RefreshChestStorage()
	{
		if (!_currentOperatingChestStorage)
		{
			return;
		}
		// While a decompose table is open the chest slots are left untouched, even if a chest
		// storage is still set.
		if (M_DecomposeTable)
		{
			return;
		}
		for (int i = 0; i < _chestSlots.Count; i++)
		{
			UIInventoryStorageSlot uIInventoryStorageSlot = _chestSlots[i];
			uIInventoryStorageSlot.Init(_currentOperatingChestStorage, i);
			// Init clears the slot's listeners first, so each Refresh binds every handler once.
			uIInventoryStorageSlot.onBeginDragEvent.AddListener(UIItemSlotHelper.HolsterPlayerWeaponIfItemIsDragged);
			uIInventoryStorageSlot.onEndDragEvent.AddListener(delegate
			{
				Refresh();
			});
			uIInventoryStorageSlot.onPointerLeftClickEvent.AddListener(LeftClickOnBackpackOrChestSlot);
			uIInventoryStorageSlot.onPointerRightClickEvent.AddListener(RightClickOnChestSlot);
		}
	}

	/// <summary>
	/// From a chest, right click only uses Food items; any other item is ignored.
	/// </summary>
	private void RightClickOnChestSlot(PointerEventData eventData, Item itemInSlot)
	{
		if (itemInSlot && itemInSlot.TryGetComponent(out Food component))
		{
			Global.code.Player.UseItem(itemInSlot);
		}
	}

	/// <summary>
	/// For each slot, beginning a drag shows the discard zone only for a non-null item, and also
	/// sets the split button and the separate-item drop area. Ending a drag hides those helpers and
	/// refreshes the screen.
	/// </summary>
	private void RefreshBackpack()
	{
		for (int i = 0; i < _backpackSlots.Count; i++)
		{
			UIInventoryStorageSlot uIInventoryStorageSlot = _backpackSlots[i];
			uIInventoryStorageSlot.Init(Global.code.Player.playerStorage, i);
			uIInventoryStorageSlot.onBeginDragEvent.AddListener(delegate(PointerEventData _, Item item)
			{
				discardZone.SetActive(item);
			});
			uIInventoryStorageSlot.onEndDragEvent.AddListener(delegate
			{
				discardZone.SetActive(false);
			});
			uIInventoryStorageSlot.onBeginDragEvent.AddListener(RefreshSplitItem);
			uIInventoryStorageSlot.onBeginDragEvent.AddListener(RefreshSeparateCombinedItem);
			uIInventoryStorageSlot.onBeginDragEvent.AddListener(UIItemSlotHelper.HolsterPlayerWeaponIfItemIsDragged);
			uIInventoryStorageSlot.onEndDragEvent.AddListener(delegate
			{
				Refresh();
			});
			uIInventoryStorageSlot.onEndDragEvent.AddListener(delegate
			{
				separateCombinedItemDropArea.SetActive(false);
			});
			uIInventoryStorageSlot.onEndDragEvent.AddListener(delegate
			{
				ShowSplitPenalBtn.SetActive(false);
			});
			uIInventoryStorageSlot.onPointerLeftClickEvent.AddListener(LeftClickOnBackpackOrChestSlot);
			uIInventoryStorageSlot.onPointerRightClickEvent.AddListener(RightClickOnBackpackSlot);
		}
	}

	public void ToggleDiscardItemArea(bool isShow)
	{
		discardZone.SetActive(isShow);
	}

	/// <summary>
	/// Does nothing unless a chest storage is open; the move direction depends on where the item
	/// currently is.
	/// </summary>
	private void LeftClickOnBackpackOrChestSlot(PointerEventData eventData, Item itemInSlot)
	{
		if (itemInSlot && _currentOperatingChestStorage && TryMoveItemToOtherStoragePlayerInteracting(itemInSlot))
		{
			Refresh();
		}
	}

	/// <summary>
	/// The source storage decides the direction. An item in player storage goes to the open chest,
	/// and any other item goes to the player's storage. It returns false for a null item, an item
	/// with no storage, or a ChestStorage that refuses items.
	/// </summary>
	private bool TryMoveItemToOtherStoragePlayerInteracting(Item item)
	{
		if (!item)
		{
			return false;
		}
		if (!item.StorageBelongTo)
		{
			return false;
		}
		Storage storageBelongTo = item.StorageBelongTo;
		if (storageBelongTo.IsPlayerStorage)
		{
			// _currentOperatingChest is set only by Open(ChestStorage); a Storage opened directly
			// (a loot chest) takes what is put in.
			if (_currentOperatingChest && !_currentOperatingChest.IsPutItemAllowed)
			{
				return false;
			}
			storageBelongTo.RemoveItem(item);
			_currentOperatingChestStorage.AddItem(item);
		}
		else
		{
			storageBelongTo.RemoveItem(item);
			Global.code.Player.playerStorage.AddItem(item);
		}
		RM.code.PlayOneShot(RM.code.sndInventorySlotClick);
		return true;
	}

	private void RightClickOnBackpackSlot(PointerEventData eventData, Item itemInSlot)
	{
		if (itemInSlot)
		{
			Global.code.Player.UseItem(itemInSlot);
		}
	}

	private void RefreshSplitItem(PointerEventData eventData, Item itemInSlot)
	{
		// The split button appears only for stacks: Amount 3 shows it, while Amount 1 or a null
		// item hides it.
		ShowSplitPenalBtn.SetActive(itemInSlot && itemInSlot.Amount > 1);
	}

	public void RefreshSeparateCombinedItem(PointerEventData eventData, Item itemInSlot)
	{
		// The area is hidden first, so it is only visible while an item combined with another is
		// being dragged.
		if (separateCombinedItemDropArea.activeSelf)
		{
			separateCombinedItemDropArea.SetActive(false);
		}
		if (itemInSlot && itemInSlot.TryGetComponent(out ICombineWithItem component) && component.IsCombinedWithItem)
		{
			separateCombinedItemDropArea.SetActive(true);
		}
	}

	/// <summary>
	/// Each named slot is bound to the item the player has equipped in that category. The loop then
	/// attaches the same drag helpers the backpack uses, except hiding the split button on drop.
	/// </summary>
	private void RefreshEquipmentSlots()
	{
		helmetSlot.Init(Global.code.Player.helmet);
		clothesSlot.Init(Global.code.Player.clothes);
		armorSlot.Init(Global.code.Player.armor);
		pantsSlot.Init(Global.code.Player.pants);
		maskSlot.Init(Global.code.Player.mask);
		shoesSlot.Init(Global.code.Player.shoes);
		glovesSlot.Init(Global.code.Player.gloves);
		backpackSlot.Init(Global.code.Player.backpack);
		rebreatherSlot.Init(Global.code.Player.rebreather);
		miscSlot1.Init(Global.code.Player.misc1);
		miscSlot2.Init(Global.code.Player.misc2);
		miscSlot3.Init(Global.code.Player.misc3);
		miscSlot4.Init(Global.code.Player.misc4);
		foreach (UIEquipmentSlot equipmentSlot in _equipmentSlots)
		{
			equipmentSlot.onBeginDragEvent.AddListener(delegate(PointerEventData _, Item item)
			{
				discardZone.SetActive(item);
			});
			equipmentSlot.onEndDragEvent.AddListener(delegate
			{
				discardZone.SetActive(false);
			});
			equipmentSlot.onBeginDragEvent.AddListener(RefreshSplitItem);
			equipmentSlot.onBeginDragEvent.AddListener(RefreshSeparateCombinedItem);
			equipmentSlot.onBeginDragEvent.AddListener(UIItemSlotHelper.HolsterPlayerWeaponIfItemIsDragged);
			equipmentSlot.onEndDragEvent.AddListener(delegate
			{
				Refresh();
			});
			equipmentSlot.onEndDragEvent.AddListener(delegate
			{
				separateCombinedItemDropArea.SetActive(false);
			});
		}
	}

	/// <summary>
	/// The order matters for chest mode: chest slots are bound after the backpack, and crafting
	/// returns early when a chest is open. The character preview is refreshed last, after the
	/// equipment.
	/// </summary>
	public void Refresh()
	{
		BrideBexLogger.Log(this, "Refresh Inventory");
		RefreshBackpack();
		RefreshEquipmentSlots();
		Global.code.uiCombat.RefreshQuickSlot();
		RefreshChestStorage();
		RefreshDecomposeTable();
		RefreshCraftingGroup();
		RefreshInventoryCharacter();
	}

	private void RefreshCraftingGroup()
	{
		if (_currentOperatingChestStorage)
		{
			return;
		}
		craftingIconGroup.gameObject.SetActive(true);
		// Old icons are destroyed and then rebuilt from scratch. Unity defers Destroy to the end
		// of the frame, so removing children during this loop is safe.
		foreach (Transform item in craftingIconGroup)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		foreach (Craftable allCraftable in RM.code.AllCraftables)
		{
			// An icon is listed only for a craftable that has no BuildingPiece, needs workstation
			// type 0, is in the current category and reports IsAvailable.
			if (!allCraftable.GetComponent<BuildingPiece>() && allCraftable.neededWorkstationType == 0 && allCraftable.craftingCategory == currentCraftingCategory && allCraftable.IsAvailable())
			{
				Transform obj = UnityEngine.Object.Instantiate(craftingIconPrefab, craftingIconGroup);
				obj.localScale = Vector3.one;
				obj.GetComponent<CraftingIcon>().Initiate(allCraftable.transform);
			}
		}
	}

	public void RefreshBodyDefence(float value)
	{
		// "f0" rounds to a whole number, so 12.6 is shown as "13".
		txtBodyArmor.text = value.ToString("f0");
	}

	public void RefreshHeadDefence(float value)
	{
		txtHeadArmor.text = value.ToString("f0");
	}

	private void RefreshInventoryCharacter()
	{
		if (!Global.code.Player.playerDummy)
		{
			return;
		}
		// The player dummy is cloned once, on first refresh, then moved onto the locator's
		// position and rotation. Later refreshes reuse the clone.
		if (!inventoryCharacter)
		{
			inventoryCharacter = UnityEngine.Object.Instantiate(Global.code.Player.playerDummy, renderCharacterLocator, true);
			inventoryCharacter.transform.SetPositionAndRotation(renderCharacterLocator.position, renderCharacterLocator.rotation);
		}
		// The controller is assigned again on every refresh before the model is rebuilt.
		inventoryCharacter.GetComponent<Animator>().runtimeAnimatorController = renderCharacterAnimatorController;
		inventoryCharacter.RefreshCharacterModel();
	}

	private void Update()
	{
		UpdateDecomposeTable();
		UpdateButtonTakeAll();
	}

	private void UpdateButtonTakeAll()
	{
		// The E key counts only while the chest group is visible, but the gamepad press is not
		// limited that way. ButtonTakeAll then returns at once if no chest storage is open.
		if ((chestGroup.activeSelf && Input.GetKeyDown(KeyCode.E)) || (Gamepad.current != null && Gamepad.current.aButton.wasPressedThisFrame))
		{
			ButtonTakeAll();
		}
	}

	private void UpdateDecomposeTable()
	{
		if (M_DecomposeTable)
		{
			// The implicit bool conversion makes the button usable only while slot 0 of the table
			// holds an item.
			DecomposeBtn.interactable = M_DecomposeTable.storage.GetItemAtIndex(0);
		}
	}

	/// <summary>
	/// Each non-null item is removed by its index and added to the player's storage; the panel then
	/// refreshes and closes.
	/// </summary>
	public void ButtonTakeAll()
	{
		if (!_currentOperatingChestStorage)
		{
			return;
		}
		for (int i = 0; i < _currentOperatingChestStorage.Items.Count; i++)
		{
			Item item = _currentOperatingChestStorage.Items[i];
			if (item)
			{
				_currentOperatingChestStorage.RemoveItemAtIndex(i);
				Global.code.Player.playerStorage.AddItem(item, placeInEmptySlot: false);
			}
		}
		Refresh();
		Close();
	}

	public void ShowInfo(Item item)
	{
		if (!item)
		{
			return;
		}
		Global.code.uiCombat.ShowInfo(item);
		// Lights the equipment slot that matches the item's slot type, and all four misc slots for
		// Misc; other types light nothing. Only HideInfo turns these indicators off.
		switch (item.equipmentSlotType)
		{
		case EquipmentSlotType.Backpack:
			backpackSlot.Indicator.SetActive(true);
			break;
		case EquipmentSlotType.Clothes:
			clothesSlot.Indicator.SetActive(true);
			break;
		case EquipmentSlotType.Armor:
			armorSlot.Indicator.SetActive(true);
			break;
		case EquipmentSlotType.Helmet:
			helmetSlot.Indicator.SetActive(true);
			break;
		case EquipmentSlotType.Mask:
			maskSlot.Indicator.SetActive(true);
			break;
		case EquipmentSlotType.Pants:
			pantsSlot.Indicator.SetActive(true);
			break;
		case EquipmentSlotType.Shoes:
			shoesSlot.Indicator.SetActive(true);
			break;
		case EquipmentSlotType.Gloves:
			glovesSlot.Indicator.SetActive(true);
			break;
		case EquipmentSlotType.Rebreather:
			rebreatherSlot.Indicator.SetActive(true);
			break;
		case EquipmentSlotType.Misc:
			miscSlot1.Indicator.SetActive(true);
			miscSlot2.Indicator.SetActive(true);
			miscSlot3.Indicator.SetActive(true);
			miscSlot4.Indicator.SetActive(true);
			break;
		}
	}

	public void HideInfo()
	{
		Global.code.uiCombat.HideInfo();
		backpackSlot.Indicator.SetActive(false);
		rebreatherSlot.Indicator.SetActive(false);
		clothesSlot.Indicator.SetActive(false);
		armorSlot.Indicator.SetActive(false);
		pantsSlot.Indicator.SetActive(false);
		maskSlot.Indicator.SetActive(false);
		shoesSlot.Indicator.SetActive(false);
		helmetSlot.Indicator.SetActive(false);
		glovesSlot.Indicator.SetActive(false);
		miscSlot1.Indicator.SetActive(false);
		miscSlot2.Indicator.SetActive(false);
		miscSlot3.Indicator.SetActive(false);
		miscSlot4.Indicator.SetActive(false);
	}

	public void ButtonChangeCraftingCategory(string cat)
	{
		// An unknown string leaves the category as it is but still refreshes.
		switch (cat)
		{
		case "materials":
			currentCraftingCategory = CraftingCategory.materials;
			break;
		case "weapons":
			currentCraftingCategory = CraftingCategory.weapons;
			break;
		case "tools":
			currentCraftingCategory = CraftingCategory.tools;
			break;
		case "clothes":
			currentCraftingCategory = CraftingCategory.clothes;
			break;
		case "meds":
			currentCraftingCategory = CraftingCategory.meds;
			break;
		}
		Refresh();
	}

	public void ButtonSort()
	{
		Global.code.Player.playerStorage.SortItems();
		Refresh();
	}

	public void ButtonSortChest()
	{
		if (_currentOperatingChestStorage)
		{
			_currentOperatingChestStorage.SortItems();
			Refresh();
		}
	}

	public void Craft(Transform itemTransform)
	{
		if (!itemTransform.TryGetComponent(out Craftable craftable))
		{
			BrideBexLogger.LogError(this, "Crafted item has no Craftable component!");
			return;
		}
		// A craftable with a running timer cannot be crafted yet.
		if (craftable.timer > 0)
		{
			return;
		}
		// A copy of the craftable's transform becomes the new item. Each requirement is then
		// consumed by ItemID and amount, and a null requirement or one without an Item is logged
		// and skipped.
		Transform craftedTransform = Utility.Instantiate(itemTransform);
		if (!craftedTransform.TryGetComponent(out Item craftedItem))
		{
			BrideBexLogger.LogError(this, "Crafted item has no Item component!");
			return;
		}
		foreach (CraftingItemRequirement itemRequirement in craftable.itemRequirements)
		{
			if (!itemRequirement.item)
			{
				BrideBexLogger.LogError(this, "Crafting item requirement is null!");
				continue;
			}
			if (!itemRequirement.item.TryGetComponent(out Item requiredItem))
			{
				BrideBexLogger.LogError(this, "Crafting item requirement has no Item component!");
				continue;
			}
			Global.code.Player.ConsumeItem(requiredItem.ItemID, itemRequirement.amount);
		}
		// The stack size comes from craftAmount, so a recipe with craftAmount 4 adds a stack of
		// four.
		craftedItem.Amount = craftedItem.craftAmount;
		Global.code.Player.playerStorage.AddItem(craftedItem, placeInEmptySlot: false);
		Global.code.uiCombat.RemoveWishlistByName(craftedTransform.gameObject);
		Global.code.uiInventory.Refresh();
		RM.code.PlayOneShot(RM.code.sndCraftedItem);
		craftItemEventChannel.Raise(craftedItem);
	}

	public void ShowSplitPenal(Item itemToSplit)
	{
		SplitPenal.gameObject.SetActive(true);
		_amountToSplit = 1;
		_itemToSplit = itemToSplit;
		// The slider runs up to the full stack and starts at 1, so a stack of 5 first shows 1 and
		// 4.
		SplitSlider.maxValue = itemToSplit.Amount;
		SplitSlider.value = 1f;
		SplitItemCount1.text = _amountToSplit.ToString();
		SplitItemCount2.text = (_itemToSplit.Amount - _amountToSplit).ToString();
		SplitItemIcon2.texture = (SplitItemIcon1.texture = _itemToSplit.icon);
	}

	public void OnSplitCountChanged(float count)
	{
		// The cast truncates, so a slider value of 2.7 splits off 2.
		_amountToSplit = (int)count;
		SplitItemCount1.text = _amountToSplit.ToString();
		SplitItemCount2.text = (_itemToSplit.Amount - _amountToSplit).ToString();
	}

	public void SplitItem()
	{
		void ResetSplitItem()
		{
			_amountToSplit = 1;
			_itemToSplit = null;
			SplitPenal.gameObject.SetActive(false);
		}
		if (!_itemToSplit)
		{
			return;
		}
		// Only amounts from 1 to Amount - 1 split; 0 or the whole stack just closes the panel.
		if (_amountToSplit <= 0)
		{
			ResetSplitItem();
			return;
		}
		if (_amountToSplit >= _itemToSplit.Amount)
		{
			ResetSplitItem();
			return;
		}
		// For a stack of 5 split by 2, the original keeps 3 and a cloned item with Amount 2 goes
		// into the same storage, or into the player's storage if the item has none.
		_itemToSplit.Amount -= _amountToSplit;
		Item item = Utility.Instantiate(_itemToSplit);
		item.Amount = _amountToSplit;
		if (_itemToSplit.StorageBelongTo)
		{
			_itemToSplit.StorageBelongTo.AddItem(item, placeInEmptySlot: true);
		}
		else
		{
			Global.code.Player.playerStorage.AddItem(item, placeInEmptySlot: true);
		}
		ResetSplitItem();
		Refresh();
	}

	private void ShowSquadPenal()
	{
		SquadPenal.gameObject.SetActive(true);
		// Capacity and slider maximum both reset to 4, and the name is cleared each time the panel
		// opens.
		squadCapacity = 4;
		SquadCapacitySlider.maxValue = 4f;
		SquadCapacitySlider.value = 4f;
		SquadNameTxt.text = string.Empty;
		SquadName = string.Empty;
	}

	private void OnSquadCapacityChanged(float count)
	{
		squadCapacity = (int)count;
		SquadCapacityTxt.text = squadCapacity.ToString();
	}

	private void OnSquadNameChanged(string squadName)
	{
		SquadName = squadName;
	}

	private void BuildSquad()
	{
		// An empty name shows a red hint and leaves the panel open.
		if (SquadName == string.Empty)
		{
			Global.code.uiCombat.AddHint("Please Name Your Squad!", Color.red, -99f);
			return;
		}
		Global.code.uiCombat.ShowSqaudInfo(SquadName, new List<string> { Global.code.Player.CharacterName }, true);
		// The squad is recorded with the local player's id cast to int and the chosen capacity,
		// and then the inventory closes.
		Mainframe.code.M_GlobalData.CreateSquad(SquadName, (int)Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.LocalPlayer, squadCapacity);
		Close();
	}
}
