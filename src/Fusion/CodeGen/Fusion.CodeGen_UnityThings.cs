/*
 * Support types for Fusion networked storage. The surrogate classes each hold one serializable
 * Data value behind DataProperty. Each reader/writer struct reads and writes elements in a raw
 * word buffer, placing element i at data plus index times the stride. The stride is
 * GetElementWordCount words of 4 bytes each: 1 word for int and float, 2 for
 * ItemPropertyNetworkStruct, 21 for ItemSaveDataNetworkStruct and 17 for NetworkedQuest. Every
 * reader/writer hands out one shared boxed instance from GetInstance. The dictionary surrogate
 * pairs IntReaderWriter keys with ItemPropertyReaderWriter values.
 */
using System;
using System.Runtime.CompilerServices;
using Fusion.Internal;
using UnityEngine;

namespace Fusion.CodeGen {
	[Serializable]
	internal class ItemPropertyDictionarySurrogate : UnityDictionarySurrogate<int, IntReaderWriter, ItemPropertyNetworkStruct, ItemPropertyReaderWriter> {
		/// <summary>
		/// Initialized through SerializableDictionary.Create, so a new surrogate starts with a
		/// dictionary rather than null.
		/// </summary>
		public SerializableDictionary<int, ItemPropertyNetworkStruct> Data = SerializableDictionary.Create<int, ItemPropertyNetworkStruct>();

		public override SerializableDictionary<int, ItemPropertyNetworkStruct> DataProperty
		{
			get => Data;
			set => Data = value;
		}
	}

	[Serializable]
	internal class BoolSurrogate : UnityValueSurrogate<bool, BoolReaderWriter> {
		public bool Data;

		public override bool DataProperty { get => Data; set => Data = value; }
	}

	[Serializable]
	internal class MultilineSurrogate : UnityValueSurrogate<string, StringReaderWriter> {

		/// <summary>
		/// Unity's Multiline attribute makes the inspector show a multi-line text box for this
		/// string.
		/// </summary>
		[Multiline]
		public string Data;

		public override string DataProperty { get => Data; set => Data = value; }
	}

	internal struct FloatReaderWriter : IElementReaderWriter<float> {
		public static IElementReaderWriter<float> Instance;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe float Read(byte* data, int index) {
			// Floats are stored as a 32-bit int counting thousandths. A stored 1500 reads back as
			// 1.5, so values read back move in steps of 0.001 and stay within about plus or minus
			// 2147483.6.
			return *(int*)(data + 4 * index) * 0.001f;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe ref float ReadRef(byte* data, int index) {
			// The buffer holds only the scaled int, not a float, so there is no float to return a
			// reference to.
			throw new NotSupportedException("Only supported for trivially copyable types. System.Single is not trivially copyable.");
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe void Write(byte* data, int index, float val) {
			// The scale argument is close to 1000, the inverse of Read's 0.001 factor.
			ReadWriteUtilsForWeaver.WriteFloat((int*)(data + 4 * index), 999.99994f, val);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetElementWordCount() {
			// One 4-byte word per element, matching the 4 * index stride used in Read and Write.
			return 1;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IElementReaderWriter<float> GetInstance() {
			// Boxes a new struct into the interface-typed static on the first call and returns
			// that same object afterwards.
			return Instance ?? (Instance = new FloatReaderWriter());
		}
	}

	[Serializable]
	internal class SingleSurrogate : UnityValueSurrogate<float, FloatReaderWriter> {
		public float Data;

		public override float DataProperty { get => Data; set => Data = value; }
	}

	internal struct IntReaderWriter : IElementReaderWriter<int> {
		public static IElementReaderWriter<int> Instance;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe int Read(byte* data, int index) {
			return *(int*)(data + 4 * index);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe void Write(byte* data, int index, int val) {
			*(int*)(data + 4 * index) = val;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetElementWordCount() {
			return 1;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IElementReaderWriter<int> GetInstance() {
			return Instance ?? (Instance = new IntReaderWriter());
		}
	}

	internal struct ItemPropertyReaderWriter : IElementReaderWriter<ItemPropertyNetworkStruct> {

		public static IElementReaderWriter<ItemPropertyNetworkStruct> Instance;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe ItemPropertyNetworkStruct Read(byte* data, int index) {
			// Reinterprets 8 bytes as the struct, so the struct's size must stay equal to this
			// stride and to the two words reported below.
			return *(ItemPropertyNetworkStruct*)(data + 8 * index);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe void Write(byte* data, int index, ItemPropertyNetworkStruct val) {
			*(ItemPropertyNetworkStruct*)(data + 8 * index) = val;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetElementWordCount() {
			return 2;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IElementReaderWriter<ItemPropertyNetworkStruct> GetInstance() {
			return Instance ?? (Instance = new ItemPropertyReaderWriter());
		}
	}

	internal struct ItemSaveDataReaderWriter : IElementReaderWriter<ItemSaveDataNetworkStruct> {

		public static IElementReaderWriter<ItemSaveDataNetworkStruct> Instance;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe ItemSaveDataNetworkStruct Read(byte* data, int index) {
			// The 84-byte stride is the 21 words from GetElementWordCount times 4; a layout change
			// to the struct needs all three kept in step.
			return *(ItemSaveDataNetworkStruct*)(data + 84 * index);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe void Write(byte* data, int index, ItemSaveDataNetworkStruct val) {
			*(ItemSaveDataNetworkStruct*)(data + 84 * index) = val;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetElementWordCount() {
			return 21;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IElementReaderWriter<ItemSaveDataNetworkStruct> GetInstance() {
			return Instance ?? (Instance = new ItemSaveDataReaderWriter());
		}
	}

	internal struct NetworkedQuestReaderWriter : IElementReaderWriter<NetworkedQuest> {

		public static IElementReaderWriter<NetworkedQuest> Instance;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe NetworkedQuest Read(byte* data, int index) {
			// The 68-byte stride equals 17 words of 4 bytes, and both must follow NetworkedQuest's
			// size.
			return *(NetworkedQuest*)(data + 68 * index);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe void Write(byte* data, int index, NetworkedQuest val) {
			*(NetworkedQuest*)(data + 68 * index) = val;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetElementWordCount() {
			return 17;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IElementReaderWriter<NetworkedQuest> GetInstance() {
			return Instance ?? (Instance = new NetworkedQuestReaderWriter());
		}
	}
}
