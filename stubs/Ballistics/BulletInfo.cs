// Stand-in for the Ballistics kit (bullet physics asset): bullet settings and the visual bullet base; the parts that src/Ballistics does not hold. Not the real asset.
using UnityEngine;

namespace Ballistics
{
    public class BulletInfo : ScriptableObject
    {
        public float muzzleSpeed = 800f;
        public float mass = 0.01f;
        public float dragCoefficient = 0.3f;
        public float diameter = 0.0076f;
        public LayerMask hitMask = ~0;
        public float lifetime = 3f;
    }

    public class Bullet : MonoBehaviour
    {
        public virtual void SetPosition(Vector3 position, Vector3 offset) => transform.position = position + offset;
        public virtual void ReAwake(float lifeTime) { }
    }
}
