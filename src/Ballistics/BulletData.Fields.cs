/*
 * Holds the plain data of a bullet in flight and its hits: the bullet's state and impact list, a
 * surface entry, an exit pairing that entry with its ray hit, and the two structs Weapon.Fire
 * builds for a struck BallisticObject and for the pooled ImpactObject effect.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ballistics
{
    // The field halves of the partial structs in BulletData.cs (the kit's data the constructors set).
    public partial struct BulletData
    {
        public BulletInfo info;
        public Vector3 position;
        public Vector3 velocity;
        public Bullet visualBullet;
        public float lifeTime;
        public float flyTime;
        /// <summary>
        /// In a default-constructed BulletData this list is null until something assigns it.
        /// </summary>
        public List<BulletImpact> bulletImpacts;
        public Vector3 visualOffset;
        public Weapon weapon;
    }

    public partial struct BulletImpact
    {
        public Transform transform;
        public Vector3 entryVelocity;
        public Vector3 entryPosition;
        public BallisticMaterial ballisticMaterial;
        public BallisticObject ballisticObject;
    }

    public partial struct BulletExit
    {
        public BulletImpact entryImpact;
        public RaycastHit exitRaycastHit;
    }

    public partial struct SurfaceImpactInfo
    {
        /// <summary>
        /// ImpactObject.Impact turns the effect to face this hit's normal.
        /// </summary>
        public RaycastHit rayHit;
        public Vector3 impactVelocity;
        public BulletInfo bulletInfo;
        public Weapon weapon;
    }

    public partial struct ImpactInfo
    {
        public Vector3 entryVelocity;
        public Vector3 entryPosition;
        public Vector3 exitVelocity;
        public Vector3 exitPosition;
        public BulletInfo bulletInfo;
        public Weapon weapon;
    }
}
