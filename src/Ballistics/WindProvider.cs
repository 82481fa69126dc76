/*
 * Base wind source; unless overridden, WindVelocity returns zero, meaning no wind.
 */
using UnityEngine;

namespace Ballistics
{
	public abstract class WindProvider : MonoBehaviour
	{
		public virtual Vector3 WindVelocity()
		{
			return Vector3.zero;
		}
	}

}
