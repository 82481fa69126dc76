/*
 * Handles a flocking bird that is not networked. Start registers it in WorldScene.code.birds and
 * makes its bone rigidbodies kinematic triggers so they follow the animation. TakeDamage lowers
 * health, and the first drop to zero or below calls Die. Die unregisters the bird, turns the bones
 * into a ragdoll under gravity, enables buoyancy and looting, and lowers the flock controller's
 * counters. Interact grants loot and destroys the bird.
 */
using System.Collections.Generic;
using Ballistics;
using UnityEngine;
using UnityEngine.Events;

public sealed class Bird : MonoBehaviour, IDamageable
{	
	
	public Animation anim;
	public Transform[] bones;
	public GameObject buoyancy;
    public float health = 100f;
    public float maxHealth = 100;
    public List<PossibleItem> PossibleLoots = new List<PossibleItem>();
    Interaction interaction;
	public FlockController _spawner;
	Collider collider;
	
	void Start(){
		health = maxHealth;
		WorldScene.code.birds.AddItem(transform);
		foreach(Transform bone in bones){
			bone.GetComponent<Rigidbody>().isKinematic = true;
			bone.GetComponent<Rigidbody>().useGravity = false;
			bone.GetComponent<Collider>().isTrigger = true;
		}
		interaction = GetComponentInChildren<Interaction>();
        interaction.enabled = false;
		collider = GetComponent<Collider>();
		collider.isTrigger = true;
		buoyancy.SetActive(false);
	}

    /// <summary>
    /// Loot rolls work as in Animal: each entry is rolled independently, and the count runs from
    /// minCount to maxCount inclusive.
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

        Destroy(gameObject);
        
    }
    
    void Die(){
		WorldScene.code.birds.RemoveItem(transform);
		
		anim.enabled = false;
		GetComponent<FlockChild>().enabled = false;
		interaction.enabled = true;
		foreach(Transform bone in bones){
			bone.GetComponent<Collider>().isTrigger = false;
			bone.GetComponent<Rigidbody>().isKinematic = false;
			bone.GetComponent<Rigidbody>().useGravity = true;
		}
		// With the root collider off, only the bone colliders touch the world after death.
		collider.enabled = false;
		buoyancy.SetActive(true);
		
		// Both flock counters drop by one for each bird that dies.
		_spawner._activeChildren -= 1;
		_spawner.amount -= 1;
	}
	
	public void TakeDamage(DamageInfo damageInfo){
		// The health check makes Die run at most once, while later hits still spawn impact
		// effects.
		if(health > 0){
			health -= damageInfo.Damage;

			if(health <= 0){
				Die();
			}
		}

        BallisticObject ballisticObject = GetComponent<BallisticObject>();
        PoolingManager.instance.Get(ballisticObject.ballisticMaterial.impactObject.gameObject, damageInfo.ContactPoint, 2);
	}
}
