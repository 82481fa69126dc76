using Fusion;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

[System.Serializable]
public class Wave
{
    [Header("结束日期")]
    public int endDay;
    [Header("进攻敌人")]
    public Transform[] possibleEnemies;
    public int maxEnemies;
    [Header("进攻敌船")]
    public Transform[] possibleEnemyBoats;
    public int maxBoats;
    public Wave(Transform[] enemies, int maxCount)
    {
        possibleEnemies = enemies;
        maxEnemies = maxCount;
    }
}
public partial class GameLogics : MonoBehaviour
{
    public static GameLogics code;
    [SerializeField] 
    public  Wave[] waves;  // 袭击
    [SerializeField] 
    public  Wave[] roamingAttackWaves; // 游荡
    public CommonArray generatedBoats;      // 船
    public CommonArray generatedEnemies;    // 敌人
    public bool boatsGenerated;
    public bool enemiesGenerated;
    public bool enemyAttacked;
    Vector3 previousPos;

    // ---- Siege（袭击）----
    public int nextSiegeDay;    // Day of the next invasion.

    public int roamingAttackCD;     // Time to next roaming attack


    // ---- Revenge ----
    public int revengeCD;


    //////////////////////////////
    public int nextAttckPlayerLocationDay;
    private Wave attackingWave;
    private Location attackingLocation;

    ///////////////////////////
    void Awake()
    {
        // revengeCD and roamingAttackCD drop by one per second in CS, so roamingAttackCD starts at
        // 7000–11999 counted seconds.
        revengeCD = 500;
        nextSiegeDay = 1;
        nextAttckPlayerLocationDay = 5;
        roamingAttackCD = Random.Range(7000, 12000);
        // Only the first instance becomes the static code.
        if (!code)
        {
            code = this;
        }
    }


    void Start()
    {
        Invoke("InitThis", 0.5f);
    }


    void InitThis()
    {
        // Only the host in a game session keeps this object; every other peer destroys it, so
        // raids are scheduled solely on the host.
        if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
        {
            // Update runs once a minute!
            InvokeRepeating("CS60", 60, 60);
            // Update runs once a second!
            InvokeRepeating("CS", 1, 1);
            print("Game Logics Initiated");
        }
        else
        {
            Destroy(gameObject);
        }

    }
    /// <summary>
    /// Integer Random.Range excludes the max. Low lands 3–5 days ahead, Mid 1–3, High always 1, and
    /// VeryHigh always 0, the current day again. The first 1–2 draw stands only for values outside
    /// these cases.
    /// </summary>
    void GetNextSiegeDay()
    {
        int _currentDay = EnviroSkyMgr.instance.GetCurrentDay();
        nextSiegeDay = _currentDay + Random.Range(1, 3);
        switch (Mainframe.code.WorldManager.EnemyRaidDifficulty)
        {
            case EnemyRaidDifficulty.None: //无怪物袭击
                nextSiegeDay = 1000000000;                
                break;
            case EnemyRaidDifficulty.Low:
                nextSiegeDay = _currentDay + Random.Range(3, 6);                
                break;
            case EnemyRaidDifficulty.Mid:
                nextSiegeDay = _currentDay + Random.Range(1, 4);                
                break;
            case EnemyRaidDifficulty.High:
                nextSiegeDay = _currentDay + Random.Range(1, 2);             
                break;
            case EnemyRaidDifficulty.VeryHigh:
                nextSiegeDay = _currentDay + Random.Range(0, 1);
                break;          
        }
    }

    /// <summary>
    /// 实时
    /// </summary>
    void CS()
    {
        // The counters freeze while MapTime is below 10, through day 2, and while raids are off.
        if (WorldScene.code.MapTime < 10)
            return;
        if (EnviroSkyMgr.instance.GetCurrentDay() <= 2) //开始是没有怪物袭击的
        {
            return;
        }
        if (Mainframe.code.WorldManager.EnemyRaidDifficulty == EnemyRaidDifficulty.None) //无怪物袭击
        {
            return;
        }

        revengeCD--;
        roamingAttackCD--;        
        if (roamingAttackCD <= 0)
        {
            roamingAttackCD = Random.Range(7000, 12000);
            CommenceRoamingAttack();
        }
    }
    /// <summary>
    /// 分钟
    /// </summary>
    void CS60()
    {
        if (WorldScene.code.MapTime < 10)
            return;
        // Sieges can start from day 2 onward, one day earlier than CS starts counting down.
        if (EnviroSkyMgr.instance.GetCurrentDay() <= 1) //开始是没有怪物袭击的
        {
            return;
        }
        if (Mainframe.code.WorldManager.EnemyRaidDifficulty == EnemyRaidDifficulty.None) //无怪物袭击
        {            
            return;
        }
        if (EnviroSkyMgr.instance.GetCurrentDay() >= nextSiegeDay)
        {
            // Time to commence siege?
            int _CurrentHour = EnviroSkyMgr.instance.GetCurrentHour();
            // Hours 6 to 24 qualify; earlier hours reset enemyAttacked without rolling.
            if (_CurrentHour >= 6 && _CurrentHour <= 24)
            {
                // Needs a player within 30 units of a player building. The roll happens once a
                // minute: 5% per minute from 06:00 until 16:00, and 20% afterwards.
                if (AnyPlayerAtHome())
                {
                    // Any player at home / near home?
                    if (_CurrentHour >= 6 && _CurrentHour < 16) // 白天只有几率触发
                    {
                        // Daytime will only spawn enemies on a random chance.
                        if (Random.Range(0, 100) < 5)
                        {
                            enemyAttacked = true;
                            // Rescheduling runs before spawning. On VeryHigh nextSiegeDay stays
                            // the current day, so another siege may roll the next minute.
                            GetNextSiegeDay();
                            CommenceSiege();
                        }
                    }
                    else // 夜晚几率稍微加大
                    {
                        // Nighttime will increase chance to spawn enemies.
                        if (Random.Range(0, 100) < 20)
                        {
                            enemyAttacked = true;
                            GetNextSiegeDay();
                            CommenceSiege();
                        }
                    }
                }
            }
            else
            {
                enemyAttacked = false;
            }
        }
        else
        {
            enemyAttacked = false;
            // Not close to time for enemies...
        }
        //---敌人被清理干净 重新刷新
        if(generatedEnemies.items.Count > 0)
        {
            // The raid counts as cleared when every entry is null or tagged "D". The list is then
            // emptied, so the balancer rises once per raid and is capped at 3.
            bool b = true;
            foreach (var e in generatedEnemies.items)
            {
                if (e != null && e.tag != "D")
                {
                    b = false;
                }
            }
            if (b)
            {
                generatedEnemies.ClearItems();
                Global.code.Player.DifficultyBalancer++;
                Global.code.Player.DifficultyBalancer = Mathf.Clamp(Global.code.Player.DifficultyBalancer, 0, 3);
            }
        }
    }
    /// <summary>
    /// Any non-null player dummy within 30 units of any targetable building counts.
    /// </summary>
    bool AnyPlayerAtHome()
    {
        foreach (var item in WorldScene.code.allPlayerDummies.items)
        {
            if (item != null)
            {
                foreach (var buliding in Global.code.TargetablePlayerBuildings)
                {
                    if (buliding != null && Vector3.Distance(item.position, buliding.transform.position) < 30)
                    {
                        return true;
                    }                    
                }
            }
        }
        return false;
    }

    public void CommenceSiege()
    {
        print("Commence Siege！");
        boatsGenerated = false;
        enemiesGenerated = false;
        // Find wave with definitions for the current challenge day.
        generatedBoats.RemoveNullIndex();
        generatedEnemies.RemoveNullIndex();
        Wave wave = waves[waves.Length - 1];
        // Waves are scanned in array order and the first whose endDay is today or later wins, so
        // the array must ascend by endDay. Past the last endDay, the last wave comes again.
        foreach (Wave _wave in waves)
        {
            // Find the first wave whose endDay has not passed yet
            if (EnviroSkyMgr.instance.GetCurrentDay() <= _wave.endDay)
            {
                wave = _wave;
                break;
            }
        }

        // Spawn boats.
        GenerateBoats(wave);
        // Spawn enemies in boats.
        GenerateEnemies(wave, GetSiegeDestination());
    }
    public void CommenceRoamingAttack()
    {
        print("Commence Roaming Attack！");
        boatsGenerated = false;
        enemiesGenerated = false;
        // Find wave with definitions for the current challenge day.
        generatedBoats.RemoveNullIndex();
        generatedEnemies.RemoveNullIndex();
        Wave wave = roamingAttackWaves[roamingAttackWaves.Length - 1];
        foreach (Wave _wave in roamingAttackWaves)
        {
            // Find the first wave whose endDay has not passed yet
            if (EnviroSkyMgr.instance.GetCurrentDay() <= _wave.endDay)
            {
                wave = _wave;
                break;
            }
        }
        // Spawn boats.
        GenerateBoats(wave);
        // Spawn enemies in boats.
        GenerateEnemies(wave, GetSiegeDestination());
    }

    // ---- Get the destinations ----
    Vector3 GetSiegeDestination()
    {
        // Find the player building closest to the local player.
        Transform closestBuilding = Utility.GetNearestObject(Global.code.TargetablePlayerBuildings, FPSPlayer.code.transform);
        // With no buildings, a random player dummy becomes the centre; this needs at least one
        // dummy in the list.
        if (!closestBuilding)
        {
            // No buildings built! Then, attack a random dummy chooser!
            closestBuilding = WorldScene.code.allPlayerDummies.items[Random.Range(0, WorldScene.code.allPlayerDummies.items.Count)];
        }
        // The building will act as a center; we want enemies to attack the building by random, try 30 times.
        Vector3 checkPos = closestBuilding.position;
        // Up to 30 samples within 10 units of the centre, each snapped to the NavMesh within 3. If
        // all of them miss, the centre itself is returned.
        for (int i = 0; i < 30; i++)
        {
            // Get random position!
            if (NavMesh.SamplePosition(closestBuilding.position + Random.insideUnitSphere * 10f, out NavMeshHit hit, 3f, NavMesh.AllAreas))
            {
                checkPos = hit.position;
                break;
            }
        }
        return checkPos;
    }

    void  AttackPlayerLocation()
    {
        Debug.LogError("AttackPlayerLocation !!!!!!!!");
        var faction = WorldScene.code.GetFactionWithID(FactionType.Player);
        int count = 0;
        enemys.Clear();
        if(faction.Locations.Count > 0)
        {
            Debug.LogError("playerFaction.Locations "+ faction.Locations.Count);
            // The wave is built from every spawner of one random player location: all possible
            // characters are pooled and their counts summed.
            attackingLocation = faction.Locations[Random.Range(0, faction.Locations.Count)];
            var Spawner = attackingLocation.ArmySpawners;
            for (int j = 0; j < Spawner.Count; j++)
            {
                enemys.AddRange(Spawner[j].PossibleCharacters);
                count += Spawner[j].maxUnitsAmount;
            }
            attackingWave = new Wave(enemys.ToArray(), count);
            StartCustomWave(attackingWave, attackingLocation.transform.position);
        }

    }
    //攻击自己领地 比较近
    void StartCustomWave(Wave wave, Vector3 destination)
    {
        print("开始进攻基地！Custom Wave");
        boatsGenerated = false;
        enemiesGenerated = false;
        // Find wave with definitions for the current challenge day.
        generatedBoats.RemoveNullIndex();
        generatedEnemies.RemoveNullIndex();
        GenerateEnemies(wave, destination);
    }
    

    public void CancelAttack()
    {
    }


    // ---- Generate enemy boats and units! ----
    void GenerateEnemies(Wave wave, Vector3 destination, int tries = 30)
    {

        if (Mainframe.code.WorldManager.EnemyRaidDifficulty == EnemyRaidDifficulty.None)
            return; //无怪袭击

        // 目的地
        Vector3 targetPos = destination + new Vector3(Random.Range(-220, 220), 0, Random.Range(-220, 220));
        // The spawn centre is the destination offset by -220 to 219 on x and z and fixed at y =
        // 28, so the raycast below starts at y = 128.
        targetPos = new Vector3(targetPos.x, 28, targetPos.z);
        //---- 令所有玩家不在出生范围内 不然怪会卡在地面---目标地点屏蔽
        bool b = false;
        // Any player within 70 units of the candidate point rejects it, keeping spawns away from
        // players.
        foreach (var player in WorldScene.code.allPlayerDummies.items)
        {
            if (player && Vector3.Distance(player.position, targetPos) < 70)
            {
                b = true;
                break;
            }
        }
        if (Physics.Raycast(targetPos + new Vector3(0, 100, 0), Vector3.down, out RaycastHit hit, 2000))
        {
            // Only ground on layers 14 or 4 is accepted as a spawn surface.
            if (hit.collider.gameObject.layer == 14 || hit.collider.gameObject.layer == 4) //Desert(14) and Water(4)
            {
                if (!b) // 不在玩家区域
                {
                    enemiesGenerated = true;
                    // Store the generated enemy units as "generated enemies"!
                    previousPos = hit.point + new Vector3(0, 2, 0);
                    // One extra enemy per additional player, and at least one: maxEnemies 5 with 3
                    // players gives 7.
                    int maxCount = wave.maxEnemies + (WorldScene.code.allPlayerDummies.items.Count - 1);
                    if (maxCount <= 0) 
                        maxCount = 1;
                    for (int i = 0; i < maxCount; i++)
                    {
                        Transform e = wave.possibleEnemies[Random.Range(0, wave.possibleEnemies.Length)];
                        // Spawn and store generated enemies to a list so we can keep track of them!
                        if (e && generatedEnemies.items.Count < 60)  // 60个怪物上限
                        {
                            e = Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.Spawn(e.GetComponent<NetworkObject>()).transform;
                            // An enabled NavMeshAgent holds the transform to its own position, so
                            // the agent is off while the position is set. Re-enabling it places it
                            // at the new spot.
                            e.GetComponent<NavMeshAgent>().enabled = false;
                            e.position = hit.point + new Vector3(Random.Range(-15,15),0,Random.Range(-15, 15));
                            e.GetComponent<NavMeshAgent>().enabled = true;
                            // destination itself is overwritten by the sampled point, so each
                            // later enemy samples around the point chosen for the one before.
                            // Melee units sample within 8 and others within 15.
                            for (int x = 0; x < 10; x++)
                            {
                                Vector3 p;
                                if(e.GetComponent<Character>().weapon.weaponType == WeaponType.Melee)
                                {
                                    p = destination + Random.insideUnitSphere * 8f; //近战
                                }
                                else
	                            {
                                    p = destination + Random.insideUnitSphere * 15f; 
	                            }
                                if (NavMesh.SamplePosition(p,out NavMeshHit _hit, 3f, NavMesh.AllAreas))
                                {
                                    destination =  _hit.position;
                                    break;
                                }
                            }
                            e.GetComponent<Character>().SetGoToTarget(destination);
                            generatedEnemies.AddItem(e);
                        }
                    }

                }
                
            }
        }
        // Each retry rolls a new spawn centre, up to 30 times, until a call finds valid ground
        // away from players.
        if (!enemiesGenerated && tries > 0)
        {
            // Didn't get a valid spawn position, try again!
            GenerateEnemies(wave, destination, tries - 1);
        }
    }

    void GenerateBoats(Wave wave)
    {
        return;
    }

    List<Transform> enemys = new List<Transform>(); //敌对目标
}
