/*
 * Serializable lock tuning values. The Range attributes limit both sweetspot fields to 1 to 90
 * only in the inspector, and the two break-time fields have no limit.
 */
using System;
using UnityEngine;

[Serializable]
public struct LockDifficultyProfile
{
	[Range(1f, 90f)]
	[Tooltip("How accurately close we need to be to the sweetspot. If set to 1, we need to be exactly at the sweetspot position, but if set to a higher number we can be farther from the center position of the sweetspot.")]
	public float sweetspotRange;

	[Range(1f, 90f)]
	public float sweetspotExtendRange;

	public float lockpickMinTimeToBreak;

	public float lockpickMaxTimeToBreak;
}
