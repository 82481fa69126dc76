/*
 * Controls networked fish with Photon Fusion and a simpler local wolf enemy. For a fish, only the
 * state authority runs the logic. Update picks a state from the target and the aggression mode,
 * then moves the fish toward TargetPoint. ChangeState applies speeds, targets and flags on entry
 * to each state, and UpdateSomeData runs once per second for targeting and timers. Damage arrives
 * as an RPC on all peers, but only the authority lowers Health and sets the networked IsDead flag;
 * that change makes Die run. The wolf chases the nearest player with a CharacterController until
 * the player leaves its sight, then returns home.
 */
using Fusion;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public partial class FishAI : NetworkBehaviour, IDamageable
{
    /// <summary>
    /// Die removes this fish from the spawner's generatedItems and decrements its Amount, on the
    /// state authority only.
    /// </summary>
    public FishSpawner mySpawner;

    public float damage = 30;


    /// <summary>
    /// Every change in this class goes through ChangeState, which returns early when the state is
    /// unchanged, so entry actions run once per switch.
    /// </summary>
    public AnimalState CurState = AnimalState.NoTarget;

    public float maxHealth = 100;

    public List<PossibleItem> PossibleLoots = new List<PossibleItem>();

    [Header("调整表现的数值")]
    public bool OriginAggressive;  //鱼的原始激怒情况，true会主动攻击玩家，false会逃跑

    /// <summary>
    /// Set from OriginAggressive in Awake; RPC_TakeDamage sets it to false for non-aggressive fish,
    /// and Update branches on it between attacking and hiding.
    /// </summary>
    public bool Aggressive;    //鱼的激怒情况，true会主动攻击玩家，false会逃跑

    public float HideHealthRadio; //开始躲避的血量值

    public float MinAfterAttackMoveDis; //撕咬后前往移动目标点的最小直线距离 
    public float MaxAfterAttackMoveDis; //撕咬后前往移动目标点的最大直线距离 

    /// <summary>
    /// weakTimer counts UpdateSomeData calls, which run once a second, so this value is in seconds.
    /// </summary>
    public float WeakTime;  //受伤后虚弱持续时间

    /// <summary>
    /// Multiplied by Time.deltaTime as the Lerp factor that eases RealSwimSpeed toward aminSpeed in
    /// MoveTowards.
    /// </summary>
    public float Accelerate;  //不同速度之间的插值加速度

    public float DeadDorceRadio; //死亡刚塞入原始速度的比值
    /// <summary>
    /// In seconds: PatrolTime adds Time.deltaTime only in NoTarget while the current point is not
    /// yet reached.
    /// </summary>
    public float MaxPatrolTime;  //最长的游动时间，防止卡死

    [Tooltip("可视距离，在包围盒内发现玩家后进行攻击")]
    public float VisibleRange;

    /// <summary>
    /// In AttackPlayer, the distance from TargetPoint (the player raised one unit) to AttackPoint
    /// is compared with this to start one bite animation.
    /// </summary>
    [Tooltip("开始进行撕咬动画播放的地方")]
    public float GargeBiteDis; //撕咬距离

    /// <summary>
    /// While gargeAttacking, damage lands once AttackPoint is closer than this to the player raised
    /// one unit.
    /// </summary>
    [Tooltip("判断攻击成功的距离,测试1.5f为最佳距离，全程都能咬到玩家，玩家没有大范围移动的情况下")]
    public float AttackDis;

    /// <summary>
    /// Together with the maximum below, a float Random.Range gives the seconds between flips of
    /// OnTheSeaSurface.
    /// </summary>
    [Tooltip("切换是否在水面游动的最短时间")]
    public float MinChangeBehaviorTime;

    [Tooltip("切换是否在水面游动的最长时间")]
    public float MaxChangeBehaviorTime;

    [Header("不同状态下的速度和旋转速度")]
    public float NomalSwimSpeed;

    public float NomalRotationSpeed;

    public float AttackSwimSpeed;

    public float AttackRotationSpeed;

    public float EscapeSwimSpeed;

    public float EscapeRotationSpeed;

    /// <summary>
    /// GetRandomPoint and GetWithInPoint choose patrol and escape points inside these bounds.
    /// </summary>
    [Header("界定鱼巡逻和攻击和躲避的范围盒子，放在场景中的")]
    public BoxCollider ZoneOfAction;

    /// <summary>
    /// Players are only chosen or attacked while inside these bounds, and MoveTowards gives up a
    /// chase when AttackPoint rises 1.5 units above their top.
    /// </summary>
    [Header("界定鱼巡逻和攻击和躲避的范围盒子，放在场景中的")]
    public BoxCollider ZoneOfAttacking;

    public Transform AttackPoint;

    public Transform TargetToAttack;

    [HideInInspector]
    public Transform TargetToHide;


    private Animator _animator;
    /// <summary>
    /// Cleared by StopBite, so Update cannot restart AttackPlayer while the Bite swim-away is
    /// running; ChangeState sets it again on entering AttackPlayer or NoTarget.
    /// </summary>
    private bool canAttack;

    /// <summary>
    /// Set on entering AttackPlayer and cleared by the first bite toggle, so each attack run flips
    /// BiteAction at most once.
    /// </summary>
    private bool canBite;

    /// <summary>
    /// Random sign, +1 or -1, that GetWithInPoint applies to all three offsets.
    /// </summary>
    private int gargeValue;

    /// <summary>
    /// TargetPoint is the point MoveTowards steers toward in every moving state.
    /// </summary>
    private Vector3 BirthPlace, TargetPoint;
    /// <summary>
    /// tempAimPos keeps the last GetWithInPoint result; GetRandomPoint returns it, so a missing
    /// ZoneOfAction gives back the previous point.
    /// </summary>
    private Vector3 tempAimPos, tempAimPos1, tempAimPos2, tempAimPos3, tempAimPos4;

    float _DieSpeed; //死亡刚开始的速度

    private bool isWeak;
    private float weakTimer;

    //鱼当前状态下真正移动的活动量，其他状态下会用到差值逼近
    private float RealSwimSpeed;

    //鱼当前状态下的 转向速度，根据转向量决定
    private float _RotationSpeed;

    //鱼当前状态下的 活动值，根据当前状态变化Inspector修改的速度值
    private float aminSpeed;

    /// <summary>
    /// When true, GetWithInPoint puts the point's height on the top face of ZoneOfAction.
    /// </summary>
    private bool OnTheSeaSurface;

    /// <summary>
    /// Both values are in seconds: the timer gains 1 per UpdateSomeData call.
    /// </summary>
    private float OnTheSeaSurfaceTime;
    private float OnTheSeaSurfaceTimer;

    /// <summary>
    /// Used only in NoTarget; once it passes MaxPatrolTime without reaching the point, a new random
    /// point is chosen.
    /// </summary>
    private float PatrolTime;  //记录追踪玩家的时间，超过一定时间就放弃

    [SerializeField]  //测试用用
            float disOfTarget;  //外界控制显示一下

    /// <summary>
    /// Only the state authority lowers it, in RPC_TakeDamage; a value below 1 sets IsDead.
    /// </summary>
    public float Health;

    /// <summary>
    /// Networked; when the change is seen, OnIsDeadChanged calls Die if the new value is true.
    /// </summary>
    [Networked(OnChanged = nameof(OnIsDeadChanged))]
    [SerializeField]
    public bool IsDead { get; set; }
    /// <summary>
    /// True from Bite until StopBite or a hit; Update checks it every frame to apply damage at most
    /// once per bite.
    /// </summary>
    private bool gargeAttacking;


    /// <summary>
    /// Disabled in Start and enabled by Die, so looting through Interact is only offered on a dead
    /// fish.
    /// </summary>
    Interaction interaction;

    /// <summary>
    /// Receives the attacker found by Runner.TryFindObject in RPC_TakeDamage.
    /// </summary>
    private NetworkObject targetHide;

    private void Awake()
    {

        // Cached for the Die and Bite triggers, which the static change callbacks also fire
        // through this field.
        _animator = GetComponent<Animator>();

        isWeak = false;

        //设置初始的激怒状态
        Aggressive = OriginAggressive;

        gargeAttacking = false;
        CanInteract = true;
    }


    /// <summary>
    /// Health is reset on every peer. Only the state authority picks a first point, starts the
    /// one-second UpdateSomeData loop, sets normal speeds and uses predicted interpolation; proxies
    /// use automatic interpolation.
    /// </summary>
    public override void Spawned()
    {
        Health = maxHealth;
        if (Object.HasStateAuthority)
        {
            //初始运动方向是随机的
            SetTargetPos(GetRandomPoint());

            //初始化，每1秒更新一下数据
            InvokeRepeating(nameof(UpdateSomeData), 1f, 1f);

            //初始化需要动画以及旋转的速度
            SetAnimSpeed(NomalSwimSpeed);
            SetRotateSpeed(NomalRotationSpeed);

            IsDead = false;

            GetComponent<NetworkTransform>().InterpolationDataSource = InterpolationDataSources.Predicted;
        }else
        {
            GetComponent<NetworkTransform>().InterpolationDataSource = InterpolationDataSources.Auto;
        }

        //是否在海平面游动切换时间
        OnTheSeaSurfaceTime = Random.Range(MinChangeBehaviorTime, MaxChangeBehaviorTime);
    }

    private void OnDestroy()
    {
        
    }
    /// <summary>
    /// Registers the fish in the world's fish list, which Die removes it from, and keeps its
    /// interaction off until death.
    /// </summary>
    void Start()
    {
        canAttack = true;
        BirthPlace = transform.position;
        WorldScene.code.fishes.AddItem(transform);

        GetComponent<Animator>().enabled = true;

        interaction = GetComponentInChildren<Interaction>();
        interaction.enabled = false;

        //初始运动方向是随机的
        SetTargetPos(GetRandomPoint());
    }

   

    /// <summary>
    /// CanInteract makes looting run only once per fish. Each loot entry is rolled on its own: with
    /// probability 0.3 it drops when the random value in 0 to 1 is below 0.3. Integer Random.Range
    /// excludes its upper bound, so min 1 and max 3 with the +1 gives 1, 2 or 3. Loot goes into the
    /// local player's storage, then the despawn is requested from the state authority.
    /// </summary>
    public void Interact()
    {
        if (CanInteract)
        {
            CanInteract = false;
            interaction.enabled = false;
            for (int i = 0; i < PossibleLoots.Count; i++)
            {
                if (PossibleLoots[i].probability > Random.Range(0f, 1f))
                {
                    Transform loot = PossibleLoots[i].item;
                    int amount = Random.Range(PossibleLoots[i].minCount, PossibleLoots[i].maxCount + 1);
                    // An entry with no item is skipped even if its roll succeeded.
                    if (loot)
                    {
                        loot = Utility.Instantiate(loot, null);
                        loot.GetComponent<Item>().Amount = amount;
                        loot.position = transform.position;
                        Global.code.Player.playerStorage.AddItem(loot, true);
                    }
                }
            }

            RPC_DestroyFish();
        }
    }

    //2022年10月24日 新增鱼的撕咬
    public void Bite()
    {
        if (Object && Object.HasStateAuthority)
        { 
            gargeAttacking = true;
        }
        
    }

    /// <summary>
    /// Restores normal speeds and aims at a point MinAfterAttackMoveDis to MaxAfterAttackMoveDis
    /// away. It then enters Bite, where the fish swims to that point and switches back to
    /// AttackPlayer on arrival; canAttack stays false until then.
    /// </summary>
    public void StopBite()
    {
        if (Object && Object.HasStateAuthority)
        {
            gargeAttacking = false;

            //动画以及旋转速度
            SetAnimSpeed(NomalSwimSpeed);
            SetRotateSpeed(NomalRotationSpeed);

            //撕咬后 继续前往一个 动态的目标点
            SetTargetPos(GetRandomPoint(Random.Range(MinAfterAttackMoveDis, MaxAfterAttackMoveDis)));

            canAttack = false;
            OnTheSeaSurface = false;
            ChangeState(AnimalState.Bite);
        }
    }

    /// <summary>
    /// Only the state authority runs this for a live fish. The first part picks the state from the
    /// target and aggression mode, and the switch then moves the fish for that state.
    /// </summary>
    public void Update()
    {
        if (!Object) return;

        if (!Object.HasStateAuthority) return;

        if (IsDead) return;

        if (Aggressive) //激怒状态
        {
            //目标进入其攻击范围
            if (TargetToAttack && ZoneOfAttacking.bounds.Contains(TargetToAttack.position))
            {
                //使用并行if
                if (canAttack)
                {
                    ChangeState(AnimalState.AttackPlayer);
                }
            }
            else
            {
                // Entering NoTarget also clears TargetToAttack, so a fish whose target left the
                // zone drops it until the next UpdateSomeData.
                if (CurState != AnimalState.NoTarget)
                {
                    ChangeState(AnimalState.NoTarget);
                }
            }

            //鱼在攻击状态，玩家在范围内，嘴跟着玩家移动
            if (gargeAttacking && TargetToAttack)
            {
                // Measured against the target raised one unit. With AttackDis 1.5, a mouth 1.4
                // units from that point deals damage and one 1.6 units away does not.
                if (Vector3.Distance(TargetToAttack.position + new Vector3(0, 1, 0), AttackPoint.position) < AttackDis)
                {
                    Debug.LogError("TargetToAttack " + TargetToAttack.name);
                    PlayerDummy targetToAttack;

                    if (TargetToAttack.TryGetComponent(out targetToAttack))
                    {
                        targetToAttack.TakeDamage(new DamageInfo(damage, transform));
                        Debug.LogError("TargetToAttack  damage" + damage);
                        gargeAttacking = false;  //让鱼咬一次，而不是一直咬
                    }
                }
            }
        }
        else  //防御状态，躲避目标
        {
            // The fish flees while its attacker is within 10 units and returns to patrol
            // otherwise; NoTarget clears TargetToHide, so this check then stops until the next
            // hit.
            if (TargetToHide)
            {
                if (Vector3.Distance(TargetToHide.position, transform.position) < 10)
                {
                    ChangeState(AnimalState.Escape);
                }
                else
                {
                    ChangeState(AnimalState.NoTarget);
                }
            }
        } 

        switch (CurState)
        {
            case AnimalState.AttackPlayer:
                {
                    // Re-aimed every frame so the chase follows the moving player.
                    SetTargetPos(TargetToAttack.position + new Vector3(0, 1, 0));

                    MoveTowards(TargetPoint);

                    //游动动画触发撕咬,只靠判断距离容易出BUG
                    if (Vector3.Distance(TargetPoint, AttackPoint.position) <= GargeBiteDis)
                    {
                        if (canBite)
                        {
                            canBite = false;

                            // Flipping the networked bool rather than setting it true makes every
                            // bite a change, so OnBiteChanged fires the Bite trigger each time.
                            BiteAction = !BiteAction;

                            break;
                        }
                    }

                    break;
                }
            case AnimalState.Bite:
                {
                    if (MoveTowards(TargetPoint))
                    {

                        ChangeState(AnimalState.AttackPlayer);
                    }

                    break;
                }
            case AnimalState.Escape:
                {
                    if (MoveTowards(TargetPoint))
                    {
                        // The integer Range gives 30 to 49 units, and each arrival picks another
                        // point, so the fish keeps fleeing until Update leaves Escape.
                        SetTargetPos(GetRandomPoint(Random.Range(30, 50)));
                    }

                    break;
                }
            case AnimalState.NoTarget:
                {
                    if (MoveTowards(TargetPoint))
                    {
                        SetTargetPos(GetRandomPoint());
                        PatrolTime = 0;
                    }
                    else
                    {
                        PatrolTime += Time.deltaTime;
                        if (PatrolTime > MaxPatrolTime)
                        {
                            PatrolTime = 0;
                            SetTargetPos(GetRandomPoint());
                        }
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// 每秒更新的函数
    /// </summary>
    void UpdateSomeData()
    {
        if (!Object) return;

        if (!Object.HasStateAuthority) return;

        if (IsDead) return;

        //攻击状态，锁定目标
        if (Aggressive)
        {
            SetTargetToAttack();
        }

        if (isWeak)
        {
            // With WeakTime 3, the fourth tick makes the count 4, which is greater than 3, and
            // ends the weak state.
            weakTimer++;
            if (weakTimer > WeakTime)
            {
                isWeak = false;
                weakTimer = 0;
            }
        }


        //表现为 短暂游到海面上  的随机机率
        if (CurState != AnimalState.AttackPlayer && CurState != AnimalState.Bite)
        {
            // This counter is paused during AttackPlayer and Bite. StopBite and entering
            // AttackPlayer force OnTheSeaSurface to false.
            OnTheSeaSurfaceTimer++;
            if (OnTheSeaSurfaceTimer > OnTheSeaSurfaceTime)
            {
                OnTheSeaSurfaceTimer = 0;
                OnTheSeaSurfaceTime = Random.Range(MinChangeBehaviorTime, MaxChangeBehaviorTime);
                OnTheSeaSurface = !OnTheSeaSurface;
            }
        }
    }

    //改变状态
    public void ChangeState(AnimalState _sharkState)
    {
        if (!Object) return;

        if (!Object.HasStateAuthority) return;

        if (CurState == _sharkState)
        {
            return;
        }

        CurState = _sharkState;

        switch (_sharkState)
        {
            case AnimalState.AttackPlayer:
                {
                    SetAnimSpeed(AttackSwimSpeed);
                    SetRotateSpeed(AttackRotationSpeed);
                    canAttack = true;
                    canBite = true;
                    OnTheSeaSurface = false;

                    break;
                }

            // Zero speeds keep MoveTowards from easing speed up again, and the Die trigger plays
            // on the authority.
            case AnimalState.Dead:
                {
                    SetAnimSpeed(0);
                    SetRotateSpeed(0);
                    _animator.SetTrigger("Die");

                    break;
                }

            case AnimalState.Escape:
                {
                    SetTargetPos(GetRandomPoint(Random.Range(30, 50)));

                    SetAnimSpeed(EscapeSwimSpeed);
                    SetRotateSpeed(EscapeRotationSpeed);

                    break;
                }
            case AnimalState.NoTarget:
                {
                    canAttack = true;
                    SetAnimSpeed(NomalSwimSpeed);
                    SetRotateSpeed(NomalRotationSpeed);

                    SetTargetPos(GetRandomPoint());

                    // Only the target for the current mode is cleared, so a passive fish keeps no
                    // attack target and an aggressive one keeps no hide target.
                    if (Aggressive)
                    {
                        TargetToAttack = null;
                    }
                    else
                    {
                        TargetToHide = null;
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// 设置运动目标点
    /// </summary>
    public void SetTargetPos(Vector3 pos)
    {
        TargetPoint = pos;
    }

    /// <summary>
    /// 设置鱼的动画活跃度
    /// </summary>
    void SetAnimSpeed(float speed)
    {
        aminSpeed = speed;
    }

    /// <summary>
    /// 设置鱼的转向速度
    /// </summary>
    void SetRotateSpeed(float speed)
    {
        _RotationSpeed = speed;
    }


    /// <summary>
    /// 获取可以攻击的目标
    /// </summary>
    void SetTargetToAttack()
    {
        if (CurState == AnimalState.Dead)  //已经死亡
        {
            return;
        }
        TargetToAttack = GetNearestVisibleTargets();
    }

    /// <summary>
    /// 持续接近某个向量
    /// </summary>
    /// <param name="point"></param>
    /// <returns></returns>
    bool MoveTowards(Vector3 point, float reachedPointDistance = 1.5f)
    {
        if (IsDead)  //已经死亡
        {
            return true;
        }

        //如果与目标的距离小于设定的值，到达目标点。
        if (Vector3.Distance(point, transform.position) <= reachedPointDistance)
        {
            return true;
        }

        Quaternion desiredRotation;

        desiredRotation = Quaternion.LookRotation(point - transform.position);

        RealSwimSpeed = Mathf.Lerp(RealSwimSpeed, aminSpeed, Time.deltaTime * Accelerate);

        if (CurState != AnimalState.Dead)
        {
            // The fish moves along its current facing, not straight at the point, so it swims in
            // curves while the rotation catches up.
            transform.position += transform.forward * RealSwimSpeed * Time.deltaTime;

            transform.rotation = Quaternion.Lerp(transform.rotation, desiredRotation, Time.deltaTime * _RotationSpeed);
        }

        //追击、撕咬或死亡时，鱼头超出攻击范围上方就放弃追击
        if (CurState == AnimalState.AttackPlayer || CurState == AnimalState.Bite || CurState == AnimalState.Dead)
        {
            // The chase ends when the mouth is 1.5 units or more above the zone's top. For a
            // center y of 0 and extents y of 5, a mouth at 6.5 gives 1.5 and switches to NoTarget.
            if ((AttackPoint.position.y - (ZoneOfAttacking.bounds.center.y + ZoneOfAttacking.bounds.extents.y)) >= 1.5)
            {
                ChangeState(AnimalState.NoTarget);
            }
        }

        return false;
    }


    //找一个以本体为中心的前后左右 dis的距离的 满足条件的坐标点
    public Vector3 GetRandomPoint(float dis = 0)
    {
        if (dis != 0)
        {
            tempAimPos1 = transform.position + dis * transform.TransformDirection(new Vector3(1, 0, 0)).normalized;
            if (ZoneOfAction.bounds.Contains(tempAimPos1))
            {
                return tempAimPos1;
            }

            tempAimPos2 = transform.position + dis * transform.TransformDirection(new Vector3(-1, 0, 0)).normalized;
            if (ZoneOfAction.bounds.Contains(tempAimPos2))
            {
                return tempAimPos2;
            }

            tempAimPos3 = transform.position + dis * transform.TransformDirection(new Vector3(0, 0, 1)).normalized;
            if (ZoneOfAction.bounds.Contains(tempAimPos3))
            {
                return tempAimPos3;
            }

            tempAimPos4 = transform.position + dis * transform.TransformDirection(new Vector3(0, 0, -1)).normalized;
            if (ZoneOfAction.bounds.Contains(tempAimPos4))
            {
                return tempAimPos4;
            }
            else
            {
                GetWithInPoint();
            }
        }
        else
        {
            GetWithInPoint();
        }
        
        return tempAimPos;
    }

    /// <summary>
    /// One sign is shared by all axes, so each offset lies within half the extents on the same side
    /// of the center. Example: with center (0,0,0), extents (10,4,10) and sign -1, x and z fall in
    /// -5 to 0 and y in -2 to 0. At the surface, y is 4.
    /// </summary>
    private void GetWithInPoint()
    {
        if (!ZoneOfAction)
        {
            return;
        }

        gargeValue = Random.Range(0, 1f) > 0.5f ? 1 : -1;
        if (OnTheSeaSurface)
        {
            tempAimPos = new Vector3(ZoneOfAction.bounds.center.x + gargeValue * Random.Range(0, ZoneOfAction.bounds.extents.x / 2)
                    , ZoneOfAction.bounds.center.y + ZoneOfAction.bounds.extents.y
                    , ZoneOfAction.bounds.center.z + gargeValue * Random.Range(0, ZoneOfAction.bounds.extents.z / 2));
        }
        else
        {
            tempAimPos = new Vector3(ZoneOfAction.bounds.center.x + gargeValue * Random.Range(0, ZoneOfAction.bounds.extents.x / 2)
                    , ZoneOfAction.bounds.center.y + gargeValue * Random.Range(0, ZoneOfAction.bounds.extents.y / 2)
                    , ZoneOfAction.bounds.center.z + gargeValue * Random.Range(0, ZoneOfAction.bounds.extents.z / 2));
        }
    }


    /// <summary>
    /// True from Awake until the first Interact call.
    /// </summary>
    bool CanInteract;
    /// <summary>
    /// Runs on each peer through OnIsDeadChanged. It unregisters the fish and enables looting. The
    /// authority frees the spawner slot and enters Dead, while other peers only fire the Die
    /// trigger; the animator is then switched off on all of them.
    /// </summary>
    public void Die(bool needAnimatorOff = true)
    {
        //针对鱼的交互
        WorldScene.code.fishes.RemoveItem(transform);
        interaction.enabled = true;


        if (Object && Object.HasStateAuthority)
        {
            // CheckItem keeps Amount from being decremented for a fish the spawner no longer
            // lists.
            if (mySpawner && mySpawner.generatedItems.CheckItem(transform))
            {
                mySpawner.generatedItems.RemoveItem(transform);
                mySpawner.Amount--;
            }

            ChangeState(AnimalState.Dead);
        }else
        {
            //客机表现模型表现
            _animator.SetTrigger("Die");
        }

        //将动画系统关闭
        _animator.enabled = false;
    }

    /// <summary>
    /// Flipped on each bite; OnBiteChanged fires the animation on the peers that see the change.
    /// </summary>
    [Networked(OnChanged = nameof(OnBiteChanged))]
    [SerializeField]
    public bool BiteAction { get; set; }

    /// <summary>
    /// Any peer may call this; it runs on the state authority, which despawns the fish for
    /// everyone.
    /// </summary>
    [Rpc(RpcSources.StateAuthority | RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_DestroyFish()
    {
        Runner.Despawn(Object);
    }

    /// <summary>
    /// 获取 可视范围内 的 最近的 目标
    /// </summary>
    /// <returns></returns>
    Transform GetNearestVisibleTargets()
    {
        List<Transform> temp = new List<Transform>();
        foreach (Transform _targets in WorldScene.code.allPlayerDummies.items)
        {
            if (_targets)
            {
                if (_targets.tag != "D")
                {
                    if (ZoneOfAttacking.bounds.Contains(_targets.position))
                    {
                        temp.Add(_targets);
                    }
                }

            }
        }
        if (temp.Count > 0)
        {
            return Utility.GetNearestObject(temp, transform, 10000);
        }
        return null;
    }

    //被攻击后，执行的函数
    public void TakeDamage(DamageInfo damageInfo)
    {
        if (IsDead) return;

        PlayerCharacter player;
        if (damageInfo.Source.TryGetComponent(out player))
        {
            RPC_TakeDamage(damageInfo.Damage, player.playerDummy.Object.Id, damageInfo.ContactPoint);
        }
    }

    /// <summary>
    /// Runs on all peers. Only the authority changes health and behaviour, while every peer shows
    /// the impact effect at the contact point.
    /// </summary>
    [Rpc(RpcSources.All | RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_TakeDamage(float point, NetworkId id, Vector3 ContactPoint)
    {
        if (Object.HasStateAuthority)
        {
            Health -= point;
            // Only fish that start passive switch to fleeing their attacker; aggressive fish keep
            // attacking when hit.
            if (OriginAggressive == false)  //不主动攻击玩家才设置
            {
                if (Runner.TryFindObject(id, out targetHide))
                {
                    TargetToHide = targetHide.transform;
                    Aggressive = false;
                    TargetToAttack = null;
                    ChangeState(AnimalState.Escape);
                }
            }

            //被子弹击中虚弱
            isWeak = true;

            // With 100 health and 30 damage per hit, health goes 70, 40, 10, and the fourth hit
            // brings it to -20 and death; 0.5 health also counts as dead.
            if (Health < 1)
            {
                IsDead = true;
            }

        }

        Ballistics.PoolingManager.instance.Get(GetComponent<Ballistics.BallisticObject>().ballisticMaterial.impactObject.gameObject, ContactPoint, 2f);
    }

    /// <summary>
    /// Only a change to true acts, so the fish does not revive when the flag turns false.
    /// </summary>
    static private void OnIsDeadChanged(Changed<FishAI> changed)
    {
        if (changed.Behaviour.IsDead == true)
        {
            changed.Behaviour.Die();
        }
    }

    //直接监听Bite的变化
    static private void OnBiteChanged(Changed<FishAI> changed)
    {
        changed.Behaviour._animator.SetTrigger("Bite");
    }
}


[RequireComponent(typeof(CharacterController))]
public partial class Wolf : MonoBehaviour, IDamageable
{
    //敌人的各种状态
    public enum EnermyState
    {
        Idle,    //闲置状态
        Attack,  //攻击状态
        RunAway, //已经没有使用
        Dead,    //死了的状态
        Homing   //回家的状态
    }

    public EnermyState State;
    public Transform AttackPoint;

    public float Damage;
    public float AttackDis;

    //追踪玩家的速度
    public float MoveSpeed = 4.0f;

    //转向的速度
    public float RotateSpeed = 10.0f;

    //播放攻击动画的冷却时间
    public float AttackSpeed = 1.0f;

    //攻击的范围
    public float AttackRange = 2.0f;

    //最大可侦查距离
    public float SightRange = 10.0f;

    //给攻击用的计时器
    float mAttackCooldown = 0.0f;

    //追踪的目标
    public Transform mTargetTransform = null;

    //角色控制器
    private CharacterController mController = null;

    //Animator 组件，控制动画
    private Animator mCreatureAnimator = null;

    /// <summary>
    /// Recorded in Awake; Homing runs back here and switches to Idle within 1 unit.
    /// </summary>
    private Vector3 mHomePosition;

    //初始化各种组件
    void Awake()
    {
        mController = GetComponent<CharacterController>();
        mHomePosition = transform.position;
        mCreatureAnimator = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        //获取附近的玩家
        SetTargetToAttack();

        //减少计时器的数值
        mAttackCooldown -= Time.deltaTime;

        // 计时器小于0时，设置为0
        if (mAttackCooldown <= 0)
        {
            // Clamping to exactly 0 lets Attack test for the end of the cooldown with ==.
            mAttackCooldown = 0;
        }

        //根据类型，调用不同的方法
        switch (State)
        {
            case EnermyState.Idle: Idle(); break;
            case EnermyState.Attack: Attack(); break;
            case EnermyState.Dead: Dead(); break;
            case EnermyState.Homing: Homing(); break;
        }
    }

    /// <summary>
    /// Only switches to Attack once Update's SetTargetToAttack has found a target and it is within
    /// SightRange.
    /// </summary>
    void Idle()
    {
        //如果在警戒范围内，将状态改为攻击状态
        if (mTargetTransform && Vector3.Distance(transform.position, mTargetTransform.position) <= SightRange)
        {
            State = EnermyState.Attack;
        }
        //播放待机动画
        mCreatureAnimator.SetFloat("Speed", 0);
    }

    /// <summary>
    /// Within AttackRange, the wolf turns toward the target. When the cooldown is 0, it attacks,
    /// dealing damage only if the target raised 1.5 units is within AttackDis of AttackPoint;
    /// otherwise it holds the ready pose. With AttackSpeed 1, that is at most one attack per
    /// second. Beyond range but within sight it runs at the target, and further away it goes home.
    /// </summary>
    void Attack()
    {
        var tempdis = Vector3.Distance(transform.position, mTargetTransform.position);
        if (tempdis <= AttackRange)
        {
            //看向玩家
            var _direction = mTargetTransform.position - transform.position;
            var iRotation = Quaternion.LookRotation(_direction);
            transform.rotation = Quaternion.Slerp(transform.rotation, iRotation, RotateSpeed * Time.deltaTime);

            if (mAttackCooldown == 0)
            {
                //播放攻击动画
                mCreatureAnimator.SetBool("ReadyToAttack", false);
                mCreatureAnimator.SetTrigger("Attack");
                //造成伤害 
                if (Vector3.Distance(mTargetTransform.position + new Vector3(0, 1.5f, 0), AttackPoint.position) < AttackDis)
                {
                    PlayerDummy targetToAttack;

                    if (mTargetTransform.TryGetComponent(out targetToAttack))
                    {
                        targetToAttack.TakeDamage(new DamageInfo(Damage, transform));
                    }
                }

                //重置计时器
                mAttackCooldown = AttackSpeed;
            }
            else
            {
                mCreatureAnimator.SetFloat("Speed", 1);
                mCreatureAnimator.SetBool("ReadyToAttack", true);
            }
        }
        else if (tempdis < SightRange)
        {
            RunTo(mTargetTransform.position);
        }
        else
        {
            // The target is kept while homing, because SetTargetToAttack only searches when it is
            // null; Idle can restart the attack once that target comes within sight.
            State = EnermyState.Homing;
        }
    }

    void Dead()
    {
        mCreatureAnimator.SetTrigger("Die");
    }

    //回家的动画
    void Homing()
    {
        if (Vector3.Distance(mHomePosition, transform.position) > 1.0f)
        {
            RunTo(mHomePosition);
        }
        else
        {
            State = EnermyState.Idle;
        }
    }

    /// <summary>
    /// Rotation turns gradually, but movement uses the full look rotation iRotation, so the wolf
    /// heads straight at the point. SimpleMove takes speed in units per second and applies gravity.
    /// </summary>
    void RunTo(Vector3 iPosition)
    {
        //播放动画
        mCreatureAnimator.SetFloat("Speed", 1);

        //看向某个点
        var _direction = iPosition - transform.position;
        var iRotation = Quaternion.LookRotation(_direction);
        transform.rotation = Quaternion.Slerp(transform.rotation, iRotation, RotateSpeed * Time.deltaTime);

        mController.SimpleMove(iRotation * Vector3.forward * MoveSpeed);

    }
    public void TakeDamage(DamageInfo damageInfo)
    {

    }

    /// <summary>
    /// The first target found is kept; a new search only runs once the field is null, which
    /// includes a destroyed target.
    /// </summary>
    void SetTargetToAttack()
    {
        if (mTargetTransform != null)
        {
            return;
        }

        mTargetTransform = GetNearestVisibleTargets();
    }

    /// <summary>
    /// 获取 可视范围内 的 最近的 目标
    /// </summary>
    /// <returns></returns>
    Transform GetNearestVisibleTargets()
    {
        List<Transform> temp = new List<Transform>();
        foreach (Transform _targets in WorldScene.code.allPlayerDummies.items)
        {
            if (_targets)
            {
                if (_targets.tag != "D")
                {
                    if (Vector3.Distance(_targets.position, transform.position) <= SightRange)
                    {
                        temp.Add(_targets);
                    }
                }

            }
        }
        if (temp.Count > 0)
        {
            return Utility.GetNearestObject(temp, transform, 10000);
        }
        return null;
    }
}
