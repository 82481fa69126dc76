/*
 * Fires WallTrap when a body part belonging to a character touches this object, whether through a
 * collision or a trigger.
 */
using Fusion;
using UnityEngine;

public class TrapTrigger : MonoBehaviour
{
    public WallTrapState WallTrap;

    private void OnCollisionEnter(Collision col)
    {
        ProcessColEnter(col.collider);
    }

    private void OnTriggerEnter(Collider col)
    {
        ProcessColEnter(col);
    }

    void ProcessColEnter(Collider col)
    {
        if (col.gameObject.TryGetComponent<DamageableBodyPart>(out var dbp) &&
            dbp.mainObj.GetComponent<Character>())
        {
            WallTrap.TriggerTrap();
        }
    }
} 
