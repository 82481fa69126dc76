using UnityEngine;

namespace Ballistics
{
    /// <summary>
    /// Stand-in for the Ballistics kit's Weapon. A shot is one ray from the spawn point, as long as
    /// the bullet flies in its lifetime. What it meets gets the impact: the surface's
    /// BallisticObject and impact effect, and a DamageableBodyPart takes the damage of the
    /// WeaponRaycast or HeavyWeaponController that fired.
    /// </summary>
    public class Weapon : MonoBehaviour
    {
        public BulletInfo bulletInfo;
        public Transform bulletSpawnPoint;

        public void Shoot(Vector3 direction, Transform shooter, WeaponRaycast source) =>
            Fire(direction, shooter, source ? source.damage : 0f);

        public void Shoot(Vector3 direction, Transform shooter, HeavyWeaponController source) =>
            Fire(direction, shooter, source ? source.HMGDamage : 0f);

        private void Fire(Vector3 direction, Transform shooter, float damage)
        {
            if (!bulletInfo || direction == Vector3.zero) return;
            var origin = bulletSpawnPoint ? bulletSpawnPoint.position : transform.position;
            var velocity = direction.normalized * bulletInfo.muzzleSpeed;
            var range = bulletInfo.muzzleSpeed * bulletInfo.lifetime;
            // Living body parts are trigger colliders (Character and PlayerDummy set them so), so bullets meet triggers.
            if (!Physics.Raycast(origin, direction.normalized, out RaycastHit hit, range, bulletInfo.hitMask,
                    QueryTriggerInteraction.Collide))
                return;

            var ballisticObject = hit.collider.GetComponent<BallisticObject>();
            var material = ballisticObject && ballisticObject.ballisticMaterial
                ? ballisticObject.ballisticMaterial
                : DefaultMaterial();
            if (ballisticObject)
                ballisticObject.Impact(new ImpactInfo(velocity, hit.point, Vector3.zero, hit.point, bulletInfo, this));
            if (material && material.impactObject)
            {
                var fx = PoolingManager.instance.Get(material.impactObject.gameObject, hit.point, 2f);
                var impact = fx.GetComponent<ImpactObject>();
                if (impact) impact.Impact(new SurfaceImpactInfo(hit, velocity, bulletInfo, this));
            }

            // A replayed shot has no shooter and no damage, so it only shows.
            if (damage > 0f && shooter && hit.collider.TryGetComponent(out DamageableBodyPart bodyPart))
                bodyPart.ApplyDamage(new DamageInfo(damage, shooter, false, null, hit.point));
        }

        private static BallisticMaterial DefaultMaterial()
        {
            var handler = Global.code ? Global.code.bulletHandler : null;
            return handler ? handler.GetSettings().DefaultBallisticMaterial : null;
        }
    }
}
