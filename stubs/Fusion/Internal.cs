// Stand-in for Photon Fusion 1.x (networking library): helpers that the game's weaver-output files (src/Fusion/CodeGen) call. Not the real library.
using System;
using System.Collections.Generic;
using Fusion.Internal;

namespace Fusion.Internal
{
    public unsafe interface IElementReaderWriter<T>
    {
        T Read(byte* data, int index);
        void Write(byte* data, int index, T val);
        int GetElementWordCount();
    }

    public static unsafe class ReadWriteUtilsForWeaver
    {
        // Stores a float as an int scaled by `multiplier` (rounded to nearest).
        public static void WriteFloat(int* data, float multiplier, float value) => *data = (int)MathF.Round(value * multiplier);
    }

    [Serializable]
    public abstract class UnityValueSurrogate<T, TReaderWriter> where TReaderWriter : struct, IElementReaderWriter<T>
    {
        public abstract T DataProperty { get; set; }
    }

    [Serializable]
    public abstract class UnityDictionarySurrogate<TKey, TKeyReaderWriter, TValue, TValueReaderWriter>
        where TKeyReaderWriter : struct, IElementReaderWriter<TKey>
        where TValueReaderWriter : struct, IElementReaderWriter<TValue>
    {
        public abstract SerializableDictionary<TKey, TValue> DataProperty { get; set; }
    }
}

namespace Fusion
{
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }

    public static class SerializableDictionary
    {
        public static SerializableDictionary<TKey, TValue> Create<TKey, TValue>() => new SerializableDictionary<TKey, TValue>();
    }
}

namespace Fusion.CodeGen
{
    public unsafe struct BoolReaderWriter : IElementReaderWriter<bool>
    {
        public bool Read(byte* data, int index) => *(int*)(data + 4 * index) != 0;
        public void Write(byte* data, int index, bool val) => *(int*)(data + 4 * index) = val ? 1 : 0;
        public int GetElementWordCount() => 1;
    }

    // Strings cannot live in a raw word buffer here; only the type is used (as a surrogate's type argument).
    public unsafe struct StringReaderWriter : IElementReaderWriter<string>
    {
        public string Read(byte* data, int index) => throw new NotSupportedException("strings are not stored in word buffers by this stand-in");
        public void Write(byte* data, int index, string val) => throw new NotSupportedException("strings are not stored in word buffers by this stand-in");
        public int GetElementWordCount() => 1;
    }
}
