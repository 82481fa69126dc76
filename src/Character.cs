/*
 * Runs one networked AI enemy: it perceives players, picks targets and cover, moves on a NavMesh,
 * fights at range or in melee, takes damage, and turns into a lootable ragdoll. Only the peer with
 * state authority runs the decision timers started in Spawned: CS every second, ScanTargets every
 * 1.5 s, CheckCombatStats every 0.5 s and Strategy every 10 s. Update also runs only there, and it
 * writes facing and smoothed movement into networked properties. The OnChanged handlers of those
 * properties apply them to the Animator and the weapon on every peer. Damage goes from TakeDamage
 * through the RPC_Addhealth RPC, but only state authority lowers health and sets IsDead. The
 * IsDead handler then calls Die on each peer, and the tag "D" marks a dead character everywhere
 * else in the code.
 */
using Fusion;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Scripting;
using UnityEngine.UI;

public sealed partial class Character : NetworkBehaviour, IDamageable
{
    /// <summary>
    /// Distance under which CheckCombatStats starts a melee swing. SoldierTactics uses the band
    /// from one to three times this value to decide on dodges, which is 1.8 to 5.4 units with the
    /// default.
    /// </summary>
    public float meleeAttackRange = 1.8f;

    Transform myTransform;

    Animator anim;
    NavMeshAgent agent;

    public Transform target;

    public bool onlyAttackPlayerBase;
    public UnitSpawnPoint unitSpawnPoint;
    public bool dontCharge;

    public string[] characterName;
    /// <summary>
    /// Read by GetFinalShakeness, where each point below 100 adds 0.038 to weapon shake. A skill of
    /// 50 adds 1.9.
    /// </summary>
    public int skill;

    /// <summary>
    /// Added to alert, and the sum is passed to Utility.IsVisible when players are scanned, so a
    /// more alert character sees further or more easily.
    /// </summary>
    public float sightbonus;

    /// <summary>
    /// CS clamps this to 0..30 after taking 3 off each tick, then adds 6 while a target is in
    /// sight, a net gain of 3 per second. Each hit received adds 10. When it is 0 and there is no
    /// target, the character patrols or roams.
    /// </summary>
    public float alert;

    /// <summary>
    /// Set from maxHealth plus a player-count bonus in Spawned, and lowered only on state authority
    /// in RPC_Addhealth.
    /// </summary>
    public float health;
    public float maxHealth;

    public float damage;

    /// <summary>
    /// Candidate Action values for a melee swing on land. One is chosen at random per swing.
    /// </summary>
    public int[] attackAnimationIndexs;

    [HideInInspector]
    public Transform[] patrolPoints;

    public Transform eye;

    public Transform rGrip;

    public WeaponRaycast weapon;
    /// <summary>
    /// Runtime copy of weapon, created by InitiateWeapon one second after spawn and cleared in Die.
    /// It is null before and after that, which is why every use checks it first.
    /// </summary>
    WeaponRaycast weaponIntance;

    /// <summary>
    /// Ragdoll bones. Their Rigidbodies stay kinematic triggers while the character is alive.
    /// bones[0] must carry a BallisticObject, because RPC_Addhealth reads the impact effect from
    /// it.
    /// </summary>
    public List<Transform> bones = new List<Transform>();
    public List<Transform> visibleArr = new List<Transform>();

    /// <summary>
    /// Must carry Storage, Chest and Interaction components, since Awake, Start and Die read them
    /// without checks.
    /// </summary>
    public GameObject lootInteraction;
    /// <summary>
    /// When true on a dead character, CS shortens the despawn delay once the loot storage holds no
    /// items.
    /// </summary>
    public bool CheckLoot;
    Storage lootStorge;
    bool emptyLootStorge;
    public GameObject buoyancy;
    public Army Army;

    /// <summary>
    /// Result of the last ScanTargets pass. CheckCombatStats only fires while it is true, and
    /// SoldierTactics picks between its in-sight and out-of-sight branches by it.
    /// </summary>
    [HideInInspector]
    public bool targetInsight;
    /// <summary>
    /// Helper point created in Awake and destroyed in Despawned. SoldierTactics keeps re-sending
    /// its position to the agent, so moving it changes where the character walks.
    /// </summary>
    [HideInInspector]
    public Transform goToTarget;
    /// <summary>
    /// The point that melee units approach and face. It can be a building's attack locator instead
    /// of the target itself.
    /// </summary>
    [HideInInspector]
    public Transform meleeAttackTarget;
    [HideInInspector]
    public Transform targetHead;
    [HideInInspector]
    public Transform targetBody;

    int stance = 0;

    [HideInInspector]
    public float spreadRate;

    private float speed;
    private bool onOverrideAnimation;

    private bool reloading;

    /// <summary>
    /// Grows by 2 per hit, capped at 6, and decays toward 0 in Update. GetFinalShakeness adds it
    /// directly to weapon shake.
    /// </summary>
    private float stunInaccuracy;

    [HideInInspector]
    public Vector3 originalPosition;
    /// <summary>
    /// originalPos is captured in Spawned, whereas originalPosition is captured in Start. For
    /// previousTargetPosition and curCoverPose, Vector3.zero means "none".
    /// </summary>
    Vector3 originalPos, previousTargetPosition, facingDir, curCoverPose;

    /// <summary>
    /// Hash of the "nomove" state tag. While animator layer 3 is in a state with this tag, the
    /// agent is stopped and new melee swings and dodges are skipped.
    /// </summary>
    int nomoveHash = 0;

    [HideInInspector]
    public bool stun;

    /// <summary>
    /// Cleared when a swing starts and restored one second later by CanMeleeAttack, which limits
    /// swings to one per second.
    /// </summary>
    bool canMeleeAttack;
    [HideInInspector]
    public bool meleeAttacking;

    GameObject effectBodyFire;
    /// <summary>
    /// True for one second after each hit taken. While it is true, OnBeginMeleeWeaponAttack will
    /// not turn the weapon colliders on.
    /// </summary>
    bool disableDamage;
    [HideInInspector]
    public Transform damageSource;

    /// <summary>
    /// Surface code set by CheckFootstep: 0 is default, 1 metal, 2 wood, 3 stone. Step picks its
    /// clip set from it.
    /// </summary>
    int footstepMaterialType = 0;

    public AudioClip[] sndBanditBattlecry;
    public AudioClip[] sndBanditHit;
    public AudioClip[] sndBanditDie;

    [SerializeField]
    LayerMask CheckLayer;

    #region Network Tick
    /// <summary>
    /// Local smoothed values that Update copies into the networked SpeedX and SpeedY.
    /// </summary>
    float speedX;
    float speedY;

    [Networked]
    public int UnitSpawnPointIndex { get; set; }

    /// <summary>
    /// Set only on state authority, when health reaches 0. Its change handler runs Die on each
    /// peer.
    /// </summary>
    [Networked(OnChanged = nameof(IsDeadChanged))]
    public bool IsDead { get; set; }

    /// <summary>
    /// Each change plays the shot animation, sound and muzzle effect. Peers without state authority
    /// also spawn a bullet along this direction.
    /// </summary>
    [Networked(OnChanged = nameof(ShootingDirectionChanged))]
    public Vector3 ShootingDirection { get; set; }

    /// <summary>
    /// OwnerReload toggles this value instead of setting it, so every reload counts as a change and
    /// fires IsReloadChanged.
    /// </summary>
    [Networked(OnChanged = nameof(IsReloadChanged))]
    public bool IsReload { get; set; }

    [Networked(OnChanged = nameof(StanceChanged))]
    public int Stance { get; set; }

    /// <summary>
    /// Update sets this to 10 whenever the character is below height 27.9. Elsewhere, 10 selects
    /// water footsteps, swim speed, water attack and flinch animations, and extra shake.
    /// </summary>
    [Networked(OnChanged = nameof(WeaponIndexChanged))]
    public int WeaponIndex { get; set; }

    [Networked(OnChanged = nameof(SpeedXChanged))]
    public float SpeedX { get; set; }

    [Networked(OnChanged = nameof(SpeedYChanged))]
    public float SpeedY { get; set; }

    /// <summary>
    /// Override animation index for the Animator. -1 means no override.
    /// </summary>
    [Networked(OnChanged = nameof(ActionChanged))]
    public int Action { get; set; }

    /// <summary>
    /// Seconds of burning left. LocalCS takes one off per second and shows the body fire effect
    /// while it is positive.
    /// </summary>
    [Networked]
    public int onFire { get; set; }

    #endregion

    PlayerDummy tempDummy;

    /// <summary>
    /// Caches components and configures the agent, and puts the ragdoll bones to sleep before the
    /// network spawn happens.
    /// </summary>
    public void Awake()
    {
        anim = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        // With root motion on, the animation moves the body. The agent mainly provides the path
        // and direction that Update feeds to the animator.
        anim.applyRootMotion = true;
        anim.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
        myTransform = transform;
        lootStorge = lootInteraction.GetComponent<Storage>();
        lootInteraction.GetComponent<Chest>().character = this;

        goToTarget = new GameObject().transform;
        goToTarget.name = "Go To";

        agent.radius = 0.45f;
        // Zero angular speed stops the agent from turning the character, so rotation comes only
        // from the facing code in Update.
        agent.angularSpeed = 0;
        agent.acceleration = 10;
        canMeleeAttack = true;

        buoyancy.SetActive(false);
        gameObject.layer = 0;

        nomoveHash = Animator.StringToHash("nomove");

        // Living bones are kinematic triggers on layer 9, so they neither simulate nor block
        // movement. Die reverses these settings.
        foreach (Transform bone in bones)
        {
            if (bone.GetComponent<Rigidbody>())
            {
                bone.GetComponent<Rigidbody>().useGravity = false;
                bone.GetComponent<Rigidbody>().isKinematic = true;
                bone.GetComponent<Collider>().isTrigger = true;
                bone.gameObject.layer = 9;
            }
        }
    }

    public void Start()
    {
        originalPosition = transform.position;
        // Looting stays off until Die enables it.
        lootInteraction.GetComponent<Interaction>().enabled = false;
    }

    /// <summary>
    /// Registers the character in allCharacters. The state authority then starts the AI timers and
    /// scales health. Other peers turn off the NavMeshAgent, because their position comes from
    /// NetworkTransform.
    /// </summary>
    public override void Spawned()
    {
        WorldScene.code.allCharacters.AddItemDifferentObject(transform);
        originalPos = transform.position;
        if (Object.HasStateAuthority)
        {
            InvokeRepeating("CS", 0, 1);
            InvokeRepeating("ScanTargets", 1.5f, 1.5f);
            InvokeRepeating("CheckCombatStats", .5f, .5f);
            InvokeRepeating("Strategy", 10f, 10f);

            onFire = 0;

            //We oscale health with number of players, so that more players means tougher enemies
            health = maxHealth;
            // Each player beyond the first adds 15 health, capped at 150. Three players give
            // (3-1)*15 = 30, and eleven or more give the full 150.
            float scaler = (WorldScene.code.allPlayerDummies.items.Count - 1) * 15;
            scaler = Mathf.Clamp(scaler, 0, 150);
            health += scaler;

            this.GetComponent<NetworkTransform>().InterpolationDataSource = InterpolationDataSources.Predicted;
        }
        else
        {
            agent.enabled = false;
            this.GetComponent<NetworkTransform>().InterpolationDataSource = InterpolationDataSources.Auto;
        }
        InvokeRepeating("LocalCS", 1f, 1f); // Not related to Fusion networking 
        // The weapon is created one second later, so weaponIntance is null during the first ticks.
        Invoke("InitiateWeapon", 1);
    }

    /// <summary>
    /// Runs every second on every peer. It drives the fire effect and the random battlecry.
    /// </summary>
    void LocalCS()
    {
        // Stops early if the network object is gone.
        if (!Object)
            return;

        if (onFire > 0)
        {
            onFire -= 1;
            if (!effectBodyFire)
                effectBodyFire = Instantiate(RM.code.fxFireOnBody).gameObject;
            effectBodyFire.transform.SetParent(transform);
            effectBodyFire.transform.localPosition = Vector3.zero;
            effectBodyFire.transform.localEulerAngles = Vector3.zero;
            effectBodyFire.SetActive(true);
        }
        else
        {
            if (effectBodyFire)
                effectBodyFire.SetActive(false);
        }

        // Only a living character shouts. There is a 10% chance per second, and only while the
        // target is within 8 units.
        if (this.gameObject.tag != "D")
        {
            if (sndBanditBattlecry.Length > 0)
            {
                if (Random.Range(0f, 100f) < 10f)
                {
                    if (target)
                    {
                        if (Vector3.Distance(myTransform.position, target.transform.position) < 8)
                        {
                            PlayAudioAtPos.PlayClipAt(sndBanditBattlecry[(Random.Range(0, sndBanditBattlecry.Length))], myTransform.position, 1, 1, 5, 20, 2);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every 1.5 s on state authority. It updates the target and whether it is in sight, and
    /// records where the visible target was last seen.
    /// </summary>
    void ScanTargets()
    {
        Transform nearestVisibleTarget = GetNearestVisibleTargets();
        if (nearestVisibleTarget)
        {
            targetInsight = true;
            previousTargetPosition = nearestVisibleTarget.position;

            // On first sight of a target: 20% chance of stance 1, then a cover search, then the
            // aim points are set.
            if (!target)
            {
                target = nearestVisibleTarget;

                if (Random.Range(0, 100) < 20)
                {
                    SetStance(1);
                }
                FindCover();
                SetEnemyTarget(nearestVisibleTarget);
                spreadRate = 1;
            }
            else
            {
                // Same reaction when a different target becomes the nearest visible one. Seeing
                // the same target again changes nothing here.
                if (target != nearestVisibleTarget)
                {
                    target = nearestVisibleTarget;
                    if (Random.Range(0, 100) < 20)
                    {
                        SetStance(1);
                    }
                    FindCover();
                    SetEnemyTarget(nearestVisibleTarget);
                    spreadRate = 1;
                }
            }
        }
        else
        {
            targetInsight = false;
            spreadRate = 1;

            // When the target is lost, it is swapped for a throwaway object at its last position
            // that is destroyed after 3 seconds. The character keeps facing that spot briefly, and
            // then target becomes null.
            if (Random.Range(0, 100) < 100 && target)
            {
                Transform temp = new GameObject().transform;
                Destroy(temp.gameObject, 3);
                temp.position = target.position;
                target = temp;
            }
        }
    }

    /// <summary>
    /// Every 10 s. It decides whether a melee unit should ignore players and head for the player
    /// base. Ranged units always have this turned off.
    /// </summary>
    void Strategy()
    {
        bool buildingNearby = false;

        if (Global.code.BuildingHolders.Count > 0)
        {
            foreach (BuildingHolder g in Global.code.BuildingHolders)
            {
                if (Vector3.Distance(myTransform.position, g.transform.position) < 50)
                {
                    buildingNearby = true;
                    break;
                }
            }
        }

        if (weaponIntance && weaponIntance.weaponType == WeaponType.Melee)
        {
            // With a building within 50 units there is a 50/50 chance either way. With none
            // nearby, the previous choice is kept.
            if (buildingNearby)
            {
                if (Random.Range(0, 100) < 50)
                {
                    onlyAttackPlayerBase = true;
                }
                else
                {
                    onlyAttackPlayerBase = false;
                }
            }

            // A player within 5 units always overrides the choice, so melee units fight players
            // standing next to them.
            foreach (Transform dummyItem in WorldScene.code.allPlayerDummies.items)
            {
                if (dummyItem)
                {
                    if (Vector3.Distance(myTransform.position, dummyItem.position) < 5)
                    {
                        onlyAttackPlayerBase = false;
                        break;
                    }
                }
            }
        }
        else
            onlyAttackPlayerBase = false;
    }

    /// <summary>
    /// Creates the weapon from the weapon prefab, mounts it in the right hand, and scales its
    /// damage by world difficulty.
    /// </summary>
    void InitiateWeapon()
    {
        if (!weapon)
            return;

        weaponIntance = Utility.Instantiate(weapon.transform, null).GetComponent<WeaponRaycast>();
        weaponIntance.Mount(this);

        WeaponRaycast w = weaponIntance.GetComponent<WeaponRaycast>();

        EnemyDifficulty d = Mainframe.code.WorldManager.EnemyDifficulty;

        // Example: a base damage of 20 gives 14 on Easy, 20 on Normal, 26 on Hard and 40 on
        // Insane.
        switch (d)
        {
            case EnemyDifficulty.Easy: w.damage = damage * 0.7f; break;
            case EnemyDifficulty.Normal: w.damage = damage * 1; break;
            case EnemyDifficulty.Hard: w.damage = damage * 1.3f; break;
            case EnemyDifficulty.Insane: w.damage = damage * 2; break;
        }

        Transform wtransform = weaponIntance.transform;
        wtransform.SetParent(rGrip);
        wtransform.localEulerAngles = Vector3.zero;
        wtransform.localPosition = Vector3.zero;
        wtransform.localScale = Vector3.one;

        // All weapon colliders are turned off here. Melee hits depend on OnBeginMeleeWeaponAttack
        // switching the melee colliders on for each swing.
        if (weaponIntance.GetComponent<Collider>())
            weaponIntance.GetComponent<Collider>().enabled = false;


        Collider[] w_colliders = weaponIntance.GetComponentsInChildren<Collider>();

        foreach (Collider w_collider in w_colliders)
            w_collider.enabled = false;
    }

    /// <summary>
    /// Stops the tactics and combat timers and destroys goToTarget. That object may be unparented
    /// or parented elsewhere, so it would not go away with this one.
    /// </summary>
    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        base.Despawned(runner, hasState);

        CancelInvoke("CS");
        CancelInvoke("CheckCombatStats");

        if(goToTarget)
        {
            Destroy(goToTarget.gameObject);
        }
    }

    /// <summary>
    /// Each frame on state authority, while the character is alive, it smooths the animator speeds
    /// and turns the character toward its facing direction.
    /// </summary>
    public void Update()
    {
        // This block is executed only on the Server
        if (!Object.HasStateAuthority)
        {
            return;
        }
        if (IsDead)
        {
            return;
        }

        stunInaccuracy = Mathf.Lerp(stunInaccuracy, 0, Time.deltaTime * 3);

        // Below height 27.9 the character counts as in water, and WeaponIndex 10 switches the
        // animator to its water set.
        if (myTransform.position.y < 27.9f)
        {
            WeaponIndex = 10;
        }
        else if (weaponIntance)
        {
            WeaponIndex = weaponIntance.weaponIndex;
        }

        // Facing priority is: melee point, then target, then last seen target position, then the
        // agent's desired velocity when moving faster than 0.2 with more than 2 units left.
        // Otherwise there is no facing.
        if (target)
        {
            if (meleeAttackTarget)
                facingDir = meleeAttackTarget.position - myTransform.position;
            else
                facingDir = target.position - myTransform.position;
            facingDir = facingDir.normalized;
        }
        else
        {
            if (previousTargetPosition != Vector3.zero)
                facingDir = previousTargetPosition - myTransform.position;
            else
            {
                if (agent.desiredVelocity != Vector3.zero && agent.remainingDistance > 2)
                {
                    if (agent.velocity.magnitude > 0.2f)
                        facingDir = agent.desiredVelocity;
                    else
                        facingDir = Vector3.zero;
                }
                else
                    facingDir = Vector3.zero;
            }
            facingDir = facingDir.normalized;
        }

        // While a path remains beyond the stopping distance, the world move direction is mapped
        // into local X/Y for the blend tree. Otherwise both values decay to 0 at rate 3 per
        // second.
        if (agent.hasPath && agent.remainingDistance > agent.stoppingDistance)
        {
            //Map world desiredPosition direction to local anim X,Y directions
            Vector2 animDir = Utility.GetDirection(myTransform.forward, agent.desiredVelocity.normalized);

            //Value change smoothly
            speedX = Mathf.Lerp(speedX, animDir.x, Time.deltaTime * 3);
            speedY = Mathf.Lerp(speedY, animDir.y, Time.deltaTime * 3);
        }
        else
        {
            speedX = Mathf.Lerp(speedX, 0, Time.deltaTime * 3); ;
            speedY = Mathf.Lerp(speedY, 0, Time.deltaTime * 3);
        }

        SpeedX = speedX;
        SpeedY = speedY;

        // Turns toward facingDir at rate 5 per second, then strips pitch and roll so the character
        // stays upright.
        if (facingDir != Vector3.zero)
        {
            myTransform.forward = Vector3.Lerp(myTransform.forward, facingDir, Time.deltaTime * 5);
        }
        myTransform.eulerAngles = new Vector3(0, myTransform.eulerAngles.y, 0);
    }

    /// <summary>
    /// Every second on state authority. A living character runs footstep detection, tactics and
    /// equipment use. A dead one checks whether its loot is gone.
    /// </summary>
    public void CS()
    {
        if (this.tag != "D")  // only enemies allow to do tactical stuff
        {
            if (this.gameObject.CompareTag("D"))
            {
                return;
            }

            CheckFootstep();

            SoldierTactics();
            UseTacticalEquipment();
        }
        else
        {
            if (!lootStorge)
                return;
            if (!CheckLoot)
                return;

            emptyLootStorge = true;
            // Null slots count as empty, so a storage with no slots or only null slots counts as
            // looted.
            for (int i = 0; i < lootStorge.Items.Count; i++)
            {
                if (lootStorge.Items[i] != null)
                {
                    emptyLootStorge = false;
                    break;
                }
            }

            if (emptyLootStorge)
            {
                // Clearing CheckLoot first stops the RPC from being sent again on later ticks.
                CheckLoot = false;
                RPC_DestroySelt();
            }
        }
    }

    void CheckFootstep()
    {
        RaycastHit hit;
        // Casts down up to 3 units against CheckLayer. If the ray misses, the previous surface is
        // kept.
        if (Physics.Raycast(myTransform.position, -Vector3.up, out hit, 3, CheckLayer))
        {
            switch (hit.collider.gameObject.tag)
            {
                case "Metal":
                    footstepMaterialType = 1;
                    break;
                case "Wood":
                    footstepMaterialType = 2;
                    break;
                case "Stone":
                    footstepMaterialType = 3;
                    break;
                default:
                    footstepMaterialType = 0;
                    break;
            }
        }
    }

    /// <summary>
    /// Plays one footstep clip at the character's position. The water set wins over any ground
    /// surface.
    /// </summary>
    public void Step()
    {
        if (WeaponIndex == 10)
        {
            PlayAudioAtPos.PlayClipAt(RM.code.sndFootStepsWater[Random.Range(0, RM.code.sndFootStepsWater.Length)], myTransform.position, 1, 1, 5, 15, 2);
            return;
        }
        switch (footstepMaterialType)
        {
            case 1:
                PlayAudioAtPos.PlayClipAt(RM.code.sndFootstepsMetal[Random.Range(0, RM.code.sndFootstepsMetal.Length)], myTransform.position, 1, 1, 5, 15, 2);
                break;
            case 2:
                PlayAudioAtPos.PlayClipAt(RM.code.sndFootstepsWood[Random.Range(0, RM.code.sndFootstepsWood.Length)], myTransform.position, 1, 1, 5, 15, 2);
                break;
            case 3:
                PlayAudioAtPos.PlayClipAt(RM.code.sndFootstepsStone[Random.Range(0, RM.code.sndFootstepsStone.Length)], myTransform.position, 1, 1, 5, 15, 2);
                break;
            default:
                PlayAudioAtPos.PlayClipAt(RM.code.sndFootstepsDefault[Random.Range(0, RM.code.sndFootstepsDefault.Length)], myTransform.position, 1, 1, 5, 15, 2);
                break;
        }
    }

    /// <summary>
    /// Every 0.5 s on state authority. It sets agent speed, reloads, and decides melee swings or
    /// ranged trigger pulls.
    /// </summary>
    public void CheckCombatStats()
    {
        //Animation
        if (!gameObject.activeSelf)
        {
            return;
        }
        if (agent)
        {
            if (anim.GetCurrentAnimatorStateInfo(3).tagHash == nomoveHash)
            {
                agent.speed = 0;
                agent.velocity = Vector3.zero;
            }
            else
            {
                // The agent gets speed 2.4 in water and 0.01 on land. On land the movement comes
                // from root motion, and Update uses only the normalized direction of
                // desiredVelocity.
                if (WeaponIndex == 10)
                {
                    agent.speed = 2.4f;
                }
                else
                    agent.speed = 0.01f;
            }
        }
        

        // A ranged weapon with an empty magazine starts a reload. OwnerReload ignores the repeated
        // calls made while a reload is running.
        if (weaponIntance)
            if (weaponIntance.weaponType != WeaponType.Melee)
                if (weaponIntance.curMag <= 0)
                    OwnerReload();

        if (target)
        {
            if (weaponIntance)
            {
                // Melee units always return from this branch, so they never reach the ranged
                // firing code below.
                if (weaponIntance.weaponType == WeaponType.Melee)
                {
                    if (!meleeAttackTarget)
                    {
                        meleeAttackTarget = target;
                    }

                    if (Vector3.Distance(myTransform.position, meleeAttackTarget.position) < meleeAttackRange)
                    {
                        if (meleeAttacking)
                            return;
                        if (!canMeleeAttack)
                            return;
                        if (anim.GetCurrentAnimatorStateInfo(3).tagHash == nomoveHash)
                        {
                            return;
                        }

                        canMeleeAttack = false;
                        Invoke("CanMeleeAttack", 1);
                        if (WeaponIndex == 10)
                        {
                            // In water the swing uses Action 6100 or 6101, because the integer
                            // Random.Range excludes its upper bound.
                            SetAnimation(Random.Range(6100, 6102), 0.5f, false);
                        }
                        else
                            SetAnimation(attackAnimationIndexs[Random.Range(0, attackAnimationIndexs.Length)], 0.5f, false);
                    }
                    return;
                }

                // Example: a target 15 units away gives an 80% chance. If the roll passes, the
                // target is within 30 degrees of forward and in sight, the weapon's Trigger
                // coroutine starts. Dead targets are never fired on.
                if (Random.Range(0, 100) < GetTriggerChance() && !target.CompareTag("D"))
                {
                    if (Utility.IsLookingAtTarget(transform, target, 30))
                    {
                        if (targetInsight)
                        {
                            weaponIntance.StartCoroutine("Trigger");
                        }
                    }
                }
                else
                    weaponIntance.StopTrigger();

                if (!targetInsight)
                {
                    weaponIntance.StopTrigger();
                }
            }
        }
        else
        {
            if (weaponIntance)
                weaponIntance.StopTrigger();
        }
    }

    /// <summary>
    /// Stores the target and its aim points. A player dummy supplies eye and body, while any other
    /// target is aimed at directly.
    /// </summary>
    void SetEnemyTarget(Transform trg)
    {
        target = trg;

        if (target.TryGetComponent<PlayerDummy>(out PlayerDummy s))
        {
            targetHead = s.eye;
            targetBody = s.body;
        }
        else
        {
            targetHead = this.target;
            targetBody = this.target;
        }
    }

    #region Animation

    /// <summary>
    /// Called by Fusion when the networked value changes. Preserve keeps these methods from being
    /// stripped, since they are referenced only by name.
    /// </summary>
    [Preserve]
    static void SpeedXChanged(Changed<Character> changed)
    {
        changed.Behaviour.anim.SetFloat("X", changed.Behaviour.SpeedX);
    }

    [Preserve]
    static void SpeedYChanged(Changed<Character> changed)
    {
        changed.Behaviour.anim.SetFloat("Y", changed.Behaviour.SpeedY);
    }

    [Preserve]
    static void StanceChanged(Changed<Character> changed)
    {
        changed.Behaviour.anim.SetInteger("Stance", changed.Behaviour.Stance);
    }

    [Preserve]
    static void WeaponIndexChanged(Changed<Character> changed)
    {
        changed.Behaviour.anim.SetInteger("WeaponIndex", changed.Behaviour.WeaponIndex);
    }

    [Preserve]
    static void ActionChanged(Changed<Character> changed)
    {
        changed.Behaviour.anim.SetInteger("Action", changed.Behaviour.Action);
    }

    /// <summary>
    /// Runs on every peer for each shot. State authority does not spawn a bullet from this handler.
    /// </summary>
    [Preserve]
    static void ShootingDirectionChanged(Changed<Character> changed)
    {
        changed.Behaviour.anim.SetTrigger("IsShoot");
        if (!changed.Behaviour.weaponIntance)
        {
            return;
        }

        changed.Behaviour.weaponIntance.SoundAndMuzzle();
        if (!changed.Behaviour.Object.HasStateAuthority)
        {
            changed.Behaviour.weaponIntance.SpawnNetworkingBullet(changed.Behaviour.ShootingDirection);
        }
    }

    [Preserve]
    static void IsReloadChanged(Changed<Character> changed)
    {
        changed.Behaviour.anim.SetTrigger("IsReload");
        // The reload sound plays only when the weapon has readySnd assigned.
        if (changed.Behaviour.weaponIntance && changed.Behaviour.weaponIntance.readySnd)
            PlayAudioAtPos.PlayClipAt(changed.Behaviour.weaponIntance.reloadSnd, changed.Behaviour.weaponIntance.transform.position, 1, 1, 5, 15, 2);
    }

    /// <summary>
    /// Starts a four-second reload on state authority. The reloading flag keeps repeated calls from
    /// restarting the timer.
    /// </summary>
    void OwnerReload()
    {
        if (!Object.HasStateAuthority)
        {
            return;
        }
        if (weaponIntance)
        {
            if (!reloading)
            {
                IsReload = !IsReload;
                reloading = true;
                CancelInvoke("OwnerReloaded");
                Invoke("OwnerReloaded", 4);
            }
        }
    }

    /// <summary>
    /// Refills the magazine to magSize and allows the next reload.
    /// </summary>
    void OwnerReloaded()
    {
        if (weaponIntance)
        {
            weaponIntance.curMag = weaponIntance.magSize;
        }
        reloading = false;
    }

    #endregion
    #region Tactics

    void UseTacticalEquipment()
    {
        if (!target)
            return;

        // 20% chance per second to call UseGrenade when the target is within 50 units.
        if (Random.Range(0, 100) < 20)
        {
            if (Vector3.Distance(myTransform.position, target.position) < 50)
            {
                UseGrenade(target.position);
            }
        }
    }

    /// <summary>
    /// Runs once per second. It updates alert, then chooses movement, patrol and stance at random,
    /// using several separate dice rolls in one pass.
    /// </summary>
    void SoldierTactics()
    {
        alert -= 3;
        alert = Mathf.Clamp(alert, 0, 30);

        if (target)
        {
            agent.enabled = true;

            float dice = Random.Range(0, 100);

            if (targetInsight)
            {
                alert += 6;

                // Ranged and in sight: 10% evade, 30% new cover, 30% return to the current cover,
                // and otherwise keep going.
                if (!weaponIntance || weaponIntance.weaponType != WeaponType.Melee)
                {
                    if (dice < 10)
                    {
                        Evade();
                    }
                    else if (dice < 40)
                    {
                        FindCover();
                    }
                    else if (dice < 70)
                    {
                        if (curCoverPose != Vector3.zero)
                        {
                            SetDestination(curCoverPose);
                        }
                    }
                }
                else
                {
                    if (!dontCharge)
                    {
                        if (dice < 10)
                        {
                            Evade();
                        }
                        else
                        {
                            // Melee charge. A building target with attack locators is approached
                            // at its nearest locator instead of its origin.
                            meleeAttackTarget = target;
                            BuildingPiece b;
                            if (target.TryGetComponent<BuildingPiece>(out b))
                            {
                                if (b.enemyAttackLocators.Count > 0)
                                {
                                    meleeAttackTarget = Utility.GetNearestObject(b.enemyAttackLocators, this.myTransform, 10000);
                                }
                            }
                            SetGoToTarget(meleeAttackTarget.position);
                        }
                    }
                    else
                    {
                        // A unit with dontCharge keeps facing its target but walks back to its
                        // spawn point.
                        meleeAttackTarget = target;
                        SetGoToTarget(originalPos);
                    }
                }
            }
            else
            {
                // Target out of sight: 20% evade, 20% new cover, 30% return to the current cover.
                if (dice < 20)
                {
                    Evade();
                }
                else if (dice < 40)
                {
                    FindCover();
                }
                else if (dice < 70)
                {
                    if (curCoverPose != Vector3.zero)
                    {
                        SetDestination(curCoverPose);
                    }
                }
            }
        }
        else
        {
            if (alert <= 0)
            {
                if (unitSpawnPoint)
                {
                    if (unitSpawnPoint.patrolPoints.Count > 0)
                    {
                        if (goToTarget)
                        {
                            // The patrol index lives on the UnitSpawnPoint, so all characters of
                            // one spawn point share it and advance it together. Within 5 units of
                            // the point it moves on. With 3 points, index 2 wraps to 0.
                            goToTarget.position = unitSpawnPoint.patrolPoints[unitSpawnPoint.curPatrolPointIndex].position;
                            if (Vector3.Distance(myTransform.position, goToTarget.position) < 5)
                            {
                                unitSpawnPoint.curPatrolPointIndex += 1;
                                if (unitSpawnPoint.curPatrolPointIndex > unitSpawnPoint.patrolPoints.Count - 1)
                                {
                                    unitSpawnPoint.curPatrolPointIndex = 0;
                                }
                            }
                        }
                    }
                }

                if (unitSpawnPoint)
                {
                    if (unitSpawnPoint.isRandomRoaming)
                    {
                        // Random roaming: 10% evade, 10% walk back to the spawn position.
                        float dice = Random.Range(0, 100);

                        if (dice < 10)
                        {
                            Evade();
                        }
                        else if (dice < 20)
                        {
                            SetDestination(originalPos);
                        }
                    }
                }
            }
            else if (Random.Range(0, 100) < 20)
            {
                Evade();
            }
        }

        // Re-sends goToTarget to the agent: 50% per tick when more than 10 units away, 5% when
        // closer.
        if (myTransform && goToTarget)
        {
            if (Vector3.Distance(myTransform.position, goToTarget.position) > 10)
            {
                if (Random.Range(0, 1000) < 500)
                {
                    SetDestination(goToTarget.position);
                }
            }
            else
            {
                if (Random.Range(0, 1000) < 50)
                {
                    SetDestination(goToTarget.position);
                }
            }
        }

        if (unitSpawnPoint)
        {
            // Stationary units have a 30% chance per tick to return to the position captured in
            // Start.
            if (unitSpawnPoint.isStationary)
            {
                if (Random.Range(0, 100) < 30)
                {
                    SetDestination(originalPosition);
                }
            }
        }

        if (target)
        {
            int dice = Random.Range(0, 100);

            if (weaponIntance && weaponIntance.weaponType == WeaponType.Melee)
            {
                if (dice < 10)
                {
                    SetStance(1);
                }
                else
                {
                    SetStance(0);
                }

                float targetD = Vector3.Distance(myTransform.position, target.position);
                // A melee unit with its target between 1x and 3x melee range, and not in water,
                // dodges 8% of the time.
                if (targetD > meleeAttackRange && targetD < meleeAttackRange * 3 && WeaponIndex != 10 && Random.Range(0, 100) < 8)
                {
                    DodgeMeleeAttack();
                }
            }
            else if (dice < 10)
            {
                SetStance(1);
            }
            else if (dice < 30)
            {
                SetStance(0);
            }
        }
        else
        {
            int dice = Random.Range(0, 100);
            if (alert > 0)
            {
                if (dice < 10)
                {
                    SetStance(1);
                }
                else if (dice < 30)
                {
                    SetStance(0);
                }
            }
            else
            {
                SetStance(0);
            }
        }

        if (curCoverPose != Vector3.zero)
        {
            // Within 1 unit of its cover point there is a 30% chance of stance 1.
            if (Vector3.Distance(myTransform.position, curCoverPose) < 1)
            {
                if (Random.Range(0, 100) < 30)
                {
                    SetStance(1);
                }

            }
        }
    }

    /// <summary>
    /// Plays an override animation through the networked Action, and resets it after the given
    /// duration. A new call cancels the pending reset, so the last call's duration wins.
    /// </summary>
    public void SetAnimation(int index, float duration, bool hideweapon)
    {
        onOverrideAnimation = true;
        Action = index;

        CancelInvoke("StopAnimation");
        Invoke("StopAnimation", duration);

        // Only weapons tagged "Insta" are hidden. StopAnimation shows whatever weapon is held
        // again.
        if(hideweapon)
        if(weaponIntance)
            if (weaponIntance.gameObject.CompareTag("Insta"))
                weaponIntance.gameObject.SetActive(false);
    }

    public void StopAnimation()
    {
        Action = -1;
        onOverrideAnimation = false;
        if (weaponIntance)
            weaponIntance.gameObject.SetActive(true);
    }

    #endregion

    /// <summary>
    /// Aim inaccuracy. Example: skill 80, standing still, dry and not stunned gives 0.1 + 20*0.038
    /// = 0.86. Water adds 1, stun adds 6, and hits add up to 6 more.
    /// </summary>
    public float GetFinalShakeness()
    {
        float shake = 0.1f;
        shake += (100 - skill) * 0.038f;
        shake += anim.velocity.magnitude * 0.1f;

        if (WeaponIndex == 10)
            shake += 1;

        if (stun)
        {
            shake += 6;
        }

        shake += stunInaccuracy;

        return shake;
    }

    void UseGrenade(Vector3 pos)
    {
    }

    public void FindCover()
    {
        List<Transform> coverArr = new List<Transform>();

        bool getNewCover = false;

        // An existing cover is kept unless the character is within 2 units of it and a 20% roll
        // passes. Without a cover, a new one is always looked for.
        if (curCoverPose != Vector3.zero)
        {
            if (Vector3.Distance(curCoverPose, transform.position) < 2)
            {
                if (Random.Range(0, 100) < 20)
                {
                    getNewCover = true;
                }
            }
        }
        else
        {
            getNewCover = true;
        }

        float searchRange = 15;
        if (getNewCover)
        {
            foreach (Transform c in WorldScene.code.covers.items)
            {
                if (c)
                {
                    // Candidates must be within 15 units and within 2 units of height, which keeps
                    // the choice on the same floor.
                    if (Vector3.Distance(c.transform.position, transform.position) < searchRange)
                    {
                        if (Mathf.Abs(c.transform.position.y - transform.position.y) < 2)
                        {
                            coverArr.Add(c.transform);
                        }
                    }
                }
            }

            if (coverArr.Count > 0)
            {
                Transform cover = coverArr[Random.Range(0, coverArr.Count)];

                if (target != null)
                {
                    // Chooses the cover pose farthest from the threat. Without a target, the local
                    // player is used as the threat.
                    curCoverPose = Utility.GetFarestObject(cover.GetComponent<Cover>().coverPoses, target).position;
                }
                else
                {
                    curCoverPose = Utility.GetFarestObject(cover.GetComponent<Cover>().coverPoses, Global.code.Player.transform).position;
                }

                SetDestination(curCoverPose);
            }
        }
    }

    /// <summary>
    /// Parenting goToTarget to the goal makes the tactics loop keep chasing the goal as it moves.
    /// </summary>
    public void SetFollowTarget(Transform goal, float stoppingDist)
    {
        goToTarget.SetParent(goal);
        goToTarget.localPosition = Vector3.zero;

        SetDestination(goal.position);
        agent.stoppingDistance = stoppingDist;
    }

    /// <summary>
    /// Unparents goToTarget so it stays at a fixed point, with a tight 0.25 stopping distance.
    /// </summary>
    public void SetGoToTarget(Vector3 destination)
    {
        goToTarget.position = destination;
        goToTarget.SetParent(null);

        SetDestination(destination);
        agent.stoppingDistance = 0.25f;
    }

    /// <summary>
    /// Zero is skipped because the code uses it to mean "no position". This is a no-op when the
    /// character is dead, or on peers where the agent is disabled or off the NavMesh.
    /// </summary>
    public void SetDestination(Vector3 _destination)
    {
        if (_destination == Vector3.zero)
            return;

        if (this.gameObject.CompareTag("D"))
        {
            return;
        }

        if (agent && agent.enabled && agent.isOnNavMesh)
            agent.destination = _destination;
    }

    public void Evade()
    {
        // Integer Random.Range gives offsets from -5 to 4 on each axis.
        SetDestination(myTransform.position + new Vector3(Random.Range(-5, 5), 0, Random.Range(-5, 5)));
    }

    /// <summary>
    /// Runs on each peer through IsDeadChanged. The "D" tag makes repeat calls do nothing. It turns
    /// the body into a lootable ragdoll and schedules despawn after 350 s, which RPC_DestroySelt
    /// can shorten to 20 s.
    /// </summary>
    public void Die()
    {
        if (!this.gameObject.CompareTag("D"))
        {
            this.gameObject.tag = "D";
            Invoke("DestroyCharacter", 350);
            // Physics runs for 5 s before DisableRigidbody freezes the bones again. Their
            // colliders stay solid.
            Invoke("DisableRigidbody", 5);

            if (WorldScene.code.allCharacters.CheckItem(this.transform))
                WorldScene.code.allCharacters.RemoveItem(this.transform);

            if (sndBanditDie.Length > 0)
            {
                if (Random.Range(0, 100) < 50)
                {
                    PlayAudioAtPos.PlayClipAt(sndBanditDie[(Random.Range(0, sndBanditDie.Length))], transform.position, 1, 1, 5, 15, 2);
                }
            }

            buoyancy.SetActive(true);

            CancelInvoke("CheckCombatStats");
            CancelInvoke("Strategy");
            CancelInvoke("ScanTargets");

            if (agent)
            {
                agent.enabled = false;
            }

            if (GetComponent<Animator>())
            {
                GetComponent<Animator>().enabled = false;
            }
            if (GetComponent<CharacterController>())
            {
                GetComponent<CharacterController>().enabled = false;
            }

            // Looting becomes possible only from this point.
            lootInteraction.GetComponent<Interaction>().enabled = true;

            foreach (Transform bone in bones)
            {
                if (bone.GetComponent<Rigidbody>() != null)
                {
                    bone.GetComponent<Rigidbody>().useGravity = true;
                    bone.GetComponent<Rigidbody>().isKinematic = false;
                    bone.GetComponent<Collider>().isTrigger = false;
                }
            }


            if (weaponIntance)
            {
                weaponIntance.SwitchMeleeWeaponColliders(false);
                weaponIntance.StopTrigger();
                // Clearing the reference stops all later weapon logic, because each use checks it
                // first.
                weaponIntance = null;
            }

            if (Army)
            {
                // Keeps the army's unit count and list in step with living members.
                Army.unitsAmount -= 1;
                if (Army.generatedCharacters.CheckItem(this.transform))
                    Army.generatedCharacters.RemoveItem(this.transform);
            }
        }
    }

    void DisableRigidbody()
    {
        foreach (Transform bone in bones)
        {
            if (bone.GetComponent<Rigidbody>() != null)
            {
                bone.GetComponent<Rigidbody>().useGravity = false;
                bone.GetComponent<Rigidbody>().isKinematic = true;
            }
        }
    }

    /// <summary>
    /// Only state authority despawns the network object. Other peers just stop their CS timer.
    /// </summary>
    void DestroyCharacter()
    {
        CancelInvoke("CS");
        if (Object.HasStateAuthority)
            Runner.Despawn(Object);
    }


    /// <summary>
    /// Sent from and run on all peers. Each one replaces its pending despawn with a 20-second one.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_DestroySelt()
    {
        CancelInvoke("DestroyCharacter");
        Invoke("DestroyCharacter", 20);
    }

    /// <summary>
    /// Stance changes are ignored while the object is inactive. The local copy and the networked
    /// value are set together.
    /// </summary>
    public void SetStance(int _stance)
    {
        if (this.gameObject.activeSelf)
        {
            stance = _stance;
            Stance = stance;
        }
    }

    /// <summary>
    /// The chance falls by 10 points per 10 units of distance, from 90 under 10 units down to 10
    /// under 90, and 5 beyond that. The 30-unit boundary is inclusive. A magazine of 20 or more has
    /// a 5% roll that forces 80, and stun forces 5.
    /// </summary>
    int GetTriggerChance()
    {
        int triggerChance = 0;

        if (target)
        {
            if (weaponIntance)
            {
                float d = Vector3.Distance(target.position, myTransform.position);
                if (d < 10)
                {
                    triggerChance = 90;
                }
                else if (d < 20)
                {
                    triggerChance = 80;
                }
                else if (d <= 30)
                {
                    triggerChance = 70;
                }
                else if (d < 40)
                {
                    triggerChance = 60;
                }
                else if (d < 50)
                {
                    triggerChance = 50;
                }
                else if (d < 60)
                {
                    triggerChance = 40;
                }
                else if (d < 70)
                {
                    triggerChance = 30;
                }
                else if (d < 80)
                {
                    triggerChance = 20;
                }
                else if (d < 90)
                {
                    triggerChance = 10;
                }
                else
                {
                    triggerChance = 5;
                }

                if (weaponIntance.magSize >= 20 && Random.Range(0, 100) < 5)
                {
                    triggerChance = 80;
                }
                if (stun)
                {
                    triggerChance = 5;
                }
            }
        }

        return triggerChance;
    }

    /// <summary>
    /// Only the change to true matters. Die runs on every peer that observes it.
    /// </summary>
    [Preserve]
    static void IsDeadChanged(Changed<Character> changed)
    {
        if (changed.Behaviour.IsDead == true)
        {
            changed.Behaviour.Die();
        }
    }

    Transform GetNearestVisibleTargets()
    {
        // Base attackers take the nearest player building within 30 units before looking for
        // players.
        if (this.onlyAttackPlayerBase)
        {
            Transform nearestPlayerBase = Utility.GetNearestObject(Global.code.TargetablePlayerBuildings, transform);
            if (nearestPlayerBase)
            {
                if (Vector3.Distance(myTransform.position, nearestPlayerBase.position) < 30)
                {
                    return nearestPlayerBase;
                }
            }
        }

        visibleArr = new List<Transform>();

        foreach (Transform p in WorldScene.code.allPlayerDummies.items)
        {
            if (p)
            {
                if (p.CompareTag("D"))
                    continue;

                tempDummy = p.GetComponent<PlayerDummy>();

                // Dead player dummies are skipped. Visibility uses the dummy's eye, this eye,
                // sight bonus plus alert, and the player's camouflage.
                if (tempDummy && tempDummy.Object && Utility.IsVisible(tempDummy.eye, eye, sightbonus + alert, tempDummy.Camouflage))
                {
                    visibleArr.Add(p);
                }
            }
        }

        if (visibleArr.Count > 0)
        {
            return Utility.GetNearestObject(visibleArr, transform, 10000);
        }
        else
        {
            // With no player visible there is a 15% chance to target a player building within 30
            // units instead.
            if (Random.Range(0, 100) < 15)
            {
                Transform nearestPlayerBase = Utility.GetNearestObject(Global.code.TargetablePlayerBuildings, transform);
                if (nearestPlayerBase)
                {
                    if (Vector3.Distance(myTransform.position, nearestPlayerBase.position) < 30)
                    {
                        return nearestPlayerBase;
                    }
                }

            }
            else
                return null;
        }

        return null;
    }

    void DodgeMeleeAttack()
    {
        if (anim.GetCurrentAnimatorStateInfo(3).tagHash == nomoveHash)
        {
            return;
        }

        // Dodge uses Actions 4000 to 4004.
        SetAnimation(Random.Range(4000, 4005), 0.5f, false);
    }

    /// <summary>
    /// Turns on the melee colliders and plays swing sounds, unless a recent hit has set
    /// disableDamage.
    /// </summary>
    public void OnBeginMeleeWeaponAttack()
    {
        if (!weaponIntance)
            return;

        if (disableDamage)
        {
            return;
        }

        weaponIntance.SwitchMeleeWeaponColliders(true);

        PlayMeleeAttackSoundEffect();
    }

    public void OnEndMeleeWeaponAttack()
    {
        if (!weaponIntance)
            return;

        weaponIntance.SwitchMeleeWeaponColliders(false);
    }

    public void PlayMeleeAttackSoundEffect()
    {
        if (!weaponIntance)
            return;

        if (weaponIntance.firingSounds.Length > 0)
            PlayAudioAtPos.PlayClipAt(weaponIntance.firingSounds[Random.Range(0, weaponIntance.firingSounds.Length)], weaponIntance.transform.position, 1, 1, 5, 15, 2);

        if (sndBanditBattlecry.Length > 0)
        {
            if (Random.Range(0, 100) < 35)
            {
                PlayAudioAtPos.PlayClipAt(sndBanditBattlecry[(Random.Range(0, sndBanditBattlecry.Length))], transform.position, 1, 1, 5, 15, 2);
            }
        }
    }

    private void OnDestroy()
    {
        if (weaponIntance)
        {
            Destroy(weaponIntance.gameObject);
        }
    }

    void CanMeleeAttack()
    {
        canMeleeAttack = true;
    }

    void CancelMeleeAttack()
    {
        meleeAttacking = false;
    }

    /// <summary>
    /// Ignores self-inflicted damage and maps the body part to 0 = head, 1 = body, 2 = limb. With
    /// no body part given, the value stays 0 and is treated as a head hit.
    /// </summary>
    public void TakeDamage(DamageInfo damageInfo)
    {
        if (damageInfo.Source == transform)
            return;

        int bodyPartType = 0;
        if (damageInfo.BodyPartType.HasValue)
        {
            switch (damageInfo.BodyPartType.Value)
            {
                case DamageableBodyPartType.Head: bodyPartType = 0; break;
                case DamageableBodyPartType.Body: bodyPartType = 1; break;
                case DamageableBodyPartType.Limb: bodyPartType = 2; break;
                default: bodyPartType = 0; break;
            }
        }

        // A hit from a player shows the hit marker and sets the local player's dummy as target if
        // there was none. It then plays a hit sound 0.05 s later.
        if (damageInfo.Source.GetComponent<PlayerCharacter>())
        {
            damageSource = damageInfo.Source;

            Global.code.uiCombat.ShowHitEnemyInfo();

            if (!target)
            {
                SetEnemyTarget(Global.code.Player.playerDummy.transform);
            }

            Invoke("PlayHitSound", 0.05f);
        }

        Debug.Log(" RPC_Addhealth 111111 "+ damageInfo.Damage);
        RPC_Addhealth(damageInfo.Damage, bodyPartType, damageInfo.IsMeleeWeapon, damageInfo.ContactPoint);
    }

    void PlayHitSound()
    {
        RM.code.PlayOneShot(RM.code.sndHitHead[Random.Range(0, RM.code.sndHitHead.Length)], Random.Range(0.9f, 1.1f));
    }

    /// <summary>
    /// Runs on every peer. Only state authority changes health and AI state. Impact and hit sounds
    /// play everywhere.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_Addhealth(float point, int HitPart, bool IsMeleeWeapon, Vector3 ContactPoint)
    {
        Debug.Log(" RPC_Addhealth 2222 " + point);
        if (Object.HasStateAuthority && !this.gameObject.CompareTag("D"))
        {

            Debug.Log("Take Damage Point  StateAuthority " + point);
            // Non-melee head hits do triple damage, so 20 becomes 60.
            if (HitPart == 0 && !IsMeleeWeapon)
            {
                print("爆头");
                point *= 3;
            }
            Global.code.uiCombat.txtDebug.text = "Enemy took " + point + " damage EHH";
            Debug.Log($"{name} take {point} damage");
            alert += 10;
            health -= point;

            // 80% chance to flinch. Melee units use 100..106 in water and 5000..5003 on land, and
            // ranged units use 100..105.
            if (Random.Range(0, 100) < 80)
            {
                if (weaponIntance && weaponIntance.weaponType == WeaponType.Melee)
                {
                    if (WeaponIndex == 10)
                    {
                        SetAnimation(Random.Range(100, 107), 0.5f, false);
                    }
                    else
                    {
                        if (Random.Range(0, 100) < 100)
                        {
                            SetAnimation(Random.Range(5000, 5004), 0.5f, false);
                        }
                    }
                }
                else
                    SetAnimation(Random.Range(100, 106), 0.5f, false);
            }

            stunInaccuracy += 2;
            if (stunInaccuracy > 6)
            {
                stunInaccuracy = 6;
            }

            if (Random.Range(0, 100) < 25)
            {
                Evade();
            }

            if (spreadRate < 1)
            {
                spreadRate *= 1.1f;
            }

            if (Random.Range(0, 100) < 25)
            {
                SetStance(1);
            }

            // Cancels any swing in progress and blocks new melee damage for one second.
            DisableDamage();

            // Reaching zero sets IsDead, which runs Die on all peers through its change handler.
            if (health <= 0)
            {
                IsDead = true;
            }
        }
        else
        {
            Debug.Log("Take Damage Point  client " + point);
        }

        // Spawns the impact effect from the first bone's ballistic material at the contact point,
        // with 2 passed to the pooling manager.
        Ballistics.PoolingManager.instance.Get(bones[0].GetComponent<Ballistics.BallisticObject>().ballisticMaterial.impactObject.gameObject, ContactPoint, 2);

        if (HitPart == 0)
        {
            PlayAudioAtPos.PlayClipAt(RM.code.sndHitHead[(Random.Range(0, RM.code.sndHitHead.Length))], transform.position, 1, 1, 5, 15, 2);
        }

        if (!this.gameObject.CompareTag("D"))
        {
            if (sndBanditHit.Length > 0)
            {
                if (Random.Range(0, 100) < 35)
                {
                    PlayAudioAtPos.PlayClipAt(sndBanditHit[(Random.Range(0, sndBanditHit.Length))], transform.position, 1, 1, 5, 15, 2);
                }
            }
        }
    }

    /// <summary>
    /// Closes the melee colliders right away, then restarts a one-second timer after which
    /// ResumeDamage allows melee damage again.
    /// </summary>
    void DisableDamage()
    {
        OnEndMeleeWeaponAttack();

        disableDamage = true;
        CancelInvoke("ResumeDamage");
        Invoke("ResumeDamage", 1);
    }

    void ResumeDamage()
    {
        disableDamage = false;
    }

    public void SetCharacterInfo()
    {
    }
}
