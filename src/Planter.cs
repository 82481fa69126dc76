/*
 * Runs a networked planter: a player plants a seed, the crop grows over time, and the harvest is
 * either taken directly or comes from chopping a crop object spawned in its place. The state
 * authority owns the networked seed ID, ready flag and timer. A once-per-second InvokeRepeating
 * advances the timer, and FixedUpdateNetwork marks the crop ready, spawns a Choppable when the
 * crop prefab has one, and empties the planter once that Choppable is chopped. Clients send
 * planting or taking requests by RPC to the state authority, which answers through RPC_Results so
 * only the requesting player consumes the seed or receives the harvest. Change callbacks on
 * SeedPlanted and HasItemToTake update the visible model on every peer, and GetPlanterData and
 * LoadPlanter save and restore the three networked values.
 */
using System.Collections.Generic;
using UnityEngine;
using Fusion;
using Crest;
using UnityEngine.Serialization;
using UnityEngine.Scripting;

using UnityEngine.AI;



public sealed class Planter : NetworkBehaviour, IInteractable, IItemSelectable
{
    /// <summary>
    /// Null when the interaction's indicator is not a PlanterIndicator; Interact and the item
    /// selection methods then do nothing.
    /// </summary>
    private PlanterIndicator _indicator => interaction.InteractionIndicator as PlanterIndicator;
    [SerializeField] private Interaction interaction;

    [SerializeField] private GameObject plantModelRoot;

    /// <summary>
    /// The child of plantModelRoot whose name matches the current seed's crop name; set in
    /// OnSeedPlantedChanged and cleared when SeedPlanted returns to 0.
    /// </summary>
    private Transform _currentPlantModel;

    public List<Seed> plantableItems;

    /// <summary>
    /// Set from SeedPlanted in OnSeedPlantedChanged and not cleared when the planter empties, so it
    /// keeps referring to the last seed planted.
    /// </summary>
    public Seed _currentSeed;

    /// <summary>
    /// The spawned crop object when the seed's crop has a Choppable; the authority sets it on
    /// spawn, and every peer sets it again in RPC_EntitySetCropModelScaleAndJiggling.
    /// </summary>
    public Choppable _choppable;

    /// <summary>
    /// Event codes passed as int through RPC_Results; only FeedbackPlantSeed and FeedbackTakeItem
    /// are handled there.
    /// </summary>
    private enum PlanterEventType
    {
        RequestPlantSeed = 0,
        RequestTakeItem = 1,
        FeedbackPlantSeed = 2,
        FeedbackTakeItem = 3,

        FindChoppableAndSetScaleAndJiggling = 4,

    }

    public bool IsChoppableReadyForCollect
    {
        get
        {
            // True only while the object is valid, the crop is ready, and a spawned Choppable
            // exists that has not yet been chopped; false in every other case.
            return Object.IsValid && HasItemToTake && _choppable != null ? !_choppable.isChopped : false;
        }
    }


    /// <summary>
    /// Item ID of the planted seed, with 0 meaning the planter is empty.
    /// </summary>
    [Networked(OnChanged = nameof(OnSeedPlantedChanged))]
    [UnityEngine.SerializeField]
    public int SeedPlanted { get; set; }

    [Networked(OnChanged = nameof(OnHasItemToTakeChanged))]
    [UnityEngine.SerializeField]
    public bool HasItemToTake { get; set; }

    /// <summary>
    /// Growth counted by CalculateItemProduceTimer and compared against itemProduceDuration.
    /// </summary>
    [UnityEngine.SerializeField] [Networked] public float ItemProduceTimer { get; set; }


    public List<GameObject> ObjectrsToHide = new List<GameObject>();
    /// <summary>
    /// Hides these objects until Spawned shows them again.
    /// </summary>
    private void Awake()
    {
        foreach(GameObject g in ObjectrsToHide)
        {
            g.SetActive(false);
        }
    }
    /// <summary>
    /// These two fields hold the local player's pending request between sending it and receiving
    /// RPC_Results; a non-null _seedTryingToPlant blocks a second planting request.
    /// </summary>
    private int _itemTryingToTake;
    private Seed _seedTryingToPlant;

    [SerializeField] private GameObject seedPlantedIndicator;
    [SerializeField] private int plantHarvestAmount = 2;
    [SerializeField] private AudioClip plantSeedAudioClip;
    /// <summary>
    /// Uses the same units as ItemProduceTimer, which grows by 1 each second, so 600 means ten
    /// minutes of growth.
    /// </summary>
    public float itemProduceDuration = 600;

    private PlanterData m_PlanterData = new PlanterData();

    private void CalculateCurrentPlantModelScale()
    {
        if (!_currentPlantModel)
        {
           
            return;
        }

        if (SeedPlanted == 0 || HasItemToTake)
            return;

        // Grows the model with the timer: a timer of 150 against a duration of 600 gives a quarter
        // of full scale.
        _currentPlantModel.localScale = Vector3.one * ItemProduceTimer / itemProduceDuration;

  

    }

    public override void Spawned()
    {
        if (Object.HasStateAuthority)
        {
            SeedPlanted = 0;
            HasItemToTake = false;
            ItemProduceTimer = 0;
            Debug.Log("Spawn！！！！！！！");
            // Only the authority counts time; the timer first fires after one second and then
            // every second, on Unity time rather than network ticks.
            InvokeRepeating(nameof(CalculateItemProduceTimer), 1.0f, 1.0f);
        }
        foreach(GameObject g in ObjectrsToHide)
        {
            g.SetActive(true);
        }
        seedPlantedIndicator.SetActive(false);

        // Registers in Global.code.AllPlanter only once, even if Spawned runs again; OnDestroy
        // removes the entry.
        if (!Global.code.AllPlanter.Contains(this))
        {
            Global.code.AllPlanter.Add(this);
        }

    }
    private void OnDestroy()
    {
        if (Global.code.AllPlanter.Contains(this))
        {
            Global.code.AllPlanter.Remove(this);
        }
    }


    public override void FixedUpdateNetwork()
    {
        // Scaling runs on every peer before the authority-only checks, since all peers read the
        // same networked timer.
        CalculateCurrentPlantModelScale();

        if (!Object.IsValid) { return; }

        if (!Object.HasStateAuthority) { return; }

        CheckPlantedSeedState();
        CheckInstantiatedChoppableState();
    }

    private void CalculateItemProduceTimer()
    {
        if (SeedPlanted != 0 && !HasItemToTake)
        {
            ItemProduceTimer += 1f;
        }
    }

    private void CheckPlantedSeedState()
    {
        if (SeedPlanted == 0 || HasItemToTake) { return; }

        // When the timer reaches the duration the crop is marked ready; if the crop prefab carries
        // a Choppable, a networked copy is spawned at plantModelRoot, parented to the planter, and
        // every peer is told to scale it.
        if (ItemProduceTimer >= itemProduceDuration)
        {
            HasItemToTake = true;
            if (_currentSeed)
            {
                if (_currentSeed.crop.TryGetComponent(out Choppable c))
                {
                    _choppable = Runner.Spawn(c.GetBehaviour<NetworkObject>().NetworkGuid, plantModelRoot.transform.position,
                        plantModelRoot.transform.rotation).GetComponent<Choppable>();

                    _choppable.transform.SetParent(transform);
                    RPC_EntitySetCropModelScaleAndJiggling(_choppable.Object.Id);
                    _choppable.gameObject.SetActive(true);
                }


            }
        }


    }

    private void CheckInstantiatedChoppableState()
    {
        // Once the spawned Choppable is chopped, the planter is emptied so a new seed can be
        // planted; no items are given out here and RPC_Results is not called.
        if (HasItemToTake && _choppable && _choppable.isChopped && _currentSeed)
        {
            if (_currentSeed.crop.TryGetComponent(out Choppable c))
            {
                _choppable = null;
                Debug.Log("Reset!!!!!!!!!!!!!!!!!!!!!");
                SeedPlanted = 0;
                HasItemToTake = false;
                interaction.RefreshDisplay();
            }
        }
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_EntitySetCropModelScaleAndJiggling(NetworkId networkID)
    {

        // Runs on every peer: it finds the spawned object by its network ID, stores it as
        // _choppable and scales it by the seed's modelScale, then calls SetScale on an
        // FJiggling_Simple if one is present.
        if (Runner.TryFindObject(networkID, out var obj))
        {
            if (!obj.TryGetComponent(out Choppable c)) { return; }
            _choppable = c;
            c.transform.localScale = Vector3.one * _currentSeed.modelScale;
            if (c.TryGetComponent(out FIMSpace.Jiggling.FJiggling_Simple jiggling))
            {
                jiggling.SetScale();
            }
        }
    }

    public void Interact()
    {
        // An empty planter sends a planting request with the seed selected in the indicator; the
        // seed is consumed only after the authority accepts.
        if (SeedPlanted == 0 && !HasItemToTake)
        {
            if (_seedTryingToPlant)
                return;
            if (!_indicator)
                return;
            if (!_indicator.CurrentPlanterSelectedItem)
                return;

            _seedTryingToPlant = _indicator.CurrentPlanterSelectedItem.GetComponent<Seed>();
            RPC_AskForPlanting(Runner.LocalPlayer, _seedTryingToPlant.GetComponent<Item>().ItemID);
            return;
        }

        if (HasItemToTake)
        {
            // Crops with a Choppable are not taken here; CheckInstantiatedChoppableState clears
            // them once chopped.
            if (_currentSeed.crop.TryGetComponent(out Choppable c)) { return; }
            _itemTryingToTake = _currentSeed.crop.GetComponent<Item>().ItemID;
            RPC_AskForTaking(Runner.LocalPlayer);
        }
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_AskForPlanting(PlayerRef playerRef, int tempId)
    {
        // The authority checks again that the planter is empty and that the ID is a plantable
        // seed, because several players may ask at once; on success the timer restarts at 0.
        bool pass = false;
        
        if (SeedPlanted == 0 && IsPlantableSeedId(tempId))
        {
            SeedPlanted = tempId;
            HasItemToTake = false;
            pass = true;
            ItemProduceTimer = 0;
        }

        RPC_Results(playerRef, pass, (int)PlanterEventType.FeedbackPlantSeed);
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_Results(PlayerRef playerRef, bool pass, int EventType)
    {
        // Each result reaches every peer, and all peers except the requesting player ignore it.
        if (playerRef != Runner.LocalPlayer) { return; }

        switch ((PlanterEventType)EventType)
        {
            case PlanterEventType.FeedbackPlantSeed:
                {
                    if (pass)
                        Global.code.Player.ConsumeItem(_seedTryingToPlant.GetComponent<Item>().ItemID);
                    _seedTryingToPlant = null; //播种结束后（失败也算）给变量赋值null
                    break;
                }

            case PlanterEventType.FeedbackTakeItem:

                // 客户端创建实体并放到玩家背包
                if (pass)
                {
                    // Adds plantHarvestAmount copies of the crop item, then rolls each of the
                    // seed's PossibleItems: an entry with probability 0.3 is added when a random
                    // value from 0 to 1 falls below 0.3, and it then gives minCount to maxCount
                    // copies inclusive, so min 1 and max 3 gives 1, 2 or 3.
                    Item temp = RM.code.ItemDictionary[_itemTryingToTake];
                    if (temp == null) { _itemTryingToTake = 0; return; }

                    for (int i = 0; i < plantHarvestAmount; i++)
                    {
                        temp = Instantiate(temp);
                        Global.code.Player.playerStorage.AddItem(temp, true);
                    }

                    if (_currentSeed)
                    {
                        PossibleItems = _currentSeed.PossibleItems;
                        for (int i = 0; i < PossibleItems.Count; i++)
                        {
                            if (PossibleItems[i].item && PossibleItems[i].probability > Random.Range(0f, 1f))
                            {
                                int count = Random.Range(PossibleItems[i].minCount, PossibleItems[i].maxCount + 1);
                                for (int j = 0; j < count; j++)
                                {
                                    Transform t = Instantiate(PossibleItems[i].item, null);

                                    Global.code.Player.playerStorage.AddItem(t);
                                }
                            }
                        }
                    }



                    _itemTryingToTake = 0;
                }
                else
                {
                    _itemTryingToTake = 0;
                }

                break;
        }
    }

    /// <summary>
    /// Reference reused to hold the current seed's PossibleItems during a harvest.
    /// </summary>
    private List<PossibleItem> PossibleItems = new List<PossibleItem>();

    /// <summary>
    /// An ID is plantable only if it is found and not null, has a Seed component, and that Seed has
    /// a crop.
    /// </summary>
    private static bool IsPlantableSeedId(int itemId)
    {
        if (!RM.code.ItemDictionary.TryGetValue(itemId, out Item item) || item == null)
            return false;

        Seed seed = item.GetComponent<Seed>();
        return seed != null && seed.crop != null;
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_AskForTaking(PlayerRef playerRef)
    {
        bool pass = false;
        // Only the first request after the crop is ready passes, because passing empties the
        // planter and later requests get pass = false.
        if (HasItemToTake)
        {
            pass = true;
            HasItemToTake = false;
            SeedPlanted = 0;
        }

        RPC_Results(playerRef, pass, (int)PlanterEventType.FeedbackTakeItem);
    }

    /// <summary>
    /// The planter tracks no interacting player: the getter always returns null and the setter
    /// ignores its value.
    /// </summary>
    public System.Nullable<PlayerRef> CurrentInteractingPlayerConnectionID
    {
        get
        {
            return null;
        }

        set
        {

        }
    }

    [Preserve]
    static void OnHasItemToTakeChanged(Changed<Planter> changed)
    {
        if (!changed.Behaviour.Object)
            return;

        // On becoming ready, the growing model is hidden when the crop has a Choppable, because
        // the spawned Choppable stands in its place.
        if (changed.Behaviour.HasItemToTake)
        {
            if (changed.Behaviour._currentSeed.crop.TryGetComponent(out Choppable c))
            {
                changed.Behaviour._currentPlantModel.gameObject.SetActive(false);
            }
        }
        changed.Behaviour.interaction.RefreshDisplay();
    }
    [Preserve]
    static void OnSeedPlantedChanged(Changed<Planter> changed)
    {

        // A value of 0 hides the model root and indicator; any other value plays the planting
        // sound, looks up the seed, and shows only the child of plantModelRoot named after its
        // crop.
        if (changed.Behaviour.SeedPlanted == 0)
        {
            changed.Behaviour.plantModelRoot.SetActive(false);
            changed.Behaviour.seedPlantedIndicator.SetActive(false);
            changed.Behaviour._currentPlantModel = null;
        }
        else
        {
            if (changed.Behaviour.plantSeedAudioClip)
            {
                PlayAudioAtPos.PlayClipAt(changed.Behaviour.plantSeedAudioClip, changed.Behaviour.transform.position, 1, 1, 1, 50, 2);
            }
            changed.Behaviour.plantModelRoot.SetActive(true);
            changed.Behaviour.seedPlantedIndicator.SetActive(true);


            Seed seed = null;
            if (RM.code.ItemDictionary.TryGetValue(changed.Behaviour.SeedPlanted, out Item item))
            {
                seed = item.GetComponent<Seed>();
            }
            else
            {
                BrideBexLogger.LogError(changed.Behaviour, string.Format("种子ID {0}不存在", changed.Behaviour.SeedPlanted));
            }

            if (seed == null)
                return;


            if (seed.TryGetComponent<Seed>(out Seed s))
            {
                changed.Behaviour._currentSeed = s;

                string n = s.crop.name;

                foreach (Transform t in changed.Behaviour.plantModelRoot.transform)
                {
                    t.gameObject.SetActive(n == t.name);
                    if (t.name == n)
                    {
                        changed.Behaviour._currentPlantModel = t;
                    }
                }
            }
        }
        changed.Behaviour.interaction.RefreshDisplay();
    }

    public void SelectPrevItem()
    {
        if (!_indicator)
            return;

        // No bounds are checked here; the index is changed as given.
        _indicator.PlanterSelectedItemIndex -= 1;
    }

    public void SelectNextItem()
    {
        if (!_indicator)
            return;

        _indicator.PlanterSelectedItemIndex += 1;
    }

    public PlanterData GetPlanterData(int _BuildingID)
    {
        // The same PlanterData instance is refilled and returned on each call, so a caller that
        // keeps it will see the values of later calls.
        m_PlanterData.SetPlanterData(_BuildingID, this);
        return m_PlanterData;
    }

    public void LoadPlanter(PlanterData planterData)
    {
        Debug.Log("planterData  " + planterData.HasItemToTake + "  " + planterData.SeedPlanted + "  " + planterData.ItemProduceTimer);
        // Setting the networked properties fires the change callbacks, which rebuild the model and
        // indicator from the loaded values.
        HasItemToTake = planterData.HasItemToTake;
        SeedPlanted = planterData.SeedPlanted;
        ItemProduceTimer = planterData.ItemProduceTimer;
    }
}
