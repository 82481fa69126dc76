/*
 * Drives a character-held weapon. The Trigger coroutine fires repeatedly until it is stopped,
 * breaks off, or the weapon reloads. Each OpenFire takes one round and calls ShotsFired shotNum
 * times. ShotsFired aims the spawn point at the character's target when there is one, adds shake
 * jitter, and shoots through the Ballistics.Weapon component. SpawnNetworkingBullet replays shots
 * in a given direction with no owning transform. Melee hits come from a trigger collider that
 * damages body parts and then turns itself off. Mount, StopTrigger and OnDisable reset the shared
 * flags _loopHandle, _isBreaking and _isReloading.
 */
using System;
using System.Collections;
using Ballistics;
using Fusion;
using UnityEngine;
using Random = UnityEngine.Random;

public sealed partial class WeaponRaycast : MonoBehaviour
{
    private Ballistics.Weapon _weapon;

    [HideInInspector]
    public Character _character;
    public Item _item;
    public float staminaCost = 10;
    public Transform projectile;
    public Transform bowString;
    [HideInInspector] public Vector3 bowStringOriginalPos;
    public GameObject arrowModel;
    public GameObject shellPrefab;
    public GameObject muzzleFlash;
    public float projectileForce;
    public float muzzleSpeed = 150;
    public int curMag = 30;
    public int rof = 600;
    public float recoil = .5f;
    public float horizontalKick = 2f;
    public float verticalKick = 3f;
    public float viewClimbUp = 1.0f;
    [Tooltip("Amount that view moves side to side with non-recovering recoil.")]
    public float viewClimbSide = .5f;
    public WeaponType weaponType;
    public int weaponIndex;
    public float damage;
    public float piercing;
    public float firingNoise;
    public bool canFireUnderwater;
    public float weight;
    public float movementSpeed;
    public int shotNum;
    public int magSize;
    public int bulletsToReload;
    public GameObject magPrefab;
    public GameObject ammoPrefab;
    [HideInInspector] public float interval;
    [HideInInspector] public float intervalTemp;
    public float spread;
    public float inaccuracy;


    [Header("Sound Effects", order = 18)]
    [Tooltip("Amount that view moves right with non-recovering recoil.")]
    public AudioClip[] firingSounds;
    public AudioClip sndTail;
    public AudioClip reloadSnd;
    public AudioClip readySnd;
    public AudioClip noammoSnd;
    public AudioClip pullSnd;

    public AudioClip blockSound;

    private bool _isBreaking;
    private bool _loopHandle;
    private bool _isReloading;

    public Transform leftHandIK;
    
    [SerializeField] private Collider meleeWeaponCollider;
    
    private void Awake()
    {
        _item = GetComponent<Item>();
        _weapon = GetComponent<Ballistics.Weapon>();
    }

    public void Start()
    {
        Initiate();
    }

    public void InstallMod(Item mod)
    {
        Initiate();
    }

    

    /// <summary>
    /// Runs on Start and after each mod install. It refills the magazine, makes shotNum at least 1,
    /// and pushes muzzleSpeed to the ballistics component.
    /// </summary>
    public void Initiate()
    {
        if (bowString)
        {
            bowStringOriginalPos = bowString.localPosition;
        }

        curMag = magSize;
        if (shotNum == 0)
        {
            shotNum = 1;
        }

        var w = GetComponent<Ballistics.Weapon>();
        if (w)
        {
            w.bulletInfo.muzzleSpeed = muzzleSpeed;
        }
    }

    public void OnDisable()
    {
        _isBreaking = false;
        _isReloading = false;
    }
    
    public void OnDestroy()
    {
        // Removes the bow string's own object along with the weapon.
        if (bowString)
        {
            Destroy(bowString.gameObject);
        }
    }
    
    /// <summary>
    /// A held weapon is made kinematic so physics does not move it. Any firing loop is stopped.
    /// </summary>
    public void Mount(Character character)
    {
        _character = character;
        
        if (TryGetComponent(out Rigidbody rb))
        {
            rb.isKinematic = true;
            rb.useGravity = false;
        }
        
        _isBreaking = false;
        _isReloading = false;
        StopTrigger();
    }

    /// <summary>
    /// rof is in rounds per minute, so 600 gives a base interval of 0.1 s. Melee adds 0.1–0.35 s.
    /// Ranged weapons wait 1.5–3 times the base interval half the time, and the base interval
    /// otherwise. _isBreaking stays true through the wait, so a second Trigger started during the
    /// wait exits at once.
    /// </summary>
    public IEnumerator Trigger()
    {
        interval = 60f / rof * 1.0f;
        _loopHandle = true;
        while (_loopHandle && !_isBreaking)
        {
            if (_isReloading)
            {
                break;
            }
            
            _isBreaking = true;
            OpenFire();
            if (weaponType == WeaponType.Melee)
            {
                intervalTemp = interval + Random.Range(0.1f, 0.35f);
            }
            else
            {
                if (Random.Range(0, 100) < 50)
                {
                    intervalTemp = interval * Random.Range(1.5f, 3.0f);
                }
                else
                {
                    intervalTemp = interval * Random.Range(1, 1);
                }
            }

            yield return new WaitForSeconds(intervalTemp);
            _isBreaking = false;
            yield return null;
        }
    }

    public void StopTrigger()
    {
        _loopHandle = false;
    }

    /// <summary>
    /// A round is used up even when no character holds the weapon, but then no shot is fired.
    /// </summary>
    public void OpenFire()
    {
        if (curMag <= 0 || _isReloading)
        {
            return;
        }
        
        curMag--;

        if (!_character)
        {
            return;
        }

        for (int i = 0; i < shotNum; i++)
        {
            ShotsFired();
        }
    }

    public void ShotsFired()
    {
        // Aims at the target's body, lifted by up to 0.2, three times in four, and at the head
        // with ±0.1 of vertical jitter otherwise.
        if (_character != null && _character.target != null)
        {
            if (Random.Range(0.0f, 1.0f) < 0.75f)
            {
                _weapon.bulletSpawnPoint.forward = _character.targetBody.position +
                                                   new Vector3(0, Random.Range(0f, 0.2f), 0f) -
                                                   _weapon.bulletSpawnPoint.position;
            }
            else
            {
                _weapon.bulletSpawnPoint.forward = _character.targetHead.position +
                                                   new Vector3(0, Random.Range(-0.1f, 0.1f), 0f) -
                                                   _weapon.bulletSpawnPoint.position;
            }
        }

        // Shake is applied as a random change of up to ±shake degrees to pitch and yaw. The final
        // direction is stored as the character's shooting direction.
        float shake = _character.GetFinalShakeness();
        var targetVector = _weapon.bulletSpawnPoint.eulerAngles;
        targetVector.x -= Random.Range(-shake, shake);
        targetVector.y -= Random.Range(-shake, shake);
        _weapon.bulletSpawnPoint.eulerAngles = targetVector;
        _weapon.bulletInfo.muzzleSpeed = muzzleSpeed;
        _weapon.Shoot(_weapon.bulletSpawnPoint.forward, _character.transform, this);
        _character.ShootingDirection = _weapon.bulletSpawnPoint.forward;
    }


    /// <summary>
    /// If there are no firing sounds, the muzzle flash is skipped as well. Melee weapons get
    /// neither.
    /// </summary>
    public void SoundAndMuzzle()
    {
        if (firingSounds.Length == 0)
        {
            return;
        }

        if (weaponType != WeaponType.Melee)
        {
            if (muzzleFlash)
            {
                var o = PoolingManager.instance.Get(muzzleFlash, _weapon.bulletSpawnPoint.position, 2f);
                o.transform.forward = transform.forward;
            }

            PlayAudioAtPos.PlayClipAt(firingSounds[Random.Range(0, firingSounds.Length)], transform.position, 1f,
                Random.Range(0.8f, 1.2f), 5f, 500f, 2f);
            // One shot in five queues the echo tail 0.35 s later. Cancelling first keeps only one
            // tail pending during rapid fire.
            if (Random.Range(0, 100) < 20 && sndTail)
            {
                CancelInvoke(nameof(SoundTail));
                Invoke(nameof(SoundTail), 0.35f);
            }
        }
    }
    
    /// <summary>
    /// Sets damage to 0 and passes a null shooter, so these replayed shots carry no owner. Without
    /// a character, the weapon's spread is used in place of shake.
    /// </summary>
    public void SpawnNetworkingBullet(Vector3 direction)
    {
        if (!_weapon)
        {
            return;
        }
        
        if (_weapon.bulletSpawnPoint)
        {
            for (int i = 0; i < shotNum; i++)
            {
                damage = 0f;
                _weapon.bulletSpawnPoint.forward = direction;
                var targetVector = _weapon.bulletSpawnPoint.eulerAngles;
                if (_character)
                {
                    float shake = _character.GetFinalShakeness();
                    targetVector = _weapon.bulletSpawnPoint.eulerAngles;
                    targetVector.x -= Random.Range(-shake, shake);
                    targetVector.y -= Random.Range(-shake, shake);
                    _weapon.bulletSpawnPoint.eulerAngles = targetVector;
                    _weapon.bulletInfo.muzzleSpeed = muzzleSpeed;
                }
                else
                {
                    targetVector.x -= Random.Range(-spread, spread);
                    targetVector.y -= Random.Range(-spread, spread);
                }

                _weapon.bulletSpawnPoint.eulerAngles = targetVector;
                _weapon.bulletInfo.muzzleSpeed = muzzleSpeed;
                _weapon.Shoot(_weapon.bulletSpawnPoint.forward, null, this);
            }
        }
    }

    void SoundTail()
    {
        PlayAudioAtPos.PlayClipAt(sndTail, transform.position, 1f, Random.Range(0.8f, 1.2f), 5f, 1500f, 2f);
    }

    /// <summary>
    /// Waits one frame before pushing. The force is damageAmount × 20 along the weapon's forward,
    /// so 10 damage gives 200 at the hit point.
    /// </summary>
    public IEnumerator AddForce(RaycastHit hit, float damageAmount)
    {
        yield return null;
        if (hit.rigidbody != null)
        {
            hit.rigidbody.AddForceAtPosition(damageAmount * 20 * transform.forward, hit.point);
        }
    }

    public void SwitchMeleeWeaponColliders(bool state)
    {
        if (meleeWeaponCollider)
        {
            meleeWeaponCollider.enabled = state;
        }
    }
    /// <summary>
    /// Damage is applied only by the state-authority owner. It skips the wielder's own body and any
    /// body part whose main object has a Character.
    /// </summary>
    private void OnTriggerEnter(Collider col)
    {
        if (!col.gameObject.TryGetComponent(out DamageableBodyPart bodyPart))
        {
            return;
        }

        if (!_character)
        {
            return;
        }

        if (!_character.HasStateAuthority)
        {
            return;
        }

        if(!bodyPart.mainObj)
        {
            return;
        }
        
        if(!_character.transform)
        {
            return;
        }

        if (_character.transform && _character.transform.gameObject == bodyPart.mainObj)
        {
            return;
        }

        if (bodyPart.mainObj.GetComponent<Character>())
        {
            return;
        }
        
        // Damage comes from the character, not the weapon, and is applied at the nearest point on
        // the hit collider's bounds. The collider then turns off, so one swing hits once until it
        // is enabled again.
        Vector3 point = col.ClosestPointOnBounds(transform.position);
       
        bodyPart.ApplyDamage(new DamageInfo(_character.damage, _character.transform, true, null, point));
        SwitchMeleeWeaponColliders(false);
    }
}
