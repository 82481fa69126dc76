/*
 * Keeps a networked group of fish near this spawner, and only on the server during a game session.
 * Amount is the target fish count. It starts at maxAmount and grows by one each
 * regenerationInterval seconds, capped at maxAmount. A periodic check spawns the missing fish
 * while the nearest player dummy is within range, and otherwise hides the group. Saving and
 * loading go through FishSpawnerData, which holds only Amount and Timer. Loading despawns all
 * current fish and then spawns the saved Amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using ES3Internal;
using UnityEngine;
using Random = UnityEngine.Random;

public class FishSpawner : MonoBehaviour
{
    public Transform FishPrefa;
    public CommonArray generatedItems;
    public bool generated = false;
    public GameObject generatedItemsGroup;
    public Transform closestPlayerDummy;
    public float dist;
    public float generationRadius = 10f;
    public float range = 150f;
    public BoxCollider AttackZone;

    [SerializeField] private int maxAmount;
    public int Amount;
    public int Timer;
    [SerializeField] private int regenerationInterval = 600;
    public long ID;

    private FishSpawnerData fishSpawnerData = new FishSpawnerData();

    void Awake()
    {
        // Putting the spawner on this layer keeps its own colliders out of raycasts.
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        // The ID is the save system's reference id for this transform.
        ID = ES3ReferenceMgrBase.Current.Get(transform);
        Amount = maxAmount;
    }

    private void Start()
    {
        // Registration happens half a second after Start.
        Invoke("InitThis", 0.5f);
    }

    private void InitThis()
    {
        // Clients never register or start the timers, so no fish are spawned on them.
        if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            WorldScene.code.FishSpawners.Add(this);
            InvokeRepeating("CountTime", 1, 1);
            // Random.Range with integers excludes the maximum, so each spawner checks every 2, 3
            // or 4 seconds, a value picked once.
            InvokeRepeating("CS", 1, Random.Range(2, 5));
        }
    }

    private void CountTime()
    {
        // Timer counts seconds. With an interval of 600, one fish is added every ten minutes.
        Timer++;
        if (Timer >= regenerationInterval)
        {
            Timer = 0;
            Regenerate();
        }
    }

    private void Regenerate()
    {
        int maxFish = maxAmount;
        Amount++;
        // Example: with maxAmount 5 and Amount 5, the increment gives 6 and the clamp brings it
        // back to 5.
        Amount = Mathf.Clamp(Amount, 0, maxFish);
    }

    void CS()
    {
        closestPlayerDummy = Utility.GetNearestObject(WorldScene.code.allPlayerDummies.items, transform, 10000);
        if (!closestPlayerDummy)
        {
            return;
        }
        dist = Vector3.Distance(closestPlayerDummy.position, transform.position);

        if (dist < range)
        {
            // When the counts are equal, Spawn(0) does nothing. When there are more fish than
            // Amount, nothing is spawned and none are removed.
            if (generatedItems.items.Count <= Amount)
            {
                Spawn(Amount - generatedItems.items.Count);
            }

            if (!generatedItemsGroup.activeSelf)
            {
                generatedItemsGroup.SetActive(true);
            }
        }
        else
        {
            // Distant groups are only hidden; their fish stay spawned and keep counting toward
            // Amount.
            generatedItemsGroup.SetActive(false);
        }
    }

    private void Spawn(int count)
    {
        for (int i = 0; i < count; i++)
        {
            var Fi = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.Spawn(FishPrefa.GetComponent<NetworkObject>()).transform;

            Fi.eulerAngles = new Vector3(0, Random.Range(-180, 180), 0);

            // FishAI and Piranha are both confined to this spawner's box collider and placed at a
            // random point in it. Other prefabs stay where they were spawned.
            if (Fi.TryGetComponent(out FishAI fishAI))
            {
                fishAI.ZoneOfAction = GetComponent<BoxCollider>();
                fishAI.ZoneOfAttacking = AttackZone;
                fishAI.mySpawner = this;
                Fi.position = fishAI.GetRandomPoint(0);
            }
            else if (Fi.TryGetComponent(out Piranha piranha))
            {
                piranha.FishSpawner = this;
                piranha.ZoneOfAction = GetComponent<BoxCollider>();
                Fi.position = piranha.GetRandomPoint(0);
            }

            // Each spawned fish is parented to the group and tracked in generatedItems, which is
            // what the count in CS compares against.
            if (Fi)
            {
                Fi.SetParent(generatedItemsGroup.transform);
                generatedItems.AddItemDifferentObject(Fi);
            }
        }
    }

    private void DestroyAllFishs()
    {
        // Despawning iterates over a copy, and the tracking list is cleared afterwards.
        List<Transform> tempitems = generatedItems.items.ToList();

        for (int i = tempitems.Count - 1; i >= 0; i--)
        {
            if (tempitems[i] && tempitems[i].TryGetComponent(out NetworkObject networkObject))
            {
                Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.Despawn(networkObject);
            }
        }

        generatedItems.items.Clear();
    }

    public void OnDrawGizmos()
    {
    }

    public void LoadFishSpawner(FishSpawnerData fishSpawnerData)
    {
        Amount = fishSpawnerData.Amount;
        Timer = fishSpawnerData.Timer;

        DestroyAllFishs();
        // Respawns the saved Amount at once, whatever the player's distance.
        Spawn(fishSpawnerData.Amount);
    }

    public FishSpawnerData GetFishSpawnerData()
    {
        // The same data object is reused. Each call overwrites it, so any earlier returned
        // reference reflects the latest values.
        fishSpawnerData.SetData(this);
        return fishSpawnerData;
    }
}

[System.Serializable]
public sealed class FishSpawnerData
{
    public int Amount;
    public int Timer;

    public void SetData(FishSpawner fishSpawner)
    {
        Amount = fishSpawner.Amount;
        Timer = fishSpawner.Timer;
    }
}
