using System;
using UnityEngine;
using System.Collections.Generic;
using Crest;
using UnityEngine.AI;
using Random = UnityEngine.Random;

public sealed class WorldScene : MonoBehaviour
{
    #region Variables

    public static WorldScene code;
    public GameObject oceanObject;

    public OceanRenderer oceanRenderer;

    /// <summary>
    /// Colliders for ocean
    /// </summary>
    public List<Collider> OceanColliders = new List<Collider>();

    public List<Location> locationsList = new List<Location>();
    /// <summary>
    /// Collectable contininuing interactions in the world
    /// </summary>
    public List<CollectableContinuingInteraction> worldCollectableContinuingInteractions =
        new List<CollectableContinuingInteraction>();

    /// <summary>
    /// Scavengables in the world
    /// </summary>
    public List<Scavengeable> worldScavengables = new List<Scavengeable>();

    /// <summary>
    /// Breakables in the world
    /// </summary>
    public List<Breakable> worldBreakables = new List<Breakable>();

    /// <summary>
    /// Chests in the world
    /// </summary>
    public List<Chest> worldChests = new List<Chest>();

    /// <summary>
    /// Item spawners in the world
    /// </summary>
    public List<ItemSpawner> worldItemSpawners = new List<ItemSpawner>();

    /// <summary>
    /// All choppables in this world
    /// </summary>
    public List<Choppable> choppables = new List<Choppable>();

    /// <summary>
    /// All FIB spawner in this world
    /// </summary>
    public List<FishSpawner> FishSpawners = new List<FishSpawner>();

    /// <summary>
    /// All flocks in this world
    /// </summary>
    public List<FlockController> FlockControllers = new List<FlockController>();

    /// <summary>
    /// All local spawners in this world
    /// </summary>
    public List<LocalSpawner> AllLocalSpawners = new List<LocalSpawner>();

    /// <summary>
    /// Armies in the world that has Army Component
    /// </summary>
    public List<Army> ArmySpawners = new List<Army>();

    /// <summary>
    /// All research tables in this world
    /// </summary>
    public List<Workstation> AllResearchTable = new List<Workstation>();

    /// <summary>
    /// All respawn point of player in this world
    /// </summary>
    public List<Transform> RespawnZones = new List<Transform>();

    /// <summary>
    /// All beds in this world
    /// </summary>
    public List<Bed> Beds = new List<Bed>();

    /// <summary>
    //List of world factions
    /// </summary>
    public List<Faction> Factions = new List<Faction>();

    /// <summary>
    /// Sight range bonus for guard to detect stuff
    /// </summary>
    public int sightBonus = 0;

    public float darknessMultipier;
    public int MapTime
    {
        get => mapTime;
        set => mapTime = value;
    }

    [SerializeField] private int mapTime;

    public int Minutes
    {
        get => minutes;
        set => minutes = value;
    }

    [SerializeField] private int minutes;

    public int Seconds
    {
        get => seconds;
        set => seconds = value;
    }

    [SerializeField] private int seconds;

    public bool timerDone;

    /// <summary>
    /// Covers in world scene
    /// </summary>
    public CommonArray covers;

    /// <summary>
    /// Player spawners in scene
    /// </summary>
    public CommonArray playerSpawners;

    /// <summary>
    /// All interactable items in scene
    /// </summary>
    public CommonArray interactableItems;


    /// <summary>
    /// Birds in the scene
    /// </summary>
    public CommonArray birds;

    public CommonArray fishes;

    /// <summary>
    /// Soft non-scriiptable array of FireSources in the scene
    /// </summary>
    public List<FireSource> FireSources;

    /// <summary>
    /// List of all sirens in the scene
    /// </summary>
    public List<Transform> Sirens;

    public CommonArray traders;
    public CommonArray allCharacters;

    /// <summary>
    /// All active player dummies in the world
    /// </summary>
    public CommonArray allPlayerDummies;

    public CommonArray patrolPoints;
    public CommonArray shipWaypoints;

    public Transform Wind;

    // added this variable to not have teleportation even if players aren't in exactly in the same World
    public bool InTheSpecialScene;

    public GameObject WorldEffect;
    public EnviroProfile Nomal;
    public EnviroProfile Interior;

    #endregion

    #region Start

    public void Awake()
    {
        // Scene singleton; the last awakened WorldScene overwrites any earlier one.
        code = this;
        // Only Location objects active at Awake are collected; later ones must be added by hand.
        locationsList = StaticFunction.ArrayToList(UnityEngine.Object.FindObjectsOfType<Location>());
    }

    private void Start()
    {
        DynamicGI.UpdateEnvironment();
        // The method is looked up by name, so renaming CS silently stops the clock, darkness
        // update and dummy cleanup.
        InvokeRepeating("CS", 1, 1);

        // hide all ui
        Global.code.uiCombat.HidePanels();

        // hide tutorial objectives
        foreach (Transform t in Global.code.uiCombat.objectiveGroup)
        {
            // Destroying children while iterating a Transform is allowed because Destroy is
            // deferred to frame end.
            Destroy(t.gameObject);
        }

        // Global clean up
        Resources.UnloadUnusedAssets();
        // Forced collection after unloading assets causes a pause at scene start, not during play.
        System.GC.Collect();


        // in case some saving / loading process fails, set ocean object back true
        if (oceanObject)
            oceanObject.SetActive(true);
    }

    /// <summary>
    /// Runs once per second from InvokeRepeating in Start, so MapTime counts elapsed seconds since
    /// the scene started.
    /// </summary>
    public void CS()
    {
        MapTime++;
        Seconds++;
        // Rolls over only when Seconds passes 60, so Seconds reaches 61 before resetting to 0.
        if (Seconds > 60)
        {
            Minutes++;
            Seconds = 0;
        }

        // Hours after 18 or before 6 count as night; hour 18 itself and hour 6 still give full
        // brightness.
        var time = EnviroSkyMgr.instance.GetCurrentHour();
        if (time > 18 || time < 6)
        {
            // Night scales guard sight and similar checks to 75% of the daytime value.
            darknessMultipier = 0.75f;
        }
        else
        {
            darknessMultipier = 1;
        }

        // Check if any player dummy is null or not.
        allPlayerDummies.RemoveNullIndex();
    }

    #endregion

    #region Pos and ground

    public Vector3 GetPointOnMap(Vector3 pos)
    {
        // Layer mask 1024 is bit 10, so only colliders on layer 10 are hit.
        int layerMask = 1024;
        RaycastHit vHit = new RaycastHit();
        // Casting from y = 10000 down finds the top of layer 10 ground even on high terrain.
        pos.y = 10000;

        //Fire a raycast downwards against Ground layer only and return the collided point (if any)
        if (Physics.Raycast(pos, Vector3.down, out vHit, 300000, layerMask))
        {
            return vHit.point;
        }

        // Zero means no hit; callers cannot tell a miss from a real hit at the origin.
        return Vector3.zero;
    }

    public float GetYOnMap(Vector3 pos)
    {
        int layerMask = 1024;
        RaycastHit vHit = new RaycastHit();
        Vector3 pos2 = pos;
        // Casting from y = 10000 down finds the top of layer 10 ground even on high terrain.
        pos2.y = 10000;

        //Fire a raycast downwards against Ground layer only and return the collided point (if any)
        if (Physics.Raycast(pos2, Vector3.down, out vHit, 300000, layerMask))
        {
            return vHit.point.y;
        }

        // Returns 0 on a miss, indistinguishable from ground at height 0.
        return 0;
    }

    #endregion

    /// <summary>
    /// Calls GetComponent twice per entry; entries without a T are skipped, and a destroyed entry
    /// throws.
    /// </summary>
    public List<T> GetSomeInteractableItems<T>()
    {
        var list = new List<T>();
        for (var i = 0; i < interactableItems.items.Count; i++)
        {
            if (interactableItems.items[i].GetComponent<T>() != null)
            {
                list.Add(interactableItems.items[i].GetComponent<T>());
            }
        }

        return list;
    }

    #region Find Name

    public bool IsTeammates(int builderID)
    {
        return false;
    }

    /// <summary>
    /// Linear search returning the first match; null when no faction has this ID.
    /// </summary>
    public Faction GetFactionWithID(FactionType id)
    {
        for (var i = 0; i < Factions.Count; i++)
        {
            if (Factions[i].FactionID == id)
            {
                return Factions[i];
            }
        }

        return null;
    }

    #endregion

    /// <summary>
    /// Linear search by LocationLongID; null when not found, first match wins on duplicates.
    /// </summary>
    public Location GetLocationByLongID(long id)
    {
        for (int i = 0; i < locationsList.Count; i++)
        {
            if (locationsList[i].LocationLongID == id)
            {
                return locationsList[i];
            }
        }

        return null;
    }
}
