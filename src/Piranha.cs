/*
 * A school fish that patrols a box zone, chases and bites a player, takes damage, dies and then
 * yields loot. Only the state authority runs the behaviour: Update picks a state from where
 * TargetToAttack is, then drives MoveTowards to TargetPoint, while ChangeState applies each
 * state's speeds and side effects on entry. A repeating CS call picks the nearest player and hands
 * it to every fish of the same spawner. Damage reaches the authority by RPC; the networked IsDead
 * flag calls Die, which turns the body physical and enables Interact for looting and despawning.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using VisualDesignCafe.Rendering.Nature;
using Random = UnityEngine.Random;


/// <summary>
/// 巡逻的流程是，随机行进方向，直到当前位置和目的地的距离小于一个数
/// </summary>
public partial class Piranha : NetworkBehaviour, IDamageable
{
    /// <summary>
    /// Health is reset to this value in Spawned.
    /// </summary>
    [Header("调整表现的数值")]
    public float maxHealth = 100f;    

    /// <summary>
    /// Multiplied by Runner.DeltaTime as the lerp factor that eases RealSwimSpeed toward aminSpeed;
    /// larger values reach the target speed sooner.
    /// </summary>
    public float Accelerate; //加速度的控制参数
    /// <summary>
    /// Die applies an impulse of this ratio times forward times the current swim speed, e.g. 2 * 3
    /// gives an impulse of 6.
    /// </summary>
    public float DeadDorceRadio; //死亡力的控制参数
    /// <summary>
    /// Seconds of patrol travel after which a new point is chosen even if the fish has not arrived.
    /// </summary>
    public float MaxPatrolTime;

    /// <summary>
    /// Compared with the straight distance to the target, and only while canAttack is true.
    /// </summary>
    [Tooltip("可视距离，在包围盒内发现玩家后进行攻击")]
    public float VisibleRange;


    /// <summary>
    /// MoveTowards reports arrival within this distance, which also decides when a bite is
    /// triggered.
    /// </summary>
    public float ArriveDis;


    public float AttackInterval; // 攻击CD，完成了一轮攻击后需要经历这个时间后才能开始下一轮攻击
    /// <summary>
    /// Measured from AttackPoint to the target raised 1.5 units, only at the moment the Bite state
    /// is entered.
    /// </summary>
    public float AttackDis; // 离玩家多远时进行攻击

    [Header("不同状态下的速度和旋转速度")]
    public float NomalSwimSpeed;

    public float NomalRotationSpeed;


    public float AttackSwimSpeed;

    public float AttackRotationSpeed;

    public float damage = 30f;

    /// <summary>
    /// canAttack goes false after a bite until the cooldown ends; canBite allows one bite toggle
    /// per entry into AttackPlayer.
    /// </summary>
    private bool canAttack;
    private bool canBite;

    /// <summary>
    /// One sign for all three axes, so random points fall only in the all-positive or all-negative
    /// corner of the zone centre.
    /// </summary>
    private int gargeValue;

    private Vector3 BirthPlace, TargetPoint;
    /// <summary>
    /// tempAimPos keeps the last in-zone random point and is returned again if the zone is missing;
    /// the numbered ones are candidate points.
    /// </summary>
    private Vector3 tempAimPos, tempAimPos1, tempAimPos2, tempAimPos3, tempAimPos4;

    private float _DieSpeed;

    private float RealSwimSpeed; // 鱼当前的游泳速度

    private float _RotationSpeed;

    /// <summary>
    /// Target speed set per state; the real speed eases toward it.
    /// </summary>
    private float aminSpeed;

    private float PatrolTime;

    private float attackGargeTime;

    /// <summary>
    /// Its bounds limit target detection, random destinations and the height check in MoveTowards.
    /// </summary>
    [Header("界定鱼巡逻和攻击和躲避的范围盒子，放在场景中的")]
    public BoxCollider ZoneOfAction;

    /// <summary>
    /// Its generatedItems list is the school that shares one target; Die removes this fish from it.
    /// </summary>
    [HideInInspector] public FishSpawner FishSpawner;

    /// <summary>
    /// Not networked; only the state authority changes it.
    /// </summary>
    public AnimalState CurState = AnimalState.NoTarget;

    public Transform AttackPoint; //鱼的嘴部，进行攻击的位置
    public Transform TargetToAttack; //需要攻击的目标

    private Rigidbody _rigidbody;
    private Animator _animator;

    private Interaction interaction;
    private Outline outline;


    [SerializeField] private float disOfTarget;


    /// <summary>
    /// Not networked; lowered only inside RPC_TakeDamage on the state authority.
    /// </summary>
    public float Health;

    /// <summary>
    /// Each entry is rolled on its own in Interact, so several can drop at once.
    /// </summary>
    public List<PossibleItem> PossibleLoots = new();
    
    [Networked(OnChanged = nameof(OnIsDeadChanged))]
    public bool IsDead { get; set; }

    [Networked(OnChanged = nameof(OnSpeedFactorChanged))]
    public float SpeedFactor { get; set; }

    /// <summary>
    /// Toggled rather than set, so every bite is a change that fires OnBiteChanged.
    /// </summary>
    [Networked(OnChanged = nameof(OnBiteChanged))]
    public bool BiteAction { get; set; }

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _rigidbody = GetComponent<Rigidbody>();
        interaction = GetComponent<Interaction>();
        outline = GetComponent<Outline>();
    }

    /// <summary>
    /// Health is set on every peer; only the authority picks the first destination and starts CS
    /// once per second after a one second delay.
    /// </summary>
    public override void Spawned()
    {
        Health = maxHealth;
        if (Object.HasStateAuthority)
        {
            SpeedFactor = 1;
            SetTargetPos(GetRandomPoint());
            InvokeRepeating(nameof(CS), 1, 1);
            SetAnimSpeed(NomalSwimSpeed);
            SetRotateSpeed(NomalRotationSpeed);
        }
    }
    /// <summary>
    /// Kinematic and gravity-free so movement is done through the transform; looting stays off
    /// until Die enables it.
    /// </summary>
    private void Start()
    {
        canAttack = true;
        BirthPlace = transform.position;
        WorldScene.code.fishes.AddItem(transform);
        _animator.enabled = true;
        if (interaction)
        {
            interaction.enabled = false;
        }
        if (outline)
        {
            outline.enabled = false;
        }

        _rigidbody.isKinematic = true;
        _rigidbody.useGravity = false;
    }


    /// <summary>
    /// Each entry drops when its probability beats a uniform roll; maxCount + 1 makes the integer
    /// range inclusive, so min 1 and max 3 yields 1 to 3. Items go to the local player's storage
    /// before the fish is despawned.
    /// </summary>
    public void Interact()
    {
        for (int i = 0; i < PossibleLoots.Count; i++)
        {
            if (PossibleLoots[i].probability > Random.Range(0f, 1f))
            {
                Transform loot = PossibleLoots[i].item;
                int count = Random.Range(PossibleLoots[i].minCount, PossibleLoots[i].maxCount + 1);
                if (loot)
                {
                    loot = Utility.Instantiate(loot, null);
                    loot.GetComponent<Item>().Amount = count;
                    loot.position = transform.position;
                    Global.code.Player.playerStorage.AddItem(loot);
                }
            }
        }

        interaction.enabled = false;

        RPC_DestroyFish();
    }

    
    /// <summary>
    /// Any peer may call this, but only the state authority despawns.
    /// </summary>
    [Rpc(sources: RpcSources.All, targets: RpcTargets.All, Channel = RpcChannel.Reliable)]
    public void RPC_DestroyFish()
    {
        if (HasStateAuthority) Runner.Despawn(Object);
    }
    

    /// <summary>
    /// Entering Bite is what applies damage; see ChangeState.
    /// </summary>
    public void Bite()
    {
        if (Object && Object.HasStateAuthority)
        {
            ChangeState(AnimalState.Bite);
        }
    }

    
    
    public void Update()
    {
        if (!Object)
        {
            return;
        }
        if (!Object.HasStateAuthority)
        {
            return;
        }

        if (CurState == AnimalState.Dead)
        {
            return;
        }

        // The target counts as inside only when its position raised 1.5 units lies in the zone;
        // the same raised point is the aim point.
        if (TargetToAttack && ZoneOfAction.bounds.Contains(TargetToAttack.position + new Vector3(0, 1.5f, 0)))
        {
            {
                disOfTarget = Vector3.Distance(TargetToAttack.position, transform.position);
                // ChangeState ignores a repeat of the current state, so this does not reset
                // canBite every frame.
                if (canAttack && disOfTarget < VisibleRange)
                {
                    ChangeState(AnimalState.AttackPlayer);
                }

                // After a bite the cooldown accumulates; reaching AttackInterval re-enters
                // AttackPlayer, which restores canAttack and canBite.
                if (!canAttack)
                {
                    attackGargeTime += Time.deltaTime;

                    if (attackGargeTime >= AttackInterval)
                    {
                        ChangeState(AnimalState.AttackPlayer);
                    }
                }


                // A target tagged "D" drops the fish back to patrolling.
                if (TargetToAttack.tag == "D")
                {
                    ChangeState(AnimalState.NoTarget);
                }
            }
        }
        else if (CurState != AnimalState.NoTarget)
        {
            ChangeState(AnimalState.NoTarget);
        }


        switch (CurState)
        {
            // The aim point follows the moving player each frame; on arrival the BiteAction toggle
            // makes every peer play the bite animation.
            case AnimalState.AttackPlayer:
                SetTargetPos(TargetToAttack.position + new Vector3(0, 1.5f, 0));
                if (MoveTowards(TargetPoint) && canBite)
                {
                    canBite = false;
                    BiteAction = !BiteAction;
                }

                break;
            // Keeps swimming to the last aim point and resumes the chase on arrival.
            case AnimalState.Bite:
                if (MoveTowards(TargetPoint))
                {
                    ChangeState(AnimalState.AttackPlayer);
                }

                break;
            // Integer Random.Range gives 30 to 49 units.
            case AnimalState.Escape:
                if (MoveTowards(TargetPoint))
                {
                    SetTargetPos(GetRandomPoint(Random.Range(30, 50)));
                }

                break;
            // A new point is picked on arrival or once MaxPatrolTime is exceeded.
            case AnimalState.NoTarget:
                if (MoveTowards(TargetPoint))
                {
                    SetTargetPos(GetRandomPoint());
                    PatrolTime = 0;
                }
                else
                {
                    PatrolTime += Runner.DeltaTime;
                    if (PatrolTime > MaxPatrolTime)
                    {
                        PatrolTime = 0;
                        SetTargetPos(GetRandomPoint());
                    }
                }

                break;
            case AnimalState.Dead:
                break;
            case AnimalState.DeadSink:
                break;
            default:
                break;
        }
    }


    // 单机部分
    #region Single

    private void CS()
    {
        if (!Object)
        {
            return;
        }
        if (!Object.HasStateAuthority)
        {
            return;
        }

        if (IsDead)
        {
            return;
        }
        SetTargetToAttack();
    }

    /// <summary>
    /// Returns early when the state is unchanged, so entry effects run once per transition.
    /// </summary>
    public void ChangeState(AnimalState _sharkState)
    {
        if (!Object)
        {
            return;
        }
        if (!Object.HasStateAuthority)
        {
            return;
        }

        if (CurState == _sharkState)
        {
            return;
        }
        CurState = _sharkState;


        switch (_sharkState)
        {
            case AnimalState.AttackPlayer:
                SetAnimSpeed(AttackSwimSpeed);
                SetRotateSpeed(AttackRotationSpeed);
                canAttack = true;
                canBite = true;
                break;
            case AnimalState.Bite:
                // Damage only if the raised target is within AttackDis of the mouth right now and
                // carries a PlayerDummy.
                if (Vector3.Distance(TargetToAttack.position + new Vector3(0, 1.5f, 0), AttackPoint.position) < AttackDis && TargetToAttack.TryGetComponent(out PlayerDummy dummy))
                {
                    dummy.TakeDamage(new DamageInfo(damage, transform));
                }

                attackGargeTime = 0;
                canAttack = false;
                break;
            case AnimalState.Dead:
                SetAnimSpeed(0);
                SetRotateSpeed(0);
                // Other peers get this trigger from Die instead.
                _animator.SetTrigger("Die");
                break;
            case AnimalState.NoTarget:
                canAttack = true;
                SetAnimSpeed(NomalSwimSpeed);
                SetRotateSpeed(NomalRotationSpeed);
                SetTargetPos(GetRandomPoint());
                // Clearing the target lets the next CS tick choose a new one.
                TargetToAttack = null;
                break;
            case AnimalState.DeadSink:
                break;
            default:
                break;
        }
    }

    public void SetTargetPos(Vector3 pos)
    {
        TargetPoint = pos;
    }

    private void SetAnimSpeed(float speed)
    {
        aminSpeed = speed;
    }

    private void SetRotateSpeed(float speed)
    {
        _RotationSpeed = speed;
    }

    /// <summary>
    /// Runs only with no target while patrolling; the result, even null, is copied to every live
    /// fish of the spawner, including this one.
    /// </summary>
    private void SetTargetToAttack()
    {
        if (TargetToAttack != null)
        {
            return;
        }

        if (CurState != AnimalState.NoTarget)
        {
            return;
        }

        TargetToAttack = GetNearestVisibleTargets();

        // 循环层级执行，因为之后的实现逻辑如果不采用循环层级执行的话，会导致七条鱼各自有各自道理，反而效果并不一致
        for (int i = 0; i < FishSpawner.generatedItems.items.Count; i++)
        {
            if (FishSpawner.generatedItems.items[i] == null)
            {
                continue;
            }

            FishSpawner.generatedItems.items[i].GetComponent<Piranha>().TargetToAttack = TargetToAttack;
        }
    }


    /// <summary>
    /// Returns true when within ArriveDis or dead; otherwise the fish moves along its current
    /// forward while turning toward the point, so it swims in a curve rather than straight.
    /// </summary>
    bool MoveTowards(Vector3 point)
    {
        if (IsDead)
        {
            return true;
        }

        if (Vector3.Distance(point, transform.position) <= ArriveDis)
        {
            return true;
        }

        Quaternion old = Quaternion.LookRotation(point - transform.position);
        RealSwimSpeed = Mathf.Lerp(RealSwimSpeed, aminSpeed, Runner.DeltaTime * Accelerate);
        transform.position += transform.forward * RealSwimSpeed * Time.deltaTime;
        transform.rotation = Quaternion.Lerp(transform.rotation, old, Time.deltaTime * _RotationSpeed);

        // Animator speed is swim speed / 4 clamped to 0.3..2, e.g. 6 gives 1.5 and 0.8 gives 0.3.
        SpeedFactor = Mathf.Clamp(RealSwimSpeed / 4, 0.3f, 2);

        if (CurState == AnimalState.NoTarget || CurState == AnimalState.Bite || CurState == AnimalState.Dead)
        {
            // With the zone top at y 5, a mouth at y 6.5 triggers NoTarget; when already in
            // NoTarget, ChangeState returns without change.
            if ((AttackPoint.position.y - (ZoneOfAction.bounds.center.y + ZoneOfAction.bounds.extents.y)) >= 1.5f)
            {
                ChangeState(AnimalState.NoTarget);
            }
        }

        return false;
    }


    /// <summary>
    /// With dis 0 a random inner point is used; otherwise right, left, forward and back at dis are
    /// tried in that order, and the first inside the zone wins, else the random point.
    /// </summary>
    public Vector3 GetRandomPoint(float dis = 0)
    {
        if (dis != 0)
        {
            tempAimPos1 = transform.position + (dis * transform.TransformDirection(new Vector3(1, 0, 0)).normalized);
            if (ZoneOfAction.bounds.Contains(tempAimPos1))
            {
                return tempAimPos1;
            }

            tempAimPos2 = transform.position + (dis * transform.TransformDirection(new Vector3(-1, 0, 0)).normalized);
            if (ZoneOfAction.bounds.Contains(tempAimPos2))
            {
                return tempAimPos2;
            }

            tempAimPos3 = transform.position + (dis * transform.TransformDirection(new Vector3(0, 0, 1)).normalized);
            if (ZoneOfAction.bounds.Contains(tempAimPos3))
            {
                return tempAimPos3;
            }

            tempAimPos4 = transform.position + (dis * transform.TransformDirection(new Vector3(0, 0, -1)).normalized);
            if (ZoneOfAction.bounds.Contains(tempAimPos4))
            {
                return tempAimPos4;
            }

            GetWithInPoint();
        }
        else
        {
            GetWithInPoint();
        }

        return tempAimPos;
    }


    void GetWithInPoint()
    {
        if (!ZoneOfAction)
        {
            return;
        }

        gargeValue = Random.Range(0f, 1f) > 0.5f ? 1 : -1;
        // Each axis offset is at most half the extent, e.g. centre 0, extent 10, sign -1 gives x
        // in -5..0.
        tempAimPos = new Vector3(ZoneOfAction.bounds.center.x + gargeValue * Random.Range(0f, ZoneOfAction.bounds.extents.x / 2),
            ZoneOfAction.bounds.center.y + gargeValue * Random.Range(0f, ZoneOfAction.bounds.extents.y / 2),
            ZoneOfAction.bounds.center.z + gargeValue * Random.Range(0f, ZoneOfAction.bounds.extents.z / 2));
    }


    /// <summary>
    /// Candidates are live, not tagged "D" and inside the zone by their unraised position; the
    /// nearest is returned, or null when none qualify.
    /// </summary>
    Transform GetNearestVisibleTargets()
    {
        List<Transform> possibleTargets = new List<Transform>();

        for (int i = 0; i < WorldScene.code.allPlayerDummies.items.Count; i++)
        {
            if (WorldScene.code.allPlayerDummies.items[i])
            {
                if (WorldScene.code.allPlayerDummies.items[i].tag != "D")
                {
                    if (ZoneOfAction.bounds.Contains(WorldScene.code.allPlayerDummies.items[i].position))
                    {
                        possibleTargets.Add(WorldScene.code.allPlayerDummies.items[i]);
                    }
                }
            }
        }

        if (possibleTargets.Count > 0)
        {
            return Utility.GetNearestObject(possibleTargets, transform);
        }

        return null;
    }
    #endregion


    #region Net
    

    /// <summary>
    /// Only the amount is forwarded; the source in damageInfo is dropped.
    /// </summary>
    public void TakeDamage(DamageInfo damageInfo)
    {
        RPC_TakeDamage(damageInfo.Damage);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_TakeDamage(float point)
    {
        // Rejects zero, negative and NaN amounts.
        if (!(point > 0f))
        {
            return;
        }

        Health -= point;
        if (Health <= 0)
        {
            // Health may go below zero; later hits set IsDead true again, which is no change.
            IsDead = true;
        }
    }


    /// 把传送动画的属性传送到animator.
    [UnityEngine.Scripting.Preserve]
    private static void OnSpeedFactorChanged(Changed<Piranha> changed)
    {
        changed.Behaviour._animator.SetFloat("SpeedFactor", changed.Behaviour.SpeedFactor);
    }

    [UnityEngine.Scripting.Preserve]
    private static void OnBiteChanged(Changed<Piranha> changed)
    {
        // Fires on any change, since BiteAction only toggles.
        changed.Behaviour._animator.SetTrigger("Bite");
    }

    [UnityEngine.Scripting.Preserve]
    private static void OnIsDeadChanged(Changed<Piranha> changed)
    {
        // Only the change to true calls Die.
        if (changed.Behaviour.IsDead)
        {
            changed.Behaviour.Die();
        }
    }

    public void Die(bool needAnimatorOff = true)
    {
        interaction.enabled = true;
        outline.enabled = true;


        _rigidbody.isKinematic = false;
        _rigidbody.useGravity = true;

        // The impulse uses the swim speed at the moment of death.
        _DieSpeed = RealSwimSpeed;
        _rigidbody.AddForce(DeadDorceRadio * transform.forward.normalized * _DieSpeed, ForceMode.Impulse);


        WorldScene.code.fishes.RemoveItem(transform);
        if (Object && Object.HasStateAuthority)
        {
            // CheckItem guards against removing the fish and decrementing Amount twice.
            if (FishSpawner && FishSpawner.generatedItems.CheckItem(transform))
            {
                FishSpawner.generatedItems.RemoveItem(transform);
                FishSpawner.Amount--;
            }

            ChangeState(AnimalState.Dead);
        }
        else
        {
            _animator.SetTrigger("Die");
        }
    }

    

    #endregion
}
