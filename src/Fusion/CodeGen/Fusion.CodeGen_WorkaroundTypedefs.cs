/*
 * Declares a one-word fixed storage struct for Fusion. Its only field is a 4-byte sequential
 * buffer holding a single int, placed at offset 0 and weaved as one network word.
 */
using System;
using System.Runtime.CompilerServices;
using Fusion.Internal;


#pragma warning disable CS1591 // allow xmlDoc to be incomplete

namespace Fusion.CodeGen {

	[Serializable]
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
	[NetworkStructWeaved(1)]
	internal struct FixedStorage_1 : Fusion.INetworkStruct {
		[System.Runtime.InteropServices.FieldOffset(0)]
		public ARRAY_1 Data;

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 4)]
		[UnsafeValueType]
		public struct ARRAY_1 {
			private int FixedElementField;
		}
	}
}
