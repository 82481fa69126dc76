/*
 * Serializable UnityEvent with one float argument, so it can be shown and wired in the inspector.
 */
using System;
using UnityEngine.Events;

namespace Ballistics
{
	[Serializable]
	public class OnDamageEvent : UnityEvent<float>
	{
	}
}
