/*
 * Networked object that players collect from in timed steps, each step granting items, Scavenging
 * experience and a sound. Interact takes an elapsed interaction time; once it reaches the next
 * threshold, the client asks the state authority to take one collection and lock the object to
 * that player. The authority then sends the reward to that player alone. Changes to either
 * networked property refresh the visible models, and at zero the object stops accepting pickups.
 * -99 in InteractionPeopleID means nobody holds the object.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Fusion;
using Fusion.Addons.Physics;
using UnityEngine;
using UnityEngine.Scripting;
using Random = UnityEngine.Random;

public class ContinuingInteraction : NetworkBehaviour
{
    [Networked(OnChanged = nameof(OnCollectCountChange))]
    int InteractionPeopleID { get; set; }

    [Networked(OnChanged = nameof(OnCollectCountChange))]
    int CollectCount { get; set; }

    public float TotalInteractionTime;

    public int MaxCollectCount;

    [HeaderAttribute("Item Drop")]
    [SerializeField]
    List<PossibleItem> possibleItems = new List<PossibleItem>();

    public List<GameObject> Models=new List<GameObject>();

    [SerializeField]
    AudioClip sndCollect;
    public Transform DisabledModel;

    float InteractingItmeOnce;
    float NextTime;

    public float ShowTime;
    public bool CanPickUp;

    public override void Spawned()
    {
        CanPickUp = true;
        // Guards the division below against a zero count.
        if (MaxCollectCount == 0) MaxCollectCount = 1;
        if (Object.HasStateAuthority) 
        {
            CollectCount = MaxCollectCount;
            InteractionPeopleID = -99;
        }
        

        // Each step lasts total time over count, so 6 seconds and 3 collections give steps at 2, 4
        // and 6.
        NextTime = InteractingItmeOnce = TotalInteractionTime / MaxCollectCount;
 
        for(int i = 0;i < Models.Count;i++)
        {
            // Model i stays active while more than i collections remain, so with 2 left models 0
            // and 1 show.
            Models[i].SetActive(CollectCount > i);
        }
        if (CollectCount == 0 && TryGetComponent<Interaction>(out var inter))
        {
            Destroy(inter);
        }
    }

    private void DisableNetworkPositionRotation()
    {
    }
    

    public void Interact(float time)
    {
        ShowTime = time;
        // Leaves the call while a different player holds the object.
        if (InteractionPeopleID != -99 && InteractionPeopleID != Runner.LocalPlayer.PlayerId) return;
        if(!CanPickUp) return;
        if (time < NextTime) return;
        RPC_ChangeCollectCount(Runner.LocalPlayer);
        // Moving the threshold forward allows a single request per step.
        NextTime += InteractingItmeOnce;
    }
    
    public void StopInteract()
    {
        if (InteractionPeopleID != Runner.LocalPlayer.PlayerId) return;
        RPC_StopInteract();
    }
    
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_StopInteract()
    {
        if(Object.HasStateAuthority)
            InteractionPeopleID = -99;
        // Takes the time of the steps already collected off the total, e.g. one step of 2 seconds
        // taken from 6 leaves 4.
        TotalInteractionTime -= InteractingItmeOnce * (MaxCollectCount - CollectCount);
        // The next hold restarts from a single step.
        NextTime = InteractingItmeOnce;
    }
    
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_ChangeCollectCount(PlayerRef playerRef)
    {
        if (CollectCount > 0)
        {
            CollectCount--;

            // Locks other players out in Interact until RPC_StopInteract resets this to -99.
            InteractionPeopleID = playerRef.PlayerId;
            Debug.Log(playerRef.PlayerId);
            RPC_Collect(playerRef);
        }
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_Collect([RpcTarget] PlayerRef playerRef)
    {
        Global.code.Player.AddSkillExp(PlayerSkillType.Scavenging, 2);

        ItemDropHelper.DropPossibleItemsToPlayerInventory(possibleItems);

        if (sndCollect)
        {
            RM.code.PlayOneShot(sndCollect, Random.Range(0.9f, 1.1f));
        }
    }
    
    [Rpc(RpcSources.All, RpcTargets.All)]
    public  void RPC_DestroyThis()
    {
        if(DisabledModel)
        {
            Transform brokenVariant = Instantiate(DisabledModel, null);
            brokenVariant.position = transform.position;
            brokenVariant.rotation = transform.rotation;
            brokenVariant.localScale = transform.localScale;

            brokenVariant.gameObject.SetActive(true);
        }

        // Only clients without state authority hide their renderers.
        if(!Object.HasStateAuthority)
        {
            Renderer[ ] renderers = GetComponentsInChildren<Renderer>();

            foreach (Renderer renderer in renderers)
            {
                if (renderer)
                {
                    renderer.enabled = false;
                    
                }
            }
        }
     }

    [PreserveAttribute]
    private static void OnCollectCountChange(Changed<ContinuingInteraction> changed)
    {
        // Both networked properties call this, so every peer updates its models on any change.
        for (int i = 0; i < changed.Behaviour.Models.Count; i++)
        {
            changed.Behaviour.Models[i].SetActive(changed.Behaviour.CollectCount > i);
        }

        if (changed.Behaviour.CollectCount == 0)
        {
            changed.Behaviour.CanPickUp = false;
            if(changed.Behaviour.TryGetComponent<Interaction>(out var inter))
                Destroy(inter);
            
            // Only the authority lowers the parent spawner's Amount, so the decrement runs on a
            // single peer.
            if (changed.Behaviour.Object.HasStateAuthority)
            {
                if (changed.Behaviour.transform.parent)
                {
                    if (changed.Behaviour.transform.parent.TryGetComponent<ItemSpawner>(out var itemSpawner))
                    {
                        itemSpawner.Amount--;
                    }
                    
                }
                
            }
        }
    }
}
