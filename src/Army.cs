/*
 * Keeps an enemy garrison's unit count, scales its maximum by the world's garrison difficulty, and
 * mirrors the count into the networked Power and a save entry keyed by ES3RefID. Start registers
 * the army and sets the count. Spawned waits seven seconds before InitThis, which on the server in
 * a game session starts a repeating CS check. CS uses the nearest player dummy's distance to
 * either fill the garrison at child spawn points or delete the spawned units.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public sealed class Army : NetworkBehaviour
{
    private long _es3RefID;
    public long ES3RefID
    {
        get => _es3RefID;
        private set => _es3RefID = value;
    }
    private Faction M_Faction;
    private FactionType FactionID;

    public Transform[] PossibleCharacters;

    public int maxUnitsAmount;
    /// <summary>
    /// The setter clamps negatives to 0 and copies the count to Power only with state authority. On
    /// the server in a game session it writes the assigned value into the save entry for ES3RefID,
    /// adding the entry if absent.
    /// </summary>
    public int unitsAmount
    {
        get { return UnitsAmount; }
        set
        {
            UnitsAmount = value;
            if (UnitsAmount <= 0)
            {
                UnitsAmount = 0;
            }

            if (Object && Object.HasStateAuthority)
            {
                Power = UnitsAmount;
            }

            if (!Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession) { return; }
            if (Mainframe.code.SaveManager.ArmySaveDataDictionary.TryGetValue(ES3RefID, out ArmySaveData data))
            {
                data.amount = value;
            }
            else
            {
                data = new ArmySaveData(value);
                Mainframe.code.SaveManager.ArmySaveDataDictionary.Add(ES3RefID, data);
            }
        }
    }

    [Networked] public int Power { get; set; }
    public int UnitsAmount;

    public CommonArray generatedCharacters;
    public Transform[] reinforcementPoints;
    public List<UnitSpawnPoint> spawnPoints;
    public bool CanChangeUnitsAmount;

    private Transform myTransform;
    public Transform closestPlayerDummy;

    public float dist;

    private void Awake()
    {
        myTransform = transform;
    }

    private void Start()
    {
        WorldScene.code.ArmySpawners.Add(this);
        if (ES3Helper.TryGefRefId(this,out long refID))
        {
            ES3RefID = refID;
            ArmySaveData data = new ArmySaveData(unitsAmount);
            Mainframe.code.SaveManager.ArmySaveDataDictionary.TryAdd(ES3RefID, data);
        }
        // Example: a maximum of 3 becomes 2 on Low, since 2.1 is truncated. A maximum of 4 becomes
        // 6 on High, and None empties the garrison.
        switch (Mainframe.code.WorldManager.EnemyGarrisonDifficulty)
        {
            case EnemyGarrisonDifficulty.None:
                maxUnitsAmount = 0;
                break;
            case EnemyGarrisonDifficulty.Low:
                maxUnitsAmount = (int)(maxUnitsAmount * 0.7f);
                break;
            case EnemyGarrisonDifficulty.High:
                maxUnitsAmount = (int)(maxUnitsAmount * 1.5f);
                break;
            default:
                break;
        }
        unitsAmount = maxUnitsAmount;
    }

    private int tempIndex;
    public float range = 200;
    public override void Spawned()
    {
        // InitThis is invoked by name, so renaming it stops it from running.
        Invoke("InitThis", 7);
    }
    public void InitThis() {

        if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession) {
            // The interval is drawn once, so each army keeps a fixed period between 2 and 5
            // seconds and armies tick out of step.
            InvokeRepeating("CS", 1, Random.Range(2f, 5f));
        }

        unitsAmount = UnitsAmount;
    }

    public void SetFaction(FactionType factionType, Faction faction) {
        FactionID = factionType;
        M_Faction = faction;
    }

    private void CS()
    {
        if (FactionID==FactionType.Player) { return; }

        EnviroSkyMgr.instance.GetCurrentDay();

        closestPlayerDummy = Utility.GetNearestObject(WorldScene.code.allPlayerDummies.items, myTransform, 10000f);

        if (!closestPlayerDummy)
        {
            CanChangeUnitsAmount = false;
            return;
        }

        dist = Vector3.Distance(closestPlayerDummy.position, myTransform.position);

        // With range 200, a distance between 60 and 200 fills the garrison and one above 200
        // deletes its units. A distance of 60 or less, or exactly 200, only clears the flag and
        // leaves the units in place.
        if (dist < range && dist > 0.3f * range)
        {
            CanChangeUnitsAmount = true;
            GenerateAllCharacters();
        }
        else if (dist > range)
        {
            CanChangeUnitsAmount = false;
            if (generatedCharacters.items.Count > 0)
            {
                generatedCharacters.DeleteItems();
            }
        }
        else
        {
            CanChangeUnitsAmount = false;

        }
    }

    private void GenerateAllCharacters()
    {

        if (generatedCharacters.items.Count < unitsAmount)
        {
            spawnPoints = StaticFunction.ArrayToList(GetComponentsInChildren<UnitSpawnPoint>());
            if (spawnPoints.Count != 0)
            {
                // attempts caps the loop at the missing count, and each spawn removes a point from
                // spawnPoints. So one pass spawns no more units than there are child spawn points,
                // and a null prefab entry still uses up an attempt.
                int attempts = unitsAmount - generatedCharacters.items.Count;
                while (attempts-- > 0 && spawnPoints.Count > 0 && generatedCharacters.items.Count < unitsAmount)
                {
                    GenerateOneCharacter();
                }
            }
        }
    }

    private void GenerateOneCharacter()
    {
        Transform ch = PossibleCharacters[Random.Range(0, PossibleCharacters.Length)];
        if (ch)
        {
            ch = Runner.Spawn(ch.GetComponent<NetworkObject>()).transform;

            // The index is the point's position among the points still free in this pass, not
            // among all children.
            tempIndex = Random.Range(0, spawnPoints.Count);
            UnitSpawnPoint sPoint = spawnPoints[tempIndex]; spawnPoints.Remove(sPoint);

            ch.position = sPoint.transform.position;
            ch.eulerAngles = sPoint.transform.eulerAngles;
            ch.SetParent(transform);


            // Turning the agent off and on after the teleport makes it attach to the NavMesh at
            // the new position.
            ch.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = false;
            ch.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = true;

            Character character = ch.GetComponent<Character>();
            character.Army = this;
            character.unitSpawnPoint = sPoint;
            character.UnitSpawnPointIndex = tempIndex;
            character.originalPosition = ch.position;

            if (ch)
            {
                generatedCharacters.AddItemDifferentObject(ch);
            }

        }
        // Keeps the count within 0 to maxUnitsAmount and runs the setter again.
        unitsAmount = Mathf.Clamp(unitsAmount, 0, maxUnitsAmount);
    }

    #region FilledSaveDatas
    public ArmySaveData GetSaveData()
    {
        return new ArmySaveData(unitsAmount);
    }
    public void LoadSaveData(ArmySaveData data)
    {
        if (data.amount > 0)
        {
            unitsAmount = data.amount;
        }
        else
        {
            unitsAmount = 0;
        }
    }
    #endregion


    public void OnDrawGizmos()
    {
    }


}

/// <summary>
/// The save form stores only the unit count, and the empty constructor lets a serializer create it.
/// </summary>
[System.Serializable]
public sealed class ArmySaveData
{
    public int amount;
    public ArmySaveData()
    {
    }
    public ArmySaveData(int amount)
    {
        this.amount = amount;
    }
    public ArmySaveData(Army army)
    {
        this.amount = army.unitsAmount;
    }
}
