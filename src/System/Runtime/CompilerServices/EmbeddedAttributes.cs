/*
 * Defines the nullable metadata attributes as internal types, each storing the byte values passed
 * to its constructor.
 */
namespace System.Runtime.CompilerServices
{
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Event | System.AttributeTargets.Parameter | System.AttributeTargets.ReturnValue | System.AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : System.Attribute
    {
        public readonly byte[] NullableFlags;
        /// <summary>
        /// A single byte is wrapped in a one-element array, so NullableFlags always holds an array.
        /// </summary>
        public NullableAttribute(byte a) { NullableFlags = new byte[] { a }; }
        /// <summary>
        /// The given array reference is stored as is, without copying.
        /// </summary>
        public NullableAttribute(byte[] a) { NullableFlags = a; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Method | System.AttributeTargets.Interface | System.AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : System.Attribute
    {
        public readonly byte Flag;
        /// <summary>
        /// Stores the single byte unchanged.
        /// </summary>
        public NullableContextAttribute(byte a) { Flag = a; }
    }
}
