/*
 * A 12-byte network struct with a long ID at offset 0 and an int at offset 8, weaved as three
 * words.
 */
using System.Runtime.InteropServices;
using Fusion;

[StructLayout(LayoutKind.Explicit, Size = 12)]
[NetworkStructWeaved(3)]
public struct LocationInfo : INetworkStruct
{
	[FieldOffset(0)]
	public long LocationID;

	[FieldOffset(8)]
	public int FactionID;
}
