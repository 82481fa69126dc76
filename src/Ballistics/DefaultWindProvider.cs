/*
 * Wind provider that returns the fixed velocity held in its public field.
 */
using UnityEngine;

namespace Ballistics
{
	public partial class DefaultWindProvider : WindProvider
	{
		public Vector3 windVelocity;
		public override Vector3 WindVelocity()
		{
			return windVelocity;
		}
	}
}
