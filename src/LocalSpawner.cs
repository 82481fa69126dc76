using System.Collections.Generic;
using UnityEngine;

public partial class LocalSpawner : MonoBehaviour //attach in root in empty object
{
    public Transform[] PossibleItems; //array of prefabs wwhich will be spawned
    public int maxAmount;
    long _es3RefID;
    public List<Transform> locators = new List<Transform>(); //fill it with gameobject containing Transforms on which item spawning will be attached

    [SerializeField]
    int amount = 0;
    [SerializeField]
    int timer = 0;

    public int regenerationInterval = 600; //sec//regeneration interval, in sec

    public float generationRadius = 20; //random generation range

    public float range = 250;

    public bool checkCollider = false; //make ray collide with only those objects, which are specified in layerMask
    public bool isGroundSpawner = false; //if it is true and there are no locators, items will be snapped to the ground
    public bool alignNormal = false; //if you enable this, everything will be spawned rotated oriented normal to surface(like plant growing on surface going up)
    public bool continuesGeneration = false; //if this is true, spawner will generate one item on every check while generated items count is less than amount
    //if this is false, spawner will try to spawn everything while player is in range(see range)(it might cause slowdowns because of raycasting)

    public List<Transform> generatedItems; //array of generated items
    public bool generated = false;

    bool turnOnPhysics = false;
    Transform myTransform;

    public Transform closestPlayerDummy;
    public float dist;

    void Awake()
    {
        myTransform = transform;

        layerMask = LayerMask.NameToLayer("Terrain");
    }

    public void Start()
    {
        foreach (Transform t in transform) //get all child elements as spawn points
        {
            locators.Add(t);
        }

        Amount = maxAmount;

        WorldScene.code.AllLocalSpawners.Add(this);
        Invoke("InitThis", 0.5f);
    }


    public void InitThis()
    {
        turnOnPhysics = true;
        InvokeRepeating("CS", 1, Random.Range(2f, 5f));
        InvokeRepeating("CountTime", 1, 1);

    }


    void Regenerate()
    {
        int dumies = maxAmount + WorldScene.code.allPlayerDummies.items.Count;

        Amount++;
        Amount = Mathf.Clamp(Amount, 0, dumies);
    }

    public int Amount
    {
        get
        {
            return amount;
        }

        set
        {
            amount = value;
        }
    }

    public int Timer
    {
        get
        {
            return timer;
        }

        set
        {
            timer = value;
        }
    }

    public long ES3RefID
    {
        get
        {
            return _es3RefID;
        }

        private set
        {
            _es3RefID = value;
        }
    }

    void CountTime()
    {
        Timer++;
        if (Timer >= regenerationInterval)
        {
            Timer = 0;
            Regenerate();
        }
    }
    int layerMask = 1024;
    Vector3 spawnPos;
    void CS()
    {
        closestPlayerDummy = Utility.GetNearestObject(WorldScene.code.allPlayerDummies.items, myTransform);
        if (!closestPlayerDummy)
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
            else
            {
                if (!generated)
                {
                    generated = true;
                    SpawnAllOnce();
                }
            }

            if (generatedItems.Count > 0)
            {
                if (dist < range * 0.3f) //near - turn on physics
                {
                    if (!turnOnPhysics)
                    {
                        turnOnPhysics = true;
                        foreach (Transform g in generatedItems)
                        {
                            if (g && g.GetComponent<NWH.DWP2.WaterObjects.WaterObject>())
                            {
                                g.GetComponent<NWH.DWP2.WaterObjects.WaterObject>().enabled = true;
                                g.GetComponent<Rigidbody>().isKinematic = false;
                                g.GetComponent<Rigidbody>().useGravity = true;
                            }
                        }
                    }
                }
                else //far - turn off physics
                {
                    if (turnOnPhysics)
                    {
                        turnOnPhysics = false;
                        foreach (Transform g in generatedItems)
                        {
                            if (g && g.GetComponent<NWH.DWP2.WaterObjects.WaterObject>())
                            {
                                g.GetComponent<NWH.DWP2.WaterObjects.WaterObject>().enabled = false;
                                g.GetComponent<Rigidbody>().isKinematic = true;
                                g.GetComponent<Rigidbody>().useGravity = false;
                            }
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


    public List<Transform> tempLocators = new List<Transform>();

    void SpawnAllOnce()
    {
        generatedItems.RemoveNullIndex(); //to avoid null index error

        tempLocators = new List<Transform>();
        foreach (Transform l in locators)
        {
            if (l)
            {
                tempLocators.Add(l);
            }
        }

        for (int i = 0; i < Amount; i++) //spawn all items which need to be spawned
        {
            GenerateOneItem(); //generate one item
        }
    }


    void GenerateOneItem()
    {
        Transform spawnObj = PossibleItems[Random.Range(0, PossibleItems.Length)];
        if (!spawnObj) //can happen
        {
            return;
        }

        //get random position in locators
        if (locators.Count > 0)
        {
            if (tempLocators.Count > 0)
            {
                Transform sp = tempLocators[Random.Range(0, tempLocators.Count)];
                tempLocators.Remove(sp);
                spawnPos = sp.position;
            }
            else
            {
                Transform sp = locators[Random.Range(0, locators.Count)];
                spawnPos = sp.position;
            }
        }
        else
        {
            if (isGroundSpawner)
            {
                spawnPos = GetSnapToGroundPoint(8); //get random position in boundaries
            }
            else
            {
                spawnPos = transform.position + new Vector3(Random.Range(-generationRadius, generationRadius), 0, Random.Range(-generationRadius, generationRadius)); //get random position in radius
            }
        }

        if (spawnPos != Vector3.zero)
        {
            spawnObj = Utility.Instantiate(spawnObj, null);
            if (alignNormal)
            {
                spawnObj.up = GetNormal(spawnPos); //needed for spawning NPCs properly
            }


            spawnObj.position = spawnPos;
            spawnObj.Rotate(0, Random.Range(-180, 180), 0);
            spawnObj.SetParent(transform);
            if (spawnObj)
            {
                generatedItems.AddIfNotContains(spawnObj);
            }
        }
    }

    Vector3 GetSnapToGroundPoint(int attempts)// this is how we can find ground even if its not flat
    {
        attempts--;

        if (attempts <= 0)
        {
            return Vector3.zero;
        }

        int mask = ~(1 << 4 | 1 << 14);//trick to use mask right
        Vector3 point = transform.position + new Vector3(Random.Range(-generationRadius, generationRadius), 200f, Random.Range(-generationRadius, generationRadius)); ;

        if (checkCollider)
        {
            if (Physics.Raycast(point, Vector3.down, out var touch, 1200f, mask))
            {
                if (touch.collider.gameObject.layer == layerMask)//is this objec our ground
                {
                    point = touch.point;
                }
                else
                {
                    point = GetSnapToGroundPoint(attempts);
                }
            }
            else
            {
                point = GetSnapToGroundPoint(attempts);
            }
        }
        else//if not - just take y position
        {
            if (Physics.Raycast(point, Vector3.down, out var touch, 1200f, 1 << layerMask)) //real work is here
            {
                point = touch.point;
            }
            else
            {
                point = GetSnapToGroundPoint(attempts);
            }
        }

        return point;
    }

    Vector3 GetNormal(Vector3 pos)
    {
        if (Physics.Raycast(pos + new Vector3(0, 2, 0), Vector3.down, out var touch, 20f)) //get normal of the touchpoint
        {
            if (touch.collider.gameObject.layer == layerMask)
            {
                return touch.normal;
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
}
