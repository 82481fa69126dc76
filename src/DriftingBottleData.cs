/*
 * A serializable pair of an integer index and a localized text entry.
 */
using System;
using UnityEngine.Localization;

[Serializable]
public struct DriftingBottleData
{
	public int Index;

	public LocalizedString Content;
}
