/*
 * Saves and loads DroppedBagData through Easy Save, writing four properties: the item list, the
 * position, the death-bag flag and the player name. Reading loops over whatever property names the
 * stored data holds, assigns the known ones and skips the rest. It also accepts a StorageSaveData
 * property, which this class never writes, and merges its items into the list once the loop
 * finishes. The reader overload without a target builds a fresh DroppedBagData and fills it
 * through the same path.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute("items", "Pos", "IsDeathBag", "playerName")]
	public class ES3UserType_DroppedBagData : ES3ObjectType
	{
		public static ES3Type Instance;

        public ES3UserType_DroppedBagData() : base(typeof(DroppedBagData)){ Instance = this; priority = 1;}

		protected override void WriteObject(object obj, ES3Writer writer)
		{
            var instance = (DroppedBagData)obj;
        	writer.WriteProperty("items", instance.items, ES3Internal.ES3TypeMgr.GetOrCreateES3Type(typeof(List<ItemSaveData>), true));
        	writer.WriteProperty("Pos", instance.Pos, ES3Type_Vector3.Instance);
        	writer.WriteProperty("IsDeathBag", instance.IsDeathBag, ES3Type_bool.Instance);
        	writer.WriteProperty("playerName", instance.playerName, ES3Type_string.Instance);
        }

		protected override void ReadObject<T>(ES3Reader reader, object obj)
		{
            var instance = (DroppedBagData)obj;
            // This is held until after the loop so that its items are appended whether
            // StorageSaveData comes before or after items in the stored data; appending at once
            // could be lost when items is read later and replaces the list.
            StorageSaveData storageSaveDataFallback = null;
            foreach(string propertyName in reader.Properties)
            {
                switch(propertyName)
                {
                    case "StorageSaveData":
                        storageSaveDataFallback = reader.Read<StorageSaveData>();
                        break;
                    case "items":
                        instance.items = reader.Read<System.Collections.Generic.List<ItemSaveData>>();
                        break;
                    case "Pos":
                        instance.Pos = reader.Read<UnityEngine.Vector3>(ES3Type_Vector3.Instance);
                        break;
                    case "IsDeathBag":
                        instance.IsDeathBag = reader.Read<System.Boolean>(ES3Type_bool.Instance);
                        break;
                    case "playerName":
                        instance.playerName = reader.Read<System.String>(ES3Type_string.Instance);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Only non-null, valid entries are carried over; for example, an array of three
            // entries with one null and one invalid adds a single item to the list.
            if (storageSaveDataFallback != null)
            {
                // read legacy
                for (int i = 0; i < storageSaveDataFallback.ItemSaveDataArray.Length; i++)
                {
                    ItemSaveData itemSaveData = storageSaveDataFallback.ItemSaveDataArray[i];
                    if (itemSaveData != null && !itemSaveData.IsInvalid)
                    {
                        instance.items.Add(itemSaveData);
                    }
                }
            }
		}

        protected override object ReadObject<T>(ES3Reader reader)
        {
            var instance = new DroppedBagData();
            ReadObject<T>(reader, instance);
            return instance;
        }
	}


	public class ES3UserType_DroppedBagDataArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Uses the element type's static Instance as it stands when this constructor runs.
		/// </summary>
		public ES3UserType_DroppedBagDataArray() : base(typeof(DroppedBagData[]), ES3UserType_DroppedBagData.Instance)
		{
			Instance = this;
		}
	}
}
