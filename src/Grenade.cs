/*
 * Thrown or timed explosive. Init turns a held item into a live projectile, Start launches the
 * Trigger coroutine for timed fuses, and OnCollisionEnter fires impact fuses when time is zero.
 * Explode spawns pooled effects, shakes the camera according to distance, disables physics,
 * applies radial falloff damage to each live character when HasDamage is set, and then destroys
 * the object. RPC_Explode repeats only the effect and shake steps on all network peers.
 */
using UnityEngine;
using System.Collections;
using Ballistics;
public class Grenade : MonoBehaviour
{
    public float selfDestroyTime;
    public string type;
    public Transform owner;
    public float damage;
    public Transform explotionFx;
    public Transform explotionFxGround;
    /// <summary>
    /// Fuse in seconds. Zero makes the grenade explode on its first collision instead of on a
    /// timer.
    /// </summary>
    public float time = 3;
    public float radius = 55;
    public int sharpenelNum;
    public float stunLength;
    public bool shakeScreen;
    public bool HasDamage = false;
    void Start()
    {
        StartCoroutine(Trigger());
    }

    /// <summary>
    /// Strips the pickup-related components so the object stops acting as an inventory item, places
    /// it, and throws it with an impulse of 25 along forward. It also adds random spin about two
    /// axes, each torque an integer from -30 to 29.
    /// </summary>
    public void Init(Vector3 pos, Vector3 forward, bool canDamage)
    {
        HasDamage = canDamage;
        Destroy(GetComponent<Item>());
        Destroy(GetComponent<Interaction>());
        Destroy(GetComponent<Outline>());
        transform.position = pos;
        Rigidbody rigid = GetComponent<Rigidbody>();
        rigid.isKinematic = true;
        rigid.isKinematic = false;
        transform.forward = forward;
        // Owner is set to the object Global.code.Player refers to, whatever called Init.
        GetComponent<Grenade>().owner = Global.code.Player.transform;
        rigid.AddForce(forward * 25, ForceMode.Impulse);
        rigid.AddTorque(transform.right * Random.Range(-30, 30), ForceMode.Impulse);
        rigid.AddTorque(transform.forward * Random.Range(-30, 30), ForceMode.Impulse);
    }
    /// <summary>
    /// Once Explode destroys the object its coroutines stop, so the selfDestroyTime wait is only
    /// reached when time is zero or below.
    /// </summary>
    public IEnumerator Trigger()
    {
        if (time > 0)
        {
            yield return new WaitForSeconds(time);
            Explode();
        }
        if (selfDestroyTime > 0)
        {
            yield return new WaitForSeconds(selfDestroyTime);
            Explode();
        }
    }
    public void OnCollisionEnter(Collision col)
    {
        if (time == 0)
        {
            Explode();

        }
    }
    public void Explode()
    {
        if (explotionFx)
        {
            PoolingManager.instance.Get(explotionFx.gameObject, transform.position, 10);
        }
        if (explotionFxGround)
        {
            Transform go =  PoolingManager.instance.Get(explotionFxGround.gameObject, transform.position, 10).transform;
            // A ground effect that carries a Fire component inherits whether this grenade may deal
            // damage.
            if (go.TryGetComponent<Fire>(out Fire fire))
            {
                fire.HasDamage = HasDamage;
            }
           
        }
        if (shakeScreen == true)
        {
            float dis = Vector3.Distance(FPSPlayer.code.transform.position, transform.position);
            // This local shake intensity is separate from the damage field. At 10 units it is (30
            // - 10) * 15 = 300, and from 20 units on there is no shake.
            float damage = (30 - dis);
            if (dis < 20)
            {
                damage *= 15;
                RPGCamera.code.HitScreenEffect(damage);
            }
        }
        // Turning off the collider keeps OnCollisionEnter from calling Explode again for an
        // impact-fused grenade.
        if (GetComponent<Collider>() != null)
        {
            GetComponent<Collider>().enabled = false;
        }
        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().isKinematic = true;
        }
       
        if (HasDamage)
        {
            foreach (Transform col in WorldScene.code.allCharacters.items)
            {
                if (!col)
                {
                    continue;
                }
                float distance = Vector3.Distance(transform.position, col.position);
                float curDamage = damage;
                // Damage falls off linearly, then gets a random 0.5 to 1.5 factor and a 10 in 100
                // chance to double. Damage 100, radius 55 and distance 11 give 80, then 40 to 120,
                // or up to 240 when doubled.
                if (distance < radius)
                {
                    curDamage *= (radius - distance) / radius;
                    if (curDamage > 0)
                    {
                        curDamage *= Random.Range(0.5f, 1.5f);
                        if (Random.Range(0, 100) < 10)
                        {
                            curDamage *= 2;
                          
                        }
                        // Entries without a Character component take no damage.
                        if (col.GetComponent<Character>())
                        {
                            col.GetComponent<Character>().TakeDamage(new DamageInfo(curDamage, transform));
                        }
                    }
                }
            }
        }
        Destroy(gameObject);
    }


    /// <summary>
    /// Fusion RPC sent by the state authority to all peers. It only plays effects and shake, and
    /// leaves damage, physics and destruction to Explode.
    /// </summary>
    [Fusion.Rpc(Fusion.RpcSources.StateAuthority, Fusion.RpcTargets.All)]
    public  void RPC_Explode()
    {
        if (explotionFx)
        {
            PoolingManager.instance.Get(explotionFx.gameObject, transform.position, 10);
        }
        if (explotionFxGround)
        {
            PoolingManager.instance.Get(explotionFxGround.gameObject, transform.position, 10);
        }
        if (shakeScreen == true)
        {
            float dis = Vector3.Distance(FPSPlayer.code.transform.position, transform.position);
            float damage = (30 - dis);
            if (dis < 20)
            {
                damage *= 15;
                RPGCamera.code.HitScreenEffect(damage);
            }
        }
    }
}
