/*
 * Easy Save 3 serializer for ItemSaveData. Writing stores four private fields by name. Reading
 * walks the stored properties in whatever order they appear, sets the known fields and skips the
 * rest. A stored isCombinedWithItem flag, which this writer never emits, is also honored on read.
 * The parameterless read builds a new ItemSaveData and fills it through the other overload.
 */
using System.Collections.Generic;
using UnityEngine.Scripting;

namespace ES3Types
{
	[Preserve]
	[ES3Properties(new string[] { "itemID", "amount", "condition", "itemProperties" })]
	public class ES3UserType_ItemSaveData : ES3ObjectType
	{
		public static ES3Type Instance;

		public ES3UserType_ItemSaveData()
			: base(typeof(ItemSaveData))
		{
			Instance = this;
			priority = 1;
		}

		protected override void WriteObject(object obj, ES3Writer writer)
		{
			ItemSaveData itemSaveData = (ItemSaveData)obj;
			// Fields are found by these string names, so renaming an ItemSaveData field needs a
			// matching change here and in the read switch.
			writer.WritePrivateField("itemID", itemSaveData);
			writer.WritePrivateField("amount", itemSaveData);
			writer.WritePrivateField("condition", itemSaveData);
			writer.WritePrivateField("itemProperties", itemSaveData);
		}

		protected override void ReadObject<T>(ES3Reader reader, object obj)
		{
			ItemSaveData itemSaveData = (ItemSaveData)obj;
			bool isCombinedWithItem = false;
			foreach (string property in reader.Properties)
			{
				switch (property)
				{
				case "itemID":
					itemSaveData = (ItemSaveData)reader.SetPrivateField("itemID", reader.Read<int>(), itemSaveData);
					break;
				case "amount":
					itemSaveData = (ItemSaveData)reader.SetPrivateField("amount", reader.Read<int>(), itemSaveData);
					break;
				case "condition":
					itemSaveData = (ItemSaveData)reader.SetPrivateField("condition", reader.Read<float>(), itemSaveData);
					break;
				case "itemProperties":
					itemSaveData = (ItemSaveData)reader.SetPrivateField("itemProperties", reader.Read<Dictionary<int, ItemProperty>>(), itemSaveData);
					break;
				case "isCombinedWithItem":
					isCombinedWithItem = reader.Read<bool>();
					break;
				default:
					reader.Skip();
					break;
				}
			}
			// Checked after the loop, so the flag applies whatever order the properties were read
			// in; when true, an entry with key 0 is added.
			if (isCombinedWithItem)
			{
				itemSaveData.ItemProperties.Add(0, true);
			}
		}

		protected override object ReadObject<T>(ES3Reader reader)
		{
			ItemSaveData itemSaveData = new ItemSaveData();
			ReadObject<T>(reader, itemSaveData);
			return itemSaveData;
		}
	}

	public class ES3UserType_ItemSaveDataArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Passes the element type's Instance as it is at this moment, so ES3UserType_ItemSaveData
		/// must already have been constructed.
		/// </summary>
		public ES3UserType_ItemSaveDataArray()
			: base(typeof(ItemSaveData[]), ES3UserType_ItemSaveData.Instance)
		{
			Instance = this;
		}
	}
}
