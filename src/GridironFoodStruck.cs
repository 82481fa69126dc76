/*
 * An 8-byte network struct holding two int IDs at offsets 0 and 4, weaved as two words.
 */
using System;
using System.Runtime.InteropServices;
using Fusion;

[Serializable]
[StructLayout(LayoutKind.Explicit, Size = 8)]
[NetworkStructWeaved(2)]
public struct GridironFoodStruck : INetworkStruct
{
	[FieldOffset(0)]
	public int RawFoodID;

	[FieldOffset(4)]
	public int ItemInProductionID;
}
