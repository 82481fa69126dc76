/*
 * Keeps a pool of spawned world items around a spawner and saves how many it may hold. Start
 * collects the child locators and registers the spawner. Half a second later, InitThis starts two
 * repeating calls, on the server only. CountTime raises Amount once every regenerationInterval
 * seconds. CS checks how far the nearest player is: it spawns items when a player is near, turns
 * item physics on or off by distance, and clears the items when everyone has gone. The Amount and
 * Timer setters copy each change into the save manager's dictionary under ES3RefID, and
 * LoadSaveData restores both values.
 */
using System;
using System.Collections.Generic;
using ES3Types;
using Fusion;
using NWH.DWP2.WaterObjects;
using UnityEngine;
using Random = UnityEngine.Random;

public sealed partial class ItemSpawner : MonoBehaviour
{
    public Transform[] PossibleItems;
    public List<Transform> locators = new List<Transform>();
    public List<Transform> tempLocators = new List<Transform>();
    public int maxAmount;
    public int regenerationInterval = 600;
    public float generationRadius = 20;
    public float range = 250;
    /// <summary>
    /// After Awake this holds the layer index of "Terrain", not a bit mask; raycasts turn it into a
    /// mask with 1 &lt;&lt; layerMask or compare it with a collider's layer.
    /// </summary>
    private int layerMask = 1024;

    //save
    private long _es3RefID;
    public long ES3RefID
    {
        get => _es3RefID;
        // Private, so only Start assigns it; setting the same ID again does nothing.
        private set
        {
            if (_es3RefID == value)
            {
                return;
            }

            _es3RefID = value;
        }
    }
    public int Amount
    {
        get => amount;
        // Raises the change event on every assignment, on clients too. Only a server in a game
        // session then updates or creates the save entry. A new entry takes the current Timer.
        set
        {
            amount = value;
            itemSpawnerAmountChangeEventChannel.RaiseEvent(this);
            if (!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
            {
                return;
            }
            if (Mainframe.code.SaveManager.ItemSpawnerSaveDataDictionary.TryGetValue(ES3RefID,
                    out ItemSpawnerSaveData itemSpawnerSaveData))
            {
                itemSpawnerSaveData.amount = value;
            }
            else
            {
                itemSpawnerSaveData = new ItemSpawnerSaveData(value, Timer);
                Mainframe.code.SaveManager.ItemSpawnerSaveDataDictionary.Add(ES3RefID, itemSpawnerSaveData);
            }
        } 
    }
    [SerializeField] private int amount;

    public int Timer
    {
        get => timer;
        // Mirrors the Amount setter without raising an event. A new save entry takes the current
        // Amount.
        set
        {
            timer = value;
            if (!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
            {
                return;
            }
            if (Mainframe.code.SaveManager.ItemSpawnerSaveDataDictionary.TryGetValue(ES3RefID, out ItemSpawnerSaveData itemSpawnerSaveData))
            {
                itemSpawnerSaveData.timer = value;
            }
            else
            {
                itemSpawnerSaveData = new ItemSpawnerSaveData(Amount, value);
                Mainframe.code.SaveManager.ItemSpawnerSaveDataDictionary.Add(ES3RefID, itemSpawnerSaveData);
            }
        }
    }
    [SerializeField] private int timer;
    public bool checkCollider;
    public bool isGroundSpawner;
    public bool alignNormal;
    public bool continuesGeneration;
    public List<Transform> generatedItems;
    public bool generated;
    private bool turnOnPhysics;
    private Transform myTransform;
    private Vector3 spawnPos;

    [ES3NonSerializable]
    [SerializeField] private ItemSpawnerAmountChangeEventChannel itemSpawnerAmountChangeEventChannel;
        
    private void OnValidate()
    {
    }
    
    
    void Awake()
    {
        myTransform = transform;
        layerMask = LayerMask.NameToLayer("Terrain");
    }

    private void OnEnable()
    {
        OnValidate();
    }

    /// <summary>
    /// Every direct child becomes a spawn locator. TryAdd leaves an existing save entry in place
    /// when the reference ID is already known.
    /// </summary>
    public void Start()
    {
        foreach (Transform child in transform)
        {
            locators.Add(child);
        }

        Amount = maxAmount;

        WorldScene.code.worldItemSpawners.Add(this);


        if (ES3Helper.TryGefRefId(this, out long refId))
        {
            ES3RefID = refId;
            ItemSpawnerSaveData itemSpawnerSaveData = new ItemSpawnerSaveData(Amount, Timer);
            Mainframe.code.SaveManager.ItemSpawnerSaveDataDictionary.TryAdd(ES3RefID, itemSpawnerSaveData);
        }

        Invoke(nameof(InitThis), 0.5f);
    }

    /// <summary>
    /// The repeat rate of CS is rolled once per spawner, between 2 and 5 seconds, so spawners do
    /// not all check on the same frame. turnOnPhysics starts true here, so CS's enable pass runs
    /// only after a disable pass has cleared it.
    /// </summary>
    public void InitThis()
    {
        if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            turnOnPhysics = true;
            InvokeRepeating(nameof(CS), 1f, Random.Range(2f, 5f));
            InvokeRepeating(nameof(CountTime), 1f, 1f);
        }
    }

    private void OnDestroy()
    {
        if (Global.code)
        {
            // Detaches Refresh from the world-load event so the destroyed spawner is no longer
            // called.
            Global.code.WorldSaveLoaded -= Refresh;
        }
    }

    /// <summary>
    /// The cap grows with the player count. For example, maxAmount 5 with 2 player dummies gives a
    /// cap of 7, so an Amount of 7 stays 7. Each of the two assignments raises the change event.
    /// </summary>
    void Regenerate()
    {
        var playerAmount = maxAmount + WorldScene.code.allPlayerDummies.items.Count;
        Amount++;
        Amount = Mathf.Clamp(Amount, 0,playerAmount);
    }

    void Refresh()
    {
        generatedItems.DestroyAllGameObject();
        generated = false;
    }
    /// <summary>
    /// Runs once per second. With regenerationInterval 600, Amount gains one every 600 calls, and
    /// the timer goes back to 0.
    /// </summary>
    private void CountTime()
    {
        Timer++;
        if (Timer >= regenerationInterval)
        {
            Timer = 0;
            Regenerate();
        }
    }

    public Transform closestPlayerDummy;
    public float dist;

    /// <summary>
    /// Continuous spawners add one item per call until Amount is reached. Other spawners spawn
    /// everything once and set generated. Continuous spawners never set generated, so their items
    /// are not cleared when players leave range.
    /// </summary>
    private void CS()
    {
        closestPlayerDummy = Utility.GetNearestObject(WorldScene.code.allPlayerDummies.items, myTransform, 10000f);
        if(!closestPlayerDummy) // if no player in map
        {
            return;
        }

        dist = Vector3.Distance(closestPlayerDummy.position, myTransform.position);
        if (dist < range)
        {
            if (continuesGeneration)
            {
                generatedItems.RemoveNullIndex();
                if (generatedItems.Count < Amount)
                {
                    GenerateOneItem();
                }
            }
            else if (!generated)
            {
                generated = true;
                SpawnAllOnce();
            }

            if (generatedItems.Count > 0)
            {
                // Physics runs only inside 30% of range, which is 75 units when range is 250. The
                // flag records the last state applied, so each loop runs once per change and not
                // on every call.
                if (dist < range * 0.3f)
                {
                    if (!turnOnPhysics)
                    {
                        turnOnPhysics = true;
                        foreach (Transform t in generatedItems)
                        {
                            if (t && t.GetComponent<WaterObject>())
                            {
                                t.GetComponent<WaterObject>().enabled = true;
                                t.GetComponent<Rigidbody>().isKinematic = false;
                                t.GetComponent<Rigidbody>().useGravity = true;
                            }
                        }
                    }
                }
                else if (turnOnPhysics)
                {
                    turnOnPhysics = false;
                    foreach (Transform t in generatedItems)
                    {
                        if (t && t.GetComponent<WaterObject>())
                        {
                            t.GetComponent<WaterObject>().enabled = false;
                            t.GetComponent<Rigidbody>().isKinematic = true;
                            t.GetComponent<Rigidbody>().useGravity = false;
                        }
                    }
                }
            }
        }
        else
        {
            if (generated)
            {
                generatedItems.DestroyAllGameObject();
                generated = false;
            }
        }
    }

    /// <summary>
    /// Rebuilds tempLocators from the locators that still exist. Each item then takes a different
    /// locator until they run out. With 3 locators and Amount 5, the first three items take
    /// distinct locators and the last two pick any locator at random.
    /// </summary>
    private void SpawnAllOnce()
    {
        generatedItems.RemoveNullIndex();
        tempLocators = new List<Transform>();
        foreach (Transform t in locators)
        {
            if (t)
            {
                tempLocators.Add(t);
            }
        }

        for (int i = 0; i < Amount; i++)
        {
            GenerateOneItem();
        }
    }

    /// <summary>
    /// A random prefab is placed at a locator if there are any. Otherwise a ground spawner snaps a
    /// point to terrain, and any other spawner picks a random point in a square of half-width
    /// generationRadius at the spawner's height. Vector3.zero means no point was found, and nothing
    /// spawns.
    /// </summary>
    void GenerateOneItem()
    {
        Transform target = PossibleItems[Random.Range(0, PossibleItems.Length)];
        if (!target)
        {
            return;
        }

        if (locators.Count > 0)
        {
            Transform locator;
            if (tempLocators.Count > 0)
            {
                locator = tempLocators[Random.Range(0, tempLocators.Count)];
                tempLocators.Remove(locator);
            }
            else
            {
                locator = locators[Random.Range(0, locators.Count)];
            }

            spawnPos = locator.position;
        }
        else if (isGroundSpawner)
        {
            spawnPos = GetSnapToGroundPoint(8);
        }
        else
        {
            spawnPos = transform.position + new Vector3(Random.Range(-generationRadius, generationRadius), 0,
                Random.Range(-generationRadius, generationRadius));
        }

        if (spawnPos != Vector3.zero)
        {
            // Prefabs with a NetworkObject are spawned through the Fusion runner so every peer
            // gets them. Other prefabs are instantiated only on this machine.
            if (target.TryGetComponent(out NetworkObject networkObject)) // if networked
            {
                var networkSpawned = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.Spawn(networkObject, spawnPos, Quaternion.identity);
                target = networkSpawned.transform;
            }
            else // non networked
            {
                target = Utility.Instantiate(target, null);
                if (alignNormal)
                {
                    target.up = GetNormal(spawnPos);
                }
                target.position = spawnPos;
            }
            
            // A random yaw about the up set above, so a normal alignment is kept.
            target.Rotate(0, Random.Range(-180, 180), 0);

            // Parenting under the spawner keeps items with it. AddIfNotContains stops the same
            // transform from being listed twice.
            target.SetParent(transform);
            if (target)
            {
                generatedItems.AddIfNotContains(target);
            }
        }
    }

    /// <summary>
    /// The count is decreased before the first try, so 8 allows at most 7 raycasts before
    /// Vector3.zero is returned. Each try casts down 1200 units from 200 above a random point
    /// around the spawner.
    /// </summary>
    Vector3 GetSnapToGroundPoint(int attempts)
    {
        attempts--;
        if (attempts <= 0)
        {
            return Vector3.zero;
        }

        int layerMask = -16401;
        var tempPos = transform.position + new Vector3(Random.Range(-generationRadius, generationRadius), 200f,
            Random.Range(-generationRadius, generationRadius));
        // With checkCollider the ray may hit other layers, so the point is kept only if the first
        // hit is terrain. Otherwise the ray tests the terrain layer alone.
        if (checkCollider)
        {
            if (Physics.Raycast(tempPos, Vector3.down, out var hit, 1200f, layerMask))
            {
                if (hit.collider.gameObject.layer == this.layerMask)
                {
                    tempPos = hit.point;
                }
                else
                {
                    tempPos = GetSnapToGroundPoint(attempts);
                }
            }
            else
            {
                tempPos = GetSnapToGroundPoint(attempts);
            }
        }
        else
        {
            if (Physics.Raycast(tempPos, Vector3.down, out var hit, 1200f, 1 << this.layerMask))
            {
                tempPos = hit.point;
            }
            else
            {
                tempPos = GetSnapToGroundPoint(attempts);
            }
        }

        return tempPos;
    }

    /// <summary>
    /// Casts 20 units down from 2 above the point on all layers. It returns the surface normal only
    /// when the first hit is terrain, and Vector3.zero otherwise.
    /// </summary>
    Vector3 GetNormal(Vector3 pos)
    {
        if (Physics.Raycast(new Vector3(pos.x, pos.y + 2, pos.z), Vector3.down, out var hit, 20f))
        {
            if (hit.collider.gameObject.layer == this.layerMask)
            {
                return hit.normal;
            }
            else
            {
                return Vector3.zero;
            }
        }
        else
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Networked items must be despawned through the runner; the rest are destroyed locally.
    /// </summary>
    void DestroyItem(GameObject item)
    {
        if (item.TryGetComponent(out NetworkObject networkObject))
        {
            Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.Despawn(networkObject);
        }
        else
        {
            Destroy(item.gameObject);
        }
    }

    public ItemSpawnerSaveData GetSaveData()
    {
        return new ItemSpawnerSaveData(this);
    }
    /// <summary>
    /// Writes the backing fields directly, so no event is raised and the save dictionary is left as
    /// is. Refresh then removes the current items, and the next in-range check spawns a fresh set.
    /// </summary>
    public void LoadSaveData(ItemSpawnerSaveData data)
    {
        amount = data.amount;
        timer = data.timer;
        Refresh();
    }
}

[Serializable]
public sealed class ItemSpawnerSaveData
{
    public int amount;
    public int timer;

    public ItemSpawnerSaveData(int amount, int timer)
    {
        this.amount = amount;
        this.timer = timer;
    }

    /// <summary>
    /// Leaves amount and timer at zero.
    /// </summary>
    public ItemSpawnerSaveData()
    {
    }

    public ItemSpawnerSaveData(ItemSpawner itemSpawner)
    {
        amount = itemSpawner.Amount;
        timer = itemSpawner.Timer;
    }
}
