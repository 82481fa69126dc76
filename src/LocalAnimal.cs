using Ballistics;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public partial class LocalAnimal : MonoBehaviour, IDamageable
{
    private Transform
        myTransform; //this NPC transform
    private Animator
        anim; //this NPC animator
    private NavMeshAgent
        agent; //and its navmesh agent
    public Transform center; //origin of attack raycast
    public bool
        aggressive; //will it attack player
    public float attackDistance; //attack distance, if closer than attack is possible
    public float damage; // how much health players lose from an attack
    public float attackInterval; //from one attack to another
    private bool canAttack; //check if attack is possible, needed for attackInterval
    public AudioClip[] sndAttacks; //random attack sound array
    public AudioClip[] sndSteps; //random step sound array
    public AudioClip[] sndIdles; //random idle sound array
    public AudioClip sndSkinning; //skinning sound, played when NPC is dead

    public float roamingDistance = 5f;
    public float roamingChance = 50f;
    public float maxRoamDistance = 20f;
    public float attackAngle = 45f;

    public float maxhealth = 100f;

    public List<PossibleItem> PossibleLoots = new List<PossibleItem>();

    public Transform target;
    private float dist;
    private Vector3 originalPos;
    private Interaction interaction;

    public float Health;

    void Awake()
    {
        anim = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        myTransform = transform;
        anim.applyRootMotion = false; //this is really important to turn off if you use simple animation
        // Off-screen, the Animator stops writing transforms but keeps its state machine running,
        // so triggers and parameters still advance.
        anim.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
    }

    void Start()
    {
        // Toggling the agent makes it re-place itself on the NavMesh at the position set after
        // spawning.
        agent.enabled = false;
        agent.enabled = true;

        Health = maxhealth;
        canAttack = true; //first attack is always possible
        originalPos = myTransform.position;
        interaction = GetComponent<Interaction>();
        // Interaction stays off while alive; Die turns it on for skinning.
        interaction.enabled = false;
        // Invoked by name, so renaming CS or CSFast silently stops them.
        InvokeRepeating("CS", 1, 1);
        InvokeRepeating("CSFast", 0.5f, 0.5f);
    }


    void OnDestroy()
    {
        CancelInvoke("CS");
        CancelInvoke("CSFast");
    }


    public void Update()
    {
        // The trigger is set every frame while in range; canAttack is only cleared by the
        // DealDamage animation event.
        if (target && aggressive && canAttack) //if target exists, NPC is dangerous and attack is possible
        {
            dist = Vector3.Distance(myTransform.position, target.position); //ok, let's attack to fast enemy, not stay near
            if (dist < attackDistance)
            {
                //random attack :)
                anim.SetTrigger("attack");
            }
        }

        if (agent.hasPath)
        {
            float ang = Utility.ContAngle(myTransform.forward, agent.destination - transform.position, Vector3.up);
            anim.SetFloat("angle", ang);
        }
        else
        {
            anim.SetFloat("angle", 0);
        }


        anim.SetFloat("speed", agent.velocity.magnitude);
    }

    void CSFast() //CheckState every 0.5 sec
    {
        if (target)
        {
            dist = Vector3.Distance(myTransform.position, target.position); //ok, let's attack to fast enemy, not stay near
            if (aggressive)
            {
                // Within 5 it chases exactly; from 5 to 10 it aims at an offset, and integer
                // Random.Range(-3, 3) gives -3..2 per axis.
                if (dist < 5)
                {
                    agent.SetDestination(target.position);
                }
                else if (dist < 10)
                {
                    agent.SetDestination(target.position + new Vector3(Random.Range(-3, 3), 0, Random.Range(-3, 3)));
                }
            }
            else
            {
                if (dist < 5) //we don't need to attack to enemy or escape
                {
                    agent.SetDestination(myTransform.position + new Vector3(Random.Range(-roamingDistance, roamingDistance), 0, Random.Range(-roamingDistance, roamingDistance)));
                }
            }
        }
    }

    void CS() //CheckState every 1 sec
    {
        // dist keeps its last value from CSFast or Update, so with no target the roaming test
        // below uses a stale distance.
        target = Utility.GetNearestObject(WorldScene.code.allPlayerDummies.items, myTransform);



        // Integer Random.Range(0, 100) gives 0..99, so roamingChance 50 means a 50% chance each
        // second.
        if (dist > 5f && Random.Range(0, 100) < roamingChance && agent.isOnNavMesh) //target is not close and chance is on my side
        {
            //i decided to walk around :D
            agent.SetDestination(myTransform.position + new Vector3(Random.Range(-roamingDistance, roamingDistance), 0, Random.Range(-roamingDistance, roamingDistance)));
        }

        // Checked after roaming, so returning home overrides a wander picked in the same tick.
        if (Vector3.Distance(myTransform.position, originalPos) > maxRoamDistance && agent.isOnNavMesh) //i'm too far away
        {
            //i decided to go back :)
            agent.SetDestination(originalPos);
        }

        // About a 15% chance per second.
        if (sndIdles.Length != 0 && Random.Range(0, 100) < 15) //make some sound if any :D
        {
            PlayAudioAtPos.PlayClipAt(sndIdles[Random.Range(0, sndIdles.Length)], myTransform.position);
        }
    }

    public void Interact()
    {
        for (int i = 0; i < PossibleLoots.Count; i++) // Get possible loot
        {
            // probability is compared against 0..1; maxCount + 1 because the integer Random.Range
            // excludes its upper bound.
            if (PossibleLoots[i].probability > Random.Range(0f, 1f)) // To possibility
            {
                Transform LootObject = PossibleLoots[i].item;
                int spawnCount = Random.Range(PossibleLoots[i].minCount, PossibleLoots[i].maxCount + 1);
                if (LootObject) // Avoid null
                {
                    LootObject = Utility.Instantiate(LootObject, null);
                    LootObject.GetComponent<Item>().Amount = spawnCount;
                    LootObject.position = transform.position;
                    Global.code.Player.playerStorage.AddItem(LootObject);
                }

            }
        }

        interaction.enabled = false;
        // Destroy takes effect at the end of the frame, so myTransform is still usable for the
        // sound below.
        Destroy(gameObject);

        if (sndSkinning)
        {
            PlayAudioAtPos.PlayClipAt(sndSkinning, myTransform.position);
        }
    }

    //Animation Event Function:
    //called when in bang animation exactly the same moment it looks like grabbing(take a look at animation)
    public void DealDamage()
    {
        if (sndAttacks.Length != 0)
        {
            PlayAudioAtPos.PlayClipAt(sndAttacks[Random.Range(0, sndAttacks.Length)], myTransform.position);
        }
        // target must be set here, since this runs from the attack animation.
        if (Vector3.Distance(myTransform.position, target.position) < attackDistance && Vector3.Angle(target.position - myTransform.position, myTransform.forward) < attackAngle)
        // in attack distance AND angle
        {
            PlayerDummy ph;
            if (target.TryGetComponent(out ph))
            {
                ph.TakeDamage(new DamageInfo(damage, transform, false));
            }
        }
        // CancelInvoke keeps pending resets from stacking; attacks resume attackInterval seconds
        // after the last one.
        canAttack = false;
        CancelInvoke("CanAttack");
        Invoke("CanAttack", attackInterval);
    }

    void CanAttack()
    {
        canAttack = true;
    }

    //Animation Event Function:
    //called when move animation is playing
    public void Step()
    {

    }

    public void TakeDamage(DamageInfo damageInfo)
    {
        anim.SetTrigger("hit");

        // Death threshold is 1, not 0, and wasAlive makes Die run only once: Health 30 minus 29.5
        // leaves 0.5 and dies.
        bool wasAlive = Health > 1;
        Health -= damageInfo.Damage;
        if (wasAlive && Health <= 1)
        {
            Die();
        }

        // Needs a BallisticObject on this object for the impact effect.
        Ballistics.PoolingManager.instance.Get(GetComponent<BallisticObject>().ballisticMaterial.impactObject.gameObject, damageInfo.ContactPoint, 2f);
    }

    void Die()
    {
        CancelInvoke("CS");
        CancelInvoke("CSFast");
        if (transform.parent && transform.parent.GetComponent<LocalSpawner>())
        {
            transform.parent.GetComponent<LocalSpawner>().Amount--; //if this NPC was spawned by spawner, decrease spawned amount so that spawner could spawn new one
        }

        interaction.enabled = true; //enable interaction with object
        // Repeating checks are cancelled above, so nothing calls SetDestination on the disabled
        // agent.
        agent.enabled = false;
        anim.SetBool("die", true);
    }
}
