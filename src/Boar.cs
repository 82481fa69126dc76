/*
 * Runs a networked animal that roams around its spawn point, chases and bites the nearest player
 * dummy, and becomes lootable when killed. Only the state authority drives it: CS, every second,
 * finds a target or a roam point; CSFast, every half second, decides between chase, retreat and
 * leash; FixedUpdateNetwork fires attacks and writes the networked Angle and Speed. Each networked
 * property has a change callback that copies it into the Animator, so other peers only animate.
 * Damage reaches the authority by RPC, IsDead then runs Die, and Interact hands out loot and
 * despawns the body by RPC.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.AI;
using Fusion;
public partial class Boar : NetworkBehaviour, IDamageable
{
    [Header("经常调整的参数")]
    public float NomalSpeed;
    public float ChaseOrAtackSpeed;
    public float RotationSpeed;
    public Transform center;
    public float roamingDistance = 5f;
    /// <summary>
    /// Percent out of 100 that a CS tick picks a new roam point instead of standing still.
    /// </summary>
    public float roamingChance = 50f;
    /// <summary>
    /// Radius around originalPos used for the player search, for the leash home and for dropping a
    /// target that strays beyond it.
    /// </summary>
    public float maxRoamDistance = 20f;
    public float VisibleDistance = 10f;
    public bool aggressive;
    /// <summary>
    /// Closer than attackDistance starts an attack. Whether it hits is decided later in DealDamage,
    /// using attackEffectDistance measured from AttackPoint.
    /// </summary>
    public float attackDistance;
    public float attackEffectDistance;
    public float attackAngle = 45;
    public float damage;
    public float attackInterval;
    /// <summary>
    /// DealDamage clears this and CanAttack restores it after attackInterval. While it is false the
    /// boar heads back toward its spawn.
    /// </summary>
    public bool canAttack;

    [Header("Nomal")]
    public Transform target;
    public Transform AttackPoint;

    public AudioClip[] sndAttacks;
    public AudioClip[] sndSteps;
    public AudioClip[] sndIdles;
    public AudioClip sndSkinning;
    /// <summary>
    /// Scratch distance that both FixedUpdateNetwork and CSFast write.
    /// </summary>
    private float dist;
    /// <summary>
    /// Spawn position captured in Spawned. The target search, the leash and the retreat all measure
    /// from here.
    /// </summary>
    private Vector3 originalPos;
    /// <summary>
    /// Point the body turns toward in MoveTowards. Only SetTargetPos sets it.
    /// </summary>
    private Vector3 targetPoint;
    public float oriDis;

    private Transform myTransform;
    private Animator anim;
    private NavMeshAgent agent;
    public AnimalState CurState;
    private bool canBite;
    public float maxhealth = 100f;
    /// <summary>
    /// Plain field, not networked: only the state authority's copy is reduced, by RPC_TakeDamage.
    /// </summary>
    public float Health;
    [Networked(OnChanged = nameof(OnIsDeadChanged))]
    private bool IsDead { get; set; }
    [Networked(OnChanged = nameof(AngleChanged))]
    private float Angle { get; set; }
    [Networked(OnChanged = nameof(HitChanged))]
    private bool Hit { get; set; }
    [Networked(OnChanged = nameof(AttackChanged))]
    private bool Attack { get; set; }
    [Networked(OnChanged = nameof(SpeedChanged))]
    private float Speed { get; set; }
    private Interaction interaction;
    private float rate;

    public List<PossibleItem> PossibleLoots = new List<PossibleItem>();

    private void Awake()
    {
        anim = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        myTransform = transform;
        anim.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
        canBite = true;
    }

    private void Start()
    {
        agent.enabled = false;
        agent.enabled = true;
    }

    public override void Spawned()
    {
        // Every peer resets Health here, but afterwards only the authority's value changes.
        Health = maxhealth;

        if (Object.HasStateAuthority)
        {
            InvokeRepeating("CS", 1, 1);
            InvokeRepeating("CSFast", 0.5f, 0.5f);
        }
        else
        {
            agent.enabled = false;
        }

        ChangeState(AnimalState.NoTarget);
        agent.speed = NomalSpeed;
        canAttack = true;
        originalPos = myTransform.position;

        interaction = GetComponent<Interaction>();
        interaction.enabled = false;
        GetComponent<Outline>().enabled = false;
    }

    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        CancelInvoke("CS");
        CancelInvoke("CSFast");
    }

    /// <summary>
    /// Only the state authority computes AI and animation values. canBite keeps the Attack toggle
    /// from repeating every tick until CanAttack resets it.
    /// </summary>
    public override void FixedUpdateNetwork()
    {
        if (!Object) return;
        if (!Object.HasStateAuthority) return;
        if (IsDead) return;

        //跟踪目标
        if (target && aggressive && canAttack && canBite)
        {
            dist = Vector3.Distance(myTransform.position, target.position);
            if (dist < attackDistance)
            {
                // Flipping the networked bool, rather than setting it true, makes every attack a
                // change, so AttackChanged fires the trigger on each peer.
                Attack = !Attack;
                canBite = false;
            }
        }

        //朝向路径
        if (agent.hasPath)
        {
            // Angle feeds the animator's "angle" float. It resets to 0 when the agent has no path.
            var angle = Utility.ContAngle(myTransform.forward, agent.destination - transform.position, Vector3.up);
            Angle = angle;
        }
        else
        {
            Angle = 0;
        }

        // Runs every tick, even while idle, easing Speed and turning toward the last stored
        // targetPoint.
        MoveTowards(targetPoint);
    }

    /// <summary>
    /// Fast loop for a target that already exists. An aggressive boar chases when the target is
    /// within VisibleDistance and canAttack is set, and heads home during the cooldown. A
    /// non-aggressive one picks a random nearby point whenever the target is within 5 units.
    /// </summary>
    private void CSFast()
    {
        if (!Object) return;
        if (IsDead) return;
        if (target)
        {
            dist = Vector3.Distance(myTransform.position, target.position);

            if (aggressive)
            {
                if (canAttack)
                {
                    if (dist < VisibleDistance)
                    {
                        ChangeState(AnimalState.AttackPlayer);
                        SetTargetPos(target.position);
                    }
                }
                else
                {
                    // canAttack is false between DealDamage and CanAttack, so after each bite the
                    // boar walks toward its spawn until the interval ends.
                    SetTargetPos(originalPos);
                }

                // The leash test uses the target's distance from originalPos, not from the boar.
                // Once the target is dropped, the next CS may pick a new one.
                oriDis = Vector3.Distance(target.position, originalPos);
                if (oriDis > maxRoamDistance)
                {
                    target = null;
                    ChangeState(AnimalState.NoTarget);
                }
            }
            else
            {
                if (dist < 5)
                {
                    // Calls the agent directly, so targetPoint is not updated and MoveTowards
                    // keeps facing the previous point.
                    agent.SetDestination(myTransform.position + new Vector3(UnityEngine.Random.Range(-roamingDistance, roamingDistance), 0, UnityEngine.Random.Range(-roamingDistance, roamingDistance)));
                }
            }
        }
    }

    /// <summary>
    /// Slow loop that looks for the nearest player dummy within maxRoamDistance of the spawn point.
    /// Only when none is found does it roam or idle, pull the boar home if it is outside the leash,
    /// and sometimes play an idle sound.
    /// </summary>
    private void CS()
    {
        if (!Object) return;
        if (IsDead) return;

        if (target == null)
        {
            target = Utility.GetNearestObject(WorldScene.code.allPlayerDummies.items, originalPos, maxRoamDistance);
        }

        if (target)
        {
            return;
        }

        // Integer Random.Range(0, 100) returns 0 to 99, so roamingChance 50 matches 50 of the 100
        // values, and any value above 99 always roams.
        if (UnityEngine.Random.Range(0, 100) < roamingChance)
        {
            ChangeState(AnimalState.NoTarget);
            agent.speed = NomalSpeed;
            SetTargetPos(myTransform.position + new Vector3(UnityEngine.Random.Range(-roamingDistance, roamingDistance), 0, UnityEngine.Random.Range(-roamingDistance, roamingDistance)));
        }
        else
        {
            // Standing still is done by zeroing the speed; the current destination stays set.
            agent.speed = 0;
        }

        // Checked after the roll, so being outside the leash radius overrides a fresh roam point.
        if (Vector3.Distance(myTransform.position, originalPos) > maxRoamDistance)
        {
            ChangeState(AnimalState.NoTarget);
            SetTargetPos(originalPos);
        }

        if (sndIdles.Length > 0)
        {
            if (UnityEngine.Random.Range(0, 100) < 15)
                PlayAudioAtPos.PlayClipAt(sndIdles[UnityEngine.Random.Range(0, sndIdles.Length)], myTransform.position, 1, 1, 5, 15, 2);
        }
    }

    /// <summary>
    /// Applies the state's agent speed only on a transition. Asking for the current state leaves
    /// the speed as it is, including a zero set by CS.
    /// </summary>
    public void ChangeState(AnimalState _curState)
    {
        if (CurState == _curState) return; 

        CurState = _curState;
        switch (_curState)
        {
            case AnimalState.AttackPlayer:                
                agent.speed = ChaseOrAtackSpeed;
                break;
            case AnimalState.NoTarget:
                agent.speed = NomalSpeed;
                break;
        }
    }

    public void SetTargetPos(Vector3 pos)
    {
        // targetPoint is stored even off the NavMesh, so the rotation still follows it. Only the
        // path request needs the agent on the mesh.
        targetPoint = pos;
        if (agent.isOnNavMesh)
        {
            agent.SetDestination(targetPoint);
        }
    }

    private void MoveTowards(Vector3 point)
    {
        Quaternion lookRotation = Quaternion.LookRotation(point - transform.position);

        // Exponential smoothing: with DeltaTime 1/60, each tick closes about 3.3% of the gap
        // between rate and agent.speed.
        rate = Mathf.Lerp(rate, agent.speed, Runner.DeltaTime * 2f);

        Speed = rate;
        transform.rotation = Quaternion.Lerp(transform.rotation, lookRotation, Runner.DeltaTime * RotationSpeed);
    }

    /// <summary>
    /// Runs through OnIsDeadChanged. It frees a slot in a parent ItemSpawner, turns on Interaction
    /// and Outline, and stops navigation.
    /// </summary>
    private void Die()
    {
        if (transform.parent && transform.parent.GetComponent<ItemSpawner>())
            transform.parent.GetComponent<ItemSpawner>().Amount--;

        interaction.enabled = true;
        GetComponent<Outline>().enabled = true;
        anim.SetBool("die", true);
        agent.enabled = false;
    }

    public void Interact()
    {
        // Rolls each loot entry independently and adds copies to the local player's storage, then
        // despawns the body for every peer.
        for (int i = 0; i < PossibleLoots.Count; i++)
        {
            // probability is a chance from 0 to 1: 0.3 passes about 30% of rolls, and values above
            // 1 always pass.
            if (PossibleLoots[i].probability > UnityEngine.Random.Range(0f, 1f))
            {
                var _item = PossibleLoots[i].item;
                // With integer counts the upper bound is exclusive, so the +1 makes maxCount
                // reachable: min 1 and max 3 yield 1, 2 or 3.
                var _amount = UnityEngine.Random.Range(PossibleLoots[i].minCount, PossibleLoots[i].maxCount + 1);
                if (_item)
                {
                    _item = Utility.Instantiate(_item);
                    _item.GetComponent<Item>().Amount = _amount;
                    _item.position = transform.position;
                    Global.code.Player.playerStorage.AddItem(_item, true);
                }
            }
        }

        interaction.enabled = false;

        RPC_Destroy();
    }

    /// <summary>
    /// Sent to all peers so each plays the skinning sound locally; only the state authority
    /// despawns.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_Destroy()
    {
        if (sndSkinning)
            PlayAudioAtPos.PlayClipAt(sndSkinning, myTransform.position, 1, 1, 5, 15, 2);

        if (sndSkinning)
            PlayAudioAtPos.PlayClipAt(sndSkinning, myTransform.position, 1, 1, 5, 15, 2);
        if (HasStateAuthority) Runner.Despawn(Object);


    }

    /// <summary>
    /// Plays an attack sound wherever it runs. Only the authority applies damage and starts the
    /// cooldown.
    /// </summary>
    public void DealDamage()
    {
        if (sndAttacks.Length != 0)
        {
            PlayAudioAtPos.PlayClipAt(sndAttacks[UnityEngine.Random.Range(0, sndAttacks.Length)], myTransform.position, 1, 1, 5, 15, 2);
        }

        if (Object.HasStateAuthority)
        {
            // Range is measured from AttackPoint, but the angle from the body's forward.
            // Vector3.Angle is unsigned, so attackAngle 45 covers a 90° cone.
            if (target && Vector3.Distance(AttackPoint.position, target.position) < attackEffectDistance)
            {
                if (Vector3.Angle(target.position - myTransform.position, myTransform.forward) < attackAngle)
                {
                    // Only targets with a PlayerDummy component take damage.
                    if (target.TryGetComponent(out PlayerDummy playerDummy))
                        playerDummy.TakeDamage(new DamageInfo(damage, base.transform, false, null, Vector3.zero));
                }
            }

            canAttack = false;
            // Cancelling first keeps a single pending CanAttack, so each new bite restarts the
            // interval.
            CancelInvoke("CanAttack");
            Invoke("CanAttack", attackInterval);
        }
    }

    /// <summary>
    /// Restores both flags. canBite is cleared only in FixedUpdateNetwork and set again only here.
    /// </summary>
    void CanAttack()
    {
        canAttack = true;
        canBite = true;
    }

    public void Step()
    {

    }

    public void TakeDamage(DamageInfo damageInfo)
    {
        // Only the damage amount crosses the network; the other DamageInfo fields are dropped.
        RPC_TakeDamage(damageInfo.Damage);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_TakeDamage(float point)
    {
        // Toggled like Attack so that each hit retriggers the animation.
        Hit = !Hit;
        Health -= point;
        // The threshold is 1, not 0: at 100 health, 99 damage leaves 1 and kills.
        if (Health <= 1)
        {
            IsDead = true;
        }
    }

    /// <summary>
    /// The change callbacks run on peers that see the networked change and only copy values into
    /// the Animator.
    /// </summary>
    static void AngleChanged(Changed<Boar> changed)
    {
        changed.Behaviour.anim.SetFloat("angle", changed.Behaviour.Angle);
    }

    static void HitChanged(Changed<Boar> changed)
    {
        changed.Behaviour.anim.SetTrigger("hit");
    }

    static void AttackChanged(Changed<Boar> changed)
    {
        changed.Behaviour.anim.SetTrigger("attack");
    }

    static void SpeedChanged(Changed<Boar> changed)
    {
        changed.Behaviour.anim.SetFloat("speed", changed.Behaviour.Speed);
    }

    static void OnIsDeadChanged(Changed<Boar> changed)
    {
        // Calls Die only when IsDead changes to true.
        if (changed.Behaviour.IsDead == true)
        {
            changed.Behaviour.Die();
        }
    }
}
