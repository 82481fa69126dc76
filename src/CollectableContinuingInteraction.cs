/*
 * Runs a hold-to-collect world object that hands out a pre-rolled, shuffled list of items one by
 * one as interaction time builds up, then asks for its own removal once the full InteractionTime
 * is reached. Start rolls the drops and shows the before-collect model. Interact is called
 * repeatedly with the current session's timer, gives an item whenever banked plus session time
 * reaches nextItemDropTime, and moves the schedule on. OnEndInteraction banks the session time.
 * CanBeInteracted blocks progress while another networked player holds the object. Reset rerolls
 * so the object can be collected again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ES3Types;
using ES3Internal;
using Fusion;
using UnityEngine;
using UnityEngine.Localization;
using Random = UnityEngine.Random;
using Exploder;
using Exploder.Utils;

[DisallowMultipleComponent]
public sealed class CollectableContinuingInteraction : MonoBehaviour
{
	[ES3NonSerializable]
	[Header("General")]
	[Tooltip("可以被金属探测器探测到")]
	public bool canBeDetectedByMetalDetector;
	
	[ES3NonSerializable]
	[SerializeField]
	private AudioClip[] sndCollect;

	[ES3NonSerializable]
	[SerializeField]
	private AudioClip sndCollectDone;

	[ES3NonSerializable]
	[Header("Item Drop")]
	[SerializeField]
	public List<PossibleItem> possibleItems = new List<PossibleItem>();

	[ES3NonSerializable]
	[Header("Model Manipulation")]
	[SerializeField]
	private GameObject modelToHideAfterCollect;

	public bool dontExplode;

	[ES3NonSerializable]
	[SerializeField]
	private GameObject modelBeforeCollect;

	[ES3NonSerializable]
	[SerializeField]
	private GameObject modelAfterCollect;

	/// <summary>
	/// Index of the next drop in generatedDropItems and of the next evenly spaced time slot;
	/// Interact advances it once per due slot and Reset zeroes it.
	/// </summary>
	public int nextItemIndex;

	/// <summary>
	/// Holds the Item components of the prefabs themselves; Interact instantiates a fresh copy of
	/// each entry when it is handed out.
	/// </summary>
	public List<Item> generatedDropItems = new List<Item>();

	[HideInInspector]
	public float nextItemDropTime;

	private Interaction _interaction;

	[HideInInspector]
	public float alreadyInteractedDuration;

	[ES3NonSerializable]
	public LocalizedString InteractionProgressText;

	[ES3NonSerializable]
	public int treasureMapPossibility;

	[ES3NonSerializable]
	public int clothesAmount;

	[ES3NonSerializable]
	public int tradingItemsAmount;
	
	public int furnitureBlueprintsChance;

	/// <summary>
	/// Valid only after Awake has cached the Interaction component.
	/// </summary>
	private float InteractionDuration => _interaction.InteractionTime;

	[ES3NonSerializable]
	public float RemainingInteractionTime => InteractionDuration - alreadyInteractedDuration;

	[ES3NonSerializable]
	public bool ShowInteractionProgress => true;

	public bool HasDropItemsSynced { get; set; }

	private bool _localInteracting;

	void Awake()
	{
		_interaction = GetComponent<Interaction>();
		// Starting false makes the first Interact call run OnStartInteraction.
		OnStartInteractionTriggered = false;
	}

	void OnEnable()
	{
		if (WorldScene.code)
		{
			// AddIfNotContains keeps the world registry free of duplicates across disable and
			// enable; OnDestroy removes the entry again.
			WorldScene.code.worldCollectableContinuingInteractions.AddIfNotContains(this);
		}
	}
	void Start()
	{
		// GenerateDropItems reads InteractionDuration, so it relies on Awake having cached the
		// Interaction first.
		GenerateDropItems();
		
		InitModel();
	}

	private void InitModel()
	{
		if (modelBeforeCollect)
		{
			modelBeforeCollect.SetActive(true);
		}

		if (modelAfterCollect)
		{
			modelAfterCollect.SetActive(false);
		}
	}

	private void GenerateDropItems()
	{
		// An empty table leaves generatedDropItems empty and nextItemDropTime unchanged.
		if (possibleItems.Count == 0)
		{
			Debug.Log(name + ", possibleItems is empty");
			return;
		}
		foreach (var possibleItem in possibleItems.Where(
			         possibleItem => Random.value < possibleItem.probability))
		{
			for (var i = 0;
			     i < Random.Range(possibleItem.minCount, possibleItem.maxCount + 1);
			     i++)
			{
				generatedDropItems.Add(possibleItem.item.GetComponent<Item>());
			}
		}
		
		// Shuffling means the order of possibleItems does not set the order of drops.
		generatedDropItems.Shuffle();
		
		// Drops are spaced evenly over the interaction time: 10 s with 4 items gives drops at 2.5,
		// 5, 7.5 and 10 s. If every roll fails the count is zero, and the first check falls at full duration.
		nextItemDropTime = InteractionDuration / Mathf.Max(1, generatedDropItems.Count) * (nextItemIndex + 1);
	}

	void OnDestroy()
	{
		if (WorldScene.code)
		{
			WorldScene.code.worldCollectableContinuingInteractions.Remove(this);
		}
	}

	/// <summary>
	/// True when nobody is recorded or the recorded player is the local one; when a different
	/// player is recorded, the result is whether this client has a local session open.
	/// </summary>
	public bool CanBeInteracted
	{
		get
		{
			var currentInteractingPlayerConnectionID = CurrentInteractingPlayerConnectionID;
			if (currentInteractingPlayerConnectionID != null && currentInteractingPlayerConnectionID !=
			    Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.LocalPlayer)
			{
				return _localInteracting;
			}

			return true;
		}
	}

	public void OnStartInteraction()
	{
		// A local session lets this client pass CanBeInteracted even while another player is
		// recorded.
		_localInteracting = true;
		OnStartInteractionTriggered = true;
	}

	public bool OnStartInteractionTriggered { get; set; }

	public PlayerRef? CurrentInteractingPlayerConnectionID { get; set; }

	public void OnEndInteraction(float interactingTimer)
	{
		// A blocked session discards all banked progress instead of adding to it.
		if (!CanBeInteracted) {
			alreadyInteractedDuration = 0.0f;
			return;
		}
		
		_localInteracting = false;
      	
		alreadyInteractedDuration += interactingTimer;
		
		if (!HasDropItemsSynced) {
			// Set the first time a session ends and never cleared in this class, not even by
			// Reset.
			HasDropItemsSynced = true;
		}

		// Clearing the flag makes the next Interact call open a new session through
		// OnStartInteraction.
		OnStartInteractionTriggered = false;
	}

	public void Interact(float interactingTimer)
	{
		if (! _interaction) {
			return;
		}

		if (!OnStartInteractionTriggered) {
			OnStartInteraction();
		}
		
		if (!CanBeInteracted) {
			alreadyInteractedDuration = 0.0f;
			return;
		}
		
		// Progress is banked time plus this session's timer; nothing happens until it reaches the
		// next slot.
		if (!(alreadyInteractedDuration + interactingTimer >= nextItemDropTime)) {
			return;
		}

		// With 4 items over 10 s, progress 2.5 gives item 0; with no items the only slot is the
		// full duration, so no item is given and only completion runs.
		if (nextItemIndex < generatedDropItems.Count) {
			var dropItemTransform = generatedDropItems[nextItemIndex].transform;
			var dropItem = Utility.Instantiate(dropItemTransform, null);
			// Each drop is one unit, whatever Amount the prefab carries.
			dropItem.GetComponent<Item>().Amount = 1;
			Global.code.Player.playerStorage.AddItem(dropItem, true);
			if (sndCollect.Length > 0) {
				RM.code.PlayOneShot(sndCollect[Random.Range(0, sndCollect.Length)], Random.Range(0.9f, 1.1f));
			}
		}

		// The last slot equals InteractionDuration, so the final drop and completion fall in the
		// same call.
		if (alreadyInteractedDuration + interactingTimer >= InteractionDuration) {
			//收获得到服装
			if (clothesAmount > 0)
			{
				for (var i = 0; i < clothesAmount; i++)
				{
					// Each of the clothesAmount rolls succeeds on 15 of the 100 values, so 4 rolls
					// give 0.6 clothes on average.
					if (Random.Range(0, 100) < 15)
					{
						var clothes = RM.code.allClothes.items[Random.Range(0, RM.code.allClothes.items.Count)];
						clothes    = Utility.Instantiate(clothes, null);
						clothes.GetComponent<Item>().Amount = 1;
						Global.code.Player.playerStorage.AddItem(clothes, true);
					}
				}
			}
			
			// Removal is requested from Mainframe with this transform instead of being done here.
			Mainframe.code.CreateGlobalEventDestroyWorldObject(transform);
		}

		// Runs after every due check; after the second of 4 drops over 10 s the index is 2 and the
		// next slot is 10 / 4 * 3 = 7.5.
		nextItemIndex++;
		nextItemDropTime = InteractionDuration / generatedDropItems.Count * (nextItemIndex + 1);
	}

	public void Reset()
	{
		// The save reference id of this transform is taken out of DestroyObjects, so the object is
		// no longer listed as destroyed.
		var hashID = ES3ReferenceMgrBase.Current.Get(transform);
		if (Mainframe.code.M_GlobalData.DestroyObjects.Contains(hashID))
		{
			Mainframe.code.M_GlobalData.DestroyObjects.Remove(hashID);
		}

		// All progress is zeroed before rerolling, so GenerateDropItems sets the first slot from
		// index 0.
		generatedDropItems.Clear();
		nextItemIndex = 0;
		alreadyInteractedDuration = 0.0f;
		nextItemDropTime = 0.0f;
		GenerateDropItems();

		// Passing true includes inactive children and the root, so every object in the hierarchy
		// is switched back on.
		foreach (var transform_ in transform.GetComponentsInChildren<Transform>(true))
		{
			transform_.gameObject.SetActive(true);
		}

		gameObject.SetActive(true);
	}

	/// <summary>
	/// needToExplode hands the object to the shared ExploderSingleton unless dontExplode is set, in
	/// which case the object is left as it is; false only deactivates it. The done sound plays in
	/// every case when a clip is assigned.
	/// </summary>
	public void Explode(bool needToExplode) {
		if (needToExplode) {

			if (! dontExplode) {
				ExploderObject exploderObject = ExploderSingleton.Instance;
				// The shared exploder is moved onto this object before it runs.
				exploderObject.transform.position = transform.position;
				exploderObject.ExplodeObject(gameObject);
			}
		} else {
			gameObject.SetActive(false);
		}

		if (sndCollectDone) {
			PlayAudioAtPos.PlayClipAt(sndCollectDone, transform.position, 1.0f,
				Random.Range(0.9f, 1.1f), 3.0f, 15.0f, 2.0f);
		}
	}
}
