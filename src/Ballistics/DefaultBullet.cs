/*
 * Bullet variant that clears its trail renderer on ReAwake, so a reused bullet starts without old
 * trail points.
 */
using UnityEngine;

namespace Ballistics
{
	public class DefaultBullet : Bullet
	{
		public TrailRenderer trail;

		private void Awake()
		{
			
		}

		public override void SetPosition(Vector3 position, Vector3 offset)
		{
			base.SetPosition(position, offset);
		}

		public override void ReAwake(float lifeTime)
		{
			if (trail)
			{
				trail.Clear();
			}
		}
	}
}
