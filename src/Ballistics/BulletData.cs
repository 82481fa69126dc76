/*
 * Holds the data types for simulated bullets and their hits. Two serializable UnityEvent
 * subclasses let listeners assigned in the inspector receive SurfaceImpactInfo or ImpactInfo. The
 * struct constructors fill in a bullet's flight state, a penetration entry, an exit that pairs an
 * entry with the exit RaycastHit, and impact summaries.
 */
namespace Ballistics {
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>
    /// Serializable event for surface impact
    /// </summary>
    [Serializable] public class OnSurfaceImpactEvent : UnityEvent<SurfaceImpactInfo> { }

    /// <summary>
    /// Serializable event for impact
    /// </summary>
    [Serializable] public class OnImpactEvent : UnityEvent<ImpactInfo> { }

    /// <summary>
    /// Struct for representing a bullet
    /// </summary>
    public partial struct BulletData {
        public BulletData(BulletInfo info, Vector3 position, Vector3 direction, Bullet visualBullet, Weapon weapon) {
            this.info = info;
            this.position = position;
            // Normalizing drops the direction's length: direction (0,0,5) with muzzleSpeed 800
            // gives velocity (0,0,800). A zero direction normalizes to zero, so the velocity is
            // zero.
            this.velocity = direction.normalized * info.muzzleSpeed;
            this.visualBullet = visualBullet;
            this.lifeTime = info.lifetime;
            this.flyTime = 0.0f;
            // Each bullet gets a new list. Copies of this struct share the same list reference, so
            // an impact added through one copy shows in all of them.
            this.bulletImpacts = new List<BulletImpact>();
            // Unity's object truth test treats a missing or destroyed visual as false, which gives
            // a zero offset. Otherwise, a visual at (0,1,0) with position (0,0,0) gives an offset
            // of (0,1,0).
            this.visualOffset = visualBullet ? visualBullet.transform.position - position : Vector3.zero;
            this.weapon = weapon;
        }
    }

    /// <summary>
    /// Struct for representing a bullet impact
    /// </summary>
    public partial struct BulletImpact {
        public BulletImpact(Transform transform, Vector3 entryVelocity, Vector3 entryPosition, BallisticMaterial ballisticMaterial, BallisticObject ballisticObject) {
            this.transform = transform;
            this.entryVelocity = entryVelocity;
            this.entryPosition = entryPosition;
            this.ballisticMaterial = ballisticMaterial;
            this.ballisticObject = ballisticObject;
        }
    }

    /// <summary>
    /// Struct for representing a bullet exit
    /// </summary>
    public partial struct BulletExit {
        public BulletExit(BulletImpact entryImpact, RaycastHit exitRaycastHit) {
            this.entryImpact = entryImpact;
            this.exitRaycastHit = exitRaycastHit;
        }
    }

    [Serializable]
    public partial struct SurfaceImpactInfo {
        public SurfaceImpactInfo(RaycastHit rayHit, Vector3 impactVelocity, BulletInfo bulletInfo, Weapon weapon) {
            this.rayHit = rayHit;
            this.impactVelocity = impactVelocity;
            this.bulletInfo = bulletInfo;
            this.weapon = weapon;
        }
    }

    [Serializable]
    public partial struct ImpactInfo {
        public ImpactInfo(Vector3 entryVelocity, Vector3 entryPosition, Vector3 exitVelocity, Vector3 exitPosition, BulletInfo bulletInfo, Weapon weapon) {
            this.entryVelocity = entryVelocity;
            this.entryPosition = entryPosition;
            this.exitVelocity = exitVelocity;
            this.exitPosition = exitPosition;
            this.bulletInfo = bulletInfo;
            this.weapon = weapon;
        }
    }
}
