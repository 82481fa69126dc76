/*
 * Damages characters whose body parts enter this trigger, but only when Awake found a server in a
 * game session.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollisionDamage : MonoBehaviour
{
   public float Damage;
   private bool canWork;
   List<IDamageable> damageables = new List<IDamageable>();

   private void Awake()
   {
      if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
      {
         canWork = true;
      }
   }

   void OnTriggerEnter(Collider other)
   {
      if (!canWork)
         return;

      if (other.TryGetComponent<DamageableBodyPart>(out var dbp))
      {
         Debug.Log("collision " + dbp.mainObj.name);
         // The list is never cleared here, so each character is hurt at most once by this object,
         // whichever of its parts touches first.
         if (dbp.mainObj.TryGetComponent<Character>(out var character) && dbp.mainObj.tag != "D" && !damageables.Contains(character))
         {
            damageables.Add(character);

            character.TakeDamage(new DamageInfo(Damage, transform));
         }
      }
   }
} 
