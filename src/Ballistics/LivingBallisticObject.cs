/*
 * Ballistic object that runs the base impact handling, then reads the magnitudes of the hit's
 * entry and exit velocities.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Ballistics
{
	public class LivingBallisticObject : BallisticObject
	{
		public OnDamageEvent OnDamage;
		float damage;
		public override void Impact(ImpactInfo impactInfo)
		{
			base.Impact(impactInfo);

			float entrySpeed = impactInfo.entryVelocity.magnitude;
			float exitSpeed = impactInfo.exitVelocity.magnitude;
		}
	}
}
