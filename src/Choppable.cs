/*
 * Runs a networked world object that players chop for items. On spawn, each peer fills a local
 * list of drop prefabs from weighted rolls, and the state authority sets the networked ChopAmount
 * to 20 per drop. Each accepted hit sends an RPC that lowers ChopAmount on the authority, gives
 * the local hitter the next drop in the list, and plays feedback on every peer. When the change
 * callback sees ChopAmount at or below zero, Break spawns logs and swaps visuals. It also grants
 * on-destroy drops to the last chopper if nearby, then destroys the object after 3 seconds.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Scripting;
using System.Collections.Generic;
using System.Linq;
using Ballistics;
using FIMSpace.Jiggling;

public sealed partial class Choppable : NetworkBehaviour, IInteractionIndicator
{
    public List<PossibleItem> PossibleItems = new List<PossibleItem>();

    public List<PossibleItem> PossibleItemsOnDestroy = new List<PossibleItem>();
    public ChoppableType M_ChoppableType;
    public GameObject showAfterChopped;
    public GameObject hideAfterChopped;

    public Transform[] logLocators;
    public GameObject logPrefab;
    public bool explodeAfterCollect;

    public Transform fxCutTree;
    public AudioClip sndBreak;
    public AudioClip[] sndChop;

    public Transform cutDecal;
    public bool acceptBlade;
    public bool acceptPickaxe;
    public int maxChopAmount = 10;

    public bool isChopped;

    /// <summary>
    /// Counts accepted hits by this local peer; it indexes generatedDropItems and is not networked.
    /// </summary>
    [HideInInspector]
    public int nextItemIndex = 0;

    [Networked(OnChanged = nameof(ChopAmountChanged))]
    public int ChopAmount { get; set; }

    /// <summary>
    /// Holds prefab Item references, not instances; Chop instantiates one per hit.
    /// </summary>
    public List<Item> generatedDropItems = new List<Item>();

    [Networked(OnChanged = nameof(CurrentChoppingPlayerChanged))]
    public int CurrentChoppingPlayer { get; set; }

    private FJiggling_Simple _fJigglingSimple;

    private void Awake()
    {
        _fJigglingSimple = GetComponent<FJiggling_Simple>();
        // Starts in the unchopped look; Break reverses both.
        if (hideAfterChopped) hideAfterChopped.SetActive(true);
        if (showAfterChopped) showAfterChopped.SetActive(false);
    }

    private void Start()
    {
        if (WorldScene.code) WorldScene.code.choppables.Add(this);
    }

    public override void Spawned()
    {
        GenerateDropItems();
    }

    private void GenerateDropItems()
    {
        // generatedDropItems is a plain field, so each peer builds it with its own random rolls.
        if (PossibleItems.Count > 0)
        {
            foreach (var possibleItem in PossibleItems.Where(possibleItem =>
                         UnityEngine.Random.value < possibleItem.probability))
            {
                for (var i = 0; i < UnityEngine.Random.Range(possibleItem.minCount, possibleItem.maxCount + 1); i++)
                {
                    generatedDropItems.Add(possibleItem.item.GetComponent<Item>());
                }
            }
            generatedDropItems.Shuffle();
        }

        if (generatedDropItems.Count > 0)
        {
            if (Object.HasStateAuthority)
            {
                // Example: three drops give ChopAmount 60, so at 20 damage per hit the third hit
                // empties it, and each hit yields one drop.
                ChopAmount = generatedDropItems.Count * 20;
            }
        }
        else
        {
            // With no drops, the amount falls back to maxChopAmount.
            ChopAmount = maxChopAmount;
        }
    }

    public void Chop(Vector3 chopPosition, PlayerMeleeWeaponProcessor processor,int chopPlayerID)
    {
        if(ChopAmount<=0)
            return;
        var damage = Global.code.Player.weaponInHand.damage;
        if((acceptBlade && processor.isBlade) ||( acceptPickaxe && processor.isPickaxe))
        {
            // Damage is truncated to int for the RPC, and the camera forward orients the hit
            // effect on every peer.
            RPC_EntityChopEvent(RPGCamera.code.transform.forward, (int)damage, chopPosition, chopPlayerID);

            // Hits past the end of the list still lower ChopAmount but grant nothing.
            if (nextItemIndex < generatedDropItems.Count)
            {
                var drops = Utility.Instantiate(generatedDropItems[nextItemIndex]);
                drops.Amount = 1;
                Global.code.Player.playerStorage.AddItem(drops, true);
            }

            nextItemIndex++;
        }

        // The camera hit plays even when the tool is not accepted.
        StartCoroutine(RPGCamera.code.MeleeHitLeft(3));
    }

    [Rpc(RpcSources.All, RpcTargets.All, InvokeResim = true)]
    private void RPC_EntityChopEvent(Vector3 forward, int damage, Vector3 pos,int chopPlayerID)
    {
        // Only the authority changes networked state; other peers just play the sound, effect and
        // jiggle.
        if (Object.HasStateAuthority)
        {
            ChopAmount -= damage;
            CurrentChoppingPlayer = chopPlayerID;
        }
        PlayAudioAtPos.PlayClipAt(sndChop[Random.Range(0, sndChop.Length)], transform.position);

        PoolingManager.instance.Get(fxCutTree.gameObject, pos).transform.forward = -forward;

        if (_fJigglingSimple)
            _fJigglingSimple.StartJiggle();
    }

    static void CurrentChoppingPlayerChanged(Changed<Choppable> changed)
    {
    }

    /// <summary>
    /// PreserveAttribute keeps Unity code stripping from removing this callback.
    /// </summary>
    [PreserveAttribute]
    public static void ChopAmountChanged(Changed<Choppable> changed)
    {
        // Fusion runs this on each peer when ChopAmount changes, so Break runs everywhere once the
        // amount reaches zero.
        if (changed.Behaviour.ChopAmount <= 0)
            changed.Behaviour.Break();
    }

    private void Break()
    {
        // isChopped is set at the end of Break, so later change callbacks return here.
        if (isChopped)
            return;
        // Only the authority spawns the networked logs, one per locator, so peers do not duplicate
        // them.
        if (Object.HasStateAuthority && logPrefab)
        {
            foreach (var locator in logLocators)
            {
                var go = Runner.Spawn(logPrefab.gameObject, locator.position, locator.rotation).gameObject;
                if (go.TryGetComponent(out Collectable _collectable))
                {
                    _collectable.AddToAllCollectables();
                }
                // The integer Range excludes its upper bound, so torque components fall within -7
                // to 6 and -4 to 3.
                go.GetComponent<Rigidbody>().AddTorque(new Vector3(Random.Range(-7, 7), Random.Range(-4, 4), Random.Range(-7, 7)));
            }
        }

        if (showAfterChopped)
        {
            showAfterChopped.SetActive(true);
        }

        if (hideAfterChopped)
        {
            Destroy(hideAfterChopped);
        }

        if (sndBreak)
        {
            PlayAudioAtPos.PlayClipAt(sndBreak, transform.position);
        }
        // On-destroy drops go only to the local player who made the last recorded hit and stands
        // within 6 units.
        if (Vector3.Distance(transform.position,FPSPlayer.code.transform.position)<6f)
        {
            if (Runner.LocalPlayer.PlayerId == CurrentChoppingPlayer)
            {
                for (int i = 0; i < PossibleItemsOnDestroy.Count;i++)
                {
                    if (PossibleItemsOnDestroy[i].probability > Random.Range(0f, 1f))
                    {
                        Transform drops = PossibleItemsOnDestroy[i].item;
                        var amount = Random.Range(PossibleItemsOnDestroy[i].minCount, PossibleItemsOnDestroy[i].maxCount+1);
                        if (drops)
                        {
                            for (int j=0;j<amount;j++)
                            {
                                drops = Utility.Instantiate(drops, null);
                                Global.code.Player.playerStorage.AddItem(drops,true);
                            }
                        }
                    }
                }
            }
        }
        GetComponent<Collider>().enabled = false;
        {
            if (transform.parent && transform.parent.GetComponent<ItemSpawner>())
            {
                ItemSpawner _itemSpawner = transform.parent.GetComponent<ItemSpawner>();
                // Tells a parent ItemSpawner that one of its objects is gone.
                _itemSpawner.Amount--;
            }

            if (explodeAfterCollect)
            {
                var exploderObject = Exploder.Utils.ExploderSingleton.Instance;
                exploderObject.transform.position = transform.position;
                exploderObject.ExplodeObject(gameObject);
            }

            print("chopped " + transform.name);
            isChopped = true;
            Destroy(gameObject, 3f);
        }
    }

    private void OnDestroy()
    {
        if (WorldScene.code) WorldScene.code.choppables.Remove(this);
    }

    public InteractionIndicator InteractionIndicator
    {
        get
        {
            // Returns the pickaxe indicator whenever pickaxes are accepted, the axe indicator for
            // blade only, and null when neither is; each read creates a new instance.
            if (acceptPickaxe && acceptBlade)
            {
                return Utility.Instantiate<InteractionIndicator>(RM.code.PickAxeInteractionIndicator);
            }
            else if (acceptPickaxe && !acceptBlade)
            {
                return Utility.Instantiate<InteractionIndicator>(RM.code.PickAxeInteractionIndicator);
            }
            else if (acceptBlade && !acceptPickaxe)
            {
                return Utility.Instantiate<InteractionIndicator>(RM.code.AxeInteractionIndicator);
            }
            return null;
        }
    }
}
