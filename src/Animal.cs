/*
 * Drives a networked animal with Fusion. Only the state-authority peer runs navigation, targeting
 * and damage, and it publishes IsDead, Angle, Hit, Attack and Speed as networked properties whose
 * change callbacks drive the Animator on every peer. Two repeating timers started in Spawned pick
 * the nearest player, roam, pull the animal back toward its spawn point and chase, while
 * FixedUpdateNetwork turns agent motion into animator values. Damage arrives through an RPC, and
 * crossing the death threshold sets IsDead, which makes the body interactable so Interact can hand
 * out loot and despawn it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using Fusion;

public partial class Animal : NetworkBehaviour, IDamageable
{	
	Transform myTransform; 
	Animator anim;
	NavMeshAgent agent;
	public Transform center;
    public float roamingDistance = 5f;
    public float roamingChance = 50f;
    public float maxRoamDistance = 20f;
    public bool aggressive = false;
    public float attackAngle = 45f;
    public float attackDistance = 5f;
    public float damage = 5;
    public float attackInterval = 3;
	/// <summary>
	/// Cleared by DealDamage and restored by the CanAttack timer after attackInterval seconds;
	/// while it is false, FixedUpdateNetwork stops toggling Attack.
	/// </summary>
	bool canAttack;
    public AudioClip[] sndAttacks;
    public AudioClip[] sndSteps;
    public AudioClip[] sndIdles;
    public AudioClip sndSkinning;
	public Transform target;
    /// <summary>
    /// Last measured distance to target, written by FixedUpdateNetwork and CSFast and read by CS.
    /// It starts at 0 and is only updated while a target exists, so CS roams only after a target
    /// farther than 5 units has been measured.
    /// </summary>
    float dist;
    /// <summary>
    /// Recorded in Spawned; CS sends the agent back here when it strays beyond maxRoamDistance.
    /// </summary>
    Vector3 originalPos;
    [Networked(OnChanged = nameof(OnIsDeadChanged))] public bool IsDead { get; set; }
    [Networked(OnChanged = nameof(AngleChanged))] public float Angle { get; set; }
    /// <summary>
    /// Hit and Attack are flipped rather than set, so each event changes the value and fires its
    /// callback, which sets an Animator trigger; the bool's own value carries no meaning.
    /// </summary>
    [Networked(OnChanged = nameof(HitChanged))] public bool Hit { get; set; }
    [Networked(OnChanged = nameof(AttackChanged))] public bool Attack { get; set; }
    [Networked(OnChanged = nameof(SpeedChanged))] public float Speed { get; set; }
    public float maxhealth = 100;
    /// <summary>
    /// Plain field, not networked: only the state authority's copy is reduced and checked, in
    /// RPC_TakeDamage.
    /// </summary>
    public float Health;
    Interaction interaction;
    
    public List<PossibleItem> PossibleLoots = new List<PossibleItem>();
    
    void Awake(){
        anim = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        myTransform = transform;
        anim.applyRootMotion = false;
        anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
    }
	
	void Start(){
        agent.enabled = false; 
        agent.enabled = true;

	}
	
	public override void Spawned()
	{
		Health = maxhealth;
		// Only the state authority runs the one-second CS and half-second CSFast timers; other
		// peers disable their agent and just follow the networked values.
		if(HasStateAuthority) {
			InvokeRepeating("CS", 1, 1);
			InvokeRepeating("CSFast", .5f, .5f);
		}
		else{
			agent.enabled = false;
		}
		canAttack = true;
		originalPos = myTransform.position;
        interaction = GetComponent<Interaction>();
        // Stays off until Die so a living animal cannot be looted.
        interaction.enabled = false;
	}

	public override void Despawned(NetworkRunner runner, bool hasState)
	{
		CancelInvoke("CS");
		CancelInvoke("CSFast");
	}

	public override void FixedUpdateNetwork()
	{
        if(!Object) return;
		if(!HasStateAuthority) return;
		if (target && aggressive && canAttack){
			dist = Vector3.Distance(myTransform.position, target.position);
			// While canAttack holds, Attack flips on every tick that the target is within
			// attackDistance, until DealDamage clears canAttack for attackInterval seconds.
			if (dist < attackDistance){ 
				Attack = !Attack; //заставить анимировать удар
			}
		}

		// Angle is the turn toward the current destination around the up axis and feeds the
		// Animator's angle parameter; with no path it is reset to 0.
		if (agent.hasPath) {
			float newAngle = Utility.ContAngle(myTransform.forward, agent.destination - transform.position, Vector3.up);
			Angle = newAngle;
		}else
			Angle = 0;
		
		// Mirrors the agent's velocity so proxies, whose agents are disabled, still drive the
		// speed parameter.
		Speed = agent.velocity.magnitude;			
	}

	void CSFast(){
        if(!Object) return;
		if(!HasStateAuthority) return;
		if(target)
		{
			dist = Vector3.Distance(myTransform.position, target.position);	
			if(aggressive)
			{
				// Within 5 units an aggressive animal heads for the exact target position, and
				// between 5 and 10 units for a point near it; the integer Range(-3,3) gives
				// offsets -3 to 2 on each axis. Beyond 10 units the destination is left unchanged.
				if (dist < 5){
					agent.SetDestination(target.position);
				}else if (dist < 10){
					agent.SetDestination(target.position + new Vector3(UnityEngine.Random.Range(-3,3),0,UnityEngine.Random.Range(-3,3)));
				}
			}
			else{
				// A passive animal within 5 units of the target moves to a random point up to
				// roamingDistance away on each axis, re-picked every half second while the target
				// stays close.
				if (dist < 5){
					agent.SetDestination(myTransform.position + new Vector3(UnityEngine.Random.Range(-roamingDistance, roamingDistance),0,UnityEngine.Random.Range(-roamingDistance, roamingDistance)));
				}
			}
		}
	}

	void CS(){
        if(!Object) return;
        if(!HasStateAuthority) return;
		// Target is the nearest player dummy, with 10000 passed as the search limit.
		target = Utility.GetNearestObject(WorldScene.code.allPlayerDummies.items, myTransform, 10000);

        // With roamingChance 50, Range(0,100) yields 0 to 99, so about half of the once-a-second
        // calls pick a new roam point. Near a target (dist of 5 or less), movement is left to
        // CSFast.
        if((dist > 5) && (UnityEngine.Random.Range(0, 100) < roamingChance) && agent.isOnNavMesh){
			agent.SetDestination(myTransform.position + new Vector3(UnityEngine.Random.Range(-roamingDistance, roamingDistance),0,UnityEngine.Random.Range(-roamingDistance, roamingDistance)));
		}

		// Runs after the roaming step so this destination overrides a roam point picked in the
		// same call.
		if(Vector3.Distance(myTransform.position, originalPos) > maxRoamDistance && agent.isOnNavMesh){
			agent.SetDestination(originalPos);
		}
        
		// Fires on 15 of 100 calls, roughly one idle sound every seven seconds.
		if(sndIdles.Length > 0 && UnityEngine.Random.Range(0, 100) < 15){
			PlayAudioAtPos.PlayClipAt(sndIdles[UnityEngine.Random.Range(0,sndIdles.Length)], myTransform.position, 1.0f, 1f, 5, 15, 2);
		}
    }

    /// <summary>
    /// Change callbacks run on every peer, so the Animator follows the state authority's values
    /// everywhere.
    /// </summary>
    static void AngleChanged(Changed<Animal> changed)
    {
        changed.Behaviour.anim.SetFloat("angle", changed.Behaviour.Angle);
    }

    static void HitChanged(Changed<Animal> changed)
    {
        changed.Behaviour.anim.SetTrigger("hit");
    }

    static void AttackChanged(Changed<Animal> changed)
    {
        changed.Behaviour.anim.SetTrigger("attack");
    }

    static void SpeedChanged(Changed<Animal> changed)
    {
        changed.Behaviour.anim.SetFloat("speed", changed.Behaviour.Speed);
    }

    static void OnIsDeadChanged(Changed<Animal> changed)
    {
        // Die runs on every peer once IsDead becomes true.
        if (changed.Behaviour.IsDead)
            changed.Behaviour.Die();
    }

    void Die(){
        // Only the state authority decrements the parent spawner's Amount, so the count drops once
        // rather than once per peer.
        if(Object && Object.HasStateAuthority && transform.parent && transform.parent.GetComponent<ItemSpawner>()){
            transform.parent.GetComponent<ItemSpawner>().Amount--;
        }
        interaction.enabled = true;
        agent.enabled = false;
        anim.SetBool("die", true);
    }

    /// <summary>
    /// Each loot entry is rolled independently: one with probability 0.3 drops when the uniform
    /// draw falls below 0.3. The maxCount+1 makes the integer range inclusive, so minCount 1 and
    /// maxCount 3 give 1 to 3 items, which go into Global.code.Player's storage.
    /// </summary>
    public void Interact(){
        for(int i = 0; i < PossibleLoots.Count; i++){
            if(PossibleLoots[i].probability > UnityEngine.Random.Range(0f, 1f)){
                Transform newObject = PossibleLoots[i].item;
                int amount = UnityEngine.Random.Range(PossibleLoots[i].minCount, PossibleLoots[i].maxCount+1);

                if(newObject){
                    newObject = Utility.Instantiate(newObject);
                    newObject.GetComponent<Item>().Amount = amount;
                    newObject.position = transform.position;
                    Global.code.Player.playerStorage.AddItem(newObject);
                }
            }
        }

        interaction.enabled = false;

        // Goes through an RPC so every peer plays the skinning sound, while only the state
        // authority despawns the object.
        RPC_Destroy();
    }
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_Destroy(){
        if(HasStateAuthority) Runner.Despawn(Object);
        if(sndSkinning){
            PlayAudioAtPos.PlayClipAt(sndSkinning, myTransform.position, 1.0f, 1f, 5, 15, 2);
        }
    }
    /// <summary>
    /// Every peer plays the attack sound. Only the state authority applies damage, and only when
    /// the target is within attackDistance and inside the attackAngle cone around the forward
    /// direction. The cooldown restarts even on a miss, and CancelInvoke keeps a single pending
    /// CanAttack.
    /// </summary>
    public void DealDamage(){
        if(sndAttacks.Length > 0){
            PlayAudioAtPos.PlayClipAt(sndAttacks[UnityEngine.Random.Range(0,sndAttacks.Length)], myTransform.position, 1.0f, 1f, 5, 15, 2);
        }
        if(HasStateAuthority){
            if(Vector3.Distance(myTransform.position, target.position) < attackDistance && Vector3.Angle((target.position-myTransform.position), myTransform.forward) < attackAngle && target.TryGetComponent(out PlayerDummy player)){
                player.TakeDamage(new DamageInfo(damage, transform));
            }
            canAttack = false;
            CancelInvoke("CanAttack");
            Invoke("CanAttack", attackInterval);
        }
    }
    void CanAttack(){
        canAttack = true;
    }
    public void Step(){

    }

    /// <summary>
    /// Routed through an RPC so a hit registered on any peer reaches the state authority.
    /// </summary>
    public void TakeDamage(DamageInfo damageInfo){
        RPC_TakeDamage(damageInfo.Damage, damageInfo.ContactPoint);
    }
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_TakeDamage(float damage, Vector3 ContactPoint){
        if(HasStateAuthority)
        {
            Hit = !Hit;            
            // With maxhealth 100 and damage 5, the twentieth hit brings Health to 0 and sets
            // IsDead. Anything at or below 1 counts as dead, so a single 99-damage hit already
            // kills.
            Health-=damage;
            if(Health <=1)
            IsDead = true;
        }
        
        // Every peer takes the impact effect for this object's ballistic material from the pool
        // and places it at the contact point.
        Ballistics.BallisticObject ballisticObject = GetComponent<Ballistics.BallisticObject>();
        Ballistics.PoolingManager.instance.Get(ballisticObject.ballisticMaterial.impactObject.gameObject, ContactPoint, 2);
    }
}
