/*
 * Lets Easy Save write and read an Army component by storing only its UnitsAmount integer, and
 * lets arrays of Army reuse that per-element logic.
 */
using UnityEngine;
using System;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute("UnitsAmount")]
	public class ES3UserType_Army : ES3ComponentType
	{
		public static ES3Type Instance;

        /// <summary>
        /// Each construction overwrites the static Instance, which the array type below takes as
        /// its element type.
        /// </summary>
        public ES3UserType_Army() : base(typeof(Army)){ Instance = this; priority = 1;}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
            var instance = (Army)obj;
        	writer.WriteProperty("UnitsAmount", instance.UnitsAmount, ES3Type_int.Instance);
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
            var instance = (Army)obj;
            foreach(string propertyName in reader.Properties)
            {
                switch(propertyName)
                {
                    
                    case "UnitsAmount":
                        instance.UnitsAmount = reader.Read<System.Int32>(ES3Type_int.Instance);
                        break;
                    default:
                        // Skipping moves the reader past the value of any unrecognised property,
                        // so the property names that follow still line up.
                        reader.Skip();
                        break;
                }
            }
		}
	}


	public class ES3UserType_ArmyArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_ArmyArray() : base(typeof(Army[]), ES3UserType_Army.Instance)
		{
			Instance = this;
		}
	}
}
