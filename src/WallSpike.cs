/*
 * Damages characters inside a box volume at a fixed interval, only on the state authority of the
 * building piece. A repeating call starts in Start and restarts each time the object is enabled
 * again. It is cancelled when the object is disabled or destroyed.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public sealed class WallSpike : MonoBehaviour
{
    [SerializeField] private float DamageSameDamageableCooldown = 10;
    [SerializeField] private float DamageAmount;
    public LayerMask CheckMask;
    public BoxCollider M_Bounds;
    [SerializeField] private BuildingPiece buildingPiece;
    List<IDamageable> damageables = new List<IDamageable>();
    /// <summary>
    /// Keeps OnEnable from scheduling before Start does, because the first enable runs before
    /// Start; otherwise the first activation would schedule two repeating calls.
    /// </summary>
    private bool started;

    private void Start()
    {
        buildingPiece = GetComponentInParent<BuildingPiece>();
        InvokeRepeating(nameof(TakerDamage), 1, DamageSameDamageableCooldown);
        started = true;
    }

    private void OnEnable()
    {
        if (started)
            InvokeRepeating(nameof(TakerDamage), 1, DamageSameDamageableCooldown);
    }

    void TakerDamage()
    {
        // Skips pieces not yet attached to a network object.
        if (!buildingPiece.Object)
            return;
        
        if (!buildingPiece.HasStateAuthority) 
            return;

        // Each character is hurt once a cooldown, however many of its parts touch the spikes.
        damageables.Clear();

        // The box uses the center of M_Bounds and half its size, rotated with this transform; only
        // colliders on CheckMask count.
        Collider[] cols = Physics.OverlapBox(transform.position + M_Bounds.center, M_Bounds.size * 0.5f, transform.rotation,
            CheckMask);

        for (int i = 0; i < cols.Length; i++)
        {
            if(cols[i] == null)
                continue;
            
            if (cols[i].TryGetComponent<DamageableBodyPart>(out var dbp))
            {
                if (dbp.mainObj.TryGetComponent<Character>(out var character) && (dbp.mainObj.tag != "D" && !damageables.Contains(character)))
                {
                    damageables.Add(character);

                    character.TakeDamage(new DamageInfo(DamageAmount, transform));
                }
            }
        }
    }
    
    private void OnDestroy()
    {
        CancelInvoke(nameof(TakerDamage));
    }
    
    private void OnDisable()
    {
        CancelInvoke(nameof(TakerDamage));
    }
} 
