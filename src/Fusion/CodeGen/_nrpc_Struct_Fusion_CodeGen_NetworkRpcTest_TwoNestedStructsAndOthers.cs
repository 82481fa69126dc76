/*
 * Defines a fixed 68-byte struct of 17 ints. Sixteen private int fields overlay the Data buffer at
 * explicit offsets, so named fields and indexed access reach the same memory.
 */
namespace Fusion.CodeGen {
  using System.Runtime.InteropServices;

  /// <summary>
  /// The weaved size of 17 equals the length of the 17-int Data buffer.
  /// </summary>
  [NetworkStructWeaved(17)]
  [StructLayout(LayoutKind.Explicit)]
  [System.Serializable]
  unsafe struct _nrpc_Struct_Fusion_CodeGen_NetworkRpcTest_TwoNestedStructsAndOthers : INetworkStruct
  {
    [FieldOffset(0)]
    public fixed int Data[17];
    /// <summary>
    /// Each _n sits at offset 4n and aliases Data[n]; Data[0] at offset 0 has no named alias.
    /// NonSerialized marks these overlays so that serialization skips them.
    /// </summary>
    [System.NonSerialized]
    [FieldOffset(4)]
    private int _1;
    [System.NonSerialized]
    [FieldOffset(8)]
    private int _2;
    [System.NonSerialized]
    [FieldOffset(12)]
    private int _3;
    [System.NonSerialized]
    [FieldOffset(16)]
    private int _4;
    [System.NonSerialized]
    [FieldOffset(20)]
    private int _5;
    [System.NonSerialized]
    [FieldOffset(24)]
    private int _6;
    [System.NonSerialized]
    [FieldOffset(28)]
    private int _7;
    [System.NonSerialized]
    [FieldOffset(32)]
    private int _8;
    [System.NonSerialized]
    [FieldOffset(36)]
    private int _9;
    [System.NonSerialized]
    [FieldOffset(40)]
    private int _10;
    [System.NonSerialized]
    [FieldOffset(44)]
    private int _11;
    [System.NonSerialized]
    [FieldOffset(48)]
    private int _12;
    [System.NonSerialized]
    [FieldOffset(52)]
    private int _13;
    [System.NonSerialized]
    [FieldOffset(56)]
    private int _14;
    [System.NonSerialized]
    [FieldOffset(60)]
    private int _15;
    [System.NonSerialized]
    [FieldOffset(64)]
    private int _16;
  }
}
