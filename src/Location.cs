using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using VisualDesignCafe.Rendering.Nature;

public sealed class Location : MonoBehaviour
{
    [SerializeField] private Transform scavengeableRoot;

    private int _initialScavengeableCount;

    public string ScavengedPercentage
    {
        get
        {
            if (!scavengeableRoot)
            {
                return "?%";
            }

            var count = 0;

            //For each child in scavenge container.
            //Iterate here, instead of "childCount".
            //InactiveObjects are not taken into address.
            foreach (var child in scavengeableRoot)
            {
                if (((Transform)child).gameObject.activeSelf)
                {
                    count++;
                }
            }

            // Fraction of loot already taken: with 20 children at Awake and 5 still active, 1 -
            // 5/20 = 0.75, shown as "75%". Children added after Awake are not in the count, so the
            // value can go negative.
            var processPercentage = 1f - count / (float)_initialScavengeableCount;

            return string.Format("{0}%", Mathf.RoundToInt(processPercentage * 100f));
        }
    }

    // Map Icon. OnMap Location
    public FactionType MyFactionType;
    public Faction CurFaction;

    public int factionId;

    public int FactionID
    {
        get => factionId;
        set
        {
            factionId = value;
            ChanegFaction(factionId);
        }
    }

    public string locationName;

    public UnityEngine.Localization.LocalizedString DisplayName;
    public int level;

    [Header("Discovery")] public float discoveryRange = 100;

    // Map Icon. OnMap Location
    [SerializeField] [Header("Map Icon")] private UIMapIcon pfUIMapIcon;

    public UIMapIcon MapIcon
    {
        get => pfUIMapIcon;
    }

    // Map Icon. OnMap Location
    public Sprite locationIcon;

    public Transform mapLocator;

    public GameObject statics;
    public GameObject lod;
    public int lodDistance = 300;

    public Terrain terrain;
    private NatureRenderer natureRenderer;

    //some regionalized loots my be disabled, this container and tempCount will help us activate them again
    private List<GameObject> templist = new List<GameObject>();
    private int tempCount = 0;
    private readonly List<Army> _armySpawners = new List<Army>();

    public IReadOnlyList<Army> ArmySpawners
    {
        get => _armySpawners.AsReadOnly();
    }

    public bool HasEnemy
    {
        get
        {
            var enemies = false;

            foreach (var armySpawner in ArmySpawners)
            {
                if (armySpawner && armySpawner.unitsAmount > 0)
                {
                    enemies = true;
                    break;
                }
            }

            return enemies;
        }
    }


    #region ES3Save

    public int SaveFactionID;
    public int RefreshDay;
    public long LocationLongID;

    #endregion

    #region Initialize

    //Offline Behaviour
    //Also Run in Server and Client Instance
    private void Awake()
    {
        // With no scavenge root the count is 1, which keeps the percentage from dividing by zero;
        // the property returns "?%" before it is used in that case.
        _initialScavengeableCount = !scavengeableRoot ? 1 : scavengeableRoot.childCount;
        _armySpawners.AddRange(GetComponentsInChildren<Army>());
    }

    #endregion

    //Faction setup and replenishing run only on the server or in single player
    private void Start()
    {
        // Persistent id used for save data and for faction change requests sent over the network.
        LocationLongID = ES3Internal.ES3ReferenceMgrBase.Current.Get(transform);

        if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession ||
            Mainframe.code.GlobalNetworkingHelper.IsInSinglePlayerGameSession)
        {
            // Setting the property, not the field, registers this location and its armies with the
            // faction.
            FactionID = (int)MyFactionType;
            InvokeRepeating(nameof(CS), 1, Random.Range(2f, 5f));
        }

        InvokeRepeating(nameof(CheckLOD), 20, 5.0f);

        if (terrain)
        {
            terrain.heightmapPixelError = 40;
            terrain.basemapDistance = 600;
            terrain.drawTreesAndFoliage = true;
            terrain.gameObject.layer = 10;
            natureRenderer = terrain.GetComponent<NatureRenderer>();
        }


        foreach (var collectableContinuingInteraction in GetComponentsInChildren<CollectableContinuingInteraction>())
        {
            if (collectableContinuingInteraction)
            {
                WorldScene.code.worldCollectableContinuingInteractions.Add(collectableContinuingInteraction);
            }
        }

        foreach (var chest in GetComponentsInChildren<Chest>())
        {
            if (chest)
            {
                WorldScene.code.worldChests.Add(chest);
            }
        }

        // Starting at day 1 means the first refill check on day 1 or later adds units at once.
        RefreshDay = 1;
    }


    /// <summary>
    /// Runs every 2 to 5 seconds but changes armies at most once per game day, gated by RefreshDay.
    /// </summary>
    private void CS()
    {
        if (MyFactionType == FactionType.Player)
        {
            return;
        }

        //CS => Increases the amount of enemies per battalion over time. It emulates the increasing attacker pressure of the enemies.
        //	(The amount of enemies increases once per game day)
        
        
        var day = EnviroSkyMgr.instance.GetCurrentDay();
        // Five units per day are shared across all armies in order, not five per army.
        var replenishRate = 5;

        //A battalion cannot have an amount of Units greater than int 'maxUnitsAmount'
        //The units added each day are shared among the battalions in order

        if (day >= RefreshDay)
        {
            // Next refill happens on the following day, so several calls on one day add units only
            // once.
            RefreshDay = day + 1;

            for (var i = 0; i < ArmySpawners.Count; i++)
            {
                var army = ArmySpawners[i];
                if (!army)
                {
                    // A missing army or one that cannot change its count ends the whole pass, so
                    // armies after it get nothing this day.
                    return;
                }

                if (!army.CanChangeUnitsAmount)
                {
                    return;
                }

                //If there are still units to respawn
                if (army.unitsAmount >= army.maxUnitsAmount)
                {
                    continue;
                }

                //If the amount of units to respawn doesn't overpass the cap
                if (army.unitsAmount + replenishRate <= army.maxUnitsAmount)
                {
                    army.unitsAmount += replenishRate;
                    replenishRate = 0;
                }
                //If the amount of units to respawn overpasses the cap
                else
                {
                    //Substract so that we don't overpass the cap
                    replenishRate -= army.maxUnitsAmount - army.unitsAmount;
                    army.unitsAmount = army.maxUnitsAmount;
                }

                if (replenishRate <= 0)
                {
                    break;
                }
            }
        }
    }

    //Manages/Controls the enabling and disabling of parents of the non-active gameObjects based on the player proximity to itself and terrain;
    public void CheckLOD()
    {
        // Only players within the default 10000 units count; with none in range, rendering stays
        // in its current state.
        var nearest = GetNearestObject(WorldScene.code.allPlayerDummies.items, mapLocator);

        if (!nearest)
        {
            return;
        }

        var distance = Vector3.Distance(nearest.position, mapLocator.position);

        if (terrain)
        {
            // Vegetation is drawn only while the nearest player is within one terrain width of the
            // locator.
            if (distance < (terrain.terrainData.size.x))
            {
                if (natureRenderer)
                {
                    natureRenderer.enabled = true;
                }
            }
            else
            {
                if (natureRenderer)
                {
                    natureRenderer.enabled = false;
                }
            }
        }

        if (distance > lodDistance)
        {
            if (lod)
            {
                lod.SetActive(true);
            }

            if (terrain)
            {
                terrain.enabled = false;
                // Beyond lodDistance the terrain is hidden and the low detail object is shown;
                // inside it the opposite holds.
                return;
            }
        }
        else
        {
            if (lod)
            {
                lod.SetActive(false);
            }

            if (terrain)
            {
                terrain.enabled = true;
            }
        }
    }

    public bool IsDiscovered
    {
        get
        {
            var player = Global.code.Player;
            // False when no local player exists, so DiscoverThisLocation would then go on to use a
            // missing player.
            return player && player.DiscoveredLocations.Contains(locationName);
        }
    }

    public void DiscoverThisLocation()
    {
        if (IsDiscovered)
        {
            return;
        }

        Global.code.Player.DiscoveredLocations.Add(locationName);
        Global.code.uiCombat.AddTitle( Global.code.Player.MyBuildController.DiscoveredNewLocation.GetLocalizedString(), DisplayName.GetLocalizedString(), null,
            RM.code.sndDiscoveredLocation);

        if (Mainframe.code.WorldManager.IsMapShared)
        {
            BrideBexLogger.Log(this, $"IsMapShared {Mainframe.code.WorldManager.IsMapShared} Send LocationDiscoveredEvent: {locationName}" );

            // The shared discovery event is sent only when global data is ready; the local
            // discovery above is kept either way.
            if (!GlobalDataHelper.IsGlobalDataValid()) return;
            Mainframe.code.M_GlobalData.RPC_OnPlayerDiscoveredLocation(locationName);
        }
    }

    #region Helpers

    public Transform GetNearestObject(List<Transform> _object, Transform origin, float distance = 10000)
    {
        var minDist = Mathf.Infinity;
        Transform targetTransform = null;
        foreach (var go in _object)
        {
            if (!go)
            {
                continue;
            }

            var diff = (go.position - origin.position).magnitude;

            if (diff > distance)
            {
                continue;
            }

            // The origin itself is never returned, even if it is in the list.
            if (diff < minDist && go != origin)
            {
                targetTransform = go;
                minDist = diff;
            }
        }

        if (targetTransform != null)
        {
            return targetTransform;
        }

        return null;
    }

    /// <summary>
    /// Get faction to which this location belongs
    /// </summary>
    /// <returns></returns>
    public Faction GetFaction()
    {
        return CurFaction;
    }

    /// <summary>
    /// Defines our power by checking on how many battalions/armies this location consists
    /// </summary>
    public int GetPower()
    {
        var power = 0;

        for (var i = 0; i < ArmySpawners.Count; i++)
        {
            // Power is the sum of all army powers; a destroyed army entry here would throw.
            power += ArmySpawners[i].Power;
        }

        return power;
    }

    public void ReactivateLoots(float ratio)
    {
        tempCount = 0;
        templist.Clear();

        // Ratio is a fraction of all loot children; 0.5 with 20 children gives 10. Because the
        // check is "<= amount", up to amount + 1 inactive children are reset.
        int amount = (int)(ratio * scavengeableRoot.childCount);

        for (var i = 0; i < scavengeableRoot.childCount; i++)
        {
            // Only inactive children are picked, in child order, so the same ones come back first
            // each time.
            if (tempCount <= amount && !scavengeableRoot.GetChild(i).gameObject.activeSelf)
            {
                templist.Add(scavengeableRoot.GetChild(i).gameObject);
                tempCount++;
            }
        }

        for (var i = 0; i < templist.Count; i++)
        {
            if (templist[i].TryGetComponent(out CollectableContinuingInteraction interaction))
            {
                interaction.Reset();
            }
            if (templist[i].TryGetComponent(out Chest chest))
            {
                chest.Reset();
            }
            if (templist[i].TryGetComponent(out Scavengeable scavengeable))
            {
                scavengeable.Reset();
            }
        }
    }

    /// <summary>
    /// Called by UI Button from Info Panel! MovedToServer
    /// </summary>
    public void OccupyCurrentLocation(FactionType factionType)
    {
        // Only sends the request; the faction changes when the server applies it.
        Mainframe.code.M_GlobalData.RPC_ChangeLocationFactionType(LocationLongID, (int)factionType);
    }
    /// <summary>
    /// Called by UI Button from Info Panel! MovedToServer
    /// </summary>
    public void ChangeFaction(int factionIndex)
    {
        FactionID = factionIndex;
    }

    /// <summary>
    /// Negative ids are ignored and leave the current faction untouched.
    /// </summary>
    private void ChanegFaction(int factionIndex)
    {
        if (factionIndex < 0)
        {
            return;
        }

        //Remove First
        if (CurFaction != null)
        {
            if (CurFaction.Locations.Contains(this))
            {
                CurFaction.Locations.Remove(this);
            }

            for (var i = 0; i < _armySpawners.Count; i++)
            {
                if (CurFaction.Armys.Contains(_armySpawners[i]))
                {
                    CurFaction.Armys.Remove(_armySpawners[i]);
                }
            }
        }

        // Saved id and type are updated even when no faction object exists for that type, so a
        // neutral location still saves its id.
        SaveFactionID = factionIndex;
        MyFactionType = (FactionType)factionIndex;

        var newFaction = WorldScene.code.GetFactionWithID(MyFactionType);

        //If there is no faction, probably is neutral, leave the behaviour there.
        //That faction maybe will be spawned in the world spawn manager script.
        if (!newFaction)
        {
            // With no faction found, CurFaction keeps the old faction even though that faction no
            // longer lists this location.
            return;
        }

        CurFaction = newFaction;

        if (!CurFaction.Locations.Contains(this))
        {
            CurFaction.Locations.Add(this);
        }

        for (var i = 0; i < _armySpawners.Count; i++)
        {
            if (!CurFaction.Armys.Contains(_armySpawners[i]))
            {
                CurFaction.Armys.Add(_armySpawners[i]);
            }

            // Every army gets the new faction type and faction.
            _armySpawners[i].SetFaction(MyFactionType, CurFaction);
        }
    }

    #endregion

    #region Load & Save

    public LocationData GetLocationData()
    {
        // One shared LocationData is filled and returned each call, so a caller keeping it sees
        // later changes.
        m_LocationData.SetLocationData(this);

        return m_LocationData;
    }

    // Load -> Blit
    public void LoadFaction(LocationData locationData)
    {
        // Goes through the property, so loading also re-registers the location with the faction.
        FactionID = locationData.FactionType;
    }

    private LocationData m_LocationData = new LocationData();

    #endregion
}

public class LocationData
{
    public long ID;
    public int FactionType;

    public void SetLocationData(Location location)
    {
        ID = ES3Internal.ES3ReferenceMgrBase.Current.Get(location.transform);
        FactionType = location.SaveFactionID;
    }
}
