/*
 * Runs a networked decompose station. A player puts a craftable item in the first storage slot,
 * and StartWorking turns it into whole crafting batches, sends them to the state authority and
 * destroys the item. On the authority, CS ticks once a second while the first wire connection's
 * generator is on, and it sets IsFinished after DecomposeTime ticks. Taking the result clears the
 * shared state on the authority, and a broadcast then lets only the requesting player receive half
 * of each recipe ingredient per batch. Change callbacks refresh the prompt, sound and wire state,
 * and the Get and Load methods copy the state for saving.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Scripting;

public class DecomposeTable : NetworkBehaviour
{
	public float NeedTime;

	[SerializeField]
	private Interaction interaction;

	[SerializeField]
	private LocalizedString NoDecomposeItemHint;

	[SerializeField]
	private LocalizedString CanNotBeDecomposedHint;

	[SerializeField]
	private int DecomposeTime;

	[HideInInspector]
	public Storage storage;

	[Space(25f)]
	public AudioSource audioSource;

	/// <summary>
	/// -99 means no one holds the table, and Interact shows the occupied hint for any other value.
	/// </summary>
	[Networked(OnChanged = "OnOpeningChanged")]
	private int Controller { get; set; }

	/// <summary>
	/// -1 means empty; any other value is the ItemID being decomposed.
	/// </summary>
	[Networked(OnChanged = "OnOpeningChanged")]
	public int DecomposeItem { get; set; }

	[Networked(OnChanged = "OnOpeningChanged")]
	public int Piles { get; set; }

	[Networked(OnChanged = "OnIsWorkingChanged")]
	private bool IsWorking { get; set; }

	[Networked(OnChanged = "IsFinishedChanged")]
	public bool IsFinished { get; set; }

	public WireComponent M_WireComponent;

	/// <summary>
	/// Counts CS ticks, one per second, toward DecomposeTime.
	/// </summary>
	public int DecomposeTimer;

	private DecomposeTableData m_DecomposeTableData = new DecomposeTableData();

	public void Awake()
	{
		storage = GetComponent<Storage>();
		M_WireComponent = GetComponent<WireComponent>();
	}

	public override void Spawned()
	{
		if (base.Object.HasStateAuthority)
		{
			Controller = -99;
			DecomposeItem = -1;
			// Only the authority runs the timer, once per second after a one-second delay.
			InvokeRepeating("CS", 1f, 1f);
		}
	}

	private void CS()
	{
		if (!base.Object)
		{
			return;
		}
		if (IsWorking)
		{
			if (!CheckPowerSource())
			{
				IsWorking = false;
			}
			DecomposeTimer++;
			if (DecomposeTimer >= DecomposeTime)
			{
				DecomposeTimer = 0;
				IsWorking = false;
				IsFinished = true;
			}
		}
		else if (DecomposeItem != -1 && !IsFinished && CheckPowerSource())
		{
			IsWorking = true;
		}
	}

	public void Interact()
	{
		// With the table free, an empty table opens the storage UI and a finished one hands out
		// the result, while a busy, unfinished one does nothing.
		if (Controller != -99)
		{
			Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.SomeoneOccupyingHint.GetLocalizedString(), Color.yellow);
		}
		else if (DecomposeItem == -1)
		{
			Global.code.uiInventory.OpenDecomposeTable(this, storage);
		}
		else if (IsFinished)
		{
			TakeItem();
		}
	}

	public bool StartWorking()
	{
		RM.code.PlayOneShot(RM.code.sndCraftedItem);
		if (storage.Items[0] == null)
		{
			Global.code.uiCombat.AddHint(NoDecomposeItemHint.GetLocalizedString(), Color.red);
			return false;
		}
		if (storage.Items[0] != null && !storage.Items[0].GetComponent<Craftable>())
		{
			Global.code.uiCombat.AddHint(storage.Items[0].DisplayName + CanNotBeDecomposedHint.GetLocalizedString(), Color.red);
			ResetStorage();
			return false;
		}
		// Integer division drops leftovers: 7 items with a craftAmount of 3 give 2 batches, while
		// 2 items give 0 and are returned.
		int piles = storage.Items[0].Amount / storage.Items[0].craftAmount;
		if (piles < 1)
		{
			Global.code.uiCombat.AddHint(storage.Items[0].DisplayName + CanNotBeDecomposedHint.GetLocalizedString(), Color.red);
			ResetStorage();
			return false;
		}
		// Sends -99 so the table reads as free again.
		RPC_Setinteraction(-99);
		RPC_StartDecomposing(storage.Items[0].ItemID, piles);
		// The item lives only in local storage, and the authority keeps just its ID and batch
		// count.
		UnityEngine.Object.DestroyImmediate(storage.Items[0].gameObject);
		return true;
	}

	[Rpc(RpcSources.All, RpcTargets.StateAuthority)]
	public void RPC_Setinteraction(int id)
	{
		Controller = id;
	}

	[Rpc(RpcSources.All, RpcTargets.StateAuthority)]
	public void RPC_StartDecomposing(int id, int piles)
	{
		DecomposeItem = id;
		Piles = piles;
		if (CheckPowerSource())
		{
			IsWorking = true;
		}
		DecomposeTimer = 0;
	}

	public void TakeItem()
	{
		RPC_TakeItem(base.Runner.LocalPlayer);
	}

	[Rpc(RpcSources.All, RpcTargets.StateAuthority)]
	public void RPC_TakeItem(PlayerRef playerRef, bool eat = false)
	{
		bool pass = false;
		int itemId = 0;
		int piles = 0;
		// Clearing the state here means a second request for the same result gets pass false, so
		// only one player is paid out.
		if (IsFinished && DecomposeItem != -1)
		{
			IsFinished = false;
			pass = true;
			itemId = DecomposeItem;
			piles = Piles;
			Piles = 0;
			DecomposeItem = -1;
		}
		RPC_OnConfirmTakeItem(playerRef, pass, itemId, piles);
	}

	[Rpc(RpcSources.StateAuthority, RpcTargets.All)]
	public void RPC_OnConfirmTakeItem(PlayerRef playerRef, bool pass, int itemId, int piles)
	{
		// Sent to all peers, but only the requesting player's client adds the items.
		if (pass && playerRef == base.Runner.LocalPlayer && RM.code.ItemDictionary.TryGetValue(itemId, out var itemPrefab))
		{
			Craftable craftable = itemPrefab.GetComponent<Craftable>();
			for (int i = 0; i < craftable.itemRequirements.Length; i++)
			{
				// Half of each requirement per batch, at least 1: an ingredient amount of 5 over 3
				// batches returns 2 × 3 = 6, and an amount of 1 returns 1 × 3 = 3.
				int amountPerPile = craftable.itemRequirements[i].amount / 2;
				if (amountPerPile == 0)
				{
					amountPerPile = 1;
				}
				Transform returnedItem = Utility.Instantiate(craftable.itemRequirements[i].item);
				returnedItem.GetComponent<Item>().Amount = amountPerPile * piles;
				Global.code.Player.playerStorage.AddItem(returnedItem);
			}
			RM.code.PlayOneShot(RM.code.sndLootCorpse, Random.Range(0.9f, 1.1f));
		}
	}

	[Preserve]
	private static void OnOpeningChanged(Changed<DecomposeTable> changed)
	{
		changed.Behaviour.interaction.RefreshDisplay();
	}

	[Preserve]
	private static void OnIsWorkingChanged(Changed<DecomposeTable> changed)
	{
		if (changed.Behaviour.M_WireComponent)
		{
			changed.Behaviour.M_WireComponent.IsWorking = changed.Behaviour.IsWorking;
		}
		if (changed.Behaviour.IsWorking)
		{
			changed.Behaviour.audioSource.Play();
		}
		else
		{
			changed.Behaviour.audioSource.Stop();
		}
		changed.Behaviour.interaction.RefreshDisplay();
	}

	[Preserve]
	private static void IsFinishedChanged(Changed<DecomposeTable> changed)
	{
		changed.Behaviour.interaction.RefreshDisplay();
	}

	public void ResetStorage()
	{
		// Moves the item back to the player's inventory without destroying it, which empties slot
		// 0.
		if (storage.Items[0])
		{
			Global.code.Player.playerStorage.AddItem(storage.Items[0], showHint: false);
			storage.RemoveItemAtIndex(0, destroyItem: false);
		}
	}

	private bool CheckPowerSource()
	{
		// Only the first wire connection counts, and its generator must exist and be on.
		if (M_WireComponent.connections.Count > 0 && M_WireComponent.connections[0].M_ElectricGenerator && M_WireComponent.connections[0].M_ElectricGenerator.isOn)
		{
			return true;
		}
		return false;
	}

	public DecomposeTableData GetDecomposeTableData(int id)
	{
		// The same object is refilled on every call, so a caller must use or copy it before the
		// next call.
		m_DecomposeTableData.SetDecomposeTableData(id, this);
		return m_DecomposeTableData;
	}

	public void LoadDecomposeTable(DecomposeTableData decomposeTableData)
	{
		// IsWorking is not restored; CS sets it again on the next tick if an item is loaded,
		// unfinished and powered.
		IsFinished = decomposeTableData.IsFinished;
		DecomposeTimer = decomposeTableData.Timer;
		DecomposeItem = decomposeTableData.ItemID;
		Piles = decomposeTableData.Piles;
	}
}
