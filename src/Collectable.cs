/*
 * A networked pickup reacts to a player's interaction by hiding itself locally, granting
 * scavenging experience and dropping items from its possibleItems list into that player's
 * inventory. It then asks the state authority to remove it. The authority clears CanPickUp, lowers
 * a parent ItemSpawner's Amount, removes the pickup's record from the global collectables list and
 * despawns the object. CollectableData holds the name and position used for that list.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

public sealed partial class Collectable : NetworkBehaviour
{
    [Header("Item Drop")]
    [SerializeField]
    private List<PossibleItem> possibleItems = new List<PossibleItem>();
    [SerializeField]
    private AudioClip sndCollect;
    public List<GameObject> Models = new List<GameObject>();
    public CollectableData m_CollectableData;

    public override void Spawned()
    {
        if (HasStateAuthority)
        {
            CanPickUp = true;
        }
        if (TryGetComponent(out Rigidbody body))
        {
            body.isKinematic = false;
        }
    }

    public void AddToAllCollectables()
    {
        // The name is cut at the first '(', so a clone named "Rock(Clone)" is stored as "Rock".
        m_CollectableData = new CollectableData(transform.name.Split('(')[0], transform.position);
        if (!Mainframe.code.M_GlobalData.AllCollectables.Contains(m_CollectableData))
        {
            Mainframe.code.M_GlobalData.AllCollectables.Add(m_CollectableData);
        }
    }

    void DisableNetworkPositionRotation()
    {

    }

    public void Interact()
    {
        if (!Object)
        {
            return;
        }
        // CanPickUp turns false only after the authority handles RPC_Destroy, and its change
        // callback then disables the Interaction component.
        if (CanPickUp)
        {

            MeshRenderer[] meshRenders = GetComponentsInChildren<MeshRenderer>();

            foreach (MeshRenderer meshRenderer in meshRenders)
            {
                meshRenderer.enabled = false;
            }

            if (TryGetComponent<Interaction>(out Interaction _interaction))
            {
                Destroy(_interaction);
            }

            Global.code.Player.AddSkillExp(PlayerSkillType.Scavenging, 2);

            ItemDropHelper.DropPossibleItemsToPlayerInventory(possibleItems);

            if (sndCollect)
            {
                RM.code.PlayOneShot(sndCollect, UnityEngine.Random.Range(0.9f, 1.1f));
            }


            RPC_Destroy();
        }
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_Destroy()
    {
        CanPickUp = false;
        // If the global data is not valid, the object is made unpickable but is not despawned.
        if (!GlobalDataHelper.IsGlobalDataValid())
        {
            return;
        }
        //如果这个网络对象是ItemSpawner的子物体，则ItemSpawner的物体数量 - 1
        if (transform.parent && transform.parent.GetComponent<ItemSpawner>())
        {
            // Counts down the parent spawner's Amount for this child before it is despawned.
            transform.parent.GetComponent<ItemSpawner>().Amount--;
        }

        if (Mainframe.code.M_GlobalData.AllCollectables.Contains(m_CollectableData))
        {
            Mainframe.code.M_GlobalData.AllCollectables.Remove(m_CollectableData);
        }
        Runner.Despawn(Object);
    }

    [Networked(OnChanged = nameof(OnCanPickUpChanged))]
    public bool CanPickUp { get; set; }

    static void OnCanPickUpChanged(Changed<Collectable> changed)
    {
        if (!changed.Behaviour.CanPickUp && changed.Behaviour.TryGetComponent(out Interaction interaction))
        {
            interaction.enabled = false;
        }
    }
}

[System.Serializable]
public partial class CollectableData
{
    public string ItemName;
    public Vector3 Pos;

    public CollectableData(string _ItemName, Vector3 _Pos)
    {
        ItemName = _ItemName;
        Pos = _Pos;
    }
}
